using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ItemData = ItemDrop.ItemData;

namespace SyleMex.Tests;

/// <summary>Enable Ammo Count, Chat Force Case and Thin Scroll Bars, each on and off.</summary>
public class OptionTests
{
    /// <summary>Sets a "logout required" option, then ends the world and starts a new one.</summary>
    private static Player RestartWith(ConfigEntry<bool> option, bool value)
    {
        option.Value = value;
        WorldSetup.EndWorld();
        Player player = WorldSetup.StartWorld();
        Engine.RunFrames();
        return player;
    }

    private static Transform AmmoCount() => Hud.instance.GetComponentInChildren<HotkeyBar>().transform.Find("SyleMex_AmmoCount");

    [Fact]
    public void AmmoCountShowsTheAmmoOfTheRangedWeaponInHandAndHowManyTheInventoryHolds()
    {
        Player player = Host.StartWorld();
        Inventory inventory = player.GetInventory();
        ItemData fire = inventory.AddItem("ArrowFire", 20, 1, 0, 0, "");
        ItemData wood = inventory.AddItem("ArrowWood", 130, 1, 0, 0, "");
        ItemData bow = inventory.AddItem("Bow", 1, 1, 0, 0, "");
        Engine.RunFrames();
        Assert.False(AmmoCount().gameObject.activeSelf);

        // With the bow in hand: the first ammo of its type, counted over the whole inventory.
        player.EquipItem(bow);
        Engine.RunFrames();
        Transform ammo = AmmoCount();
        Assert.True(ammo.gameObject.activeSelf);
        Assert.Same(fire.GetIcon(), ammo.Find("icon").GetComponent<Image>().sprite);
        Assert.Equal("20", ammo.Find("amount").GetComponent<TMP_Text>().text);
        Assert.False(ammo.Find("binding").gameObject.activeSelf);

        // Equipped ammo of the bow's type comes first; its count sums every stack.
        player.EquipItem(wood);
        Engine.RunFrames();
        Assert.Same(wood.GetIcon(), ammo.Find("icon").GetComponent<Image>().sprite);
        Assert.Equal("130", ammo.Find("amount").GetComponent<TMP_Text>().text);

        // A weapon that is no bow or crossbow shows nothing, even one naming that ammo type; so does a bow with no ammo.
        ItemData staff = inventory.AddItem("StaffFireball", 1, 1, 0, 0, "");
        staff.m_shared.m_ammoType = bow.m_shared.m_ammoType;
        player.EquipItem(staff);
        Engine.RunFrames();
        Assert.False(ammo.gameObject.activeSelf);
        player.EquipItem(bow);
        inventory.RemoveItem(fire);
        inventory.RemoveItem("$item_arrowwood", 130);
        Engine.RunFrames();
        Assert.False(ammo.gameObject.activeSelf);

        // Off when the world starts: no ammo count on the hotbar, with a bow and arrows.
        player = RestartWith(Configs.EnableAmmoCount, false);
        player.GetInventory().AddItem("ArrowWood", 10, 1, 0, 0, "");
        player.EquipItem(player.GetInventory().AddItem("Bow", 1, 1, 0, 0, ""));
        Engine.RunFrames();
        Assert.Null(AmmoCount());
    }

    [Fact]
    public void ChatForceCaseChangesTheCaseOfShoutsAndWhispersOnlyWhenOn()
    {
        Host.StartWorld();
        Chat.instance.SendInput("/s Hello There");
        Chat.instance.SendInput("/w Hello There");
        Assert.Contains("yellow>Hello There<", Chat.instance.m_output.text);
        Assert.Contains("a0>Hello There<", Chat.instance.m_output.text);

        Configs.ChatForceCase.Value = true;
        Chat.instance.SendInput("/s Hello There");
        Chat.instance.SendInput("/w Hello There");
        Chat.instance.SendInput("Hello There");
        Assert.Contains("yellow>HELLO THERE<", Chat.instance.m_output.text);
        Assert.Contains("a0>hello there<", Chat.instance.m_output.text);
        Assert.Contains("white>Hello There<", Chat.instance.m_output.text);
    }

    [Fact]
    public void ThinScrollBarsMakesTheBuildMenuAndContainerScrollBarsThinAndSubtleWhenOn()
    {
        static Scrollbar[] Bars() => new[]
        {
            Hud.instance.m_pieceListRoot.GetComponentInParent<ScrollRect>(true).verticalScrollbar,
            InventoryGui.instance.m_containerGrid.m_scrollbar,
        };

        Host.StartWorld();
        RestartWith(Configs.ThinScrollBars, false);
        Scrollbar[] plain = Bars();
        float[] widths = { plain[0].GetComponent<RectTransform>().rect.width, plain[1].GetComponent<RectTransform>().rect.width };
        Assert.All(plain, bar => Assert.Equal(Color.white, bar.handleRect.GetComponent<Image>().color));

        RestartWith(Configs.ThinScrollBars, true);
        Scrollbar[] thin = Bars();
        for (int i = 0; i < thin.Length; i++)
        {
            Assert.True(thin[i].GetComponent<RectTransform>().rect.width < widths[i]);
            Assert.True(thin[i].GetComponent<Image>().color.a < 1f);
            Assert.True(thin[i].handleRect.GetComponent<Image>().color.a < 1f);
        }
    }
}
