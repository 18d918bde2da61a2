/*
 * Tests that drive the plug-in through the menu's per-frame update. Each test gets a fresh config
 * folder, station and player, adds worn items, and holds the use key over frames spaced by
 * Time.deltaTime. It then checks durability, menu visibility, hover text and the printed messages.
 */
using BepInEx;
using HarmonyLib;
using QuickRepair;
using UnityEngine;
using Xunit;

// Loads the plug-in as the loader does, with its config file in a temporary folder, and unloads it
// after each test so that patches never stack.
public sealed class PluginTests : IDisposable
{
    private const string Hint = " (Hold to repair)";
    private readonly StringWriter messages = new();
    private readonly InventoryGui gui = new();
    private readonly string configFile;
    private Plugin plugin;
    private CraftingStation station;
    private Player player;

    public PluginTests()
    {
        // This must be set before Load, since the plug-in's base constructor builds its config
        // path from it; a new folder keeps one test's written config from reaching another's Bind.
        Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
        configFile = Path.Combine(Paths.ConfigPath, Plugin.PluginId + ".cfg");
        // Player.Message prints to the console, so this writer collects every message; the asserts
        // trim its trailing newline.
        Console.SetOut(messages);
    }

    public void Dispose() => UnityEngine.Object.Destroy(plugin);

    private void Load(string exclusions = null, string prefab = "piece_workbench")
    {
        // With a value, Bind finds the key under General and returns it; with null, no file exists
        // and Bind writes the default list.
        if (exclusions != null)
            File.WriteAllText(configFile, $"[General]\nExcludedStations = {exclusions}\n");
        plugin = new GameObject("Loader").AddComponent<Plugin>();
        station = new GameObject(prefab + "(Clone)").AddComponent<CraftingStation>();
        // The station's key matches items whose repair station is "$" plus the same prefab.
        station.m_name = "$" + prefab;
        player = Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        player.m_currentStation = station;
    }

    private ItemDrop.ItemData Worn(string repairStation)
    {
        // Durability 10 below 100 makes GetWornItems list the item.
        var item = new ItemDrop.ItemData { m_repairStation = repairStation, m_durability = 10, m_maxDurability = 100 };
        player.GetInventory().m_inventory.Add(item);
        return item;
    }

    private void Hold(float seconds)
    {
        InventoryGui.m_useKeyDown = true;
        // A null container makes WaitForStack false, so Update's own check would close the menu
        // while the key is down.
        gui.Show(null);
        Frames(seconds);
    }

    private void Frames(float seconds)
    {
        for (var held = 0f; held < seconds; held += Time.deltaTime)
            gui.Update();
    }

    [Fact]
    public void LoadWritesTheDefaultListAndUnloadRemovesThePatches()
    {
        Load();
        // No config existed, so Bind wrote this default.
        Assert.Contains("ExcludedStations = piece_cauldron,piece_preptable,piece_MeadCauldron,piece_cookingstation,piece_cookingstation_iron,piece_oven", File.ReadAllText(configFile));
        Assert.True(Harmony.HasAnyPatches(Plugin.PluginId));
        UnityEngine.Object.Destroy(plugin);
        Assert.False(Harmony.HasAnyPatches(Plugin.PluginId));
    }

    [Fact]
    public void HoldRepairsWhatTheStationRepairsThenClosesTheMenu()
    {
        Load();
        var items = new[] { Worn("$piece_workbench"), Worn("$piece_forge"), Worn("$piece_workbench") };
        Hold(0.6f);
        // Two of three items carry the workbench key; the forge item stays at 10.
        Assert.Equal("Repaired 2 items", messages.ToString().Trim());
        Assert.Equal([100f, 10f, 100f], items.Select(item => item.m_durability));
        Assert.True(gui.IsVisible());
        // The key is still down, so further frames are expected to close the menu.
        Frames(0.5f);
        Assert.False(gui.IsVisible());
    }

    [Fact]
    public void HoverHintShowsOnlyInUseRange()
    {
        Load();
        Assert.EndsWith(Hint, station.GetHoverText());
        // Distance 5 exceeds the default use distance of 2.
        player.gameObject.position = new(5, 0, 0);
        Assert.DoesNotContain(Hint, station.GetHoverText());
    }

    // Rows: the prefab name without "(Clone)", in another case, past a blank entry; the localization key;
    // an empty list.
    [Theory]
    [InlineData(" , PIECE_WORKBENCH", "piece_workbench", true)]
    [InlineData("$Piece_Workbench", "piece_workbench", true)]
    [InlineData("", "piece_oven", false)]
    public void ExclusionsComeFromTheEditedConfig(string exclusions, string prefab, bool excluded)
    {
        Load(exclusions, prefab);
        var item = Worn("$" + prefab);
        Hold(0.6f);
        Assert.Equal(excluded, !station.GetHoverText().EndsWith(Hint));
        Assert.Equal(excluded ? 10 : 100, item.m_durability);
    }

    [Fact]
    public void HoldEndsWithoutRepairOnAnyChange()
    {
        Load();
        var item = Worn("$piece_workbench");
        // Released before the delay, the menu stays open.
        Hold(0.2f);
        InventoryGui.m_useKeyDown = false;
        Frames(0.5f);
        Assert.True(gui.IsVisible());
        Hold(0.2f);
        player.gameObject.position = new(5, 0, 0);
        Frames(0.5f);
        player.gameObject.position = default;
        Hold(0.2f);
        // A container makes WaitForStack true, as when a stack waits on the key.
        Traverse.Create(gui).Field("m_currentContainer").SetValue(new Container());
        Frames(0.5f);
        station.m_haveFire = false;
        Hold(0.6f);
        Assert.Equal(10, item.m_durability);
        // Only the no-fire hold printed; the earlier interrupted holds printed nothing.
        Assert.Equal("Requires fire", messages.ToString().Trim());
    }

    [Fact]
    public void NothingRepairableSaysSo()
    {
        Load();
        Worn("$piece_forge");
        Hold(0.6f);
        Assert.Equal("No items to repair at this station", messages.ToString().Trim());
    }
}
