/*
 * Supplies the sort keys that SortCraftRecipes chains through OrderByDescending and ThenBy to
 * order a craft group's recipes, plus a check for whether an item clone is the selected recipe
 * variant. Each key reads the recipe's item data. Where a key only matters for some groups, it
 * returns a constant (0, an empty string or a zero tuple) for recipes outside them, so those
 * recipes tie on that key and fall through to the next one. Group tests read RecipeToGroups, so
 * every recipe must already be mapped by AssignRecipesToCraftGroups.
 */
using System;
using System.Linq;
using Zen;
using Zen.Lib;
using Count = System.ValueTuple<string, int>;
using Damage = System.ValueTuple<float, float, int>;
using FoodData = System.ValueTuple<SyleMex.Section.FoodPanel.FoodType, float>;

namespace SyleMex.Section
{
    partial class CraftingPanel
    {
        #region Item Columns

        /// <summary>
        /// Return 0 to have no effect on sorting
        /// </summary>
        /// <returns></returns>
        static int NeutralSortKey(InventoryGui.RecipeDataPair recipeData)
        {
            // Every recipe ties on this key, so as the last ThenBy it leaves the order built by
            // the earlier keys unchanged.
            return 0;
        }

        /// <summary>
        /// Highest priority, put craftable items first.
        /// </summary>
        static bool CraftableSortKey(InventoryGui.RecipeDataPair recipeData)
            => recipeData.CanCraft && Configs.CraftPanelSortCraftable.Value && !IsNoCraftCost;

        /// <summary>
        /// False sorts before true under ThenBy, so within a craftable tier, recipes whose appended
        /// tooltip item is equipable come after the rest.
        /// </summary>
        static bool EquipableAppendedItemSortKey(InventoryGui.RecipeDataPair recipeData)
        {
            var item = recipeData.Recipe.m_item.m_itemData;

            // The first operand is a Unity object truth test, so a missing append item gives false
            // before its item data is read.
            return item.m_shared.m_appendToolTip && item.m_shared.m_appendToolTip.m_itemData.IsEquipable();
        }

        /// <summary>
        /// Sort in the same order as the groups are shown in the left panel.
        /// For example: Weapons, Ammo, Armor, etc.
        /// </summary>
        static CraftGroup CraftGroupSortKey(InventoryGui.RecipeDataPair recipeData)
            // Everything is index 0, then weapons etc
            => RecipeToGroups[recipeData.Recipe].First(g => g != CraftGroup.Everything);

        /// <summary>
        /// Ammo always ranks 0. Other skills rank by their enum value, except that the fractional
        /// values slot Unarmed, Knives and Crossbows between integer ranks: Crossbows at 8.1 sorts
        /// after a skill valued 8 and before one valued 9.
        /// </summary>
        static float SkillTypeSortKey(InventoryGui.RecipeDataPair recipeData)
            => recipeData.IsInGroups(CraftGroup.Ammo) ? 0 : recipeData.Recipe.m_item.m_itemData.m_shared.m_skillType switch
            {
                Skills.SkillType.Unarmed => 0.5f,
                Skills.SkillType.Knives => 0.9f,
                Skills.SkillType.Crossbows => 8.1f,
                var skillType => (int)skillType
            };

        /// <summary>
        /// Recipes outside Weapons and Magic return an empty string, which sorts ahead of any
        /// animation name.
        /// </summary>
        static string AttackAnimationSortKey(InventoryGui.RecipeDataPair recipeData)
        {
            if (!recipeData.IsInGroups(CraftGroup.Weapons, CraftGroup.Magic))
                return string.Empty;

            var anim = recipeData.Recipe.m_item.m_itemData.m_shared.m_attack.m_attackAnimation;

            var skillType = recipeData.Recipe.m_item.m_itemData.m_shared.m_skillType;
            // Knives and swords with any other animation are mapped to the standard stab or
            // longsword swing, so each family forms one block.
            anim = skillType switch
            {
                Skills.SkillType.Knives when anim is not ("knife_stab" or "dual_knives") => "knife_stab",
                Skills.SkillType.Swords when anim is not ("swing_longsword" or "greatsword") => "swing_longsword",
                _ => anim
            };

            // Only used to sort, so keep the values independent of the animation names
            int animationRank = anim switch
            {
                "knife_stab" => 1,
                "dual_knives" => 2,
                "swing_longsword" => 3,
                "greatsword" => 4,
                _ => 0
            };

            // Ranked animations become zero-padded numbers "01" to "04", which keep numeric order
            // as strings. Any other animation sorts by its own name.
            return animationRank > 0 ? $"{animationRank:00}" : anim;
        }

        static string AmmoTypeSortKey(InventoryGui.RecipeDataPair recipeData) => !recipeData.IsInGroups(CraftGroup.Ammo)
            ? string.Empty
            : recipeData.Recipe.m_item.m_itemData.m_shared.m_ammoType;

        static ItemDrop.ItemData.ItemType ItemTypeSortKey(InventoryGui.RecipeDataPair recipeData) => recipeData.Recipe.m_item.m_itemData.GetItemType();

        /// <summary>
        /// The tuple compares total physical plus elemental damage, then spirit plus poison, then
        /// minimum station level. Items that are neither weapons nor in the Ammo group all get (0,
        /// 0, 0).
        /// </summary>
        static Damage DamageSortKey(InventoryGui.RecipeDataPair recipeData) =>
            recipeData.Recipe.m_item.m_itemData is not { } item || (!item.IsWeapon() && !recipeData.IsInGroups(CraftGroup.Ammo))
                ? new ValueTuple<float, float, int>(0, 0, 0)
                : (item.GetDamage() is var damage && damage.GetTotalPhysicalDamage() + damage.GetTotalElementalDamage() is var total &&
                   damage.m_spirit + damage.m_poison is var magical &&
                   recipeData.Recipe.m_minStationLevel is var minStationLevel
                    ? (total, magical, minStationLevel)
                    : (0, 0, 0));

        /// <summary>
        /// Items with a parry bonus come first, with higher bonuses earlier through the negation:
        /// bonus 2 gives (false, -2, …), ahead of bonus 1 with (false, -1, …), ahead of bonus 0
        /// with (true, 0, …). Block power and then deflection force break ties in ascending order.
        /// </summary>
        static (bool noParryBonus, float negativeParryBonus, float blockPower, float deflectionForce) BlockSortKey(InventoryGui.RecipeDataPair recipeData) =>
            !recipeData.IsInGroups(CraftGroup.Shields, CraftGroup.Weapons, CraftGroup.Magic)
                ? (false, 0, 0, 0)
                : (recipeData.Recipe.m_item.m_itemData is var item && item.GetDeflectionForce() is var deflectionForce &&
                   item.GetBaseBlockPower() is var blockPower && item.m_shared.m_timedBlockBonus is var parryBonus
                    ? (parryBonus == 0, -parryBonus, blockPower, deflectionForce)
                    : (false, 0, 0, 0));

        static float ArmorSortKey(InventoryGui.RecipeDataPair recipeData) => recipeData.IsInGroups(CraftGroup.Armor)
            ? recipeData.Recipe.m_item.m_itemData.GetArmor()
            : 0;

        static FoodData FoodSortKey(InventoryGui.RecipeDataPair recipeData)
        {
            if (!recipeData.IsInGroups(CraftGroup.Food))
                return (FoodPanel.FoodType.Default, 0);

            ItemDrop.ItemData item = recipeData.Recipe.m_item.m_itemData;
            FoodPanel.FoodType foodType = FoodPanel.GetFoodType(item);
            // Health, stamina and eitr are summed: 30 + 10 + 0 sorts as 40.
            float effectiveness = item.m_shared.m_food + item.m_shared.m_foodStamina + item.m_shared.m_foodEitr;
            return (foodType, effectiveness);
        }

        /// <summary>
        /// Recipes without a crafting station get an empty name and sort ahead of station names.
        /// </summary>
        static string CraftingStationSortKey(InventoryGui.RecipeDataPair recipeData) =>
            recipeData.Recipe.m_craftingStation?.GetHoverName() ?? string.Empty;

        /// <summary>
        /// Compares the localized name first and the crafted amount only when names are equal.
        /// </summary>
        static Count NameAmountSortKey(InventoryGui.RecipeDataPair recipeData) =>
            (recipeData.Recipe.m_item.m_itemData.GetName().Localize(), recipeData.Recipe.m_amount);

        #endregion

        /// <summary>
        /// The item must be a grid clone registered in ItemRecipeData. It matches when both the
        /// recipe and the variant equal InventoryGui's current selection.
        /// </summary>
        static bool IsSelectedVariant(ItemDrop.ItemData item)
        {
            if (item is null) return false;

            Recipe selectedRecipe = InventoryGui.instance.m_selectedRecipe.Recipe;
            int selectedVariant = InventoryGui.instance.m_selectedVariant;
            return selectedRecipe == ItemRecipeData[item].Recipe && selectedVariant == item.m_variant;
        }
    }
}
