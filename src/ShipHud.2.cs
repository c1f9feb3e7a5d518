/*
 * Adjusts the HUD while sailing: the sail indicators can be hidden, and the ship's health can be
 * shown on the piece health bar. While the local player controls a ship, the bar is moved under
 * the ship controls box at a fixed offset and filled from the ship's WearNTear. Otherwise the bar
 * goes back under the crosshair's parent at the position recorded by Init, which must run first.
 * Cache keeps the last ship and its WearNTear so the component is not looked up again for the same
 * ship.
 */
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;
using Zen.Lib;

namespace SyleMex.Section;

[PublicAPI]
[HarmonyPatch]
internal static class ShipHud
{
  private static Vector3            _hpBarPosDefault;
  private static Vector3            _hpBarPosShip;
  private static (Ship Ship, WearNTear? WearNTear) Cache;

  internal static void Init()
  {
    _hpBarPosDefault = Hud.instance.m_pieceHealthRoot.transform.localPosition;
    _hpBarPosShip = new(-50f, 20f);
    ClearCache();
  }


  [PublicAPI]
  private static bool ClearCache()
  {
    Cache = default;
    // Returns false so callers can clear the cache and report failure in one statement.
    return false;
  }

  [HarmonyPostfix]
  [HarmonyPatch(typeof(Hud), nameof(Hud.UpdateShipHud))]
  private static void Hud_UpdateShipHud(Hud __instance)
  {
    // Leaves the sail indicators alone when the option is on.
    if (Configs.ShowShipSailIndicator.Value) return;
    if (!__instance.m_shipHudRoot.activeSelf) return;

    __instance.m_fullSail.SetActive(false);
    __instance.m_halfSail.SetActive(false);
  }

  [HarmonyPostfix]
  [HarmonyPatch(typeof(Hud), nameof(Hud.UpdateCrosshair))]
  private static void Hud_UpdateCrosshair(Player player, Hud __instance)
  {
    if (Configs.ShowShipHP.Value)
      ShowShipHP();
    else
      ClearCache();
  }

  private static void ShowShipHP()
  {
    bool TryUpdateShipHP()
    {
      var player = Player.m_localPlayer;

      if (!player.IsReady() || !player.IsAttachedToShip())
        return ClearCache();

      var ship = player.GetControlledShip();
      if (!ship) return ClearCache();

      // The cached component is reused only for the same ship; a different ship triggers a new
      // lookup.
      var wearNTear = Cache.Ship == ship ? Cache.WearNTear : null;
      if (!wearNTear && !ship.TryGetComponent(out wearNTear))
        return ClearCache();

      Cache = (ship, wearNTear);
      Hud.instance.m_pieceHealthRoot.gameObject.SetActive(true);
      Hud.instance.m_pieceHealthBar!.SetValue(wearNTear.GetHealthPercentage());
      return true;
    }

    var bar = Hud.instance.m_pieceHealthRoot.transform;

    var shipBox    = Hud.instance.m_shipControlsRoot.transform;
    var defaultBox = Hud.instance.m_crosshair.transform.parent;

    var optimalParent = TryUpdateShipHP() ? shipBox : defaultBox;

    // Reparents only when the target parent changes, so the bar is not moved every frame.
    if (bar.parent == optimalParent) return;
    bar.SetParent(optimalParent, false);
    // The local position is set after reparenting, because SetParent with false keeps the old
    // local position.
    bar.localPosition = bar.parent == shipBox ? _hpBarPosShip : _hpBarPosDefault;
  }
}
