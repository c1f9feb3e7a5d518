using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using Zen.Lib;
using static Zen.Lib.ItemDataExt;

namespace SyleMex.Section
{
    using static Zen.Logging<Plugin>;

    // Hovering over items (inventory, trader, etc.) produces a traditional tooltip in Valheim. Mods
    // adding any tooltip info were prior usually inline, needing expansion to read. This module
    // produces a fixed-size, more compact tooltip display that fits all the necessary UI.
    [HarmonyPatch]
    static class TooltipSummary
    {
        // All UIColor types used in this module are created here and used consistently everywhere.
        private static readonly UIColor ColorOffWhite = (UIColor)WithAlpha(Color.white, 0.75f);
        private static readonly UIColor ColorNumbers = UIColor.ValheimBeige;
        private static readonly UIColor ColorDefaultIcon = UIColor.ValheimTooltipTitle;
        private static readonly UIColor ColorFooter = UIColor.ValheimBeige;
        private static readonly UIColor ColorFooterDim = (UIColor)WithAlpha(UIColor.ValheimBeige.Color, 0.2f);
        private static readonly UIColor ColorDefaultMsg = UIColor.Orange;
        private static readonly UIColor ColorDefaultMsgDim = UIColor.DarkOrange;

        private static Color WithAlpha(Color color, float alpha)
        {
            color.a = alpha;
            return color;
        }

        private static class Icon
        {
            // All UI Icon emojis used in this module are listed here.
            public const string Health = "💖";
            public const string Stamina = "💪";
            public const string Magic = "✨";
            public const string Bow = "🏹";
            public const string Arrow = "🎯";
            public const string Pickaxe = "⛏";
            public const string Axe = "🪓";
            public const string Dmg = "⚔";
            public const string Slash = "⚔";
            public const string Blunt = "⚒";
            public const string Pierce = "🔱";
            public const string StaminaDrain = "💗";
            public const string Fire = "🔥";
            public const string Frost = "❄";
            public const string Lightning = "⚡";
            public const string Poison = "💀\uFE0E";
            public const string Spirit = "🌀";
            public const string Blood = "🩸";
            public const string Shield = "🛡\uFE0F";
            public const string Parry = "⇄\uFE0F";
            public const string Armor = "🔰";
            public const string ArmorSet = "🥼";
            public const string Clock = "⏱";
            public const string Heal = "💗";
            public const string Pow = "💥";

            private static readonly Dictionary<string, UIColor> ColorMap = new Dictionary<string, UIColor>
            {
                [Health] = UIColor.LightRed,
                [Stamina] = UIColor.LightYellow,
                [Magic] = UIColor.LightPurple,
                [Fire] = UIColor.LightRed,
                [Frost] = UIColor.FrostBlue,
                [Poison] = UIColor.ForestGreen,
                [Lightning] = UIColor.Yellow,
                [Spirit] = UIColor.Gray,
                [Blood] = UIColor.BrightRed,
                [StaminaDrain] = UIColor.LightYellow,
            };

            public static UIColor GetColor(string emoji) => ColorMap.TryGetValue(emoji, out var c) ? c : ColorDefaultIcon;
        }

        private static readonly Dictionary<(ItemDrop.ItemData, int), string> CachedTooltips = new();

        public static void ClearCache()
        {
            Info("Clear tooltip summary cache");
            CachedTooltips.Clear();
        }

        public static string GetTooltipSummary(this ItemDrop.ItemData item, int stackOverride = -1)
        {
            // The key pairs the item with the stack override, so the inventory view (-1) and each
            // trader stack size are cached apart; nothing here clears an entry when the item's
            // state changes, only ClearCache does.
            if (CachedTooltips.TryGetValue((item, stackOverride), out var value))
            {
                // Return calculated tooltip string from previously cached tooltip for the item. Covers the most common reason
                // this method is called multiple times: to handle mouse hover repeatly, which would other recalculate.
                return value;
            }

            Info($"Generate summary tooltip info for {item.GetName()}");

            // Track if any icons were generated for the first section of the tooltip. This
            // knowledge is used to determine if a blank line separator is needed between that
            // icon block and later sections.
            bool hasIcons = false;

            // Create the full tooltip string for an item.
            string CreateTooltip()
            {
                // pos=60 puts movement at a fixed offset after the weight, so it stays in place
                // whatever the weight's width.
                var weightStr = string.Format("<color={0}>{1}<pos=60>{2}</pos></color>", ColorFooter, Weight(), Movement());
                var footerStr = string.Format("<color={0}>{1}</color>", ColorFooter, HintShowMore());
                var statsStr = string.Empty;

                // Create a left-aligned (weight, movement), center-aligned, right-aligned
                // tooltip text. Use of align left/center/right, line height, and position don't
                // combine in TMP so helpfully.

                string HintShowMore()
                {
                    // Determine keycode to use for showing more.
                    KeyCode key = Configs.TooltipDetailKey.Value;
                    return !Configs.TooltipShowHint.Value
                           || key == KeyCode.None
                        ? string.Empty
                        : "⬇ $ui_hold " + KeyStr(key);
                }

                // The footer block sits at line-height 0, so its three lines draw on top of each
                // other at one height and differ only by alignment; that is how left, centre and
                // right text share one row.
                return "\n<align=center>" + Summary() + "</align>" +
                    "<line-height=3em>\n</line-height>" +
                    "<line-height=0><size=-1>" +
                        "<align=left>" + weightStr + "</align>\n" +
                        "<align=center>" + statsStr + "</align>\n" +
                        "<align=right>" + footerStr + "</align>" +
                    "</size></line-height>";
            }

            string Summary()
            {
                var lines = new List<string>();
                lines.Add(Description());
                // StatsIcons must run before the loop below reads hasIcons; reordering these calls
                // would make the separator test see a stale flag.
                lines.Add(StatsIcons()); // sets hasIcons flag
                lines.Add(SpecialAttackMessages());
                lines.Add(ExternalModInfo());
                lines.Add(Resistances());
                lines.Add(NoTeleport());
                lines.Add(StatusEffects());

                var sb = new System.Text.StringBuilder();
                // Blank sections are dropped before indexing, so a section returning string.Empty
                // adds neither a line nor a separator.
                foreach (var (line, idx) in lines.Where(s => !s.IsNullOrWhiteSpace()).WithIndex())
                {
                    // idx counts only the non-blank lines, so the extra blank line goes after the
                    // first shown line (normally the description) and only when some icon block
                    // produced output.
                    if (idx == 1 && hasIcons)
                    {
                        sb.Append("\n");
                    }

                    sb.Append(line + "\n");
                }

                // Trim removes the trailing newline from the last line and the leading newline
                // that several sections carry for spacing.
                return sb.ToString().Trim();
            }

            string Description()
            {
                string desc = item.m_shared.m_description;
                // The description is localized only for this test; the raw token is still the one
                // shown, and an empty result falls back to the item name.
                if (desc.Localize().Trim() == string.Empty)
                {
                    // No original description, use item name instead (sticks, stones often)
                    desc = item.GetName();
                }

                return string.Format("<color={0}>{1}</color>", ColorOffWhite, desc);
            }

            string ExternalModInfo()
            {
                // Supplemental info that other mods attach to the item.
                var str = item.GetTooltipExtra().Trim();
                return string.IsNullOrEmpty(str) ? string.Empty : $"\n<color={ColorDefaultMsg}>{str}</color>";
            }

            string Weight()
            {
                // With the override at -1 this is the item's own weight; a trader passes its stack
                // size so the weight of the stack on sale is shown.
                return $"⚖ {item.GetWeight(stackOverride):0.#}";
            }

            string CoinValue()
            {
                return item.m_shared.m_value > 0
                    ? IconString("💰", item.GetValue().ToString("N0"))
                    : string.Empty;
            }

            string NoTeleport()
            {
                // Both conditions must fail for the warning to show, so the TeleportAll global key
                // hides it for every item.
                return item.m_shared.m_teleportable || ZoneSystem.instance.GetGlobalKey(GlobalKeys.TeleportAll)
                    ? string.Empty
                    : $"\n<color={ColorDefaultMsg}>$item_noteleport</color>";
            }

            // Status effects of the item, shown with their Valheim tooltip values. A set effect also
            // shows how many pieces of the set are worn.
            string StatusEffects()
            {
                var effects = new List<StatusEffect>
                {
                    item.m_shared.m_fullAdrenalineSE,
                    item.m_shared.m_attackStatusEffect,
                    item.m_shared.m_equipStatusEffect,
                    item.m_shared.m_consumeStatusEffect,
                    item.m_shared.m_perfectBlockStatusEffect,
                    item.m_shared.m_setStatusEffect,
                };

                // Unity's overloaded bool test drops both null fields and destroyed effect
                // objects.
                effects.RemoveAll(se => !se);
                if (effects.Count == 0)
                {
                    return string.Empty;
                }

                var icons = new List<string>();
                var sb = new System.Text.StringBuilder();

                // Duration of status effects only applies to consumable foods.
                if (item.IsItemType(ItemDrop.ItemData.ItemType.Consumable))
                {
                    // Add status effect duration.
                    foreach (var effect in effects)
                    {
                        // One clock icon is added per effect, so a consumable with two effects
                        // shows two durations; an effect with a zero m_ttl adds nothing.
                        AddIcon(icons, Icon.Clock, effect.m_ttl);
                    }
                }

                if (icons.Count > 0)
                {
                    sb.Append(CombineIcons(icons) + "\n");
                }

                // Scan for all possibly use status effects on an item. Use Valheim values for proper tooltip.
                float skill = Player.m_localPlayer.GetSkillLevel(item.m_shared.m_skillType);
                foreach (var effect in effects)
                {
                    // SetLevel changes the effect object itself before its tooltip string is read,
                    // so the text matches this item's quality and the player's skill.
                    effect.SetLevel(item.m_quality, skill);

                    // Everything except for set-effects is the default color.
                    var color = ColorDefaultMsg;
                    var amountString = string.Empty;

                    // Set bonus shows a meter of how many set pieces are worn.
                    int setSize = item.m_shared.m_setSize;
                    // The meter is added only for the set effect and only when the item declares a
                    // set size above zero.
                    if (setSize > 0 && effect == item.m_shared.m_setStatusEffect)
                    {
                        var count = Player.m_localPlayer.GetSetCount(item.m_shared.m_setName);

                        // A set effect not yet triggered should be a dimmer color.
                        if (count < setSize)
                        {
                            color = ColorDefaultMsgDim;
                        }

                        amountString = "\n" + Zen.Lib.UI.CreateMeter("🔘", "🟣", UIColor.Orange, UIColor.DarkOrange, count, setSize, setSize);
                    }

                    // Most effects should prefix the message with the effect name, but some cases that duplicates other info, like
                    // the consumables actual name. Special case that here.
                    string label = effect != item.m_shared.m_consumeStatusEffect && !item.GetName().Localize().Contains(effect.m_name.Localize())
                        ? effect.m_name + ": " : string.Empty;

                    // Use the $se_* entry of Valheim's native status effect tooltip text, if it has one.
                    var match = System.Text.RegularExpressions.Regex.Match(effect.GetTooltipString(), @"\$se_[^\n]+");
                    // When neither a $se_ entry nor a label exists, the effect adds no line.
                    if (match.Success)
                    {
                        sb.Append($"\n<color={color}>{label}{match.Value}{amountString}</color>");
                    }
                    else if (label != string.Empty)
                    {
                        // No entry, show the status effect name as is (set-effect case)
                        sb.Append($"\n<color={color}>{label}{amountString}</color>");
                    }
                }

                return sb.ToString();
            }

            // Damage resistances of the item.
            string Resistances()
            {
                return SE_Stats.GetDamageModifiersTooltipString(item.m_shared.m_damageModifiers);
            }

            string Defense()
            {
                if (!item.IsEquipable())
                {
                    return string.Empty;
                }

                var icons = new List<string>();
                if (item.IsWeapon() || item.IsShield())
                {
                    // Block power uses the (level based) base value.
                    AddIcon(icons, Icon.Shield, item.GetBaseBlockPower());

                    // Max block charges value is only applicable if the block charges option is enabled.
                    int maxBlockCharges = item.m_shared.m_buildBlockCharges ? item.m_shared.m_maxBlockCharges : 0;
                    AddIcon(icons, Icon.Pow, maxBlockCharges);
                }

                if (item.IsArmor())
                {
                    // Display armor adjusted value.
                    AddIcon(icons, Icon.Armor, item.GetArmor());
                }

                return CombineIcons(icons);
            }

            string StatsIcons()
            {
                // Combines all the icon blocks into the first block of the tooltip.
                var list = new List<string>();

                AddIfExists(list, Attack());
                AddIfExists(list, Defense());
                AddIfExists(list, Food());
                AddIfExists(list, CoinValue());

                return CombineIcons(list);

                // Adds the text to the list unless it is empty or whitespace.
                bool AddIfExists(List<string> list, string str)
                {
                    if (str.IsNullOrWhiteSpace()) { return false; }
                    list.Add(str);
                    return true;
                }
            }

            string Attack()
            {
                // Only certain item types qualify for this section.
                if (!(item.IsWeapon() || item.IsItemType(ItemDrop.ItemData.ItemType.Ammo)
                        || item.IsItemType(ItemDrop.ItemData.ItemType.AmmoNonEquipable)))
                {
                    return string.Empty;
                }

                // The default damage icon is different for bows and arrows.
                string damageEmoji = null; // Default damage icon. For all but bows and arrows.

                // Select the damage icon based on attack types. This icon is used for simple damage types if possible for compactness.
                var rangedList = new[] { Skills.SkillType.Bows, Skills.SkillType.Crossbows, };
                if (rangedList.Contains(item.m_shared.m_skillType))
                {
                    damageEmoji = Icon.Bow; // bow damage
                }

                if (item.IsItemType(ItemDrop.ItemData.ItemType.Ammo) ||
                    item.IsItemType(ItemDrop.ItemData.ItemType.AmmoNonEquipable))
                {
                    damageEmoji = Icon.Arrow; // arrow damage
                }

                List<string> icons = new();
                HitData.DamageTypes dmg = item.GetDamage();
                // For bows, crossbows and ammo the damage, slash, blunt and pierce values all show
                // under the one ranged icon, so they can't be told apart.
                AddIcon(icons, damageEmoji ?? Icon.Dmg, dmg.m_damage);
                AddIcon(icons, damageEmoji ?? Icon.Slash, dmg.m_slash);
                AddIcon(icons, damageEmoji ?? Icon.Blunt, dmg.m_blunt);
                AddIcon(icons, Icon.Pickaxe, dmg.m_pickaxe);
                // Pierce is shown only when it differs from pickaxe damage; when they match, the
                // pickaxe icon stands for both.
                if (!Mathf.Approximately(dmg.m_pickaxe, dmg.m_pierce))
                {
                    // If not the same, show separately.
                    AddIcon(icons, damageEmoji ?? Icon.Pierce, dmg.m_pierce);
                }

                AddIcon(icons, Icon.Axe, dmg.m_chop);
                AddIcon(icons, Icon.Fire, dmg.m_fire);
                AddIcon(icons, Icon.Frost, dmg.m_frost);
                AddIcon(icons, Icon.Lightning, dmg.m_lightning);
                AddIcon(icons, Icon.Poison, dmg.m_poison);
                AddIcon(icons, Icon.Spirit, dmg.m_spirit);

                // item.GetDamage() does not cover the eitr, health cost of special attacks.
                var attack = item.m_shared.m_attack ?? item.m_shared.m_secondaryAttack;
                if (attack != null && item.IsWeapon())
                {
                    AddIcon(icons, Icon.Magic, attack.m_attackEitr);
                    AddIcon(icons, Icon.Blood, attack.m_attackHealth);
                    // Percentage health cost shares the blood icon with flat health cost and is
                    // marked apart only by the "%" suffix.
                    AddIcon(icons, Icon.Blood, attack.m_attackHealthPercentage, "%");
                }

                return CombineIcons(icons);
            }

            // Show messages explaining additional attack special damage types bonus data
            string SpecialAttackMessages()
            {
                Attack attack = item.m_shared.m_attack ?? item.m_shared.m_secondaryAttack;
                if (!item.IsWeapon() || attack == null)
                {
                    return string.Empty;
                }

                var list = new List<string>();

                // Display text for damage multipliers & spawn on hit attacks.
                if (attack.m_damageMultiplierPerMissingHP != 0)
                {
                    list.Add("$item_damagemultiplierhp");
                }

                if (attack.m_damageMultiplierByTotalHealthMissing != 0)
                {
                    list.Add("$item_damagemultipliertotal");
                }

                if (attack.m_spawnOnHit)
                {
                    // Spawn on hit (generally AOE) is complicated. It could be directly an AOE, or a thing that has various
                    // AOE embedded in it, or emits small bits of damage. Prefer the 'name' of Aoe types.
                    GameObject obj = attack.m_spawnOnHit;
                    if (obj.TryGetComponent<Aoe>(out var aoe))
                    {
                        list.Add(aoe.m_name);
                    }
                    else if (obj.TryGetComponent<ItemDrop>(out var itemDrop))
                    {
                        list.Add(itemDrop.GetName());
                    }
                    else
                    {
                        list.Add(obj.name);
                    }
                }

                if (list.Count == 0)
                {
                    return string.Empty;
                }
                else
                {
                    // String.Join with a null receiver is the static-style call the extension
                    // makes; entries are one per line under a leading blank line.
                    return string.Format("\n<color={0}>{1}</color>", ColorDefaultMsg, list.Join(null, "\n"));
                }
            }

            string Food()
            {
                // Use the item data of the appended tooltip item when present.
                ItemDrop.ItemData data = item.m_shared.m_appendToolTip
                    ? item.m_shared.m_appendToolTip.m_itemData
                    : item;

                if (!data.IsItemType(ItemDrop.ItemData.ItemType.Consumable))
                {
                    return string.Empty;
                }

                float food = data.m_shared.m_food;
                float foodStamina = data.m_shared.m_foodStamina;
                float foodEitr = data.m_shared.m_foodEitr;

                var icons = new List<string>();
                AddIcon(icons, Icon.Health, food);
                AddIcon(icons, Icon.Stamina, foodStamina);
                AddIcon(icons, Icon.Magic, foodEitr);

                return CombineIcons(icons);
            }

            string Movement()
            {
                float moveAmount = item.m_shared.m_movementModifier;
                if (moveAmount == 0)
                {
                    return string.Empty;
                }

                string sign = moveAmount > 0 ? "+" : string.Empty;

                // Show movement in a dimmer color when not equipped.
                string str = $"🏃 {sign}{moveAmount * 100f}%";
                return !item.m_equipped
                    ? $"<color={ColorFooterDim}>{str}</color>"
                    : str;
            }

            string CombineIcons(List<string> list)
            {
                // In Default mode every icon block is empty and hasIcons stays false, so no
                // separator line is added.
                if (Configs.TooltipDisplayMode.Value == TooltipStyle.Default)
                {
                    return string.Empty;
                }

                if (list.Count > 0)
                {
                    hasIcons = true;
                }

                return list.Join(null, "    ");
            }

            // The result is stored even when it came out empty, so an item summarised while icons
            // were disabled keeps that text until ClearCache runs.
            return CachedTooltips[(item, stackOverride)] = CreateTooltip();
        }

        public static bool IsDetailMode()
        {
            return Configs.TooltipDisplayMode.Value == TooltipStyle.Detailed || IsPressed(Configs.TooltipDetailKey.Value);
        }

        private static bool IsPressed(KeyCode key)
        {
            // Handles keyboard input for the holdable keys of valid this feature.
            if (ZInput.IsGamepadActive())
            {
            // Gamepad users use a different pattern to expanded tooltips.
            return ZInput.GetButton("JoyButtonY");
            }

            // Left and right modifiers count as the same key, so either one matches whichever side
            // was configured.
            return key switch
            {
                KeyCode.LeftControl or KeyCode.RightControl => (ZInput.GetKey(KeyCode.RightControl)
                    || ZInput.GetKey(KeyCode.LeftControl)),
                KeyCode.LeftAlt or KeyCode.RightAlt => (ZInput.GetKey(KeyCode.RightAlt) || ZInput.GetKey(KeyCode.LeftAlt)),
                KeyCode.LeftShift or KeyCode.RightShift => (ZInput.GetKey(KeyCode.RightShift)
                    || ZInput.GetKey(KeyCode.LeftShift)),
                KeyCode.LeftCommand or KeyCode.RightCommand => (ZInput.GetKey(KeyCode.RightCommand)
                    || ZInput.GetKey(KeyCode.LeftCommand)),
                KeyCode.LeftWindows or KeyCode.RightWindows => (ZInput.GetKey(KeyCode.LeftWindows)
                || ZInput.GetKey(KeyCode.RightWindows)),
                KeyCode.None => false,
                _ => ZInput.GetKey(key),
            };
        }

        private static string KeyStr(KeyCode key)
        {
            // On a gamepad the hint names the Y button token whatever key is configured.
            if (ZInput.IsGamepadActive())
            {
                return "$KEY_JoyButtonY";
            }

            return key switch
            {
                KeyCode.LeftControl => "Ctrl",
                KeyCode.RightControl => "Ctrl",
                KeyCode.LeftAlt => "Alt",
                KeyCode.RightAlt => "Alt",
                KeyCode.LeftShift => "Shift",
                KeyCode.RightShift => "Shift",
                KeyCode.LeftCommand => "Cmd",
                KeyCode.RightCommand => "Cmd",
                KeyCode.LeftWindows => "Win",
                KeyCode.RightWindows => "Win",
                _ => key.ToString()
            };
        }

        [HarmonyTranspiler]
        [HarmonyPatch(typeof(UITooltip), nameof(UITooltip.LateUpdate))]
        private static IEnumerable<CodeInstruction> UITooltip_LateUpdate(IEnumerable<CodeInstruction> codes)
        {
            // Vanilla tooltip delay is 0.5 seconds. Replace it with the configured delay, if one is set.
            float ConfigDelay(float defaultValue)
            {
                // The config is read in tenths of a second, e.g. 5 gives 0.5s; a negative value
                // keeps the game's constant.
                return Configs.TooltipDelay.Value >= 0 ? (float)Configs.TooltipDelay.Value / 10 : defaultValue;
            }

            CodeMatch[] matches =
            {
                new(OpCodes.Ldfld, AccessTools.Field(typeof(UITooltip), "m_showTimer")),
                new(OpCodes.Ldc_R4, 0.5f)
            };

            return new CodeMatcher(codes)
                .MatchEndForward(matches)
                .ThrowIfInvalid("Unable to match IL sequence for tooltip delay")
                .Advance(1)
                .Insert(new CodeInstruction(OpCodes.Call, ((System.Func<float, float>)ConfigDelay).Method))
                .InstructionEnumeration();
        }

        [HarmonyTranspiler]
        [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Update))]
        private static IEnumerable<CodeInstruction> InventoryGui_Update(IEnumerable<CodeInstruction> codes)
        {
            bool IsKeyPressed(string keyStr)
            {
                // Look for key press modifier in detailed mode
                return Configs.TooltipDisplayMode.Value == TooltipStyle.Detailed
                    && ZInput.GetButtonDown(keyStr);
            }

            // Replace the JoyButtonY button check so it only applies in detailed mode.
            CodeMatch[] matches =
                {
                    new CodeMatch(OpCodes.Ldstr, "JoyButtonY"),
                    new CodeMatch(OpCodes.Call, AccessTools.DeclaredMethod(typeof(ZInput), nameof(ZInput.GetButtonDown))),
                    new CodeMatch(OpCodes.Brtrue)
                };

            return new CodeMatcher(codes)
                .MatchStartForward(matches)
                .ThrowIfInvalid("Unable to match JoyButtonY IL sequence for tooltip style toggle")
                .Advance(1)
                .Set(OpCodes.Call, ((System.Func<string, bool>)IsKeyPressed).Method)
                .InstructionEnumeration();
        }

        /// <summary>
        /// Add an icon with its value to the list, unless the value is zero or icons are not shown.
        /// </summary>
        internal static bool AddIcon(List<string> list, string emoji, float value, string suffix = null,
            UIColor color = null)
        {
            // Exact zero is skipped; small nonzero values still show, e.g. 0.04 prints as "0"
            // under the 0.# format.
            if (value == 0 || Configs.TooltipDisplayMode.Value == TooltipStyle.Default)
            {
                return false;
            }

            suffix ??= string.Empty;
            list.Add(IconString(emoji, $"{value:0.#}{suffix}", color));
            return true;
        }

        /// <summary>
        /// Create the colorized tooltip icon with its value. <see cref="AddIcon"/> provides an all-in-one method that also
        /// adds it to a list of icons.
        /// </summary>
        internal static string IconString(string emoji, string value, UIColor color = null)
        {
            // Custom override color before reaching the default value.
            color ??= Icon.GetColor(emoji);

            return "<nobr>" + string.Format(
                "<size=+4>" +
                "<color={0}>{1}</color>" +
                $"</size>" +
                "{2}" +
                "<color={3}>" +
                "<size=-2>" +
                "{4}" +
                $"</size>" +
                "</color>" +
                "</nobr>", color, emoji, "<space=2px>", ColorNumbers, value);
        }
    }
}
