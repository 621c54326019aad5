// Plays the loader's and the game's part: loads the mod, turns on the preferences named on the
// command line, then throws a paintball, draws the inventory and lets two field skills sit.
using System;
using Bifrost.Cooked;
using MelonLoader;
using Mimic;
using UnityEngine;

MelonHandler.LoadMod("MarkerMod");
foreach (string name in args) MelonPreferences.GetEntry<bool>("MarkerMod", name).Value = true;
var paintballs = MelonPreferences.GetEntry<bool>("MarkerMod", "infinitePaintballs");
var game = Hub.Main = new GameMainBase();
var ball = new EquipmentItemElement { ItemMasterID = 2030, RemainDurability = 10 };
game.Avatar.Items.Add(ball);
paintballs.Value = !paintballs.Value;
paintballs.Value = !paintballs.Value;
Console.WriteLine("Switched infinitePaintballs twice with the inventory closed.");
new InventoryController().OnUseSkill(ball, true);
Console.WriteLine($"Threw a paintball: {ball.RemainDurability} of 10 durability left.");
var slot = new UIPrefab_Inventory.Slot();
game.inventoryui = new([slot]);
game.UpdateInventoryUI(game.Avatar);
Console.WriteLine($"The inventory shows {slot.stackCount.text} paintballs.");
paintballs.Value = !paintballs.Value;
Console.WriteLine($"infinitePaintballs now {paintballs.Value}: it shows {slot.stackCount.text}.");

Time.Milliseconds = 60_000;
var puddle = new FieldSkillObject { MasterID = 20300, Member = { Index = 1, Duration = 5000 } };
var other = new FieldSkillObject { MasterID = 1, Member = { Index = 1, Duration = 5000 } };
Time.Milliseconds += 60_000;
puddle.Update();
other.Update();
Console.WriteLine($"A minute on, a 5 s paint puddle {(puddle.Expired ? "has dried" : "stays")}, " +
    $"another 5 s field skill {(other.Expired ? "is gone" : "stays")}.");
