/*
 * Colors the background of each HUD food slot by the kind of food in that slot. When the game
 * starts, it collects one (background, border) image pair per slot. With the plugin identified by
 * the checked GUID loaded, the pairs come from the "FoodPanel" children of the HUD root; otherwise
 * they come from the parents of the stock food icons, with no border. After every Hud.UpdateFood,
 * each slot index is colored from the player's food at that index. Game.OnDestroy empties the
 * list, so stale UI references do not carry over into the next session.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;

using UnityEngine.UI;
using static Zen.Logging<SyleMex.Plugin>;

namespace SyleMex.Section;

[HarmonyPatch]
internal static class FoodPanel
{
  internal enum FoodType
  {
    Default,
    Health,
    Stamina,
    Eitr
  }

  ///<summary>Tuple(Background Image, Border Image)</summary>
  private static readonly List<(Image, Image)> FoodPanelUIs = new();

  private static readonly Color DefaultColor     = new Color(0.0f, 0.0f, 0.0f, 0.5f);
  private static readonly Color DefaultColorAuga = new(0.44f, 0.40f, 0.34f);
  private static readonly Color HealthColor      = new(1.00f, 0.50f, 0.50f, 0.40f);
  private static readonly Color HealthColorAuga  = new(0.6784f, 0.0863f, 0.0863f, 0.5f);
  private static readonly Color StaminaColor     = new(1.00f, 1.00f, 0.50f, 0.20f);
  private static readonly Color StaminaColorAuga = new(0.9176f, 0.6588f, 0.0000f, 0.5f);
  private static readonly Color EitrColor        = new(0.60f, 0.60f, 1.00f, 0.50f);
  private static readonly Color EitrColorAuga    = new(0.6118f, 0.3529f, 0.8118f, 0.5f);
  private static          bool  _isAugaLite;

  /// <summary>
  /// Eitr is tested first, then health, then stamina, and every comparison is strict. Health 20,
  /// stamina 60, eitr 0 gives Stamina, because 20 &lt; 30. Health 30, stamina 30, eitr 60 gives
  /// Default, because 30 is not less than 30.
  /// </summary>
  internal static FoodType GetFoodType(this ItemDrop.ItemData foodItem)
  {
    var shared = foodItem.m_shared;
    var amtHealth  = shared.m_food;
    var amtStamina = shared.m_foodStamina;
    var amtEitr    = shared.m_foodEitr;
    if (amtHealth < amtEitr / 2f && amtStamina < amtEitr / 2f)
      return FoodType.Eitr;
    if (amtStamina < amtHealth / 2f )
      return FoodType.Health;
    if (amtHealth < amtStamina / 2f )
      return FoodType.Stamina;
    return FoodType.Default;
  }

  private static void SetFoodPanelColor(List<Player.Food> foods, int index)
  {
    var panel = FoodPanelUIs[index];
    // Slots beyond the number of eaten foods, or every slot when the option is off, are reset to
    // the default color.
    if (!Configs.ColoredFoodBars.Value || index > foods.Count-1)
    {
      ApplyColor(panel, DefaultColor, DefaultColorAuga);
      return;
    }
    switch (foods[index].m_item.GetFoodType())
    {
      case FoodType.Default:
        ApplyColor(panel, DefaultColor, DefaultColorAuga);
        break;
      case FoodType.Health:
        ApplyColor(panel, HealthColor, HealthColorAuga);
        break;
      case FoodType.Stamina:
        ApplyColor(panel, StaminaColor, StaminaColorAuga);
        break;
      case FoodType.Eitr:
        ApplyColor(panel, EitrColor, EitrColorAuga);
        break;
      default:
        // Reached only if FoodType gains a member that this switch does not handle.
        throw new ArgumentOutOfRangeException();
    }
  }

  private static void ApplyColor((Image background, Image border) ui, Color background, Color border)
  {
    ui.background.color = background;
    // The border is recolored only in the plugin layout; the stock path stores a null border that
    // is never touched.
    if (_isAugaLite)
      ui.border.color = border;
  }

  [HarmonyPostfix]
  [HarmonyPatch(typeof(Game), "Start")]
  internal static void Game_Start()
  {
    _isAugaLite = Chainloader.PluginInfos.ContainsKey("RenvoTro.AugaLite");

    if (_isAugaLite)
    {
      Info("AugaLite detected");
      foreach (Transform t in Hud.instance.m_rootObject.transform)
      {
        if (!t.name.StartsWith("FoodPanel")) continue;
        Info($"Get reference to {t.name} background and border images");
        var background = t.Find("IconBG").GetComponent<Image>()!;
        var border     = t.Find("IconBG/Countdown").GetComponent<Image>()!; // Not actually a 'Countdown' Image
        FoodPanelUIs.Add((background, border));
      }
    }
    else
    {
      foreach (var foodIcon in Hud.instance.m_foodIcons)
      {
        Info($"Get reference to {foodIcon.name} parent image (background)");
        var background = foodIcon.transform.parent.GetComponent<Image>()!;
        // The null border is kept only to fill the tuple and is never used, because ApplyColor
        // checks _isAugaLite first.
        FoodPanelUIs.Add((background, null!));
      }
    }
  }


  [HarmonyPostfix]
  [HarmonyPatch(typeof(Hud), "UpdateFood")]
  private static void Hud_UpdateFood(Hud __instance, Player player)
  {
    // Skips work when no slots were collected at start.
    if (FoodPanelUIs.Count == 0) return;
    var foods = player.GetFoods();
    // Loops over UI slots rather than foods, so empty slots are also reset.
    for (var i = 0; i < FoodPanelUIs.Count; i++)
      SetFoodPanelColor(foods, i);
  }

  [HarmonyPostfix]
  [HarmonyPatch(typeof(Game), "OnDestroy")]
  private static void Game_OnDestroy()
  {
    Info($"FoodPanel: OnDestroy called, clearing references to UI elements");
    FoodPanelUIs.Clear();
  }
}
