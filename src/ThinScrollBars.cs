/*
 * When the option is on at world start, narrows the vertical scroll bars of the build piece list
 * and the container grid to 6 units, clears their track, and tints their handle a faint white.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Zen;

namespace SyleMex.Section;

[HarmonyPatch]
internal static class ThinScrollBars
{
    private const float Width = 6f;
    private static readonly Color TrackColor = Color.clear;
    private static readonly Color HandleColor = new(1f, 1f, 1f, 0.25f);

    /// <summary>
    /// The option is read when a world starts. Only the look changes: the bars stay where they
    /// are and scroll as before.
    /// </summary>
    [HarmonyPostfix]
    [HarmonyPatch(typeof(Game), nameof(Game.Start))]
    private static void Game_Start()
    {
        if (!Configs.ThinScrollBars.Value)
        {
            return;
        }

        Logging<Plugin>.Info("Thin the scroll bars of the build menu and the container");
        // Passing true lets GetComponentInParent also find the ScrollRect on an inactive object.
        MakeThin(Hud.instance.m_pieceListRoot.GetComponentInParent<ScrollRect>(true).verticalScrollbar);
        MakeThin(InventoryGui.instance.m_containerGrid.m_scrollbar);
    }

    private static void MakeThin(Scrollbar scrollbar)
    {
        ((RectTransform)scrollbar.transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Width);
        if (scrollbar.TryGetComponent(out Image track))
        {
            track.color = TrackColor;
        }

        // handleRect is tested first because a scrollbar can have no handle assigned; Unity's bool
        // check also treats a destroyed one as missing.
        if (scrollbar.handleRect && scrollbar.handleRect.TryGetComponent(out Image handle))
        {
            handle.color = HandleColor;
        }
    }
}
