/*
 * Drives the patched stub game classes through the mod's preferences. The static constructor loads
 * the mod and applies its patches once. Each fact switches preferences with MelonPreferences,
 * calls the stub methods and asserts what the patches changed. Preferences are static and shared,
 * so every test turns them back off. Within a test, the order of switches decides when the
 * inventory is redrawn.
 */
using System.Linq;
using Bifrost.Cooked;
using HarmonyLib;
using MelonLoader;
using Mimic;
using UnityEngine;
using Xunit;

namespace MarkerMod.Tests;

// One class, so the mod loads once and no two tests switch preferences at once; each ends with them off.
public class ModTests
{
    static ModTests() => MelonHandler.LoadMod("MarkerMod");

    private static MelonPreferences_Entry<bool> Pref(string name) => MelonPreferences.GetEntry<bool>("MarkerMod", name);

    [Fact]
    public void LoadingAppliesPatchesAndCreatesPreferencesOff()
    {
        // This counts every method Harmony has patched in the process, so adding or removing a
        // patch target means changing the five.
        Assert.Equal(5, Harmony.GetAllPatchedMethods().Count());
        Assert.False(Pref("infinitePaintballs").Value || Pref("keepPuddles").Value);
    }

    [Fact]
    public void InfinitePaintballsKeepTheirDurability()
    {
        var controller = new InventoryController();
        var ball = new EquipmentItemElement { ItemMasterID = 2030, RemainDurability = 5 };
        var other = new EquipmentItemElement { RemainDurability = 5 };
        Pref("infinitePaintballs").Value = true;
        controller.OnUseSkill(ball, false);
        controller.OnUseSkill(ball, true);
        controller.OnUseSkill(other, true);
        // This calls the patch's private helper by name through reflection. Setting the ball to 9
        // shows that the helper still writes an explicit durability while the switch is on.
        AccessTools.Method("MarkerMod.Patches.PaintballDurabilityCallPatch:ApplyDurability").Invoke(null, [ball, 9]);
        // Both uses of the ball left it at 5 before the helper set 9. The other item, with no
        // paintball ID, still dropped from 5 to 4.
        Assert.Equal((9, 4), (ball.RemainDurability, other.RemainDurability));
        Pref("infinitePaintballs").Value = false;
        controller.OnUseSkill(ball, true);
        // With the switch off, a throw counts again: 9 − 1 = 8.
        Assert.Equal(8, ball.RemainDurability);
    }

    [Fact]
    public void InventoryShowsInfinityAndRedrawsOnSwitch()
    {
        var game = Hub.Main = new GameMainBase();
        var ball = new EquipmentItemElement { ItemMasterID = 2030, RemainDurability = 5 };
        game.Avatar.Items = [ball, new InventoryItem { RemainDurability = 3 }];
        UIPrefab_Inventory.Slot[] slots = [new(), new()];
        string[] Shown() => slots.Select(slot => slot.stackCount.text).ToArray();
        // inventoryui is still null here, so Refresh must return without drawing or throwing.
        Pref("infinitePaintballs").Value = true; // the inventory is not open yet
        game.inventoryui = new([.. slots]);
        // Switching back off triggers a redraw, which fills both slots with the real counts.
        Pref("infinitePaintballs").Value = false;
        Assert.Equal(["5", "3"], Shown());
        Pref("infinitePaintballs").Value = true;
        // Only the paintball's slot shows the infinity sign, while the other item keeps its count
        // of 3.
        Assert.Equal(["∞", "3"], Shown());
        // Index 1 is past the one item, and index 2 below is past the two slots. Both calls pass
        // only if the patched UpdateSlot skips such indices instead of throwing.
        game.inventoryui.UpdateSlot([ball], [1]); // beyond the items
        game.inventoryui.UpdateSlot([ball, ball, ball], [2]); // beyond the slots
        Pref("infinitePaintballs").Value = false;
    }

    [Fact]
    public void KeptPuddlesOutlastTheirDuration()
    {
        static FieldSkillObject Field(int masterId, int index, long duration) =>
            new() { MasterID = masterId, Member = { Index = index, Duration = duration } };
        Pref("keepPuddles").Value = true;
        Time.Milliseconds = 60_000; // they land a minute into play
        FieldSkillObject puddle = Field(20300, 1, 5000);
        // Each of these differs from the kept puddle in one respect: its ID, its member index, or
        // a zero duration. All three must still expire.
        FieldSkillObject[] others = [Field(1, 1, 5000), Field(20300, 2, 5000), Field(20300, 1, 0)];
        Time.Milliseconds += 60_000;
        puddle.Update();
        Assert.False(puddle.Expired);
        // Spawned at 60,000 ms with 5,000 ms to live, the kept puddle reports more than a year
        // left, even though the game clock passed 65,000 ms.
        Assert.True(puddle.GetInfo() > 365L * 24 * 60 * 60 * 1000);
        foreach (FieldSkillObject field in others)
        {
            field.Update();
            // For the 5 s fields, GetInfo gives 65,000 − 120,000 = −55,000. For the zero-length
            // one, it gives 60,000 − 120,000 = −60,000.
            Assert.True(field.Expired && field.GetInfo() < 0);
        }
        Pref("keepPuddles").Value = false;
        // With keepPuddles off, the same object expires on its next Update, since 120,000 ≥
        // 65,000.
        puddle.Update();
        Assert.True(puddle.Expired);
    }
}
