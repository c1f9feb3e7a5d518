/*
 * When the slide animation option is off, prefixes on InventoryGui.Show and Hide jump the panel
 * animator to the end of its show or hide state before the original runs. As a result, the panel
 * appears or vanishes at once.
 */
using HarmonyLib;
using UnityEngine;
using Zen.Lib;
using SyleMex.Lib;

namespace SyleMex.Section;

[HarmonyPatch]
internal static class PanelSlide
{
    [HarmonyPrefix]
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
    private static void InventoryGui_Show(InventoryGui __instance, Container container)
    {
        if (Configs.EnableSlideAnimation.Value) return;
        __instance.ToggleVisibleNoSlide(true, container);
    }

    [HarmonyPrefix]
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Hide))]
    private static void InventoryGui_Hide(InventoryGui __instance)
    {
        if (Configs.EnableSlideAnimation.Value) return;
        __instance.ToggleVisibleNoSlide(false, null);
        // Vanilla clears it in Update(), but we don't Update(), so it could linger for some time (2s).
        __instance.m_containerName.text = string.Empty;
        // Empties the container grid's elements right away; a null grid is ignored.
        __instance.ContainerGrid.DisableAllElements();
    }

    /// <summary>Force show/hide panels without music track.</summary>
    [RequireNoForeignCallers]
    private static void ToggleVisibleNoSlide(this InventoryGui gui, bool isVisible, Container container)
    {
        if (isVisible)
        {
            if (!container)
                gui.m_container.gameObject.SetActive(false);
        }
        else if (gui.m_currentContainer)
            gui.m_container.gameObject.SetActive(true);

        // Normalized time 1 on layer 0 selects the last frame of the state, and Update(0f) applies
        // that pose at once instead of on the next frame.
        string state = isVisible ? "inventory_show" : "inventory_hide";
        gui.m_animator.Play(state, 0, 1f);
        // ReSharper disable once Unity.InvalidInputParameter
        gui.m_animator.Update(0f);
    }

    private static void DisableAllElements(this InventoryGrid grid)
    {
        if (grid == null) return;
        foreach (InventoryGrid.Element element in grid.m_elements)
            grid.DisableElement(element);
    }
}
