/*
 * Keeps the skills dialog open beside the plain inventory and turns it into an extra gamepad
 * navigation group, all gated by AutoOpenSkillsPanel. Opening the inventory with no station or
 * container schedules OnOpenSkills. That prefix, once only, turns the dialog into a framed panel,
 * adds its UIGroupHandler to InventoryGui.m_uiGroups and hides its close button and darkening. The
 * other patches keep Setup from reopening it, pause its Update while its group is unfocused on
 * gamepad, and make OnClose shut other panels first. They also make group selection step over the
 * skills group and hide the skills key hints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

using Zen.Lib;
using Object = UnityEngine.Object;

namespace SyleMex.Section;

[HarmonyPatch]
internal static class SkillsPanel
{
    /// <summary>
    /// Assigned in the OnOpenSkills prefix; until then the Update prefix returns early and the
    /// index intercept never matches it.
    /// </summary>
    private static UIGroupHandler _skillsUIGroup;

    [HarmonyPrefix]
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
    private static void InventoryGui_Show(InventoryGui __instance, Container container)
    {
        if (!Configs.AutoOpenSkillsPanel.Value) return;

        // Automatically open the skills panel
        if (!Player.m_localPlayer.m_currentStation && !container)
        {
            // Deferred one frame because this prefix runs before Show itself has executed.
            Timing.NextFrame(__instance, __instance.OnOpenSkills);
        }
    }

    [HarmonyPrefix]
    [HarmonyPatch(typeof(SkillsDialog), nameof(SkillsDialog.Setup))]
    private static void SkillsDialog_Setup(SkillsDialog __instance, ref bool __runOriginal)
    {
        if (!Configs.AutoOpenSkillsPanel.Value) return;

        if (!InventoryGui.instance.IsSkillsPanelOpen) return;

        // OnClose goes through the prefix below, so if another panel is open, that panel is closed
        // instead and the dialog stays.
        __instance.OnClose();
        __runOriginal = false;
    }

    [HarmonyPrefix]
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnOpenSkills))]
    private static void InventoryGui_OnOpenSkills(InventoryGui __instance)
    {
        if (!Configs.AutoOpenSkillsPanel.Value) return;

        // Setup skills panel frame
        SkillsDialog dialog = __instance.m_skillsDialog;

        _skillsUIGroup = dialog.GetComponent<UIGroupHandler>();
        
        // Once the handler is in m_uiGroups, the rest of the setup has already run and is skipped.
        if (__instance.m_uiGroups.Contains(_skillsUIGroup)) return;

        Transform dest = dialog.transform.Find("SkillsFrame");
        GameObject highlight = Object.Instantiate(__instance.m_infoPanel.Find("selected_frame").gameObject, dest, false);
        highlight.name = highlight.name.Replace("(Clone)", "");
        highlight.transform.SetAsFirstSibling();

        // Setup skills panel group
        _skillsUIGroup.enabled = true;
        _skillsUIGroup.m_groupPriority = 1;
        _skillsUIGroup.m_enableWhenActiveAndGamepad = highlight;
        _skillsUIGroup.SetActive(false);
            
        // Move skill panel to bottom
        __instance.m_uiGroups = __instance.m_uiGroups.AddToArray(_skillsUIGroup);
            
        dialog.transform.Find("Closebutton").gameObject.SetActive(false);
        dialog.transform.Find("darken").gameObject.SetActive(false);
        dialog.GetComponent<CanvasGroup>().enabled = false;

        // Makes the dialog its parent's second child, which sets its draw order among those
        // siblings.
        dialog.transform.SetSiblingIndex(1);
    }

    [HarmonyPrefix]
    [HarmonyPatch(typeof(SkillsDialog), nameof(SkillsDialog.Update))]
    private static void SkillsDialog_Update(SkillsDialog __instance, ref bool __runOriginal)
    {
        if (!Configs.AutoOpenSkillsPanel.Value) return;
        
        if (!ZInput.IsGamepadActive()) return;

        if (!_skillsUIGroup) return;

        // With a gamepad, the dialog's own Update only runs while its UI group is the active one.
        if (!_skillsUIGroup.IsActive)
        {
            __runOriginal = false;
        }
    }
    
    [HarmonyPrefix]
    [HarmonyPatch(typeof(SkillsDialog), nameof(SkillsDialog.OnClose))]
    private static void SkillsDialog_OnClose(SkillsDialog __instance, ref bool __runOriginal)
    {
        if (!Configs.AutoOpenSkillsPanel.Value) return;

        if (CloseOtherPanel()) __runOriginal = false;
    }
    
    private static bool CloseOtherPanel()
    {
        InventoryGui inventory = InventoryGui.instance;
        // Short-circuits, so at most one panel closes per call, checked in this order.
        return CloseIfOpen(inventory.m_trophiesPanel)
               || CloseIfOpen(inventory.m_splitPanel.gameObject)
               || CloseIfOpen(inventory.m_textsDialog.gameObject)
               || CloseIfOpen(inventory.m_variantDialog.gameObject);
    }
    
    private static bool CloseIfOpen(GameObject obj)
    {
        if (!obj.activeSelf) return false;
        
        obj.SetActive(false);
        return true;
    }
    
    [HarmonyTranspiler]
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.SetActiveGroup))]
    private static IEnumerable<CodeInstruction> InventoryGui_SetActiveGroup(IEnumerable<CodeInstruction> codes)
    {
        // Finds the field store of argument 1 and puts the intercept call just before stfld, so
        // the stored index is first passed through it.
        return new CodeMatcher(codes)
               .MatchStartForward(
                   new CodeMatch(OpCodes.Ldarg_0),
                   new CodeMatch(OpCodes.Ldarg_1),
                   new CodeMatch(OpCodes.Stfld)
               )

               // this.m_activeGroup = ???
               // ???: index => index - 1
               .ThrowIfInvalid("Unable to match IL")
               .Advance(2)
               .Insert(
                   CodeInstruction.Call(typeof(SkillsPanel), nameof(SetActiveGroupIndexIntercept))
               )
               .InstructionEnumeration();
    }

    private static int SetActiveGroupIndexIntercept(int index)
    {
        if (!Configs.AutoOpenSkillsPanel.Value || InventoryGui.instance.IsSkillsPanelOpen) return index;

        // With the panel not open, selecting the skills group moves one group earlier instead. For
        // example, if it sits at index 3, index 2 is stored.
        return _skillsUIGroup == InventoryGui.m_instance.m_uiGroups[index] ? index - 1 : index;
    }

    [HarmonyTranspiler]
    [HarmonyPatch(typeof(KeyHints), nameof(KeyHints.UpdateHints))]
    private static IEnumerable<CodeInstruction> KeyHints_UpdateHints(IEnumerable<CodeInstruction> codes)
    {
        System.Reflection.MethodInfo getter = AccessTools.PropertyGetter(typeof(InventoryGui), nameof(InventoryGui.IsSkillsPanelOpen));
        System.Reflection.MethodInfo replacement = AccessTools.Method(typeof(SkillsPanel), nameof(IsSkillsPanelOpenIntercept));
            
        return Transpilers.MethodReplacer(codes, getter, replacement);
    }

    private static bool IsSkillsPanelOpenIntercept(InventoryGui gui)
    {
        // If auto open is off - use the default method
        // Else return false, so the key hints won't be shown
        return !Configs.AutoOpenSkillsPanel.Value && gui.IsSkillsPanelOpen;
    }
}
