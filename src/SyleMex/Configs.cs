/*
 * Declares the mod's settings as static BepInEx ConfigEntry fields, each created by Config.Define
 * from a section name, a key, a default value, optional AcceptRange limits and the description
 * text users see. The fields initialize in textual order when the Configs type is first touched,
 * so any entry whose description quotes another entry's key must sit below that entry. Once every
 * field holds its entry, the static constructor attaches SettingChanged handlers that push
 * piece-color and camera changes into PieceHealthColor and CameraRules while the game runs. It
 * then lets InventoryEquip and CraftingPanel do their own config setup. Each handler reads the
 * entry's Value at the moment the event fires.
 */
using BepInEx.Configuration;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zen.Lib;
using Zen.Lib.Config;
using SyleMex.Section;
using static Zen.Lib.Config.Config;

namespace SyleMex
{
    /// <summary>
    /// Holds only static members. Because it declares an explicit static constructor, the runtime
    /// does not mark the type beforefieldinit, so all field initializers and then the constructor
    /// body run exactly at the first access to any member of Configs.
    /// </summary>
    internal static class Configs
    {
        #region Camera
        /// <summary>
        /// The static constructor subscribes handlers for only three entries, and this is not one
        /// of them. A changed value therefore only takes effect when code elsewhere next reads
        /// Value.
        /// </summary>
        public static readonly ConfigEntry<bool> CameraRemoveLensDirt = Config.Define(
            true, "Camera", "Remove Lens Dirt", true
            , "Remove the lens dirt from the camera.\r\n[logout for changes to take effect]"
            );
        /// <summary>
        /// AcceptRange(0, 10) bounds the stored integer. The handler in the static constructor
        /// forwards every change to CameraRules.SetLodBias, including 0, so what 0 means at runtime
        /// is decided by that method and not here.
        /// </summary>
        public static readonly ConfigEntry<int> CameraLodBias = Config.Define(
            false, "Camera", "LOD Bias", 5, AcceptRange(0, 10)
            , "Set the LOD Bias for the camera on startup. (Vanilla: 2) (Vanilla max: 5)\r\n" +
            "Higher values render objects farther away.  Lower this if you have a slow computer.\r\n" +
            "Set to 0 to disable this config and use vanilla or other mods to set this value instead."
            );
        /// <summary>
        /// When the user switches modes, the SettingChanged handler below calls
        /// CameraRules.SetFirstPersonMode with the new enum value, so the change applies without
        /// reloading.
        /// </summary>
        public static readonly ConfigEntry<FirstPersonMode> CameraFirstPerson = Config.Define(
            true, "Camera", "First Person Camera", FirstPersonMode.ZoomToEnable
            , "Set the mode for first person camera to be enabled.\r\n(Vanilla: Disabled)"
            );
        /// <summary>
        /// No handler is attached to this entry, so the chosen RepositionShipControls value is only
        /// picked up when its reader checks Value.
        /// </summary>
        public static readonly ConfigEntry<RepositionShipControls> CameraZoomRepositionShipControls = Config.Define(
            false, "Camera", "Zoom Reposition Ship Controls", RepositionShipControls.NearCamera
            , "Set the zoom level that will trigger repositioning the ship controls to the edge of the screen."
            );
        #endregion

        #region Notifications
        /// <summary>
        /// The default ORs three enum members together, which only works because BiomeNoticeType is
        /// used as a bit-flag set. The interpolated description is built once during type
        /// initialization from the Discovery member's name.
        /// </summary>
        public static readonly ConfigEntry<BiomeNoticeType> NoticeShowBiome = Config.Define(
            true, "Notifications", "Show Biome Notification"
            , BiomeNoticeType.PlayerSpawn | BiomeNoticeType.Teleport | BiomeNoticeType.Discovery
            , $"Show the biome notification on key events.  (Vanilla: {BiomeNoticeType.Discovery})\r\n" +
            "Player spawn, After teleport, First discovery");
        /// <summary>
        /// The default is false, the opposite of the vanilla behaviour that the description names.
        /// </summary>
        public static readonly ConfigEntry<bool> NoticeShowPieceRepair = Config.Define(
            false, "Notifications", "Show Piece Repair Notifications", false
            , "Show the notifications when a piece is repaired via the hammer. (Vanilla: true)"
            );
        #endregion

        #region General
        /// <summary>
        /// The default is true. Nothing in this class reacts when it changes.
        /// </summary>
        public static readonly ConfigEntry<bool> EnableAmmoCount = Config.Define(
            true, "General", "Enable Ammo Count", true
            , "When true an icon and count appears on the hotbar with ammo type and count.\r\n[logout required]"
            );
        /// <summary>
        /// A plain bool entry. It is read elsewhere and has no change handler here.
        /// </summary>
        public static readonly ConfigEntry<bool> AutoOpenSkillsPanel = Config.Define(
            false, "General", "Auto Open Skills Panel", false
            , "Automatically open the skills panel when the inventory is opened. (vanilla: false)\r\n[logout required]"
            );
        /// <summary>
        /// Must stay above RescaleContainerGrid, because that entry's description reads this
        /// entry's Definition.Key while fields are still being initialized in order.
        /// </summary>
        public static readonly ConfigEntry<bool> NoSlideAnimation = Config.Define(
            true, "General", "No Slide Animation", true
            , "Disable the panel slide animation when opening/closing your inventory. (vanilla: false)\r\n" +
            "Disabled by default because it draws faster without the sliding animation, and looks better imo.\r\n" +
            "On slower hardware the slide animation can appear a bit choppy every time you open/close your inventory.\r\n" +
            "[logout may be required for changes to take effect]"
            );
        /// <summary>
        /// Works together with ColoredFoodBySimpleMajority below; that entry chooses how the color
        /// is picked.
        /// </summary>
        public static readonly ConfigEntry<bool> ColoredFoodBars = Config.Define(
            false, "General", "Colored Food Bars", true
            , "Colored food bars. (vanilla: false)\r\n" +
            "Tint the background of the food you ate based on the main property of the food: Health = red, stamina = yellow, blue = eitr"
            );
        /// <summary>
        /// Only chooses the coloring rule. The description of ColoredFoodBars suggests it matters
        /// only when that entry is on.
        /// </summary>
        public static readonly ConfigEntry<bool> ColoredFoodBySimpleMajority = Config.Define(
            true, "General", "Colored Food By Simple Majority", true
            , "Color the food by a simple majority of whichever type is largest: health, stamina, eitr\r\n" +
            "Vanilla uses a system of majortiy over half which can be misleading when the food type values are close together.\r\n" +
            "[Vanilla: false]"
            );
        /// <summary>
        /// The default is built with a collection initializer, so StringList has an Add method. The
        /// three $-prefixed names are the literal strings stored in the config file until the user
        /// edits the list.
        /// </summary>
        public static readonly ConfigEntry<StringList> HideStatusEffects = Config.Define(
            true, "General", "Hide Status Effects", new StringList() { "$se_windrun_name", "$item_beltstrength", "$item_demister" }
            , "Hide status effect icons from the UI.\r\n" +
            "Some status effect icons are redundant and noisy and you don't need to see all of them all the time.\r\n" +
            "Does not change the internal application of the status effect. It just hides the icon from the UI.\r\n" +
            "Comma separated list of status effect names.  This is usually the translation string name prefixed with $\r\n" +
            "https://valheim-modding.github.io/Jotunn/data/localization/translations/English.html"
            );
        /// <summary>
        /// The default false keeps the text as typed, which differs from the vanilla behaviour the
        /// description gives.
        /// </summary>
        public static readonly ConfigEntry<bool> ChatForceCase = Config.Define(
            true, "General", "Chat Force Case", false
            , "When enabled forces all shouts to be uppercase and all whispers to be lowercase. (vanilla: true)\r\n" +
            "When disabled displays the text as it was written."
            );
        /// <summary>
        /// Its SettingChanged handler calls PieceHealthColor.ResetColor, so toggling the entry
        /// refreshes the piece colors at once.
        /// </summary>
        public static readonly ConfigEntry<bool> ShowPieceHealthColor = Config.Define(
            false, "General", "Colored Piece Health Bar", true
            , "Show the piece health bar as a color gradient: Green > Yellow > Red\r\n(Vanilla: false)"
            );
        /// <summary>
        /// A bool entry with no handler here. It is read where the ship UI is drawn.
        /// </summary>
        public static readonly ConfigEntry<bool> ShowShipHP = Config.Define(
            true, "General", "Show Ship HP", true
            , "The Captain always sees the ship's HP bar next to the wheel.\r\n" +
            "NOTE: If you are using ZenCombat with DamageText visibility reduced then this is helpful to have enabled."
            );
        /// <summary>
        /// The default is false. The description says the rudder icon stays visible either way.
        /// </summary>
        public static readonly ConfigEntry<bool> ShowShipSailIndicator = Config.Define(
            false, "General", "Show Ship Sail Indicator", false
            , "Show the ship sail indicator.\r\nIf this is disabled the rudder icon will still display."
            );
        /// <summary>
        /// The type is an enum nested inside SystemClock. Its default, SystemMenu, is one of that
        /// enum's members.
        /// </summary>
        public static readonly ConfigEntry<SystemClock.DisplayMode> ShowSystemClock = Config.Define(
            false, "General", "Show System Clock", SystemClock.DisplayMode.SystemMenu
            , "Show the system clock local time in the bottom right corner so you don't stay up all night or miss an important meeting.\r\n" +
            "By default it displays only when you open the system menu (press esc / gamepad start button), you can change it to always display or never display."
            );
        /// <summary>
        /// A cosmetic bool with no handler here. The description says a logout is needed.
        /// </summary>
        public static readonly ConfigEntry<bool> ThinScrollBars = Config.Define(
            true, "General", "Thin Scroll Bars", true
            , "Use subtle scrollbars to cleanup the UI on the Build Menu and Containers so that they are more visually pleasing.\r\n" +
            "Nothing major, just a little bit of refinement to make it look better.  No functional changes.\r\n" +
            "[logout required for changes to take effect]"
            );
        /// <summary>
        /// The description concatenates NoSlideAnimation.Definition.Key. That works only because
        /// NoSlideAnimation is declared above; if this field moved higher, that field would still
        /// be null, type initialization would throw, and every later access to Configs would fail
        /// with a TypeInitializationException.
        /// </summary>
        public static readonly ConfigEntry<bool> RescaleContainerGrid = Config.Define(
            true, "General", "Rescale Container Grid", true
            , "Rescale the container grid to fit the contents of the Grausten Chest and Wardrobe so that no scrollbar is needed.\r\n" +
            "[" + NoSlideAnimation.Definition.Key + " must be true for this to work]\r\n" +
            "[logout required for changes to take effect]"
            );
        #endregion

        #region Tooltips
        /// <summary>
        /// Unity KeyCode entry defaulting to LeftAlt. TooltipShowHint, TooltipDisplayMode and
        /// ItemStackFormatStyle quote its key or section in their descriptions, so it has to be
        /// declared before all three.
        /// </summary>
        public static readonly ConfigEntry<KeyCode> TooltipDetailKey = Config.Define(
            false, "Tooltips", "Show Details Key", KeyCode.LeftAlt
            , "Hide the visual clutter for item tooltips behind a keypress.\r\n" +
            "Most of the time you do not need to see the full details with every mouse hover.\r\n" +
            "Full details are shown when this key is held down.\r\n" +
            "Gamepad: This is always Button-Y and can not be changed."
            );
        /// <summary>
        /// The interpolated description embeds TooltipDetailKey.Definition.Key, which resolves to
        /// "Show Details Key" because that entry is already initialized.
        /// </summary>
        public static readonly ConfigEntry<bool> TooltipShowHint = Config.Define(
            false, "Tooltips", "Show Details Key Hint", true
            , $"Show or hide the {TooltipDetailKey.Definition.Key} hint on the lower right portion of the tooltip."
            );
        /// <summary>
        /// Every interpolation here uses the TooltipStyle member names and the tooltip key name,
        /// all evaluated once when the type initializes. Renaming an enum member changes the text
        /// users see.
        /// </summary>
        public static readonly ConfigEntry<TooltipStyle> TooltipDisplayMode = Config.Define(
            false, "Tooltips", "Display Style", TooltipStyle.Iconic
            , "Most of the time you are already familiar with what an item is after viewing it a few times.\r\n" +
            "Too much information can clutter the UI and make it hard to find important information.\r\n" +
            "Most of the time you only need to know the summary info at a glance:\r\n" +
            $"- {TooltipStyle.Abstract}: Only essential text and total stack weight. No extra numbers or icons.\r\n" +
            $"- {TooltipStyle.Iconic}: All of {TooltipStyle.Abstract} plus additional icons for attack, defense, magic, food, etc.\r\n" +
            $"- {TooltipStyle.Detailed}: Full data with every hover. Vanilla's raw data dump.\r\n" +
            $"You can switch to {TooltipStyle.Detailed} at any time by holding the {TooltipDetailKey.Definition.Key}.\r\n" +
            $"(Vanilla: {TooltipStyle.Detailed})"
            );
        /// <summary>
        /// The default of -1 sits at the lower bound of AcceptRange(-1, 10). The range lets -1 act
        /// as its own setting apart from 0.
        /// </summary>
        public static readonly ConfigEntry<int> TooltipDelay = Config.Define(
            false, "Tooltips", "Display Delay", -1, AcceptRange(-1, 10)
            , "How long of a delay before the tooltip should appear? (Vanilla: 5)\r\n" +
            "Lower numbers are faster. 0 is instant.\r\n" +
            "Set to -1 to disable this config."
            );
        /// <summary>
        /// A bool entry. The description says a full game restart, not just a logout, is needed.
        /// </summary>
        public static readonly ConfigEntry<bool> TooltipShowTitleNorse = Config.Define(
            false, "Tooltips", "Show Title Font Norse", true
            , "Style the title font with Norse Bold to match the rest of the UI.\r\n" +
            "[game restart required for changes to take effect]"
            );
        #endregion

        #region Crafting Panel
        /// <summary>
        /// The master switch for the custom crafting panel. The description of CraftPanelSearch
        /// says search does nothing unless this is on.
        /// </summary>
        public static readonly ConfigEntry<bool> CraftPanelEnabled = Config.Define(
            false, "Crafting Panel", "Enable Panel", true
            , "Replace the vanilla crafting panel with a visual icon style with sorting and grouping. (vanilla: false)\r\n" +
            "[logout required for changes to take effect]"
            );
        /// <summary>
        /// A bool entry with no handler here. It applies after logout, as the description says.
        /// </summary>
        public static readonly ConfigEntry<bool> CraftPanelTooltipReq = Config.Define(
            false, "Crafting Panel", "Tooltip - Show Requirements", true
            , "Enable full tooltips on the item requirements. (vanilla: false)\r\n" +
            "[logout required for changes to take effect]"
            );
        /// <summary>
        /// Only affects mouse hover in the crafting grid, as the description says.
        /// </summary>
        public static readonly ConfigEntry<bool> CraftPanelTooltipHover = Config.Define(
            false, "Crafting Panel", "Tooltip - Show Hover Item", true
            , "When using a mouse enable tooltips when hovering over an item in the crafting panel grid."
            );
        /// <summary>
        /// Uses the section name "Crafting Panel - Search", separate from "Crafting Panel", so the
        /// three search entries form their own group in the config file.
        /// </summary>
        public static readonly ConfigEntry<bool> CraftPanelSearch = Config.Define(
            false, "Crafting Panel - Search", "Enable", true
            , "Enable the crafting panel search filter text box, does not function without panel enabled.\r\n" +
            "[logout required for changes to take effect]"
            );
        /// <summary>
        /// The default Vector2.zero is the offset (0, 0). X and Y are read as right and up
        /// respectively.
        /// </summary>
        public static readonly ConfigEntry<Vector2> CraftPanelSearchPosition = Config.Define(
            false, "Crafting Panel - Search", "Adjust Position", Vector2.zero
            , "Adjust the search filter's text box position. Positive X is right, positive Y is up."
            );
        /// <summary>
        /// Widens what a search matches to include each recipe's ingredients, in addition to the
        /// item itself.
        /// </summary>
        public static readonly ConfigEntry<bool> CraftPanelSearchResources = Config.Define(
            false, "Crafting Panel - Search", "Search Resource Requirements", true
            , "When searching the crafting panel, also search the recipe's resource requirements for matching items."
            );
        /// <summary>
        /// Widens matching further to the names of gear sets.
        /// </summary>
        public static readonly ConfigEntry<bool> CraftPanelSearchArmorSets = Config.Define(
            false, "Crafting Panel - Search", "Search Armor Sets", true
            , "When searching the crafting panel, also search the gear set names for matching items."
            );
        /// <summary>
        /// The description says the panel has to be closed and reopened, so the order is not
        /// rebuilt while the panel is open.
        /// </summary>
        public static readonly ConfigEntry<bool> CraftPanelSortCraftable = Config.Define(
            false, "Crafting Panel", "Sort Craftable Together", true
            , "Show all craftable items together sorted to the top of the list.\r\n" +
            "[close/open your UI for changes to take effect]"
            );
        /// <summary>
        /// The first argument to Define is true here, unlike most crafting-panel entries, which
        /// pass false.
        /// </summary>
        public static readonly ConfigEntry<bool> CraftPanelShowAnyKnownStation = Config.Define(
            true, "Crafting Panel", "Show Any Known Station", true
            , "When not at a crafting station show all known items from any known station.\r\n" +
            "This lets you easily recall the recipe of an item which aids in locating the resources.\r\n" +
            "If you have ZenSign installed then you can middle-click the recipe ingredient and find the\r\n" +
            "resources in nearby containers.\r\n" +
            "NOTE: You can not craft the item without being at the correct station.\r\n" +
            "The required station is displayed at the top of the panel."
            );
        /// <summary>
        /// When true, variants of items that cannot be crafted are hidden. When false, every
        /// variant is listed.
        /// </summary>
        public static readonly ConfigEntry<bool> CraftPanelHideUncraftableVariants = Config.Define(
            false, "Crafting Panel", "Hide Uncraftable Variants", true
            , "Enabled: Variants will only be shown when the item can be crafted. This reduces clutter by hiding variants for items that can not be crafted.\r\n" +
            "Disabled: Variants will always be shown, even if the item can not be crafted."
            );
        /// <summary>
        /// A float limited to 0..1, defaulting to 0. By the description, 0 switches to black and
        /// white rather than simply dimming.
        /// </summary>
        public static readonly ConfigEntry<float> CraftPanelUncraftableBrightness = Config.Define(
            false, "Crafting Panel", "Uncraftable Brightness", 0f, AcceptRange(0, 1f)
            , "Uncraftable items are displayed with this level of brightness.\r\n" +
            "When set to 0 then black & white is used instead of the item color."
            );
        /// <summary>
        /// A free-text string with no length limit applied here. The default is a single "X".
        /// </summary>
        public static readonly ConfigEntry<string> CraftPanelUncraftableSymbol = Config.Define(
            false, "Crafting Panel", "Uncraftable Symbol", "X"
            , "Display this symbol over items that can not be crafted\r\n" +
            "Some people have different visual distinction prefernces."
            );
        /// <summary>
        /// The default is given as RGBA floats with alpha 0.8, so the symbol is drawn slightly
        /// see-through.
        /// </summary>
        public static readonly ConfigEntry<Color> CraftPanelUncraftableSymbolColor = Config.Define(
            false, "Crafting Panel", "Uncraftable Symbol Color", new Color(0.667f, 0.2f, 0f, 0.8f)
            , $"The color of the symbol over uncraftable items."
            );
        /// <summary>
        /// The default None. Its description implies the symbol is not placed at all, even though
        /// the symbol text has a value.
        /// </summary>
        public static readonly ConfigEntry<UncraftableSymbolPosition> CraftPanelUncraftableSymbolPosition = Config.Define(
            false, "Crafting Panel", "Uncraftable Symbol Position", UncraftableSymbolPosition.None
            , "Position of the uncraftable symbol."
            );
        /// <summary>
        /// The same zero-offset default as the search box position, but read only on login
        /// according to the description.
        /// </summary>
        public static readonly ConfigEntry<Vector2> CraftPanelInfoPosition = Config.Define(
            false, "Crafting Panel", "Adjust Info Position", Vector2.zero
            , "Item info position offset. Positive X is right, positive Y is up.\r\n" +
            "Use this to compensate for mods that add extra long tooltip information.\r\n" +
            "[logout required for changes to take effect]"
            );
        /// <summary>
        /// The lower bound of 0.01 stops the sensitivity from ever being 0, so scrolling can never
        /// be turned off completely through this entry.
        /// </summary>
        public static readonly ConfigEntry<float> CraftPanelScrollSensitivity = Config.Define(
            false, "Crafting Panel", "Scroll Sensitivity", 1f, AcceptRange(0.01f, 5f)
            , "Scroll wheel sensitivity in the crafting panel.\r\n" +
            "[logout required for changes to take effect]"
            );
        /// <summary>
        /// CraftPanelUntouchedItemIndicatorColor quotes this entry's key, so this line has to stay
        /// above it.
        /// </summary>
        public static readonly ConfigEntry<bool> CraftPanelUntouchedItemIndicator = Config.Define(
            false, "Crafting Panel", "Untouched Item Indicator", true
            , "Show an indicator on the items that you have never crafted or held in your inventory.\r\n" +
            "[close/open your UI for changes to take effect]"
            );
        /// <summary>
        /// The default is taken from UIColor.ValheimTooltipTitle.Color. The description
        /// concatenates CraftPanelUntouchedItemIndicator.Definition.Key, which is valid only
        /// because that entry is initialized on the previous declaration.
        /// </summary>
        public static readonly ConfigEntry<Color> CraftPanelUntouchedItemIndicatorColor = Config.Define(
            false, "Crafting Panel", "Untouched Item Indicator Color", UIColor.ValheimTooltipTitle.Color
            , "Set the color for " + CraftPanelUntouchedItemIndicator.Definition.Key + "\r\n" +
            "[close/open your UI for changes to take effect]"
            );
        #endregion

        #region Item Colors
        /// <summary>
        /// Assigned from a Color, so UIColor accepts an implicit conversion from Color. This value
        /// appears only in the two descriptions below, and both private fields must be declared
        /// before ItemActivatedColor uses them.
        /// </summary>
        private static readonly UIColor VanillaSelectGridActivatedColorBlue = new Color(0.376f, 0.660f, 0.897f, 0.761f);
        /// <summary>
        /// Serves as the default for ItemActivatedColor and as a reference value in two
        /// descriptions. Being a static readonly field, it is set once during type initialization.
        /// </summary>
        private static readonly UIColor VanillaSelectMenuActivatedColorOrange = new Color(0.7574f, 0.5042f, 0.1838f, 1f);
        /// <summary>
        /// The interpolated strings format both UIColor fields through their string conversion at
        /// initialization, so the description shows their component values.
        /// </summary>
        public static readonly ConfigEntry<Color> ItemActivatedColor = Config.Define(
            false, "Item Colors", "Activated Color", VanillaSelectMenuActivatedColorOrange
            , "Background color when the item is activated (equipped / selected)\r\n" +
            $"Vanilla blue color: {VanillaSelectGridActivatedColorBlue}\r\n" +
            $"Vanilla orange color: {VanillaSelectMenuActivatedColorOrange}"
            );
        /// <summary>
        /// The default is a neutral grey of 0.35 per channel with alpha 0.55, and the two vanilla
        /// colors are listed for reference.
        /// </summary>
        public static readonly ConfigEntry<Color> ItemActivatedHotbarColor = Config.Define(
            false, "Item Colors", "Activated Color - Hotbar", new Color(0.35f, 0.35f, 0.35f, 0.55f)
            , $"Background color when the item is activated on the hotbar.\r\n" +
            $"Vanilla blue color: {VanillaSelectGridActivatedColorBlue}\r\n" +
            $"Vanilla orange color: {VanillaSelectMenuActivatedColorOrange}"
            );
        /// <summary>
        /// The default comes from UIColor.ValheimYellow.Color. The color is applied only when
        /// ItemStackColorApply is on, as that entry's description says.
        /// </summary>
        public static readonly ConfigEntry<Color> ItemStackColorFull = Config.Define(
            false, "Item Colors", "Item Stack Color - Full", UIColor.ValheimYellow.Color
            , "The color of the item stack when the item stack is full. (vanilla: white)"
            );
        /// <summary>
        /// Color32 stores bytes and Unity converts them to floats by dividing by 255: each RGB
        /// channel becomes 221 / 255 ≈ 0.867 and alpha becomes 1.
        /// </summary>
        public static readonly ConfigEntry<Color> ItemStackColorPartial = Config.Define(
            false, "Item Colors", "Item Stack Color - Partial", new Color32(221, 221, 221, 255) // silver text
            , "The color of the item stack when the item stack is incomplete. (vanilla: white)"
            );
        /// <summary>
        /// Four durability colors in order from good to broken, stored in the "Item Colors"
        /// section. Color.green is (0, 1, 0, 1) before SetAlpha is applied with 0.2.
        /// </summary>
        public static readonly ConfigEntry<Color> DurabilityGood = Config.Define(false, "Item Colors", "Durability 1 - Good",
            Color.green.SetAlpha(0.2f), "Durability bar color when durability is good");
        /// <summary>
        /// Starts from Color.yellow and passes 0.5 to SetAlpha, a middle value between the good and
        /// at-risk colors.
        /// </summary>
        public static readonly ConfigEntry<Color> DurabilityWorn = Config.Define(false, "Item Colors", "Durability 2 - Worn",
            Color.yellow.SetAlpha(.5f), "Durability bar color when durability is worn");
        /// <summary>
        /// Starts from Color.red and passes 0.7 to SetAlpha, the highest alpha of the three tinted
        /// levels.
        /// </summary>
        public static readonly ConfigEntry<Color> DurabilityAtRisk = Config.Define(false, "Item Colors", "Durability 3 - At Risk",
            Color.red.SetAlpha(.7f), "Durability bar color when durability is at risk of breaking");
        /// <summary>
        /// Color.gray is used unchanged, (0.5, 0.5, 0.5, 1), so the broken state is fully opaque.
        /// </summary>
        public static readonly ConfigEntry<Color> DurabilityBroken = Config.Define(false, "Item Colors", "Durability 4 - Broken",
            Color.gray, "Durability bar color when item is broken");
        /// <summary>
        /// This switch sits under the "Inventory" section while the four colors it turns on sit
        /// under "Item Colors". The section string, not the #region, decides where an entry appears
        /// in the file.
        /// </summary>
        public static readonly ConfigEntry<bool> DurabilityColorApply = Config.Define(
            false, "Inventory", "Show Durability Bar Colors", true
            , "Show item durability bars with colors based on the durability level"
            );
        #endregion

        #region Inventory
        /// <summary>
        /// AcceptRange(-1, 6) with a default of -1. The description says the value has no effect
        /// when the player already has the "invrows" key.
        /// </summary>
        public static readonly ConfigEntry<int> InventoryRowsDefault = Config.Define(
            true, "Inventory", "Inventory Rows Default", -1, AcceptRange(-1, 6)
            , "CAUTION: This applies to all players on the server when installed on the server and client.\r\n" +
            "Number of inventory rows that a player starts the game with.\r\n" +
            "Set to -1 to disable this config. (Vanilla: 3 + hotbar)\r\n" +
            "There are merchant items you can buy to expand your inventory size through progression.\r\n" +
            "This setting has no effect if the player key \"invrows\" is already set.\r\n" +
            "You must remove it before login or this config will not work: \"removekeyplayer invrows num\"\r\n" +
            "Vanilla also has a console command to adjust size locally: inventorysize\r\n" +
            "Server admin can adjust other player's keys via the \"relay\" command in Zen.ModLib\r\n" +
            "[logout required for changes to take effect]"
            );
        /// <summary>
        /// Its section is "Inventory Equip", the same string the static constructor passes to
        /// InventoryEquip.InitConfigs, so entries from both places land in one section.
        /// </summary>
        public static readonly ConfigEntry<bool> AssignedGearSlots = Config.Define(
            false, "Inventory Equip", "Assigned Gear Slots", true
            , "When gear is equipped it always moves to the same pre-configured slot (Vanilla: false)"
            );
        #endregion

        #region Inventory Stacking
        /// <summary>
        /// One bool switches the Take All button between vanilla behaviour and the three-state
        /// cycle that the description lays out.
        /// </summary>
        public static readonly ConfigEntry<bool> EnableTakeStacks = Config.Define(
            false, "Inventory", "Enable Take Stacks", true
            , "When enabled the Take All button changes behavior to three states instead of one. (Vanilla: false)\r\n" +
            "The state changes based on the condition of the inventory:\r\n" +
            "- Take stacks: Unfilled stacks in the player's inventory are filled (example: refill ammo). (ignores weight).\r\n" +
            "- Take weight: If there are no stacks that can be filled, the button will take items up to max weight.\r\n" +
            "- Take all: Press again, items are moved to inventory via vanilla behavior (ignores weight)."
            );
        /// <summary>
        /// The type is an enum nested in InventoryRules. Its default, CameraDirection, replaces the
        /// facing-direction throw.
        /// </summary>
        public static readonly ConfigEntry<InventoryRules.DropStyle> DiscardStyle = Config.Define(
            false, "Inventory", "Drop Style", InventoryRules.DropStyle.CameraDirection
            , "When dropping items on the ground throw them towards the camera instead of\r\n" +
            "the vanilla method of chucking them in the direction the character is facing"
            );
        /// <summary>
        /// A bool entry applied wherever items are taken from the inventory automatically, as in
        /// crafting or fueling.
        /// </summary>
        public static readonly ConfigEntry<bool> RemoveItemFromSmallestStack = Config.Define(
            false, "Inventory", "Use From Smallest Stack First", true
            , "When items are automatically removed from your inventory, such as when fueling a fireplace or crafting,\r\n" +
            "always draw from the smallest stacks first"
            );
        /// <summary>
        /// The default true differs from vanilla. The entry only affects stacking into a container.
        /// </summary>
        public static readonly ConfigEntry<bool> StackingCombineExisting = Config.Define(
            false, "Inventory", "Stacking - Combine Existing", true
            , "When stacking items into a container the existing items are combined into as few slots as possible. (Vanilla: false)"
            );
        /// <summary>
        /// Hotbar items are skipped during stacking when this is true. The equipable exclusion
        /// below is a separate switch.
        /// </summary>
        public static readonly ConfigEntry<bool> StackingExcludeHotbar = Config.Define(
            false, "Inventory", "Stacking - Exclude Hotbar", true
            , "When stacking items into a container any items on the hotbar are skipped. (Vanilla: false)"
            );
        /// <summary>
        /// Independent of the hotbar exclusion, so an equipable item on the hotbar is skipped if
        /// either entry is true.
        /// </summary>
        public static readonly ConfigEntry<bool> StackingExcludeEquipable = Config.Define(
            false, "Inventory", "Stacking - Exclude Equipable", true
            , "When stacking items into a container any equipable items are skipped. (Vanilla: false)"
            );
        /// <summary>
        /// Turns on the ItemStackColorFull and ItemStackColorPartial colors for stack text.
        /// </summary>
        public static readonly ConfigEntry<bool> ItemStackColorApply = Config.Define(
            false, "Inventory", "Show Full Stack Colored", true
            , "Show full stacks as a different colored text"
            );
        /// <summary>
        /// The description joins TooltipDetailKey.Definition.Section and Definition.Key with a dot,
        /// which produces "Tooltips.Show Details Key" from the entry above.
        /// </summary>
        public static readonly ConfigEntry<InventoryStackAmountText.FormatStyle> ItemStackFormatStyle = Config.Define(
            false, "Inventory", "Show Full Stack Style", InventoryStackAmountText.FormatStyle.HideMaxWhenFull
            , "How should full stacks be displayed?\r\n" +
            "- Vanilla: X/Y\r\n" +
            "- HideMaxWhenFull: X only when full, otherwise X/Y\r\n" +
            "- HideMaxAlways: X only\r\n" +
            "You can also press " + TooltipDetailKey.Definition.Section + "." + TooltipDetailKey.Definition.Key + " to view the full stack."
            );
        #endregion Inventory Stacking

        #region Inventory Equip
        /// <summary>
        /// Stored in the "Item Quality Symbols" section together with the rotation and
        /// symbol-sequence entries.
        /// </summary>
        public static readonly ConfigEntry<bool> ShowQualityAsSymbols = Config.Define(
            true, "Item Quality Symbols", "Show Quality As Symbols", true
            , "Item quality is shown as symbols instead of numbers on the inventory grid."
            );
        /// <summary>
        /// Defaults to false. The description makes it depend on ShowQualityAsSymbols.
        /// </summary>
        public static readonly ConfigEntry<bool> Rotate90Degrees = Config.Define(
            true, "Item Quality Symbols", "Rotate Symbols 90 Degrees", false
            , "The quality symbols are rotated 90 degrees to display them vertically instead of horizontally. This is only used if Show Quality As Symbols is enabled."
            );
        /// <summary>
        /// Although grouped with the quality entries in code, its section string is "Item Colors".
        /// The default is UIColor.LightYellow.Color passed through SetAlpha with 0.6.
        /// </summary>
        public static readonly ConfigEntry<Color> ItemQualitySymbolColor = Config.Define(
            false, "Item Colors", "Symbol Color", UIColor.LightYellow.Color.SetAlpha(0.6f)
            , "Color of the item quality symbols"
            );
        /// <summary>
        /// The default is one non-ASCII character, so the config file must hold it as Unicode. Per
        /// the description, each added character extends the supported quality levels by four.
        /// </summary>
        public static readonly ConfigEntry<string> ExtraQualityLevelSym = Config.Define(
            true, "Item Quality Symbols", "Extra Level Symbols", "★"
            , "The sequence of symbols used to display the quality level. The first symbol is always the dots and can not be changed.\r\n" +
            "Each symbol adds 4 levels. Preconfigured with 1 symobl so 8 levels supported: Vanilla 4 + 1 symbol x 4 more levels.\r\n" +
            "So if you wanted to add 8 more levels for a total of 12 levels (4 + 8), you would add 2 more symbols to the end of the sequence.\r\n" +
            "Here are some extra symbols you can try.  Not all unicode works, These are known to work: ★✽◈⚡▲\r\n" +
            "Example: ★▲ would be 4 vanilla levels + 4 more levels for ★ + 4 more levels for ▲\r\n" +
            "NOTE: If your item level exceeds this value it will be displayed as a number instead of a symbol."
            );
        #endregion Inventory Equip

        #region Init
        /// <summary>
        /// Runs once, after every field initializer above has finished, so each entry it subscribes
        /// to already exists.
        /// </summary>
        static Configs()
        {
            // Both event arguments are discarded and ResetColor takes no value, so every change
            // causes the same reset.
            ShowPieceHealthColor.SettingChanged += (_, __) => PieceHealthColor.ResetColor();
            // Reads CameraFirstPerson.Value inside the lambda, so the mode applied is the one
            // current when the event fires.
            CameraFirstPerson.SettingChanged += (_, __) => CameraRules.SetFirstPersonMode(CameraFirstPerson.Value);
            // Like the handler above, it forwards the new value unchanged. AcceptRange(0, 10) has
            // already constrained it.
            CameraLodBias.SettingChanged += (_, __) => CameraRules.SetLodBias(CameraLodBias.Value);

            // Passes the section name "Inventory Equip", the same section AssignedGearSlots uses.
            InventoryEquip.InitConfigs("Inventory Equip");
            // Runs last, after the handlers above are attached and after the InventoryEquip setup.
            CraftingPanel.InitExplicitGroupConfigs();
        }
        #endregion Init
    }
}
