/*
 * Shows or hides right-panel children that other mods add, matched by node name, and does nothing
 * unless at least one listed plugin is loaded.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Bootstrap;
using UnityEngine;

namespace SyleMex.Compatibility
{
    internal static class OtherModUI
    {
        private static readonly Dictionary<string, string> OtherModNodes = new()
        {
            {"RecipeExpansionScrollView", "Azumatt.ItemCompare"},
        };

        public static void Show(Transform rightPanel, bool show)
        {
            // If the other mod is not installed, then bail
            if (!OtherModNodes.Values.Any(pluginID => Chainloader.PluginInfos.ContainsKey(pluginID)))
                return;
            // Only direct children of rightPanel are checked, by exact name.
            foreach (Transform child in rightPanel)
            {
                if (OtherModNodes.ContainsKey(child.name))
                {
                    child.gameObject.SetActive(show);
                }
            }
        }
    }
}
