/*
 * Tunes the game camera: LOD bias, lens dirt on the bloom profile, and a first-person mode that
 * works by rewriting the camera's zoom distance limits. SetFirstPersonMode captures the camera's
 * own limits once and restores them when the mode is Disabled. The GameCamera.Awake postfix
 * applies the configured mode. One transpiler lifts a distance threshold in Player.FixedUpdate
 * while the camera is zoomed to zero. Another guards a division in ApplyCameraTilt whose divisor
 * can become zero once the boat limit is 0. A nested patch moves the ship controls HUD when the
 * camera is close.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection.Emit;
using Zen;
using SyleMex.Lib;
using HarmonyLib;
using UnityEngine;
using UnityEngine.PostProcessing;

namespace SyleMex.Section;

/// <summary>Prettify and improve camera handling.</summary>
[HarmonyPatch]
internal static class CameraRules
{
    /// <summary>
    /// Set once the three defaults below hold the camera's original zoom limits; it is never
    /// cleared, so later calls keep reusing the first captured values.
    /// </summary>
    private static bool _isZoomDefaultSaved;
    private static float _minCameraDistanceDefault;
    private static float _maxCameraDistanceDefault;
    private static float _maxCameraDistanceShipDefault;

    public static void SetLodBias(float bias)
    {
        // Zero or negative values are ignored without logging.
        if (bias <= 0f) return;

        Logging<Plugin>.Message($"Set LOD bias: {bias}");
        QualitySettings.lodBias = bias;
    }

    public static void RemoveDirt()
    {
        // The option, a live camera and a PostProcessingBehaviour on it are all required; without
        // any of them the call does nothing.
        if (!Configs.CameraRemoveLensDirt.Value) return;

        GameCamera cam = GameCamera.instance;
        if (!cam) return;

        PostProcessingBehaviour pp = cam.gameObject.GetComponent<PostProcessingBehaviour>();
        if (!pp) return;

        // Update anytime, even during gameplay.
        pp.profile.bloom.m_Settings.lensDirt.intensity = 0f;
    }

    public static void SetFirstPersonMode(FirstPersonMode mode)
    {
        const float relativeDis = 0.1f;
        const float camLowMinDis = 0.02f;
        const float camLowMaxDis = 0.08f;

        GameCamera camera = GameCamera.instance;
        if (!camera) return;

        // The defaults must be read before the switch below writes zeros into these fields;
        // without the flag a later call could capture 0 as the default and Disabled could not
        // restore the original limits.
        if (!_isZoomDefaultSaved)
        {
            _minCameraDistanceDefault = GameCamera.instance.m_minDistance;
            _maxCameraDistanceDefault = GameCamera.instance.m_maxDistance;
            _maxCameraDistanceShipDefault = GameCamera.instance.m_maxDistanceBoat;
            _isZoomDefaultSaved = true;
        }

        // The forward offset and near-clip range are set for every mode except Disabled; the
        // Disabled branch restores only the distance limits.
        if (mode != FirstPersonMode.Disabled)
        {
            camera.m_fpsOffset.z = relativeDis;
            camera.m_nearClipPlaneMin = camLowMinDis;
            camera.m_nearClipPlaneMax = camLowMaxDis;
        }

        switch (mode)
        {
            case FirstPersonMode.Disabled:
                camera.m_minDistance = _minCameraDistanceDefault;
                camera.m_maxDistance = _maxCameraDistanceDefault;
                camera.m_maxDistanceBoat = _maxCameraDistanceShipDefault;
                break;

            // Minimum 0 lets the player scroll in to first person while keeping the normal maximum
            // on foot and on boats.
            case FirstPersonMode.ZoomToEnable:
                camera.m_minDistance = 0;
                camera.m_maxDistance = _maxCameraDistanceDefault;
                camera.m_maxDistanceBoat = _maxCameraDistanceShipDefault;
                break;

            case FirstPersonMode.AlwaysExceptShips:
                camera.m_minDistance = 0;
                camera.m_maxDistance = 0;
                camera.m_maxDistanceBoat = _maxCameraDistanceShipDefault;
                break;

            case FirstPersonMode.Always:
                camera.m_minDistance = 0;
                camera.m_maxDistance = 0;
                camera.m_maxDistanceBoat = 0;
                break;

            default:
                throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
        }
    }

    // Puts camera closer to stop scrolling if scroll in first person mode for NEGATIVE distance.
    [HarmonyTranspiler]
    [HarmonyPatch(typeof(Player), nameof(Player.FixedUpdate))]
    private static IEnumerable<CodeInstruction> Player_FixedUpdate(IEnumerable<CodeInstruction> codes)
    {
        float GetMaxDistance(float original) =>
            Configs.CameraFirstPerson.Value != FirstPersonMode.Disabled && GameCamera.instance.m_distance <= 0f
                ? float.MaxValue
                : original;

        CodeMatch[] highlight = new CodeMatch[3]
        {
            new (OpCodes.Call, AccessTools.DeclaredMethod(typeof(Vector3), nameof(Vector3.Distance))),
            new (OpCodes.Ldc_R4),
            new (OpCodes.Bge_Un),
        };

        // MatchEndForward leaves the cursor on Bge_Un and Insert places the call before it, so the
        // call consumes the constant pushed by Ldc_R4. The branch compares the Vector3.Distance
        // result against the returned value, and with float.MaxValue it is not taken for any
        // smaller distance. A missing pattern throws.
        return new CodeMatcher(codes)
            .MatchEndForward(highlight)
            .ThrowIfInvalid("Unable to match IL sequence")
            .Insert(new CodeInstruction(OpCodes.Call,
                ((Func<float, float>) GetMaxDistance).Method)
            )
            .InstructionEnumeration();
    }

    /// <summary>
    /// Substitutes 1 for a zero divisor; any other value passes through, e.g. 0 becomes 1 and 7.5
    /// stays 7.5.
    /// </summary>
    private static float ProtectDivZero(float value) => value == 0 ? 1f : value;

    // We change m_maxDistanceBoat, so on the same frame it can become 0f, if in first person and on ship.
    // MovementSpeedDampingVerticalOverride = 1f - MathF.Pow(1f - __instance.m_verticalSpeedDampingShip, 2f)
    // This one isn't obvious to patch since it is done with multiple steps, and its parameters change as well.
    [HarmonyPatch(typeof(GameCamera), nameof(GameCamera.ApplyCameraTilt))]
    [HarmonyTranspiler]
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Transpiler")]
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Transpiler")]
    private static IEnumerable<CodeInstruction> GameCamera_ApplyCameraTilt(IEnumerable<CodeInstruction> codes)
    {
        CodeMatch[] highlight = new CodeMatch[6]
        {
            new (OpCodes.Ldarg_0),
            new (OpCodes.Ldfld, AccessTools.DeclaredField(typeof(GameCamera), nameof(GameCamera.m_maxDistanceBoat))),
            new (OpCodes.Ldarg_0),
            new (OpCodes.Ldfld, AccessTools.DeclaredField(typeof(GameCamera), nameof(GameCamera.m_minDistance))),
            new (OpCodes.Sub),
            new (OpCodes.Div),
        };

        // The call is inserted before the matched Div, so it acts on m_maxDistanceBoat minus
        // m_minDistance; when both are 0 the divisor becomes 1 instead of 0.
        return new CodeMatcher(codes)
            .MatchEndForward(highlight)
            .ThrowIfInvalid("Unable to match IL sequence")
            .Insert(new CodeInstruction(OpCodes.Call, 
                ((Func<float, float>) ProtectDivZero).Method)
            )
            .InstructionEnumeration();
    }

    /// <summary>
    /// If GameCamera.instance is not set when this runs, SetFirstPersonMode returns without saving
    /// defaults.
    /// </summary>
    [HarmonyPostfix]
    [HarmonyPatch(typeof(GameCamera), nameof(GameCamera.Awake))]
    private static void GameCamera_Awake(GameCamera __instance)
    {
        SetFirstPersonMode(Configs.CameraFirstPerson.Value);
    }

    [HarmonyPatch]
    private static class ShipFirstPersonCamera
    {
        /// <summary>
        /// True only while the ship controls are in the moved layout, so RestoreOriginal writes the
        /// saved values back once and never before they were captured.
        /// </summary>
        private static bool _isModified;
        private static bool _isOriginalSaved;
        private static Vector2 _origAnchorMin;
        private static Vector2 _origAnchorMax;
        private static Vector2 _origPivot;
        private static Vector2 _origPosition;

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Hud), nameof(Hud.UpdateShipHud))]
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Harmony")]
        private static void Hud_UpdateShipHud(Hud __instance)
        {
            var shipControls = (RectTransform)__instance.m_shipControlsRoot.transform;

            // Compared with the camera distance below: NearCamera uses 2.5, so distance 2 moves
            // the controls and 3 restores them. Never uses float.MinValue, which every distance
            // exceeds, and Always uses float.MaxValue, which none does.
            float repositionDistance = Configs.CameraZoomRepositionShipControls.Value switch
            {
                RepositionShipControls.Never => float.MinValue,
                RepositionShipControls.FirstPerson => 0f,
                RepositionShipControls.NearCamera => 2.5f,
                RepositionShipControls.Always => float.MaxValue,
                _ => throw new ArgumentOutOfRangeException(nameof(Configs.CameraZoomRepositionShipControls))
            };

            if (!__instance.m_shipHudRoot.activeSelf || GameCamera.instance.m_distance > repositionDistance)
            {
                RestoreOriginal(shipControls);
                return;
            }

            // Captured only on the first move, so later moves never overwrite the original layout
            // with the moved one.
            if (!_isOriginalSaved)
            {
                _origAnchorMin = shipControls.anchorMin;
                _origAnchorMax = shipControls.anchorMax;
                _origPivot = shipControls.pivot;
                _origPosition = shipControls.anchoredPosition;
                _isOriginalSaved = true;
            }

            shipControls.anchorMax = new Vector2(1f, 0f);
            shipControls.anchorMin = new Vector2(1f, 0f);
            shipControls.pivot = new Vector2(1f, 0f);
            shipControls.anchoredPosition = new Vector2(-100f, 30f);
            _isModified = true;
        }

        private static void RestoreOriginal(RectTransform rt)
        {
            if (!_isModified) return;

            rt.anchorMax = _origAnchorMax;
            rt.anchorMin = _origAnchorMin;
            rt.pivot = _origPivot;
            rt.anchoredPosition = _origPosition;
            _isModified = false;
        }
    }
}
