// Does the mod loader's and the game's part: loads the plug-in, places a station and the local player,
// holds the use key at the station and prints what follows.
using System.Globalization;
using QuickRepair;
using UnityEngine;

CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
var plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
var station = new GameObject(args[0] + "(Clone)").AddComponent<CraftingStation>();
station.m_name = args[1];
var player = Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
var items = player.GetInventory().m_inventory;
foreach (var parts in args.Skip(3).Select(arg => arg.Split(':', '/')))
    items.Add(new() { m_name = parts[0], m_repairStation = parts[1], m_durability = float.Parse(parts[2]), m_maxDurability = float.Parse(parts[3]) });
Console.WriteLine(station.GetHoverText());

var gui = new InventoryGui();
player.m_currentStation = station;
InventoryGui.m_useKeyDown = true;
gui.Show(null);
for (var held = 0f; held < float.Parse(args[2]); held += Time.deltaTime)
    gui.Update();
InventoryGui.m_useKeyDown = false;
gui.Update();

Console.WriteLine("Menu open: " + gui.IsVisible());
foreach (var item in items)
    Console.WriteLine($"{item.m_name}: {item.m_durability}/{item.GetMaxDurability()}");
UnityEngine.Object.Destroy(plugin);
