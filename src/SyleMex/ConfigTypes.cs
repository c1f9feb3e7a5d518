using System;

namespace SyleMex
{
    /// <summary>When the camera may zoom into first person.</summary>
    public enum FirstPersonMode
    {
        Disabled,
        ZoomToEnable,
        AlwaysExceptShips,
        Always
    }

    /// <summary>At which camera distance the ship controls move to the screen edge.</summary>
    public enum RepositionShipControls
    {
        Never,
        FirstPerson,
        NearCamera,
        Always
    }

    [Flags]
    public enum BiomeNoticeType
    {
        PlayerSpawn = 1,
        Teleport = 2,
        Discovery = 4
    }

    public enum TooltipStyle
    {
        Abstract,
        Iconic,
        Detailed
    }

    public enum UncraftableSymbolPosition
    {
        None,
        TopLeft,
        Center
    }
}

// Imported by CameraRules.cs; holds no types in this version.
namespace SyleMex.Lib
{
}
