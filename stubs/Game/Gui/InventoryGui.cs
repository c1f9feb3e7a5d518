// Stand-in for the game's classes: the inventory screen with player and container grids and the crafting panel (not the real game).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class InventoryGui : MonoBehaviour
{
    public readonly struct RecipeDataPair
    {
        public Recipe Recipe { get; }
        public ItemDrop.ItemData ItemData { get; }
        public GameObject InterfaceElement { get; }
        public bool CanCraft { get; }

        public RecipeDataPair(Recipe recipe, ItemDrop.ItemData data, GameObject interfaceElement, bool canCraft)
        {
            Recipe = recipe;
            ItemData = data;
            InterfaceElement = interfaceElement;
            CanCraft = canCraft;
        }
    }

    public static InventoryGui m_instance;
    public static InventoryGui instance => m_instance;

    public Animator m_animator;
    public RectTransform m_player;
    public RectTransform m_container;
    public InventoryGrid m_playerGrid;
    public InventoryGrid m_containerGrid;
    public TMP_Text m_containerName;
    public TMP_Text m_weight;
    public Button m_takeAllButton;
    public Container m_currentContainer;
    public bool m_firstContainerUpdate = true;
    public int m_shownFrames;
    public float m_autoCloseDistance = 10f;

    public RectTransform m_crafting;
    public Button m_tabCraft;
    public Button m_tabUpgrade;
    public RectTransform m_recipeListRoot;
    public GameObject m_recipeElementPrefab;
    public float m_recipeListSpace = 30f;
    public float m_recipeListBaseSize;
    public List<GameObject> m_recipeList = new();
    public List<RecipeDataPair> m_availableRecipes = new();
    public RecipeDataPair m_selectedRecipe;
    public int m_selectedVariant;
    public ItemDrop.ItemData m_craftUpgradeItem;
    public int m_multiCraftAmount = 1;
    public TMP_Text m_recipeName;
    public Image m_recipeIcon;
    public TMP_Text m_recipeDecription;
    public TMP_Text m_itemCraftType;
    public GameObject[] m_recipeRequirementList;
    public Button m_variantButton;
    public Button m_craftButton;
    public RectTransform m_craftProgressPanel;
    public GuiBar m_craftProgressBar;
    public Button m_repairButton;
    public Image m_craftingStationIcon;
    public TMP_Text m_craftingStationName;
    public EffectList m_moveItemEffects = new();

    public RectTransform m_infoPanel;
    public SkillsDialog m_skillsDialog;
    public TextsDialog m_textsDialog;
    public VariantDialog m_variantDialog;
    public Transform m_splitDialog;
    public GameObject m_trophiesPanel;

    public UIGroupHandler m_inventoryGroup;
    public UIGroupHandler[] m_uiGroups = new UIGroupHandler[0];
    public int m_activeGroup = 1;

    public ItemDrop.ItemData m_dragItem;
    public Inventory m_dragInventory;
    public int m_dragAmount;

    public InventoryGrid ContainerGrid => m_containerGrid;
    public bool IsSkillsPanelOpen => m_skillsDialog.gameObject.activeSelf;

    public static bool IsVisible() => m_instance && m_instance.m_animator.GetBool("visible");
    public bool IsContainerOpen() => m_currentContainer != null;
    public bool InCraftTab() => !m_tabCraft.interactable;
    public bool IsMulticraftPressed() => m_craftUpgradeItem == null && (ZInput.GetButton("AltPlace") || ZInput.GetButton("JoyLStick"));

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        m_instance = this;
        m_playerGrid.m_onSelected = OnSelectedItem;
        m_playerGrid.m_onRightClick = OnRightClickItem;
        m_playerGrid.m_onMoveToLowerGrid = MoveToLowerInventoryGrid;
        m_containerGrid.m_onSelected = OnSelectedItem;
        m_containerGrid.m_onRightClick = OnRightClickItem;
        m_containerGrid.m_onMoveToUpperGrid = MoveToUpperInventoryGrid;
        m_takeAllButton.onClick.AddListener(OnTakeAll);
        m_craftButton.onClick.AddListener(OnCraftPressed);
        m_tabCraft.onClick.AddListener(OnTabCraftPressed);
        m_tabUpgrade.onClick.AddListener(OnTabUpgradePressed);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDestroy()
    {
        if (m_instance == this) m_instance = null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        bool visible = IsVisible();
        m_shownFrames = visible ? m_shownFrames + 1 : 0;
        Player player = Player.m_localPlayer;
        if (!player) return;
        bool typing = Chat.instance && Chat.instance.HasFocus();
        if (!visible)
        {
            if (!typing && ZInput.GetButtonDown("Inventory")) Show(null);
            return;
        }
        // The gamepad's back and inventory buttons, the keys (unless typing), a teleport, the menu or the store opening,
        // the open container being destroyed or left behind close it.
        if (ZInput.GetButtonDown("JoyButtonB") || ZInput.GetButtonDown("JoyButtonY") ||
            !typing && (ZInput.GetButtonDown("Inventory") || ZInput.GetButtonDown("Escape")) || player.IsTeleporting() ||
            Menu.IsVisible() || StoreGui.IsVisible() || (object)m_currentContainer != null && !m_currentContainer ||
            m_currentContainer && Vector3.Distance(player.transform.position, m_currentContainer.transform.position) > m_autoCloseDistance)
        {
            Hide();
            return;
        }
        if (ZInput.GetButtonDown("JoyLBumper")) SetActiveGroup(m_activeGroup - 1, true);
        if (ZInput.GetButtonDown("JoyRBumper")) SetActiveGroup(m_activeGroup + 1, true);
        UpdateContainer(player);
        UpdateInventory(player);
        UpdateRecipe(player, Time.deltaTime);
        UpdateRepair();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show(Container container, int activeGroup = 1)
    {
        if (!Player.m_localPlayer) return;
        m_currentContainer = container;
        m_firstContainerUpdate = true;
        SetVisible(true);
        SetActiveGroup(activeGroup, false);
        UpdateCraftingPanel();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hide()
    {
        SetupDragItem(null, null, 0);
        SetVisible(false);
        m_currentContainer = null;
        m_skillsDialog.gameObject.SetActive(false);
        m_trophiesPanel.SetActive(false);
        m_splitDialog.gameObject.SetActive(false);
        m_textsDialog.gameObject.SetActive(false);
        m_variantDialog.gameObject.SetActive(false);
        UITooltip.HideTooltip();
    }

    // The controller slides the panels: it enters the show or hide state from its start unless it is already in it.
    void SetVisible(bool visible)
    {
        string state = visible ? "inventory_show" : "inventory_hide";
        m_animator.SetBool("visible", visible);
        if (!m_animator.GetCurrentAnimatorStateInfo(0).IsName(state)) m_animator.Play(state, 0, 0f);
    }

    public void UpdateInventory(Player player)
    {
        Inventory inventory = player.GetInventory();
        m_playerGrid.UpdateInventory(inventory, player, m_dragItem);
        m_weight.text = $"{Mathf.CeilToInt(inventory.GetTotalWeight())}/{Mathf.CeilToInt(player.GetMaxCarryWeight())}";
    }

    public void UpdateContainer(Player player)
    {
        m_container.gameObject.SetActive(m_currentContainer);
        if (!m_currentContainer) return;
        Inventory inventory = m_currentContainer.GetInventory();
        m_containerGrid.UpdateInventory(inventory, null, m_dragItem);
        m_containerName.text = Localization.instance.Localize(inventory.GetName());
        if (!m_firstContainerUpdate) return;
        m_containerGrid.ResetView();
        m_firstContainerUpdate = false;
    }

    /// <summary>
    /// This stub only shows or hides the repair button and Awake adds no listener to it, so nothing
    /// is repaired, while the game repairs worn items at the current station.
    /// </summary>
    public void UpdateRepair() => m_repairButton.gameObject.SetActive(Player.m_localPlayer.GetCurrentCraftingStation());

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnTakeAll()
    {
        if (!m_currentContainer) return;
        SetupDragItem(null, null, 0);
        Inventory inventory = m_currentContainer.GetInventory();
        Player.m_localPlayer.GetInventory().MoveAll(inventory);
    }

    // A click picks an item up, the next click puts it down on the clicked slot; Move sends it to the other inventory.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSelectedItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos, InventoryGrid.Modifier mod)
    {
        Player player = Player.m_localPlayer;
        if (m_dragItem != null)
        {
            if (grid.DropItem(m_dragInventory, m_dragItem, m_dragAmount, pos)) SetupDragItem(null, null, 0);
            return;
        }
        if (item == null) return;
        if (mod == InventoryGrid.Modifier.Move && m_currentContainer)
        {
            Inventory from = grid.GetInventory();
            Inventory to = from == player.GetInventory() ? m_currentContainer.GetInventory() : player.GetInventory();
            to.MoveItemToThis(from, item);
            return;
        }
        // The whole stack is always picked up here, while the game can split a stack through
        // m_splitDialog; this stub only ever hides that dialog and never opens it.
        SetupDragItem(item, grid.GetInventory(), item.m_stack);
    }

    public void OnRightClickItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos)
    {
        Player player = Player.m_localPlayer;
        // This stub only toggles equip for equipable items in the player's own inventory, while
        // the game's right click calls Player.UseItem, so consumables such as food are used too.
        if (item == null || !item.IsEquipable() || grid.GetInventory() != player.GetInventory()) return;
        if (item.m_equipped) player.UnequipItem(item);
        else player.EquipItem(item);
    }

    public void SetupDragItem(ItemDrop.ItemData item, Inventory inventory, int amount)
    {
        m_dragItem = item;
        m_dragInventory = inventory;
        m_dragAmount = amount;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetActiveGroup(int index, bool playSound)
    {
        index = Mathf.Clamp(index, 0, m_uiGroups.Length - 1);
        if (index == 0 && !IsContainerOpen()) index = Mathf.Min(1, m_uiGroups.Length - 1);
        m_activeGroup = index;
        for (int i = 0; i < m_uiGroups.Length; i++)
            m_uiGroups[i].SetActive(i == m_activeGroup);
        if (playSound) m_moveItemEffects.Create(transform.position, Quaternion.identity);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MoveToUpperInventoryGrid(Vector2i previousGridPosition)
    {
        Vector2i selected = m_playerGrid.SelectionGridPosition;
        selected.x = Mathf.Min(previousGridPosition.x, m_playerGrid.GridWidth - 1);
        selected.y = m_playerGrid.m_height - 1;
        m_playerGrid.SetGamepadSelection(selected);
        SetActiveGroup(m_activeGroup + 1, true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MoveToLowerInventoryGrid(Vector2i previousGridPosition)
    {
        if (!m_inventoryGroup.IsActive || !IsContainerOpen()) return;
        Vector2i selected = m_containerGrid.SelectionGridPosition;
        selected.x = Mathf.Min(previousGridPosition.x, m_containerGrid.GridWidth - 1);
        m_containerGrid.SetGamepadSelection(selected);
        SetActiveGroup(m_activeGroup - 1, true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnOpenSkills()
    {
        if (Player.m_localPlayer) m_skillsDialog.Setup(Player.m_localPlayer);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnTabCraftPressed()
    {
        m_tabCraft.interactable = false;
        m_tabUpgrade.interactable = true;
        UpdateCraftingPanel();
    }

    public void OnTabUpgradePressed()
    {
        m_tabCraft.interactable = true;
        m_tabUpgrade.interactable = false;
        UpdateCraftingPanel();
    }

    public void UpdateCraftingPanel(bool focusView = false)
    {
        Player player = Player.m_localPlayer;
        List<Recipe> recipes = new();
        player.GetAvailableRecipes(ref recipes);
        Recipe selected = m_selectedRecipe.Recipe;
        UpdateRecipeList(recipes);
        int index = m_availableRecipes.FindIndex(r => r.Recipe == selected);
        SetRecipe(m_availableRecipes.Count == 0 ? -1 : Mathf.Max(0, index), focusView);
    }

    // Craft tab: every recipe; upgrade tab: one entry per carried item that a recipe can raise a quality level.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRecipeList(List<Recipe> recipes)
    {
        Player player = Player.m_localPlayer;
        foreach (GameObject element in m_recipeList) Destroy(element);
        m_recipeList.Clear();
        m_availableRecipes.Clear();
        bool free = ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost);
        foreach (Recipe recipe in recipes)
        {
            if (InCraftTab())
            {
                AddRecipeToList(player, recipe, null, free || player.HaveRequirements(recipe, false, 1, 1));
                continue;
            }
            foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems())
                if (item.m_shared.m_name == recipe.m_item.m_itemData.m_shared.m_name && item.m_quality < item.m_shared.m_maxQuality)
                    AddRecipeToList(player, recipe, item, free || player.HaveRequirements(recipe, false, item.m_quality + 1, 1));
        }
        m_recipeListRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
            Mathf.Max(m_recipeListBaseSize, m_recipeList.Count * m_recipeListSpace));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddRecipeToList(Player player, Recipe recipe, ItemDrop.ItemData item, bool canCraft)
    {
        ItemDrop.ItemData data = item ?? recipe.m_item.m_itemData;
        GameObject element = Instantiate(m_recipeElementPrefab, m_recipeListRoot);
        element.SetActive(true);
        ((RectTransform)element.transform).anchoredPosition = new Vector2(0f, m_recipeList.Count * -m_recipeListSpace);
        Image icon = element.transform.Find("icon").GetComponent<Image>();
        icon.sprite = data.GetIcon();
        icon.color = canCraft ? Color.white : new Color(1f, 0f, 1f, 0f);
        TMP_Text name = element.transform.Find("name").GetComponent<TMP_Text>();
        name.text = Localization.instance.Localize(data.m_shared.m_name) + (recipe.m_amount > 1 ? " x" + recipe.m_amount : "");
        name.color = canCraft ? Color.white : Color.gray;
        element.transform.Find("Durability").gameObject.SetActive(item != null && item.m_shared.m_useDurability);
        TMP_Text quality = element.transform.Find("QualityLevel").GetComponent<TMP_Text>();
        quality.gameObject.SetActive(item != null);
        quality.text = item != null ? item.m_quality.ToString() : "";
        element.GetComponent<Button>().onClick.AddListener(() => SetRecipe(m_recipeList.IndexOf(element), false));
        m_recipeList.Add(element);
        m_availableRecipes.Add(new RecipeDataPair(recipe, item, element, canCraft));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetRecipe(int index, bool center)
    {
        m_selectedRecipe = index >= 0 && index < m_availableRecipes.Count ? m_availableRecipes[index] : default;
        m_selectedVariant = 0;
        for (int i = 0; i < m_availableRecipes.Count; i++)
        {
            GameObject element = m_availableRecipes[i].InterfaceElement;
            if (element) element.transform.Find("selected").gameObject.SetActive(i == index);
        }
    }

    // Shows the selected recipe: icon, name, description, each requirement, the station and whether it can be made.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRecipe(Player player, float dt)
    {
        CraftingStation station = player.GetCurrentCraftingStation();
        m_craftingStationIcon.gameObject.SetActive(station);
        m_craftingStationIcon.sprite = station ? station.m_icon : null;
        m_craftingStationName.text = Localization.instance.Localize(station ? station.m_name : "$hud_crafting");
        m_craftButton.GetComponentInChildren<TMP_Text>().text =
            Localization.instance.Localize(InCraftTab() ? "$inventory_craftbutton" : "$inventory_upgradebutton");

        Recipe recipe = m_selectedRecipe.Recipe;
        m_craftUpgradeItem = m_selectedRecipe.ItemData;
        bool selected = recipe;
        m_recipeIcon.enabled = selected;
        m_variantButton.gameObject.SetActive(false);
        if (!selected)
        {
            m_recipeName.text = "";
            m_recipeDecription.text = "";
            m_itemCraftType.gameObject.SetActive(false);
            foreach (GameObject element in m_recipeRequirementList) element.SetActive(false);
            m_craftButton.interactable = false;
            return;
        }

        ItemDrop.ItemData item = recipe.m_item.m_itemData;
        int quality = m_craftUpgradeItem != null ? m_craftUpgradeItem.m_quality + 1 : 1;
        Sprite[] icons = item.m_shared.m_icons;
        m_recipeIcon.sprite = icons.Length > 0 ? icons[Mathf.Clamp(m_selectedVariant, 0, icons.Length - 1)] : null;
        m_recipeName.text = Localization.instance.Localize(item.m_shared.m_name) + (recipe.m_amount > 1 ? " x" + recipe.m_amount : "");
        m_recipeDecription.text = Localization.instance.Localize(item.GetTooltip(-1));
        m_itemCraftType.gameObject.SetActive(quality > 1);
        m_itemCraftType.text = Localization.instance.Localize("$inventory_upgrade");
        m_variantButton.gameObject.SetActive(icons.Length > 1 && m_craftUpgradeItem == null);

        m_multiCraftAmount = 1;
        if (IsMulticraftPressed())
            while (m_multiCraftAmount < 50 && player.HaveRequirements(recipe, false, quality, m_multiCraftAmount + 1))
                m_multiCraftAmount++;

        for (int i = 0; i < m_recipeRequirementList.Length; i++)
        {
            Transform elementRoot = m_recipeRequirementList[i].transform;
            bool used = i < recipe.m_resources.Length && SetupRequirement(elementRoot, recipe.m_resources[i], player, true, quality, m_multiCraftAmount);
            elementRoot.gameObject.SetActive(used);
        }

        bool free = ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost) || player.NoCostCheat();
        m_craftButton.interactable = player.RequiredCraftingStation(recipe, quality, true) &&
                                     (free || player.HaveRequirements(recipe, false, quality, m_multiCraftAmount));
    }

    // Writes one requirement element (icon, name, amount needed, red when missing) and its tooltip.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool SetupRequirement(Transform elementRoot, Piece.Requirement req, Player player, bool craft, int quality, int craftMultiplier = 1)
    {
        Transform icon = elementRoot.Find("res_icon");
        TMP_Text name = elementRoot.Find("res_name").GetComponent<TMP_Text>();
        TMP_Text amount = elementRoot.Find("res_amount").GetComponent<TMP_Text>();
        UITooltip tooltip = elementRoot.GetComponent<UITooltip>();
        if (!req.m_resItem) return false;

        ItemDrop.ItemData resItem = req.m_resItem.m_itemData;
        icon.GetComponent<Image>().sprite = resItem.GetIcon();
        tooltip.m_topic = resItem.m_shared.m_name;
        tooltip.m_text = resItem.m_shared.m_name;
        name.text = Localization.instance.Localize(resItem.m_shared.m_name);
        int needed = req.GetAmount(quality) * craftMultiplier;
        if (needed <= 0) return false;
        int have = player.GetInventory().CountItems(resItem.m_shared.m_name);
        amount.text = needed.ToString();
        amount.color = craft && have < needed ? Color.red : Color.white;
        return true;
    }

    // Takes the requirements and puts the crafted (or upgraded) item into the player's inventory.
    public void OnCraftPressed()
    {
        // The craft happens within this click in this stub, while the game runs a timer and fills
        // m_craftProgressBar before the item is made; this stub never uses the progress panel or
        // bar.
        Player player = Player.m_localPlayer;
        Recipe recipe = m_selectedRecipe.Recipe;
        if (!recipe || !m_craftButton.interactable) return;
        int quality = m_craftUpgradeItem != null ? m_craftUpgradeItem.m_quality + 1 : 1;
        if (!player.NoCostCheat() && !ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost))
            player.ConsumeResources(recipe.m_resources, quality, -1, m_multiCraftAmount);
        if (m_craftUpgradeItem != null) m_craftUpgradeItem.m_quality = quality;
        else player.GetInventory().AddItem(recipe.m_item.gameObject.name, recipe.m_amount * m_multiCraftAmount, quality, m_selectedVariant, 0L, "");
        UpdateCraftingPanel();
    }
}
