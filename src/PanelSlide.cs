/*
 * With NoSlideAnimation on, makes the inventory panel appear and disappear at once by jumping its
 * show or hide animation to the last frame, before the game's own Show or Hide runs. On hide it
 * also clears the container name and disables every element of the container grid.
 */
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;
using Zen.Lib;

namespace SyleMex.Section;

[HarmonyPatch]
internal static class PanelSlide
{
    [HarmonyPrefix]
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
    private static void InventoryGui_Show(InventoryGui __instance, Container container)
    {
        if (Configs.NoSlideAnimation.Value)
        {
            ToggleVisibleNoSlide(__instance, true, container);
        }
    }

    [HarmonyPrefix]
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Hide))]
    private static void InventoryGui_Hide(InventoryGui __instance)
    {
        if (!Configs.NoSlideAnimation.Value)
        {
            return;
        }

        ToggleVisibleNoSlide(__instance, false, null);
        __instance.m_containerName.text = string.Empty;
        DisableAllElements(__instance.ContainerGrid);
    }

    private static void ToggleVisibleNoSlide(this InventoryGui gui, bool isVisible, Container? container)
    {
        if (isVisible)
        {
            // Opening without a container hides the container panel.
            if (!container)
            {
                gui.m_container.gameObject.SetActive(false);
            }
        }
        else if (gui.m_currentContainer)
        {
            gui.m_container.gameObject.SetActive(true);
        }

        string animationName = isVisible ? "inventory_show" : "inventory_hide";
        // Layer 0 at normalized time 1, the end of the clip; the Update(0) below applies that pose
        // in the same frame.
        gui.m_animator.Play(animationName, 0, 1);

        // HACK: force to show from the start, before showing controller selection to avoid coarse positioning.
        gui.m_animator.Update(0);
    }

    private static void DisableAllElements(this InventoryGrid grid)
    {
        if (grid == null)
        {
            return;
        }

        foreach (InventoryElement element in grid.m_elements)
        {
            grid.DisableElement(element);
        }
    }
}
