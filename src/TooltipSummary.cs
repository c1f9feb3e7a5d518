/*
 * Builds the compact item tooltip. GetTooltipSummary gathers the description, icon rows for
 * damage, defense, food and value, and colored message lines, then Format wraps them with a footer
 * of weight, movement and a hold-key hint. Add, IconText and the nested CombineIcons read the
 * display-mode config, so Abstract mode drops icon rows while text sections remain. An item that
 * appends another item's tooltip recurses into it with appended set, getting back only the body.
 * Two transpilers make the tooltip delay configurable and hide the gamepad Y press from
 * InventoryGui.Update while summaries are active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using Zen;
using Zen.Lib;
using Color = UnityEngine.Color;

namespace SyleMex.Section;

[HarmonyPatch]
internal static class TooltipSummary
{
    // Define the Color Palette
    private static readonly UIColor ColorOffWhite = (Color)new(1, 1, 1, 0.75f);
    private static readonly UIColor ColorNumbers = UIColor.ValheimBeige;
    private static readonly UIColor ColorDefaultIcon = UIColor.ValheimTooltipTitle;

    private static readonly UIColor ColorFooter = UIColor.ValheimBeige;
    /// <summary>
    /// Same beige at alpha 0.2, used to fade the movement modifier of an item that is not equipped.
    /// </summary>
    private static readonly UIColor ColorFooterDim = UIColor.ValheimBeige.Color with { a = 0.2f };

    private static readonly UIColor ColorDefaultMsg = UIColor.Orange;
    private static readonly UIColor ColorDefaultMsgDim = UIColor.DarkOrange;

    private static class Icon
    {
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
        public const string Poison = "💀\ufe0e";
        public const string Spirit = "🌀";
        public const string Blood = "🩸";
        public const string Shield = "🛡\ufe0f";
        public const string Parry = "⇄\ufe0f";
        public const string Armor = "🔰";
        public const string ArmorSet = "🥼";

        public const string Clock = "⏱";
        public const string Heal = "💗";
        public const string Pow = "💥";

        /// <summary>
        /// Keyed by glyph string; glyphs not listed, such as Armor or Bow, fall back to
        /// ColorDefaultIcon through GetColor.
        /// </summary>
        private static readonly Dictionary<string, UIColor> ColorMap = new()
        {
            { Icon.Health, UIColor.LightRed },
            { Icon.Stamina, UIColor.LightYellow },
            { Icon.Magic, UIColor.LightPurple },

            { Icon.Fire, UIColor.LightRed },
            { Icon.Frost, UIColor.FrostBlue },
            { Icon.Poison, UIColor.ForestGreen },
            { Icon.Lightning, UIColor.Yellow },
            { Icon.Spirit, UIColor.Gray },
            { Icon.Blood, UIColor.BrightRed },
            { Icon.StaminaDrain, UIColor.LightYellow },
        };

        public static UIColor GetColor(string emoji)
        {
            return ColorMap.TryGetValue(emoji, out var color) ? color : ColorDefaultIcon;
        }
    }

    /// <summary>
    /// Summaries apply in every mode except Detailed; in Detailed, IsDetailMode always reports true
    /// and the Y intercept passes presses through.
    /// </summary>
    public static bool IsFeatureEnabled => Configs.TooltipDisplayMode.Value != TooltipStyle.Detailed;

    /// <summary>
    /// Zero values are dropped, so a stat the item lacks never gets an icon. In Abstract mode
    /// nothing is added and false is returned. Numbers use "0.#": 12 gives "12", 3.14 gives "3.1".
    /// </summary>
    internal static bool Add(List<string> list, string emoji, float value, string suffix = null, UIColor color = null)
    {
        if (value == 0 || Configs.TooltipDisplayMode.Value == TooltipStyle.Abstract)
            return false;
        suffix ??= string.Empty;
        // With suffix "%" and value 2.5 the text is "2.5%"; a null color is resolved later by
        // IconText.
        list.Add(IconText(emoji, $"{value:0.#}{suffix}", color));
        return true;
    }

    internal static string IconText(string emoji, string value, UIColor color = null)
    {
        // A null color means the glyph is looked up in Icon's map, so element icons get their own
        // tint and the rest use the title color.
        color ??= Icon.GetColor(emoji);
        // nobr keeps glyph and number from wrapping apart; the glyph is drawn 4 units larger and
        // the number 2 smaller, with a 2px gap between.
        return $"<nobr><size=+4><color={color}>{emoji}</color></size>{"<space=2px>"}" +
               $"<color={ColorNumbers}><size=-2>{value}</size></color></nobr>";
    }

    public static string Format(string description, string footerLeft = "", string footerCenter = "")
    {
        // Empty when the hint is turned off or no key is bound; otherwise a localized hold token
        // plus the key label, which is the gamepad Y token while a pad is active.
        string HintShowMore()
        {
            var key = Configs.TooltipDetailKey.Value;
            return !Configs.TooltipShowHint.Value || key == KeyCode.None
                ? string.Empty
                : "⬇ $ui_hold " + KeyStr(key);
        }

        description ??= string.Empty;
        // line-height=0 stops the three footer lines from advancing, so the left, center and right
        // segments share one row below the 3em gap.
        return
            "\n" +
            $"<align=center>{description}</align>" + //Item stats and description
            $"<line-height=3em>\n</line-height>" + //Spacing between stats and footer
            "<line-height=0>" +
            $"<size=-1>" + // Start Footer
            string.Format("<align=left><color={0}>{1}</color></align>\n", ColorFooter, footerLeft) + // Footer, left aligned
            string.Format("<align=center><color={0}>{1}</color></align>\n", ColorFooter,
                footerCenter) + // Footer, center aligned
            string.Format("<align=right><color={0}>{1}</color></align>", ColorFooter, HintShowMore()) + // Footer, right aligned
            "</size>" + // End Footer
            "</line-height>";
    }

    public static bool IsDetailMode()
    {
        // True when summaries are off or the detail key is held, so callers get true in either
        // case.
        return !IsFeatureEnabled || IsDetailKeyPressed();
    }

    public static bool IsDetailKeyPressed()
    {
        // A gamepad takes over entirely: only the Y button counts, whatever key is configured.
        if (ZInput.IsGamepadActive())
        {
            return ZInput.GetButton("JoyButtonY");
        }

        // Modifier keys match either side: a configured LeftControl is also satisfied by holding
        // RightControl.
        return Configs.TooltipDetailKey.Value switch
        {
            KeyCode.LeftControl or KeyCode.RightControl =>
                ZInput.GetKey(KeyCode.LeftControl) || ZInput.GetKey(KeyCode.RightControl),
            KeyCode.LeftAlt or KeyCode.RightAlt => ZInput.GetKey(KeyCode.LeftAlt) || ZInput.GetKey(KeyCode.RightAlt),
            KeyCode.LeftShift or KeyCode.RightShift => ZInput.GetKey(KeyCode.LeftShift) ||
                                                       ZInput.GetKey(KeyCode.RightShift),
            KeyCode.LeftCommand or KeyCode.RightCommand => ZInput.GetKey(KeyCode.LeftCommand) ||
                                                           ZInput.GetKey(KeyCode.RightCommand),
            KeyCode.LeftWindows or KeyCode.RightWindows => ZInput.GetKey(KeyCode.LeftWindows) ||
                                                           ZInput.GetKey(KeyCode.RightWindows),
            _ => ZInput.GetKey(Configs.TooltipDetailKey.Value)
        };
    }

    private static string KeyStr(KeyCode key)
    {
        // With a gamepad the label is the Y button's localization token, matching
        // IsDetailKeyPressed.
        if (ZInput.IsGamepadActive())
            return "$KEY_JoyButtonY";
        // Left and right variants share one short label; any other key uses its enum name, so
        // KeyCode.Tab gives "Tab".
        return key switch
        {
            KeyCode.LeftControl or KeyCode.RightControl => "Ctrl",
            KeyCode.LeftAlt or KeyCode.RightAlt => "Alt",
            KeyCode.LeftShift or KeyCode.RightShift => "Shift",
            KeyCode.LeftCommand or KeyCode.RightCommand => "Cmd",
            KeyCode.LeftWindows or KeyCode.RightWindows => "Win",
            _ => key.ToString()
        };
    }

    /// <summary>
    /// stackOverride goes to GetWeight so the footer shows that stack's weight; appended skips the
    /// footer and returns only the body, as the recursive call for an appended item does.
    /// </summary>
    public static string GetTooltipSummary(this ItemDrop.ItemData item, int stackOverride, bool appended = false)
    {
        Logging<Plugin>.Info($"{(appended ? "Append" : "Generate")} summary tooltip info for {item.GetName()}, stack: {stackOverride}");
        // Set by CombineIcons while the sections are built; Summary reads it afterwards to decide
        // on the spacer line.
        bool hasIcons = false;

        // Drops empty sub-rows so StatsIcons never joins blank entries with separators.
        bool AddIfExists(List<string> list, string str)
        {
            if (str.IsNullOrWhiteSpace())
                return false;
            list.Add(str);
            return true;
        }

        string CreateTooltip()
        {
            // Footer 1 is character movement modifiers
            var footerLeft = $"{Weight()}<pos=60>{Movement()}</pos>";

            return Format(Summary(), footerLeft);
        }

        string Summary()
        {
            // Every section is evaluated here, before the loop, so hasIcons already reflects all
            // icon rows when the loop checks it.
            string[] sections =
            {
                Description(),
                StatsIcons(),
                SpecialAttackMessages(),
                ExternalModInfo(),
                Resistances(),
                NoTeleport(),
                StatusEffects(),
                AppendedItemData()
            };

            var text = new StringBuilder();
            // Description always yields at least its color tags, so it stays at index 0 after
            // filtering; when any icons exist, an extra newline separates it from the next
            // non-empty section.
            foreach (var (section, index) in sections.Where(s => !s.IsNullOrWhiteSpace()).WithIndex())
            {
                if (index == 1 && hasIcons) text.Append("\n");
                text.Append(section + "\n");
            }

            // Trim removes the leading and trailing line breaks that the message sections carry.
            return text.ToString().Trim();
        }

        string AppendedItemData()
        {
            // Recurses into the item named by the append tooltip with appended true; a null link
            // at either step yields an empty section.
            return item.m_shared.m_appendToolTip?.m_itemData?.GetTooltipSummary(stackOverride, true) ?? string.Empty;
        }

        string Description()
        {
            var desc = item.m_shared.m_description;
            // If description is empty, set the description to the name (if appended and desc is empty, the appendment method will handle this)
            if (!appended && desc.Localize().Trim() == string.Empty)
                desc = item.GetName();
            // If appending, put the appendment on a new line (unless description is empty)
            if (appended && desc.Length > 0)
                desc = "\n" + desc;
            return $"<color={ColorOffWhite}>{desc}</color>";
        }

        // This method allows external mods to provide their own append data
        string ExternalModInfo()
        {
            // Text from GetTooltipExtra appears as one orange block after a blank line;
            // whitespace-only text is dropped.
            var extra = item.GetTooltipExtra().Trim();
            return extra == string.Empty ? string.Empty : $"\n<color={ColorDefaultMsg}>{extra}</color>";
        }

        // Weight of stackOverride items in "0.#": 7.5 shows as "⚖ 7.5" and 20 as "⚖ 20".
        string Weight() => $"⚖ {item.GetWeight(stackOverride):0.#}";

        string Movement()
        {
            // A modifier of -0.05 gives "🏃 -5%"; only positive values get an explicit plus, since
            // negatives already carry their sign.
            var mod = item.m_shared.m_movementModifier;
            if (mod == 0)
                return string.Empty;
            var sign = mod > 0 ? "+" : string.Empty;
            string text = $"🏃 {sign}{mod * 100}%";
            // Dimmed with ColorFooterDim while the item is not equipped.
            if (!item.m_equipped)
                text = $"<color={ColorFooterDim}>{text}</color>";
            return text;
        }

        // Coin Value
        string CoinValue()
        {
            // Items whose shared value is zero or less show nothing; otherwise GetValue is shown
            // with N0 group separators, so 1500 appears as 1,500 in an English culture.
            if (item.m_shared.m_value <= 0)
                return string.Empty;
            return IconText("💰", item.GetValue().ToString("N0"));
        }

        // No Teleport if the item is not teleportable, unless the world allows teleporting everything
        string NoTeleport()
        {
            if (!item.m_shared.m_teleportable && !ZoneSystem.instance.GetGlobalKey(GlobalKeys.TeleportAll))
                return $"\n<color={ColorDefaultMsg}>$item_noteleport</color>";
            return string.Empty;
        }

        // This method handles status effects tooltips
        // Note the context! If we pass an item that has nothing to do with the status effect, it paints the item with the wrong brush
        string StatusEffects()
        {
            // Every status-effect slot an item can carry; unset slots are removed next.
            var effects = new List<StatusEffect>
            {
                item.m_shared.m_fullAdrenalineSE, item.m_shared.m_attackStatusEffect, item.m_shared.m_equipStatusEffect,
                item.m_shared.m_consumeStatusEffect, item.m_shared.m_perfectBlockStatusEffect, item.m_shared.m_setStatusEffect
            };

            // Unity's bool conversion treats null and destroyed objects alike, so both are
            // dropped.
            effects.RemoveAll(e => !e);

            if (effects.Count == 0)
                return string.Empty;

            var list = new List<string>();
            var sb = new StringBuilder();

            // This makes it a lot easier to tell at a glance which effects can degrade
            if (item.IsItemType(ItemDrop.ItemData.ItemType.Consumable))
                foreach (var e in effects)
                {
                    // Add skips a zero ttl, so only effects with a duration get a clock icon.
                    Add(list, Icon.Clock, e.m_ttl);
                }

            if (list.Count > 0)
            {
                // Going through CombineIcons also sets hasIcons, and in Abstract mode the row
                // comes back empty.
                sb.Append(CombineIcons(list) + "\n");
            }

            // Display the tooltip for each effect
            float itemSkillLevel = Player.m_localPlayer.GetSkillLevel(item.m_shared.m_skillType);
            foreach (var se in effects)
            {
                se.SetLevel(item.m_quality, itemSkillLevel);
                var color = ColorDefaultMsg;
                var extraInfo = string.Empty;
                // Set bonus: dimmed until the player wears the full set, with a meter of equipped
                // count against set size appended.
                if (item.m_shared.m_setSize > 0 && se == item.m_shared.m_setStatusEffect)
                {
                    var numEquipped = Player.m_localPlayer.GetSetCount(item.m_shared.m_setName);
                    if (numEquipped < item.m_shared.m_setSize)
                    {
                        color = ColorDefaultMsgDim;
                    }

                    extraInfo = "\n" + UI.CreateMeter("🔘", "🟣", UIColor.Orange, UIColor.DarkOrange, numEquipped, item.m_shared.m_setSize, item.m_shared.m_setSize);
                }

                // The name is left out for the consume effect and when the localized item name
                // already contains the effect's localized name.
                string namePrefix = se == item.m_shared.m_consumeStatusEffect ||
                                      item.GetName().Localize().Contains(se.m_name.Localize())
                    ? string.Empty
                    : se.m_name + ": "; // Setting name is sometimes part of setting description
                var seTooltip = se.GetTooltipString();
                // Only the first line starting at a $se_ token is kept; with no match, a line
                // appears only when a name prefix exists, and otherwise the effect adds nothing.
                Match match = Regex.Match(seTooltip, @"\$se_[^\n]+");
                if (match.Success)
                {
                    var effectDescription = match.Value;
                    sb.Append($"\n<color={color}>{namePrefix}{effectDescription}{extraInfo}</color>");
                }
                else if (namePrefix != string.Empty)
                {
                    sb.Append($"\n<color={color}>{namePrefix}{extraInfo}</color>");
                }
            }

            return sb.ToString();
        }

        // Display armor resistance
        string Resistances()
        {
            // Delegates to the game's formatter for the item's damage modifiers; an empty result
            // is filtered out by Summary.
            return SE_Stats.GetDamageModifiersTooltipString(item.m_shared.m_damageModifiers);
        }

        // Block power, Parry, Armor - only valid shields, weapon and armors
        string Defense()
        {
            if (!item.IsEquipable())
                return string.Empty;
            var list = new List<string>();
            if (item.IsWeapon() || item.IsShield())
            {
                Add(list, Icon.Shield, item.GetBaseBlockPower());
                // Block charges count only when the item builds them; the zero from this choice
                // makes Add skip the icon.
                var charge = item.m_shared.m_buildBlockCharges ? item.m_shared.m_maxBlockCharges : 0;
                Add(list, Icon.Pow, charge);
            }

            if (item.IsArmor())
            {
                Add(list, Icon.Armor, item.GetArmor());
            }

            return CombineIcons(list);
        }

        string StatsIcons()
        {
            // Group everything for one neat line
            var list = new List<string>();
            // Each helper returns an already joined row; joining them with the same separator
            // makes one line.
            AddIfExists(list, Attack());
            AddIfExists(list, Defense());
            AddIfExists(list, Food());
            AddIfExists(list, CoinValue());
            return CombineIcons(list);
        }

        string Attack()
        {
            if (!item.IsWeapon() && !item.IsItemType(ItemDrop.ItemData.ItemType.Ammo) && !item.IsItemType(ItemDrop.ItemData.ItemType.AmmoNonEquipable))
            {
                return string.Empty;
            }
            // Different icon if the weapon is a bow or the item is ammo
            string dmgIcon = null;
            // Physical damage icons switch to the bow glyph for bows and crossbows and to the
            // arrow glyph for ammo, which is checked second and so wins.
            if (item.m_shared.m_skillType is Skills.SkillType.Bows or Skills.SkillType.Crossbows)
                dmgIcon = Icon.Bow;
            if (item.IsItemType(ItemDrop.ItemData.ItemType.Ammo) ||
                item.IsItemType(ItemDrop.ItemData.ItemType.AmmoNonEquipable))
                dmgIcon = Icon.Arrow;
            var list = new List<string>();
            var dmg = item.GetDamage();
            Add(list, dmgIcon ?? Icon.Dmg, dmg.m_damage);
            Add(list, dmgIcon ?? Icon.Slash, dmg.m_slash);
            Add(list, dmgIcon ?? Icon.Blunt, dmg.m_blunt);
            // Pickaxe and element icons keep their own glyph whatever the weapon type.
            Add(list, Icon.Pickaxe, dmg.m_pickaxe);
            // Pierce is hidden when it equals the pickaxe value: pickaxe 20 with pierce 20 shows
            // one icon, with pierce 25 both appear.
            if (!Mathf.Approximately(dmg.m_pickaxe, dmg.m_pierce))
                Add(list, dmgIcon ?? Icon.Pierce, dmg.m_pierce);
            Add(list, Icon.Axe, dmg.m_chop);
            Add(list, Icon.Fire, dmg.m_fire);
            Add(list, Icon.Frost, dmg.m_frost);
            Add(list, Icon.Lightning, dmg.m_lightning);
            Add(list, Icon.Poison, dmg.m_poison);
            Add(list, Icon.Spirit, dmg.m_spirit);
            // The primary attack is used, and the secondary only when there is no primary; costs
            // are listed for weapons, not ammo.
            var attack = item.m_shared.m_attack ?? item.m_shared.m_secondaryAttack;
            if (attack != null && item.IsWeapon())
            {
                Add(list, Icon.Magic, attack.m_attackEitr);
                Add(list, Icon.Blood, attack.m_attackHealth);
                Add(list, Icon.Blood, attack.m_attackHealthPercentage, "%");
            }

            return CombineIcons(list);
        }

        string SpecialAttackMessages()
        {
            var attack = item.m_shared.m_attack ?? item.m_shared.m_secondaryAttack;
            if (!item.IsWeapon() || attack == null)
                return string.Empty;
            var list = new List<string>();
            if (item.m_shared.m_tamedOnly) list.Add("$item_tamedonly");
            if (attack.m_damageMultiplierPerMissingHP != 0) list.Add("$item_damagemultiplierhp");
            if (attack.m_damageMultiplierByTotalHealthMissing != 0) list.Add("$item_damagemultipliertotal");
            // The spawned object is labeled by its Aoe name, else its ItemDrop name, else the raw
            // GameObject name.
            if (attack.m_spawnOnHit)
            {
                var spawn = attack.m_spawnOnHit;
                if (spawn.TryGetComponent(out Aoe area))
                {
                    list.Add(area.m_name);
                }
                else if (spawn.TryGetComponent(out ItemDrop drop))
                {
                    list.Add(drop.GetName());
                }
                else
                {
                    list.Add(spawn.name);
                }
            }

            // Messages are stacked one per line inside a single colored block after a blank line.
            return list.Count == 0 ? string.Empty : $"\n<color={ColorDefaultMsg}>{list.Join(null, "\n")}</color>";
        }

        string Food()
        {
            // Only consumables show food values; zero stats are dropped by Add.
            if (!item.IsItemType(ItemDrop.ItemData.ItemType.Consumable))
                return string.Empty;

            var health = item.m_shared.m_food;
            var stamina = item.m_shared.m_foodStamina;
            var eitr = item.m_shared.m_foodEitr;

            var list = new List<string>();
            Add(list, Icon.Health, health);
            Add(list, Icon.Stamina, stamina);
            Add(list, Icon.Magic, eitr);
            return CombineIcons(list);
        }

        string CombineIcons(List<string> list)
        {
            // In Abstract mode every icon row is empty.
            if (Configs.TooltipDisplayMode.Value == TooltipStyle.Abstract)
                return string.Empty;
            // Any non-empty row, even the consumable clock row, triggers the spacer line in
            // Summary.
            if (list.Count > 0)
                hasIcons = true;
            return list.Join(null, "    ");
        }
        
        // An appended call returns the bare body so the outer tooltip supplies the only footer.
        if (appended)
            return Summary();
        return CreateTooltip();
    }

    [HarmonyTranspiler]
    [HarmonyPatch(typeof(UITooltip), nameof(UITooltip.LateUpdate))]
    private static IEnumerable<CodeInstruction> UITooltip_LateUpdate(IEnumerable<CodeInstruction> codes)
    {
        // Inject configurable tooltip appearance delay
        static float ConfigDelay(float defaultValue) =>
            Configs.TooltipDelay.Value >= 0 ? Configs.TooltipDelay.Value / 10f : defaultValue;
        Func<float, float> configDelay = ConfigDelay;

        // Matches the m_showTimer load followed by the 0.5f constant and inserts the call after
        // that constant, which takes the 0.5f from the stack and returns the delay to use. A
        // TooltipDelay of 3 gives 0.3; any negative value keeps 0.5.
        return new CodeMatcher(codes)
            .MatchEndForward(
                new CodeMatch(OpCodes.Ldfld, AccessTools.Field(typeof(UITooltip), nameof(UITooltip.m_showTimer))),
                new CodeMatch(OpCodes.Ldc_R4, 0.5f))
            .ThrowIfInvalid("Unable to match IL sequence for tooltip delay")
            .Advance(1)
            .Insert(new CodeInstruction(OpCodes.Call, configDelay.Method))
            .InstructionEnumeration();
    }

    [HarmonyTranspiler]
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Update))]
    [HarmonyPriority(Priority.High)]
    private static IEnumerable<CodeInstruction> InventoryGui_Update(IEnumerable<CodeInstruction> codes)
    {
        // Receives the game's GetButtonDown result for JoyButtonY; while summaries are active it
        // always returns false, so the game never sees that press and the held Y button is left to
        // IsDetailKeyPressed.
        bool Intercept(bool isJoyButtonYDown) => (!IsFeatureEnabled && isJoyButtonYDown);

        Func<bool, bool> intercept = Intercept;

        // Anchors on the B check that directly precedes the Y check, so only that Y read is
        // wrapped; ThrowIfInvalid fails the patch if the sequence is not found.
        return new CodeMatcher(codes)
            .MatchEndForward(
                new CodeMatch(OpCodes.Ldstr, "JoyButtonB"),
                new CodeMatch(OpCodes.Call,
                    AccessTools.DeclaredMethod(typeof(ZInput), nameof(ZInput.GetButtonDown))),
                new CodeMatch(OpCodes.Brtrue),
                new CodeMatch(OpCodes.Ldstr, "JoyButtonY"),
                new CodeMatch(OpCodes.Call,
                    AccessTools.DeclaredMethod(typeof(ZInput), nameof(ZInput.GetButtonDown))))
            .ThrowIfInvalid("Unable to match JoyButtonY IL sequence for tooltip style toggle")
            .Advance(1)
            .Insert(new CodeInstruction(OpCodes.Call, intercept.Method))
            .InstructionEnumeration();
    }
}
