// Stand-in for the game's world classes: game, camera, network, zones, biomes, map, console, input and text (not the real game).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public partial class Game : MonoBehaviour
{
    public static Game instance;
    public static int m_worldLevel;

    public PlayerProfile m_playerProfile = new();

    public void Awake() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() => m_playerProfile ??= new PlayerProfile();

    // The profile's first spawn is over once its player has lived a frame.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (Player.m_localPlayer) m_playerProfile.m_firstSpawn = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    // Makes the local player at spawnPoint (replacing one that exists), loads the profile's player data into it and runs its OnSpawned.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Player SpawnPlayer(Vector3 spawnPoint, bool spawnValkyrie = false)
    {
        if (Player.m_localPlayer) Destroy(Player.m_localPlayer.gameObject);
        Player player = WorldSetup.CreatePlayer();
        player.transform.position = spawnPoint;
        Player.m_localPlayer = player;
        m_playerProfile.LoadPlayerData(player);
        player.OnSpawned(spawnValkyrie);
        return player;
    }
}

public partial class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    public float m_distance = 4f;
    public float m_minDistance = 1f;
    public float m_maxDistance = 6f;
    public float m_maxDistanceBoat = 6f;
    public float m_zoomSens = 1f;
    public float m_shipCameraTilt = 0.2f;
    public Vector3 m_fpsOffset;
    public float m_nearClipPlaneMin = 0.2f;
    public float m_nearClipPlaneMax = 0.5f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() => instance = this;

    public void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    // Zooms with the mouse wheel within the limits, then looks along the player's look direction from behind its head.
    public void LateUpdate()
    {
        Player player = Player.m_localPlayer;
        if (!player) return;
        float max = player.IsAttachedToShip() ? m_maxDistanceBoat : m_maxDistance;
        m_distance = Mathf.Clamp(m_distance - Input.mouseScrollDelta.y * m_zoomSens, m_minDistance, max);
        Vector3 dir = player.m_lookDir;
        ApplyCameraTilt(player, ref dir);
        Vector3 eye = player.GetHeadPoint() + (m_distance <= 0f ? m_fpsOffset : Vector3.zero);
        transform.position = eye - dir * m_distance;
        transform.forward = dir;
    }

    // On a ship the view tilts down as the camera zooms out: by m_shipCameraTilt at the boat's max distance.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyCameraTilt(Player player, ref Vector3 dir)
    {
        if (!player.IsAttachedToShip()) return;
        float zoom = (m_distance - m_minDistance) / (m_maxDistanceBoat - m_minDistance);
        dir.y -= m_shipCameraTilt * zoom;
    }
}

public partial class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public bool m_dedicated;

    public void Awake() => instance = this;
    public bool IsDedicated() => m_dedicated;
}

public enum GlobalKeys { NoBuildCost, NoCraftCost, TeleportAll }

public partial class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    public HashSet<GlobalKeys> m_globalKeys = new();

    public void Awake() => instance = this;
    public bool GetGlobalKey(GlobalKeys key) => m_globalKeys.Contains(key);
    public void SetGlobalKey(GlobalKeys key) => m_globalKeys.Add(key);
}

public partial class Heightmap : MonoBehaviour
{
    /// <summary>
    /// Numbered 0 to 9 in this order here, while the game's biomes are bit flags with other values,
    /// so stored numbers and casts do not match it.
    /// </summary>
    public enum Biome { None, Meadows, BlackForest, Swamp, Mountain, Plains, Mistlands, AshLands, DeepNorth, Ocean }
}

public partial class WorldGenerator
{
    public static readonly WorldGenerator instance = new();

    // Rings 1000 m wide around the world's centre, Meadows first; ocean past the last ring.
    public Heightmap.Biome GetBiome(Vector3 point)
    {
        // Only the distance from the origin in x and z counts, and the result relies on this
        // enum's order: (1500, 0, 0) gives ring 1, Meadows + 1 = Black Forest, ring 7 is Deep
        // North and 8000 m or more is Ocean; the game's generator does not lay biomes out in rings
        // like this.
        int ring = (int)(new Vector2(point.x, point.z).magnitude / 1000f);
        return ring < 8 ? Heightmap.Biome.Meadows + ring : Heightmap.Biome.Ocean;
    }
}

public partial class Minimap : MonoBehaviour
{
    public static Minimap instance;
    public bool m_textInput;

    public void Awake() => instance = this;
    public static bool InTextInput() => instance && instance.m_textInput;
}

public partial class Terminal : MonoBehaviour { }

public partial class Console : Terminal
{
    public static Console instance;
    public bool m_visible;

    public void Awake() => instance = this;
    public static bool IsVisible() => instance && instance.m_visible;
}

public partial class ZInput
{
    public static ZInput instance;

    // Stand-in: set to act as if a gamepad were in use.
    public static bool m_gamepadActive;

    public Dictionary<string, KeyCode> m_buttons = new();

    static readonly (string, KeyCode)[] DefaultButtons =
    {
        ("Inventory", KeyCode.Tab), ("Chat", KeyCode.Return), ("Console", KeyCode.F5), ("Escape", KeyCode.Escape),
        ("Block", KeyCode.Mouse1), ("AltPlace", KeyCode.LeftShift),
        ("JoyButtonA", KeyCode.JoystickButton0), ("JoyButtonB", KeyCode.JoystickButton1), ("JoyButtonY", KeyCode.JoystickButton3),
        ("JoyTabLeft", KeyCode.JoystickButton4), ("JoyTabRight", KeyCode.JoystickButton5), ("JoyLStick", KeyCode.JoystickButton8),
        ("JoyLBumper", KeyCode.JoystickButton4), ("JoyRBumper", KeyCode.JoystickButton5),
        ("JoyDPadUp", KeyCode.JoystickButton10), ("JoyDPadDown", KeyCode.JoystickButton11),
        ("JoyDPadLeft", KeyCode.JoystickButton12), ("JoyDPadRight", KeyCode.JoystickButton13),
        ("JoyLStickUp", KeyCode.JoystickButton14), ("JoyLStickDown", KeyCode.JoystickButton15),
        ("JoyLStickLeft", KeyCode.JoystickButton16), ("JoyLStickRight", KeyCode.JoystickButton17),
        ("JoyRStickUp", KeyCode.JoystickButton18), ("JoyRStickDown", KeyCode.JoystickButton19),
    };

    // Buttons are names bound to keys; the stand-in binds each gamepad button to a joystick key code.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Initialize()
    {
        instance = new ZInput();
        m_gamepadActive = false;
        foreach ((string name, KeyCode key) in DefaultButtons) instance.AddButton(name, key);
    }

    public void AddButton(string name, KeyCode key) => m_buttons[name] = key;

    static KeyCode Key(string name) => instance != null && instance.m_buttons.TryGetValue(name, out KeyCode key) ? key : KeyCode.None;

    public static bool GetButton(string name) => Input.GetKey(Key(name));
    public static bool GetButtonDown(string name) => Input.GetKeyDown(Key(name));
    public static bool GetKey(KeyCode key) => Input.GetKey(key);
    public static bool IsGamepadActive() => m_gamepadActive;
    public static Vector3 pointerPosition => Input.mousePosition;
}

public partial class Localization
{
    public static readonly Localization instance = new();

    /// <summary>
    /// Only these tokens are known here, and Localize leaves any other $token as written, where the
    /// game shows a missing word in square brackets.
    /// </summary>
    public Dictionary<string, string> m_words = new()
    {
        ["inventory_takeall"] = "Take all", ["inventory_craftbutton"] = "Craft", ["inventory_crafting"] = "Crafting",
        ["se_max_carryweight"] = "You can't carry more", ["ui_hold"] = "Hold", ["menu_filter"] = "Filter",
        ["item_noteleport"] = "Can't be teleported", ["item_weight"] = "Weight", ["item_durability"] = "Durability",
        ["item_quality"] = "Quality", ["item_armor"] = "Armor", ["item_blockpower"] = "Block power",
        ["item_food_health"] = "Health", ["item_food_stamina"] = "Stamina", ["item_food_eitr"] = "Eitr",
        ["item_food_duration"] = "Duration", ["inventory_dmgmod"] = "Damage modifier",
        ["msg_repaired"] = "repaired", ["msg_doesnotneedrepair"] = "doesn't need repair", ["KEY_JoyButtonY"] = "Y",
        ["biome_meadows"] = "Meadows", ["biome_blackforest"] = "Black Forest", ["biome_swamp"] = "Swamp",
        ["biome_mountain"] = "Mountain", ["biome_plains"] = "Plains", ["biome_mistlands"] = "Mistlands",
        ["biome_ashlands"] = "Ashlands", ["biome_deepnorth"] = "Deep North", ["biome_ocean"] = "Ocean",
    };

    public void AddWord(string key, string text) => m_words[key] = text;

    // Each $token in the table becomes its text; unknown tokens stay as they are.
    public string Localize(string text) => text == null ? null :
        Regex.Replace(text, @"\$(\w+)", m => m_words.TryGetValue(m.Groups[1].Value, out string word) ? word : m.Value);
}
