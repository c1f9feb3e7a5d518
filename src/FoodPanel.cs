/*
 * Tints the HUD food slots by which stat each eaten food mainly gives: health, stamina or eitr. A
 * postfix on Game.Start gathers the slot images once into FoodPanelUIs. Each Hud.UpdateFood
 * postfix then recolours every gathered slot from the player's current foods. Game.OnDestroy
 * empties the list, because Start only adds to it. With the AugaLite plugin present, both the
 * background and the border are tinted; otherwise only the background is.
 */
using BepInEx.Bootstrap;
using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zen;
using static Zen.Lib.PlayerExt;

namespace SyleMex.Section;

[HarmonyPatch]
internal static class FoodPanel
{
  internal enum FoodType
  {
    Default,
    Health,
    Stamina,
    Eitr,
  }

  private static readonly List<(Image Background, Image Border)> FoodPanelUIs = new();

  private static readonly Color DefaultColor = Color.black with { a = 0.5f };
  private static readonly Color DefaultColorAuga = new(0.44f, 0.4f, 0.34f, 1.0f);

  private static readonly Color HealthColor = new(1.0f, 0.5f, 0.5f, 0.4f);
  private static readonly Color HealthColorAuga = new(0.6784f, 0.0863f, 0.0863f, 0.5f);

  private static readonly Color StaminaColor = new(1.0f, 1.0f, 0.5f, 0.2f);
  private static readonly Color StaminaColorAuga = new(0.9176f, 0.6588f, 0.0f, 0.5f);

  private static readonly Color EitrColor = new(0.6f, 0.6f, 1.0f, 0.5f);
  private static readonly Color EitrColorAuga = new(0.6118f, 0.3529f, 0.8118f, 0.5f);

  private static bool _isAugaLite;

  internal static FoodType GetFoodType(this ItemDrop.ItemData foodItem)
  {
    var shared = foodItem.m_shared;
    var health = shared.m_food;
    var stamina = shared.m_foodStamina;
    var eitr = shared.m_foodEitr;
    // With simple majority the divisor is 1, so a stat only has to exceed the other; otherwise it
    // must be more than double it. Example with divisor 2: health 20 and stamina 60 fail the
    // health test (60 < 10 is false), but 20 < 30 gives Stamina.
    var divisor = Configs.ColoredFoodBySimpleMajority.Value ? 1f : 2f;

    // Eitr is tested first and wins only when it beats both health and stamina, so it takes
    // precedence over the other two.
    if (health < eitr / divisor && stamina < eitr / divisor)
      return FoodType.Eitr;
    if (stamina < health / divisor)
      return FoodType.Health;
    if (health < stamina / divisor)
      return FoodType.Stamina;
    return FoodType.Default;
  }

  private static void SetFoodPanelColor(List<Player.Food> foods, int index)
  {
    var ui = FoodPanelUIs[index];

    // Slots beyond the number of foods eaten, or every slot when colouring is off, go back to the
    // default colour.
    if (!Configs.ColoredFoodBars.Value || index > foods.Count - 1)
    {
      ApplyColor(ui, DefaultColor, DefaultColorAuga);
      return;
    }

    var food = foods[index];

    switch (food.m_item.GetFoodType())
    {
      case FoodType.Default:
        ApplyColor(ui, DefaultColor, DefaultColorAuga);
        break;
      case FoodType.Health:
        ApplyColor(ui, HealthColor, HealthColorAuga);
        break;
      case FoodType.Stamina:
        ApplyColor(ui, StaminaColor, StaminaColorAuga);
        break;
      case FoodType.Eitr:
        ApplyColor(ui, EitrColor, EitrColorAuga);
        break;
      default:
        throw new ArgumentOutOfRangeException("foodType");
    }
  }

  private static void ApplyColor((Image Background, Image Border) ui, Color background, Color border)
  {
    ui.Background.color = background;
    // Vanilla entries hold a null border, so the border is only written under AugaLite.
    if (_isAugaLite)
      ui.Border.color = border;
  }

  [HarmonyPostfix]
  [HarmonyPatch(typeof(Game), nameof(Game.Start))]
  internal static void Game_Start()
  {
    // AugaLite is found by its plugin key. Its panels are root HUD children whose names start with
    // FoodPanel, with the background at IconBG and the border at IconBG/Countdown.
    _isAugaLite = Chainloader.PluginInfos.ContainsKey("RenvoTro.AugaLite");
    if (_isAugaLite)
    {
      Logging<Plugin>.Info("AugaLite detected");
      foreach (Transform child in Hud.instance.m_rootObject.transform)
      {
        if (child.name.StartsWith("FoodPanel"))
        {
          Logging<Plugin>.Info($"Get reference to {child.name} background and border images");
          var background = child.Find("IconBG").GetComponent<Image>();
          var border = child.Find("IconBG/Countdown").GetComponent<Image>();
          FoodPanelUIs.Add((background, border));
        }
      }
      return;
    }

    // On the vanilla HUD, each food icon's parent carries the background image, and no border is
    // kept.
    foreach (var icon in Hud.instance.m_foodIcons)
    {
      Logging<Plugin>.Info($"Get reference to {icon.name} parent image (background)");
      var background = icon.transform.parent.GetComponent<Image>();
      FoodPanelUIs.Add((background, null));
    }
  }

  [HarmonyPostfix]
  [HarmonyPatch(typeof(Hud), nameof(Hud.UpdateFood))]
  private static void Hud_UpdateFood(Hud __instance, Player player)
  {
    // Nothing was gathered, so there is nothing to tint.
    if (FoodPanelUIs.Count == 0) return;

    var foods = player.GetFoods();
    for (var i = 0; i < FoodPanelUIs.Count; i++)
    {
      SetFoodPanelColor(foods, i);
    }
  }

  [HarmonyPostfix]
  [HarmonyPatch(typeof(Game), nameof(Game.OnDestroy))]
  private static void Game_OnDestroy()
  {
    Logging<Plugin>.Info("FoodPanel: OnDestroy called, clearing references to UI elements");
    FoodPanelUIs.Clear();
  }
}
