/*
 * Harmony patches, switched on by MarkerPreferences, that stop item master ID 2030 from losing
 * durability and stretch paint-puddle lifetimes. A postfix shows "∞" as that item's stack count in
 * visible inventory slots. One transpiler routes Duration reads in FieldSkillObject.Update and
 * GetInfo through ResolveDuration. Another routes SetDurability calls in two InventoryController
 * methods through ApplyDurability. Refresh redraws the local inventory, and each transpiler throws
 * if it finds nothing to rewrite.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using Bifrost.Cooked;
using HarmonyLib;
using Mimic;
using Mimic.Actors;
using MarkerMod.Config;
using MarkerMod.Managers;
using TMPro;
using UnityEngine;

namespace MarkerMod.Patches;

[HarmonyPatch(typeof(UIPrefab_Inventory), "UpdateSlot")]
internal static class InfinitePaintballDisplayPatch
{
    /// <summary>
    /// The field is read by reflection, and a missing field fails at type initialisation instead of
    /// at the first Refresh.
    /// </summary>
    private static readonly FieldInfo InventoryUi =
        AccessTools.Field(typeof(GameMainBase), "inventoryui")
        ?? throw new MissingFieldException(nameof(GameMainBase), "inventoryui");

    internal static void Refresh()
    {
        GameMainBase game = Hub.Main;
        ProtoActor? avatar = game?.GetMyAvatar();
        // Does nothing when there is no game, no avatar or no inventory UI yet, so it can be
        // called before the HUD exists.
        if (avatar != null && InventoryUi.GetValue(game) != null)
            game!.UpdateInventoryUI(avatar);
    }

    private static void Postfix(
        List<InventoryItem> inventoryItems,
        List<int> visibleSlotIndices,
        List<UIPrefab_Inventory.Slot> ___inventorySlots)
    {
        if (!MarkerPreferences.InfinitePaintballs || visibleSlotIndices == null) return;

        foreach (int slotIndex in visibleSlotIndices)
        {
            // Both lists are checked because an index valid in one may be out of range in the
            // other; such slots are skipped.
            if (slotIndex < 0 || slotIndex >= inventoryItems.Count || slotIndex >= ___inventorySlots.Count)
                continue;
            InventoryItem? item = inventoryItems[slotIndex];
            TMP_Text? countText = ___inventorySlots[slotIndex]?.stackCount;
            if (item?.ItemMasterID == 2030 && countText != null)
                countText.text = "∞";
        }
    }
}

[HarmonyPatch]
internal static class PaintFieldLifetimePatch
{
    private static IEnumerable<MethodBase> TargetMethods()
    {
        yield return AccessTools.DeclaredMethod(typeof(FieldSkillObject), nameof(FieldSkillObject.Update));
        yield return AccessTools.DeclaredMethod(typeof(FieldSkillObject), nameof(FieldSkillObject.GetInfo));
    }

    private static readonly FieldInfo Duration =
        AccessTools.Field(typeof(FieldSkillMemberInfo), nameof(FieldSkillMemberInfo.Duration));
    private static readonly MethodInfo Resolve =
        AccessTools.Method(typeof(PaintFieldLifetimePatch), nameof(ResolveDuration));

    /// <summary>
    /// Example: Index 1, a puddle master ID and Duration 5000 give Math.Max(5000,
    /// PermanentLifetimeMilliseconds). A Duration of zero or less is returned unchanged.
    /// </summary>
    internal static long ResolveDuration(FieldSkillMemberInfo member, FieldSkillObject field)
        => MarkerPreferences.KeepPuddles
           && member.Index == 1
           && PaintPersistenceManager.IsPaintPuddle(field.MasterID)
           && member.Duration > 0
            ? Math.Max(member.Duration, PaintPersistenceManager.PermanentLifetimeMilliseconds)
            : member.Duration;

    private static IEnumerable<CodeInstruction> Transpiler(
        IEnumerable<CodeInstruction> instructions,
        MethodBase __originalMethod)
    {
        int matches = 0;
        foreach (CodeInstruction instruction in instructions)
        {
            // Ldfld pops the member and pushes Duration, so pushing the field object first and
            // turning ldfld into a call leaves ResolveDuration(member, field) with the same net
            // stack effect. Labels and blocks move to the inserted instruction so branches still
            // land before both pushes.
            if (instruction.opcode == OpCodes.Ldfld && Equals(instruction.operand, Duration))
            {
                yield return new CodeInstruction(OpCodes.Ldarg_0)
                    .MoveLabelsFrom(instruction)
                    .MoveBlocksFrom(instruction);
                instruction.opcode = OpCodes.Call;
                instruction.operand = Resolve;
                matches++;
            }

            yield return instruction;
        }

        if (matches == 0)
        {
            throw new InvalidOperationException(
                $"Paint lifetime patch failed: {__originalMethod.DeclaringType?.Name}.{__originalMethod.Name} " +
                "has no field-duration reads.");
        }
    }
}

[HarmonyPatch]
internal static class PaintballDurabilityCallPatch
{
    private static IEnumerable<MethodBase> TargetMethods()
    {
        yield return AccessTools.DeclaredMethod(typeof(InventoryController), nameof(InventoryController.OnUseSkill));
        yield return AccessTools.DeclaredMethod(typeof(InventoryController), "OnUseSkill_SpawnProjectile");
    }

    private static readonly MethodInfo Setter =
        AccessTools.Method(typeof(EquipmentItemElement), nameof(EquipmentItemElement.SetDurability));
    private static readonly MethodInfo Apply =
        AccessTools.Method(typeof(PaintballDurabilityCallPatch), nameof(ApplyDurability));

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void ApplyDurability(EquipmentItemElement item, int durability)
    {
        // Only writes that lower durability are dropped. With RemainDurability 10, a write of 9 is
        // skipped, but writes of 10 or more still apply.
        if (MarkerPreferences.InfinitePaintballs
            && item.ItemMasterID == 2030
            && durability < item.RemainDurability)
            return;
        item.SetDurability(durability);
    }

    private static IEnumerable<CodeInstruction> Transpiler(
        IEnumerable<CodeInstruction> instructions,
        MethodBase __originalMethod)
    {
        int matches = 0;
        foreach (CodeInstruction instruction in instructions)
        {
            if (instruction.Calls(Setter))
            {
                // The instance call's stack of item and durability matches the static
                // ApplyDurability parameters, so only the opcode and target need changing.
                instruction.opcode = OpCodes.Call;
                instruction.operand = Apply;
                matches++;
            }
            yield return instruction;
        }

        if (matches == 0)
        {
            throw new InvalidOperationException(
                $"Paintball durability patch failed: {__originalMethod.Name} has no durability writes.");
        }
    }
}
