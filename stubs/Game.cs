// Stand-in for the game and the Unity and TextMeshPro types it uses: what the mod's patches name.
using System.Collections.Generic;
using System.Linq;
using Bifrost.Cooked;
using Mimic.Actors;
using TMPro;
using UnityEngine;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Time has no Milliseconds field. This stub's clock is a plain settable field, which
    /// the tests and the example move by hand.
    /// </summary>
    public static class Time { public static long Milliseconds; }
}

namespace TMPro
{
    /// <summary>
    /// TextMeshPro's TMP_Text is an abstract Unity component. This stub is a plain class holding
    /// only text, so slots can be built with new.
    /// </summary>
    public class TMP_Text { public string text = ""; }
}

namespace Bifrost.Cooked
{
    public class InventoryItem { public int ItemMasterID, RemainDurability; }

    public class EquipmentItemElement : InventoryItem
    {
        public void SetDurability(int durability) => RemainDurability = durability;
    }

    public class FieldSkillMemberInfo { public int Index; public long Duration; }
}

namespace Mimic.Actors
{
    public class ProtoActor { public List<InventoryItem> Items = new(); }
}

namespace Mimic
{
    public static class Hub { public static GameMainBase Main = null!; }

    public class GameMainBase
    {
        public UIPrefab_Inventory? inventoryui;
        public ProtoActor Avatar = new();

        public ProtoActor GetMyAvatar() => Avatar;

        public void UpdateInventoryUI(ProtoActor avatar) =>
            inventoryui!.UpdateSlot(avatar.Items, Enumerable.Range(0, avatar.Items.Count).ToList());
    }

    public class UIPrefab_Inventory(List<UIPrefab_Inventory.Slot> slots)
    {
        public class Slot { public TMP_Text stackCount = new(); }

        private List<Slot> inventorySlots = slots;

        public void UpdateSlot(List<InventoryItem> inventoryItems, List<int> visibleSlotIndices)
        {
            foreach (int i in visibleSlotIndices)
                if (i < inventoryItems.Count && i < inventorySlots.Count)
                    inventorySlots[i].stackCount.text = inventoryItems[i].RemainDurability.ToString();
        }
    }

    public class InventoryController
    {
        public void OnUseSkill(EquipmentItemElement item, bool thrown)
        {
            if (thrown) OnUseSkill_SpawnProjectile(item);
            else item.SetDurability(item.RemainDurability - 1);
        }

        private void OnUseSkill_SpawnProjectile(EquipmentItemElement item) =>
            item.SetDurability(item.RemainDurability - 1);
    }

    public class FieldSkillObject
    {
        public int MasterID;
        public FieldSkillMemberInfo Member = new();
        public long SpawnTime = Time.Milliseconds;
        public bool Expired;

        public void Update() => Expired |= Time.Milliseconds >= SpawnTime + Member.Duration;

        public long GetInfo() => SpawnTime + Member.Duration - Time.Milliseconds;
    }
}
