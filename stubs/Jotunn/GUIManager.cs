// Stand-in for Jotunn (a modding helper library): the sprite lookup the mod calls; sprites are blank.
using System.Collections.Generic;
using UnityEngine;

namespace Jotunn.Managers;

public class GUIManager
{
    public static GUIManager Instance { get; } = new();

    readonly Dictionary<string, Sprite> _sprites = new();

    // A blank sprite carrying the asked name, one per name (made again if it was destroyed).
    public Sprite GetSprite(string spriteName)
    {
        if (_sprites.TryGetValue(spriteName, out var sprite) && sprite) return sprite;
        sprite = Sprite.Create(new Texture2D(1, 1) { name = spriteName }, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
        sprite.name = spriteName;
        return _sprites[spriteName] = sprite;
    }
}
