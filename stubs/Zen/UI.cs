// Replacement for the Zen helper library, written from the mod's calls: UI helpers (meters, outlines, shared materials).
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Zen.Lib;

public static class UI
{
    // A row of `length` symbols: value/max of them full, the rest empty, e.g. 2 of 3 gives "●●○".
    public static string CreateMeter(string full, string empty, UIColor fullColor, UIColor emptyColor, float value, float max, int length)
    {
        int filled = max > 0 ? Math.Clamp((int)Math.Round(value / max * length), 0, length) : 0;
        return $"<color={fullColor}>{string.Concat(Enumerable.Repeat(full, filled))}</color>" +
               $"<color={emptyColor}>{string.Concat(Enumerable.Repeat(empty, length - filled))}</color>";
    }

    public static void AddOutline(this GameObject gameObject, float distance, UIColor color)
    {
        var outline = gameObject.GetOrAddComponent<Outline>();
        outline.effectColor = color;
        outline.effectDistance = new Vector2(distance, -distance);
    }

    public static class Materials
    {
        // The game's lit panel material, looked up by name among loaded materials; null when absent.
        public static Material LitPanel => Resources.FindObjectsOfTypeAll<Material>().FirstOrDefault(m => m.name == "litpanel");
    }
}
