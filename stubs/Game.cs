// A plain stand-in for the game: the classes that the plug-in calls or patches, and what the host
// needs to drive them.
using System.Numerics;
using UnityEngine;

public class Container
{
}

public class ItemDrop
{
    public class ItemData
    {
        public string m_name;
        // The localization key of the station that repairs the item.
        public string m_repairStation;
        public float m_durability;
        public float m_maxDurability;

        public float GetMaxDurability() => m_maxDurability;
    }
}

public class Inventory
{
    public readonly List<ItemDrop.ItemData> m_inventory = new();

    public void GetWornItems(List<ItemDrop.ItemData> worn) =>
        worn.AddRange(m_inventory.Where(item => item.m_durability < item.GetMaxDurability()));
}

public class MessageHud
{
    public enum MessageType
    {
        Center,
    }
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    // The station that the player is using; the host sets it.
    public CraftingStation m_currentStation;
    private readonly Inventory m_inventory = new();

    public CraftingStation GetCurrentCraftingStation() => m_currentStation;

    public Inventory GetInventory() => m_inventory;

    public void Message(MessageHud.MessageType type, string msg) => Console.WriteLine(msg);
}

public class CraftingStation : MonoBehaviour
{
    public string m_name;
    public float m_useDistance = 2f;
    // The host clears this to make the station refuse use, as one without its fire does.
    public bool m_haveFire = true;

    public string GetHoverText() => m_name + "\n[E] Use";

    public bool InUseDistance(Player player) =>
        Vector3.Distance(player.gameObject.position, gameObject.position) < m_useDistance;

    public bool CheckUsable(Player player, bool showMessage)
    {
        if (!m_haveFire && showMessage)
            player.Message(MessageHud.MessageType.Center, "Requires fire");
        return m_haveFire;
    }
}

public class InventoryGui
{
    // Whether the use key is down; the host sets it.
    public static bool m_useKeyDown;
    private Container m_currentContainer;
    private readonly Animator m_animator = new();
    private float m_containerHoldPlaceStackDelay = 0.5f;
    private float m_containerHoldExitDelay = 0.5f;

    public void Show(Container container)
    {
        m_currentContainer = container;
        m_animator.SetBool("visible", true);
    }

    public void Hide()
    {
        m_currentContainer = null;
        m_animator.SetBool("visible", false);
    }

    public bool IsVisible() => m_animator.GetBool("visible");

    // The menu's per-frame update.
    public void Update()
    {
        if (!IsVisible())
            return;
        // A use key still down counts as a plain click that closes the menu, unless a stack waits on it.
        if (UseButtonHeld() && !WaitForStack())
        {
            Hide();
            return;
        }
        UpdateContainer(Player.m_localPlayer);
    }

    private static bool UseButtonHeld() => m_useKeyDown;

    // Holding the use key at an open container waits to place a stack into it.
    private bool WaitForStack() => m_currentContainer != null;

    // The game updates the open container here; the plug-in's hold runs after it.
    private void UpdateContainer(Player player)
    {
    }

    // Only the current station repairs an item.
    private bool CanRepair(ItemDrop.ItemData item) =>
        Player.m_localPlayer.GetCurrentCraftingStation()?.m_name == item.m_repairStation;

    private void RepairOneItem()
    {
        var worn = new List<ItemDrop.ItemData>();
        Player.m_localPlayer.GetInventory().GetWornItems(worn);
        var item = worn.Find(CanRepair);
        if (item != null)
            item.m_durability = item.GetMaxDurability();
    }
}
