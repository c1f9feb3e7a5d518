/*
 * Moves the piece-health bar onto the ship controls and fills it with the controlled ship's health
 * while the local player steers a ship, and hides the full- and half-sail indicators when that
 * option is off. Init records the bar's starting local position and resets the cache. The
 * crosshair postfix then runs on each HUD update and either refreshes the bar through ShowShipHP
 * or drops the cache. The cache pairs the last ship with its WearNTear, so the component lookup is
 * skipped while the same ship stays under control.
 */
using HarmonyLib;
using UnityEngine;
using Zen.Lib;

namespace SyleMex.Section;

[HarmonyPatch]
internal static class ShipHud
{
	#region Ship HP Bar
	
	private static Vector3 _hpBarPosDefault;
	private static Vector3 _hpBarPosShip;
	
	internal static void Init()
	{
		// Must be read before the bar is ever reparented, because leaving the ship restores this
		// position.
		_hpBarPosDefault = Hud.instance.m_pieceHealthRoot.transform.localPosition;
		_hpBarPosShip = new Vector3(-50f, 20f);
		
		ClearCache();
	}
	
	private static (Ship Ship, WearNTear WearNTear) Cache;

	/// <summary>
	/// Returns false so each failure path in TryUpdateShipHP can reset the cache and report failure
	/// in one statement.
	/// </summary>
	private static bool ClearCache()
	{
		Cache = default;
		return false;
	}

	[HarmonyPostfix]
	[HarmonyPatch(typeof(Hud), nameof(Hud.UpdateShipHud))]
	private static void Hud_UpdateShipHud(Hud __instance)
	{
		if (Configs.ShowShipSailIndicator.Value)
		{
			return;
		}
		
		if (!__instance.m_shipHudRoot.activeSelf)
		{
			return;
		}
		
		__instance.m_fullSail.SetActive(false);
		__instance.m_halfSail.SetActive(false);
	}

	[HarmonyPostfix]
	[HarmonyPatch(typeof(Hud), nameof(Hud.UpdateCrosshair))]
	private static void Hud_UpdateCrosshair(Player player, Hud __instance)
	{
		if (Configs.ShowShipHP.Value)
		{
			ShowShipHP();
		}
		else
		{
			ClearCache();
		}
	}

	private static void ShowShipHP()
	{
		bool TryUpdateShipHP()
		{
			Player player = Player.m_localPlayer;

			if (!player.IsReady())
			{
				return ClearCache();
			}
			
			if (!player.IsAttachedToShip())
			{
				return ClearCache();
			}

			Ship ship = player.GetControlledShip();
			if (!ship)
			{
				return ClearCache();
			}

			// Reuses the cached WearNTear only when the controlled ship is the same object;
			// otherwise it is looked up again with TryGetComponent.
			WearNTear wearNTear = Cache.Ship == ship ? Cache.WearNTear : null;
			if (!wearNTear && !ship.TryGetComponent(out wearNTear))
			{
				return ClearCache();
			}

			Cache = (ship, wearNTear);
			Hud.instance.m_pieceHealthRoot.gameObject.SetActive(true);
			Hud.instance.m_pieceHealthBar.SetValue(wearNTear.GetHealthPercentage());

			return true;
		}

		Transform hpBarTransform = Hud.instance.m_pieceHealthRoot.transform;
		Transform shipTransform = Hud.instance.m_shipControlsRoot.transform;
		Transform defaultTransform = Hud.instance.m_crosshair.transform.parent;

		// On success the bar goes under the ship controls; on any failure it goes back under the
		// crosshair's parent.
		Transform targetTransform = TryUpdateShipHP() ? shipTransform : defaultTransform;

		// Reparenting and repositioning happen only when the target changes, not on every frame.
		if (hpBarTransform.parent == targetTransform)
		{
			return;
		}

		// With worldPositionStays false the local values are kept, so the next line sets either
		// the ship offset (-50, 20) or the recorded default.
		hpBarTransform.SetParent(targetTransform, worldPositionStays: false);
		hpBarTransform.localPosition = hpBarTransform.parent == shipTransform ? _hpBarPosShip : _hpBarPosDefault;
	}
	#endregion
}
