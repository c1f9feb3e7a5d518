// Replacement for the Zen helper library, written from the mod's calls: prefab lookup by name and sprites from embedded resources.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;

namespace Zen.Lib;

public static class GlobalStatic
{
    static readonly Dictionary<string, GameObject> Prefabs = new();

    // A loaded object of that exact name (prefabs included), cached until it is destroyed; null when absent.
    public static GameObject GetPrefab(string name)
    {
        if (Prefabs.TryGetValue(name, out var prefab) && prefab) return prefab;
        prefab = Resources.FindObjectsOfTypeAll<GameObject>().FirstOrDefault(g => g.name == name);
        if (prefab) Prefabs[name] = prefab;
        return prefab;
    }
}

public static class AssetIO
{
    static readonly Dictionary<(Assembly, string), Sprite> Sprites = new();

    // The plugin assembly's embedded resource whose name ends with fileName, as a sprite of that name; null when absent.
    public static Sprite LoadSpriteFromResource(BaseUnityPlugin plugin, string fileName)
    {
        Assembly assembly = plugin.GetType().Assembly;
        if (Sprites.TryGetValue((assembly, fileName), out var sprite) && sprite) return sprite;

        string resource = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(fileName));
        if (resource == null) return null;

        using var stream = assembly.GetManifestResourceStream(resource)!;
        using var bytes = new MemoryStream();
        stream.CopyTo(bytes);
        var texture = new Texture2D(2, 2) { name = fileName };
        texture.LoadImage(bytes.ToArray());
        sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        sprite.name = fileName;
        return Sprites[(assembly, fileName)] = sprite;
    }
}
