/*
 * Runs the plugin in a console against the game classes. The chainloader loads SyleMex.dll, a
 * world starts, three items go into the player's inventory and the inventory screen opens. It then
 * prints the amount texts of the hotbar and the player grid, hovers the sword's slot, and prints
 * the tooltip's topic and text before ending the world.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using TMPro;
using UnityEngine;

// The host's part: BepInEx loads the plugin, the game starts a world and opens the inventory.
Chainloader.Start(Path.Combine(AppContext.BaseDirectory, "SyleMex.dll"));

Player player = WorldSetup.StartWorld();
Inventory inventory = player.GetInventory();
inventory.AddItem(WorldSetup.CreateItem("Wood", 50));
inventory.AddItem(WorldSetup.CreateItem("Resin", 12));
inventory.AddItem(WorldSetup.CreateItem("SwordIron", 1, 3));
// Frames run before anything is read, because the hotbar and the grid create and fill their
// elements only while they update.
Engine.RunFrames(5);

InventoryGui.instance.Show(null);
Engine.RunFrames(5);

HotkeyBar hotbar = Hud.instance.GetComponentInChildren<HotkeyBar>();
System.Console.WriteLine("Hotbar: " + string.Join(" | ", hotbar.m_elements.Select(e => e.m_amount.enabled ? e.m_amount.text : "")));
foreach (InventoryElement element in InventoryGui.instance.m_playerGrid.m_elements.Where(e => e.m_amount.enabled))
    System.Console.WriteLine($"Grid {element.Position}: {element.m_amount.text}");

InventoryElement sword = InventoryGui.instance.m_playerGrid.m_elements
    .First(e => inventory.GetItemAt(e.Position.x, e.Position.y)?.m_dropPrefab.name == "SwordIron");
sword.m_tooltip.OnHoverStart(sword.gameObject);
Engine.RunFrames(40);
System.Console.WriteLine("Tooltip: " + UITooltip.m_tooltip.transform.Find("Bkg/Topic").GetComponent<TMP_Text>().text);
System.Console.WriteLine(UITooltip.m_tooltip.transform.Find("Bkg/Text").GetComponent<TMP_Text>().text);

WorldSetup.EndWorld();
