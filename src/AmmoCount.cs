using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zen;
using ItemData = ItemDrop.ItemData;

namespace SyleMex.Section;

[HarmonyPatch]
internal static class AmmoCount
{
    private static GameObject _root;
    private static Image _icon;
    private static TMP_Text _amount;

    /// <summary>
    /// The option is read when a world starts: on, one more hotbar element (a copy of the hotbar's
    /// own element with only its icon and amount) is added for the ammo.
    /// </summary>
    [HarmonyPostfix]
    [HarmonyPatch(typeof(Game), nameof(Game.Start))]
    private static void Game_Start()
    {
        if (!Configs.EnableAmmoCount.Value)
        {
            return;
        }

        HotkeyBar hotkeyBar = Hud.instance.GetComponentInChildren<HotkeyBar>();
        Logging<Plugin>.Info("Add the ammo count to the hotbar");
        _root = Object.Instantiate(hotkeyBar.m_elementPrefab, hotkeyBar.transform);
        _root.name = "SyleMex_AmmoCount";
        foreach (Transform child in _root.transform)
        {
            child.gameObject.SetActive(child.name is "icon" or "amount");
        }

        _icon = _root.transform.Find("icon").GetComponent<Image>();
        _amount = _root.transform.Find("amount").GetComponent<TMP_Text>();
        _root.SetActive(false);
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(HotkeyBar), nameof(HotkeyBar.UpdateIcons))]
    private static void HotkeyBar_UpdateIcons(HotkeyBar __instance, Player player)
    {
        if (!_root)
        {
            return;
        }

        ItemData weapon = player.GetCurrentWeapon();
        ItemData ammo = weapon?.m_shared.m_skillType is Skills.SkillType.Bows or Skills.SkillType.Crossbows
            ? GetAmmo(player, weapon.m_shared.m_ammoType)
            : null;

        _root.SetActive(ammo != null);
        if (ammo == null)
        {
            return;
        }

        // Placed right of the last hotbar element.
        ((RectTransform)_root.transform).anchoredPosition = new Vector2(__instance.m_elements.Count * __instance.m_elementSpace, 0f);
        _icon.sprite = ammo.GetIcon();
        _amount.text = player.GetInventory().CountItems(ammo.m_shared.m_name).ToString();
    }

    /// <summary>
    /// The inventory's equipped ammo of the weapon's ammo type, else the first ammo of that type.
    /// </summary>
    private static ItemData GetAmmo(Player player, string ammoType)
    {
        bool Fits(ItemData item) => item.IsItemType(ItemData.ItemType.Ammo) && item.m_shared.m_ammoType == ammoType;

        List<ItemData> items = player.GetInventory().GetAllItems();
        return items.Find(item => item.m_equipped && Fits(item)) ?? items.Find(Fits);
    }
}
