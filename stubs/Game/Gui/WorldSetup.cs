// Stand-in for the game's scenes: builds in code the objects they would hold (world, camera, HUD and screens) and starts a world (not the real game).
using GUIFramework;
using TMPro;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

public static partial class WorldSetup
{
    // Makes the world objects and the GUI, runs a first frame (every Start, Game.Start among them) and spawns the local player.
    public static Player StartWorld()
    {
        UITooltip.m_current = null;
        UITooltip.m_tooltip = null;
        new GameObject("_ZNet").AddComponent<ZNet>();
        ZInput.Initialize();
        CreateObjectDB();
        new GameObject("_ZoneSystem").AddComponent<ZoneSystem>();
        new GameObject("_Minimap").AddComponent<Minimap>();
        new GameObject("_Console").AddComponent<Console>();
        GameObject camera = new("Main Camera");
        // Added to an inactive object, a component's Awake waits until the object is activated, so
        // GameCamera wakes with PostProcessingBehaviour already on the camera.
        camera.SetActive(false);
        camera.AddComponent<PostProcessingBehaviour>();
        camera.AddComponent<GameCamera>();
        camera.SetActive(true);
        CreateGui();
        new GameObject("_GameMain").AddComponent<Game>();
        Engine.RunFrames(1, 0f);
        return Game.instance.SpawnPlayer(Vector3.zero);
    }

    // Destroys the Game object first (its OnDestroy runs while the rest still exists), then everything else.
    public static void EndWorld()
    {
        if (Game.instance) Object.DestroyImmediate(Game.instance.gameObject);
        Engine.Reset();
    }

    static RectTransform Node(string name, Transform parent, float width = 100f, float height = 100f, bool active = true)
    {
        var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rect.SetParent(parent, false);
        rect.sizeDelta = new Vector2(width, height);
        rect.gameObject.SetActive(active);
        return rect;
    }

    static T Add<T>(string name, Transform parent, float width = 100f, float height = 100f, bool active = true) where T : Component =>
        Node(name, parent, width, height, active).gameObject.AddComponent<T>();

    static TMP_Text Text(string name, Transform parent) => Add<TextMeshProUGUI>(name, parent);

    static Image Img(string name, Transform parent) => Add<Image>(name, parent);

    static GuiBar Bar(string name, Transform parent, float width)
    {
        GuiBar bar = Add<GuiBar>(name, parent, width, 8f);
        bar.m_bar = Img("bar", bar.transform).rectTransform;
        bar.m_bar.sizeDelta = new Vector2(width, 8f);
        bar.m_width = width;
        return bar;
    }

    static Scrollbar ScrollBar(string name, Transform parent)
    {
        Scrollbar bar = Add<Scrollbar>(name, parent, 10f, 300f);
        bar.gameObject.AddComponent<Image>();
        bar.handleRect = Img("Handle", Node("Sliding Area", bar.transform)).rectTransform;
        return bar;
    }

    static GuiInputField InputField(string name, Transform parent)
    {
        GuiInputField field = Add<GuiInputField>(name, parent, 300f, 30f);
        RectTransform area = Node("Text Area", field.transform);
        field.placeholder = Text("Placeholder", area);
        field.textComponent = Text("Text", area);
        return field;
    }

    static UIGroupHandler Group(Transform panel)
    {
        UIGroupHandler group = panel.gameObject.AddComponent<UIGroupHandler>();
        group.m_enableWhenActiveAndGamepad = Img("selected_frame", panel).gameObject;
        return group;
    }

    static InventoryGrid Grid(string name, Transform parent, GameObject elementPrefab, UIGroupHandler group, Scrollbar scrollbar)
    {
        InventoryGrid grid = Add<InventoryGrid>(name, parent, 580f, 300f);
        grid.m_gridRoot = Node("Root", grid.transform);
        grid.m_gridRoot.anchorMin = grid.m_gridRoot.anchorMax = grid.m_gridRoot.pivot = new Vector2(0.5f, 1f);
        ScrollRect scroll = grid.gameObject.AddComponent<ScrollRect>();
        scroll.content = grid.m_gridRoot;
        scroll.horizontal = false;
        scroll.verticalScrollbar = scrollbar;
        grid.m_ensureVisible = grid.gameObject.AddComponent<ScrollRectEnsureVisible>();
        grid.m_elementPrefab = elementPrefab;
        grid.m_tooltipAnchor = Node("TooltipAnchor", parent, 0f, 0f);
        grid.m_uiGroup = group;
        grid.m_scrollbar = scrollbar;
        return grid;
    }

    static void CreateGui()
    {
        Transform prefabs = new GameObject("_Prefabs").transform;
        // The template holder stays inactive, so the templates under it never wake or update; a
        // clone made by Instantiate under an active parent is active, because each template's own
        // active flag is on.
        prefabs.gameObject.SetActive(false);
        GameObject tooltip = Node("InventoryTooltip", prefabs, 300f, 400f).gameObject;
        Image bkg = Img("Bkg", tooltip.transform);
        Text("Topic", bkg.transform);
        Text("Text", bkg.transform);
        Color equipped = new(0.7574f, 0.5042f, 0.1838f);

        InventoryElement element = Add<InventoryElement>("InventoryElement", prefabs, 64f, 64f);
        element.gameObject.AddComponent<Image>();
        element.gameObject.AddComponent<UIInputHandler>();
        element.m_tooltip = element.gameObject.AddComponent<UITooltip>();
        element.m_tooltip.m_tooltipPrefab = tooltip;
        element.m_icon = Img("icon", element.transform);
        element.m_amount = Text("amount", element.transform);
        element.m_quality = Text("quality", element.transform);
        element.m_durability = Bar("durability", element.transform, 54f);
        element.m_equiped = Img("equiped", element.transform);
        element.m_equiped.color = equipped;
        element.m_queued = Img("queued", element.transform);
        element.m_noteleport = Img("noteleport", element.transform);
        element.m_food = Img("foodicon", element.transform);
        element.m_selected = Node("selected", element.transform, active: false).gameObject;

        RectTransform hotkey = Node("HotkeyElement", prefabs, 64f, 64f);
        foreach (string part in new[] { "icon", "equiped", "queued", "selected" }) Img(part, hotkey);
        hotkey.Find("equiped").GetComponent<Image>().color = equipped;
        Text("amount", hotkey);
        Text("binding", hotkey);
        Bar("durability", hotkey, 54f);

        Button recipe = Add<Button>("RecipeElement", prefabs, 250f, 30f);
        recipe.gameObject.AddComponent<Image>();
        Text("name", recipe.transform);
        Img("icon", recipe.transform);
        Img("Durability", recipe.transform);
        Text("QualityLevel", recipe.transform);
        Node("selected", recipe.transform, active: false);

        Button trade = Add<Button>("StoreElement", prefabs, 300f, 60f);
        trade.gameObject.AddComponent<Image>();
        trade.gameObject.AddComponent<UITooltip>().m_tooltipPrefab = tooltip;
        Img("icon", trade.transform);
        Text("name", trade.transform);
        Text("price", trade.transform);
        Img("coin", trade.transform);
        Node("selected", trade.transform, active: false);

        // The GUI root stays inactive until the end of CreateGui, so every screen component wakes
        // only after all of its fields are set, as objects do when a scene loads.
        Transform root = Node("GUI", null, 1920f, 1080f, false);
        root.gameObject.AddComponent<Canvas>();
        CreateHud(root, hotkey.gameObject);
        CreateInventoryGui(root, element.gameObject, recipe.gameObject);

        Menu menu = Add<Menu>("Menu", root);
        menu.m_root = Node("MenuRoot", menu.transform, active: false);

        MessageHud messages = Add<MessageHud>("MessageHud", root);
        messages.m_messageText = Text("TopLeftMessage", messages.transform);
        messages.m_messageCenterText = Text("CenterMessage", messages.transform);
        messages.m_biomeFoundRoot = Node("BiomeFound", messages.transform, active: false).gameObject;
        messages.m_biomeFoundName = Text("Title", messages.m_biomeFoundRoot.transform);

        Chat chat = Add<Chat>("Chat", root);
        chat.m_input = InputField("Input", chat.transform);
        chat.m_output = Text("Output", chat.transform);

        TextInput input = Add<TextInput>("TextInput", root);
        input.m_panel = Node("panel", input.transform, active: false).gameObject;
        input.m_topic = Text("topic", input.m_panel.transform);
        input.m_inputField = InputField("InputField", input.m_panel.transform);

        StoreGui store = Add<StoreGui>("Store", root);
        store.m_rootPanel = Node("Store", store.transform, 400f, 500f, false).gameObject;
        store.m_listRoot = Node("ListRoot", store.m_rootPanel.transform, 300f, 400f);
        store.m_itemlistBaseSize = 400f;
        store.m_listElement = trade.gameObject;
        store.m_tooltipAnchor = Node("TooltipAnchor", store.m_rootPanel.transform, 0f, 0f);

        KeyHints hints = Add<KeyHints>("KeyHints", root);
        hints.m_inventoryHints = Node("InventoryHints", hints.transform, active: false).gameObject;
        hints.m_skillsHints = Node("SkillsHints", hints.transform, active: false).gameObject;

        root.gameObject.SetActive(true);
    }

    static void CreateHud(Transform root, GameObject hotkeyPrefab)
    {
        Hud hud = Add<Hud>("hud", root);
        hud.m_rootObject = Node("hudroot", hud.transform, 1920f, 1080f).gameObject;
        Transform hudRoot = hud.m_rootObject.transform;
        RectTransform crosshair = Node("Crosshair", hudRoot);
        hud.m_crosshair = Img("crosshair", crosshair);
        hud.m_hoverName = Text("HoverName", crosshair);
        hud.m_pieceHealthRoot = Node("PieceHealthRoot", crosshair, 100f, 10f, false);
        hud.m_pieceHealthRoot.anchoredPosition = new Vector2(0f, -40f);
        hud.m_pieceHealthBar = Bar("PieceHealthBar", hud.m_pieceHealthRoot, 100f);
        hud.m_foodIcons = new Image[3];
        for (int i = 0; i < 3; i++)
        {
            Image background = Img("IconBG", Node("FoodPanel" + i, hudRoot, 50f, 50f));
            background.color = new Color(0f, 0f, 0f, 0.5f);
            Img("Countdown", background.transform);
            hud.m_foodIcons[i] = Img("FoodIcon", background.transform);
        }
        hud.m_shipHudRoot = Node("ShipHud", hudRoot, active: false).gameObject;
        hud.m_shipControlsRoot = Node("ShipControls", hud.m_shipHudRoot.transform).gameObject;
        hud.m_fullSail = Img("FullSail", hud.m_shipControlsRoot.transform).gameObject;
        hud.m_halfSail = Img("HalfSail", hud.m_shipControlsRoot.transform).gameObject;
        hud.m_buildHud = Node("BuildHud", hudRoot, active: false).gameObject;
        ScrollRect pieces = Add<ScrollRect>("PieceList", hud.m_buildHud.transform, 500f, 300f);
        hud.m_pieceListRoot = pieces.content = Node("ListRoot", pieces.transform, 500f, 300f);
        pieces.verticalScrollbar = ScrollBar("Scrollbar", pieces.transform);
        Add<HotkeyBar>("HotKeyBar", hudRoot, 560f, 70f).m_elementPrefab = hotkeyPrefab;
    }

    static void CreateInventoryGui(Transform root, GameObject elementPrefab, GameObject recipePrefab)
    {
        InventoryGui gui = Add<InventoryGui>("Inventory_screen", root, 1920f, 1080f);
        gui.m_animator = gui.gameObject.AddComponent<Animator>();
        Transform screen = gui.transform;

        gui.m_player = Node("Player", screen, 600f, 380f);
        gui.m_inventoryGroup = Group(gui.m_player);
        gui.m_playerGrid = Grid("PlayerGrid", gui.m_player, elementPrefab, gui.m_inventoryGroup, null);
        gui.m_weight = Text("Weight", gui.m_player);

        gui.m_container = Node("Container", screen, 600f, 380f);
        gui.m_container.anchoredPosition = new Vector2(0f, -400f);
        UIGroupHandler containerGroup = Group(gui.m_container);
        Scrollbar containerScroll = ScrollBar("ContainerScroll", gui.m_container);
        gui.m_containerGrid = Grid("ContainerGrid", gui.m_container, elementPrefab, containerGroup, containerScroll);
        gui.m_containerName = Text("container_name", gui.m_container);
        gui.m_takeAllButton = Add<Button>("TakeAll", gui.m_container, 120f, 40f);
        Text("Text", gui.m_takeAllButton.transform).text = Localization.instance.Localize("$inventory_takeall");

        gui.m_crafting = Node("Crafting", screen, 600f, 600f);
        gui.m_crafting.anchoredPosition = new Vector2(-650f, 0f);
        UIGroupHandler craftingGroup = Group(gui.m_crafting);
        RectTransform tabs = Node("TabsButtons", gui.m_crafting);
        gui.m_tabCraft = Add<Button>("Craft", tabs);
        gui.m_tabCraft.interactable = false;
        gui.m_tabUpgrade = Add<Button>("Upgrade", tabs);
        gui.m_craftingStationIcon = Img("StationIcon", gui.m_crafting);
        gui.m_craftingStationName = Text("StationName", gui.m_crafting);
        gui.m_craftingStationName.font = new TMP_FontAsset { name = "Norse" };
        gui.m_repairButton = Add<Button>("RepairButton", gui.m_crafting, 60f, 60f);
        RectTransform recipeList = Node("RecipeList", gui.m_crafting, 250f, 400f);
        gui.m_recipeListRoot = Node("ListRoot", recipeList, 0f, 0f);
        gui.m_recipeListRoot.anchorMin = Vector2.zero;
        gui.m_recipeListRoot.anchorMax = Vector2.one;
        gui.m_recipeListBaseSize = 400f;
        gui.m_recipeElementPrefab = recipePrefab;

        Image description = Img("Decription", gui.m_crafting);
        description.rectTransform.sizeDelta = new Vector2(330f, 400f);
        gui.m_recipeName = Text("recipeName", description.transform);
        gui.m_recipeIcon = Img("recipeIcon", description.transform);
        gui.m_recipeDecription = Text("Text", description.transform);
        gui.m_itemCraftType = Text("itemCraftType", description.transform);
        gui.m_variantButton = Add<Button>("VariantButton", description.transform);
        RectTransform requirements = Node("requirements", description.transform, 330f, 60f);
        gui.m_recipeRequirementList = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            Image res = Img("res_" + i, requirements);
            res.enabled = false;
            res.gameObject.AddComponent<UITooltip>();
            Img("res_icon", res.transform);
            Text("res_name", res.transform);
            Text("res_amount", res.transform);
            gui.m_recipeRequirementList[i] = res.gameObject;
        }
        RectTransform craftPanel = Node("CraftButtonPanel", description.transform, 200f, 60f);
        gui.m_craftButton = Add<Button>("CraftButton", craftPanel);
        Text("Text", gui.m_craftButton.transform);
        gui.m_craftProgressPanel = Node("CraftProgressPanel", craftPanel, 200f, 20f, false);
        gui.m_craftProgressBar = Bar("CraftProgressBar", gui.m_craftProgressPanel, 200f);

        gui.m_infoPanel = Node("Info", screen, 200f, 600f);
        UIGroupHandler infoGroup = Group(gui.m_infoPanel);
        gui.m_trophiesPanel = Node("Trophies", screen, active: false).gameObject;
        gui.m_splitDialog = Node("SplitDialog", screen, active: false);
        gui.m_textsDialog = Add<TextsDialog>("Texts", screen, active: false);
        gui.m_variantDialog = Add<VariantDialog>("VariantDialog", screen, active: false);

        gui.m_skillsDialog = Add<SkillsDialog>("Skills", screen, 600f, 600f, false);
        gui.m_skillsDialog.gameObject.AddComponent<UIGroupHandler>().enabled = false;
        gui.m_skillsDialog.gameObject.AddComponent<CanvasGroup>();
        RectTransform skillsFrame = Node("SkillsFrame", gui.m_skillsDialog.transform, 500f, 500f);
        gui.m_skillsDialog.m_scrollRect = Add<ScrollRect>("SkillList", skillsFrame, 480f, 480f);
        gui.m_skillsDialog.m_scrollRect.content = Node("ListRoot", gui.m_skillsDialog.m_scrollRect.transform, 480f, 900f);
        Add<Button>("Closebutton", gui.m_skillsDialog.transform, 40f, 40f);
        Img("darken", gui.m_skillsDialog.transform);

        gui.m_uiGroups = new[] { containerGroup, gui.m_inventoryGroup, craftingGroup, infoGroup };
    }
}
