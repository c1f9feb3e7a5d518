// Replacement for the Zen helper library, written from the mod's calls: named UI colours that print as rich-text colour codes.
using BepInEx.Configuration;
using UnityEngine;

namespace Zen.Lib;

// Partial: the colour names tied to the game's own palette are kept apart.
public partial class UIColor
{
    public Color Color { get; }

    public UIColor(Color color) => Color = color;
    public UIColor(string hex) => Color = TomlTypeConverter.FromHex(hex);

    public static implicit operator Color(UIColor c) => c?.Color ?? Color.clear;
    public static implicit operator UIColor(Color c) => new(c);

    // Rich-text form, e.g. #FF0000FF.
    public override string ToString() => "#" + TomlTypeConverter.ToHex(Color);

    public static readonly UIColor White = new("FFFFFF");
    public static readonly UIColor Gray = new("808080");
    public static readonly UIColor DarkGray = new("404040");
    public static readonly UIColor Red = new("FF0000");
    public static readonly UIColor BrightRed = new("FF3030");
    public static readonly UIColor LightRed = new("FF8080");
    public static readonly UIColor Orange = new("FFA500");
    public static readonly UIColor DarkOrange = new("C07000");
    public static readonly UIColor Yellow = new("FFFF00");
    public static readonly UIColor LightYellow = new("FFFFA0");
    public static readonly UIColor LightPurple = new("C8A0FF");
    public static readonly UIColor FrostBlue = new("A0D8FF");
    public static readonly UIColor ForestGreen = new("228B22");
}
