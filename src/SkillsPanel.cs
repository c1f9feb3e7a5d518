/*
 * Makes the skills dialog open together with the inventory and act as a gamepad-navigable group
 * inside it when AutoOpenSkillsPanel is on. Opening the inventory with no station and no container
 * calls OnOpenSkills a frame later. The first such call turns the dialog into a UI group appended
 * to the inventory's groups and turns off its close button, darkening overlay and canvas group.
 * After that, patches on the dialog's Setup, Update and OnClose skip or change their default
 * behaviour, and two transpilers make group switching step past the skills group and key hints
 * treat the panel as closed. Each patch falls back to default behaviour when the option is off.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;
using Zen.Lib;

namespace SyleMex.Section;

[HarmonyPatch]
internal static class SkillsPanel
{
	/// <summary>
	/// Refreshed by each OnOpenSkills call while the option is on; read by the Update prefix and
	/// the group-index intercept.
	/// </summary>
	private static UIGroupHandler _skillsUIGroup;

	[HarmonyPrefix]
	[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
	private static void InventoryGui_Show(InventoryGui __instance, Container container)
	{
		if (!Configs.AutoOpenSkillsPanel.Value)
		{
			return;
		}
		
		// Opening at a crafting station or with a container leaves the skills panel closed.
		if (Player.m_localPlayer.m_currentStation || container)
		{
			return;
		}

		__instance.NextFrame(__instance.OnOpenSkills);
	}

	[HarmonyPrefix]
	[HarmonyPatch(typeof(SkillsDialog), nameof(SkillsDialog.Setup))]
	private static void SkillsDialog_Setup(SkillsDialog __instance, ref bool __runOriginal)
	{
		if (!Configs.AutoOpenSkillsPanel.Value)
		{
			return;
		}
		
		// While the skills panel is open, Setup is replaced by a call to the dialog's OnClose.
		if (!InventoryGui.instance.IsSkillsPanelOpen)
		{
			return;
		}
		
		__instance.OnClose();
		__runOriginal = false;
	}

	[HarmonyPrefix]
	[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnOpenSkills))]
	private static void InventoryGui_OnOpenSkills(InventoryGui __instance)
	{
		if (!Configs.AutoOpenSkillsPanel.Value)
		{
			return;
		}

		#region Setup Skill Dialog

		SkillsDialog skillsDialog = __instance.m_skillsDialog;
		_skillsUIGroup = skillsDialog.GetComponent<UIGroupHandler>();
		
		// Once the group is in m_uiGroups, the one-time setup below is skipped and only
		// _skillsUIGroup is refreshed.
		if (__instance.m_uiGroups.Contains(_skillsUIGroup))
		{
			return;
		}

		Transform skillsFrame = skillsDialog.transform.Find("SkillsFrame");
		// Copies the info panel's selected_frame into the skills frame and moves it to the first
		// sibling; it becomes the highlight enabled while the group is active on a gamepad.
		GameObject selectFrame = Object.Instantiate(__instance.m_infoPanel.Find("selected_frame").gameObject, skillsFrame, false);
		selectFrame.name = selectFrame.name.Replace("(Clone)", "");
		selectFrame.transform.SetAsFirstSibling();

		_skillsUIGroup.enabled = true;
		_skillsUIGroup.m_groupPriority = 1;
		_skillsUIGroup.m_enableWhenActiveAndGamepad = selectFrame;
		_skillsUIGroup.SetActive(false);
		// AddToArray returns a new array, so the result is assigned back; the skills group ends up
		// last.
		__instance.m_uiGroups = __instance.m_uiGroups.AddToArray(_skillsUIGroup);

		Transform closeButton = skillsDialog.transform.Find("Closebutton");
		closeButton.gameObject.SetActive(false);

		Transform darken = skillsDialog.transform.Find("darken");
		darken.gameObject.SetActive(false);

		skillsDialog.GetComponent<CanvasGroup>().enabled = false;

		skillsDialog.transform.SetSiblingIndex(1);
		
		#endregion
	}

	[HarmonyPrefix]
	[HarmonyPatch(typeof(SkillsDialog), nameof(SkillsDialog.Update))]
	private static void SkillsDialog_Update(SkillsDialog __instance, ref bool __runOriginal)
	{
		if (!Configs.AutoOpenSkillsPanel.Value)
		{
			return;
		}
		
		if (!ZInput.IsGamepadActive())
		{
			return;
		}

		if (!_skillsUIGroup)
		{
			return;
		}

		// With a gamepad, the dialog's Update is skipped unless its group is the active one.
		if (!_skillsUIGroup.IsActive)
		{
			__runOriginal = false;
		}
	}

	[HarmonyPrefix]
	[HarmonyPatch(typeof(SkillsDialog), nameof(SkillsDialog.OnClose))]
	private static void SkillsDialog_OnClose(SkillsDialog __instance, ref bool __runOriginal)
	{
		if (!Configs.AutoOpenSkillsPanel.Value)
		{
			return;
		}

		// The skills dialog closes only when no other panel was open to close first.
		if (CloseOtherPanel())
		{
			__runOriginal = false;
		}
	}

	private static bool CloseOtherPanel()
	{
		InventoryGui instance = InventoryGui.instance;

		// Short-circuits, so one call closes at most one panel, checked in this order: trophies,
		// split, texts, variant.
		return CloseIfOpen(instance.m_trophiesPanel)
		       || CloseIfOpen(instance.m_splitDialog.gameObject)
		       || CloseIfOpen(instance.m_textsDialog.gameObject)
		       || CloseIfOpen(instance.m_variantDialog.gameObject);
	}

	private static bool CloseIfOpen(GameObject obj)
	{
		if (!obj.activeSelf)
		{
			return false;
		}

		obj.SetActive(false);
		return true;
	}

	#region Compatibility With Gamepad Input
	
	[HarmonyTranspiler]
	[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.SetActiveGroup), typeof(int), typeof(bool))]
	private static IEnumerable<CodeInstruction> InventoryGui_SetActiveGroup(IEnumerable<CodeInstruction> codes)
	{
		CodeMatcher codeMatcher = new CodeMatcher(codes);

		// Finds the first ldarg.0, ldarg.1, stfld and inserts the call after ldarg.1, so the group
		// index passes through SetActiveGroupIndexIntercept before it is stored; throws at patch
		// time if the pattern is absent.
		codeMatcher.MatchStartForward(new CodeMatch(OpCodes.Ldarg_0), new CodeMatch(OpCodes.Ldarg_1), new CodeMatch(OpCodes.Stfld))
			.ThrowIfInvalid("Unable to match IL")
			.Advance(2)
			.Insert(CodeInstruction.Call(typeof(SkillsPanel), nameof(SetActiveGroupIndexIntercept)));

		return codeMatcher.InstructionEnumeration();
	}
	
	private static int SetActiveGroupIndexIntercept(int index)
	{
		if (!Configs.AutoOpenSkillsPanel.Value)
		{
			return index;
		}
		
		if (InventoryGui.instance.IsSkillsPanelOpen)
		{
			return index;
		}

		// When the panel is closed and the index points at the skills group, it steps back one;
		// e.g. index 3 on the skills group becomes 2.
		if (_skillsUIGroup == InventoryGui.m_instance.m_uiGroups[index])
		{
			return index - 1;
		}

		return index;
	}

	[HarmonyTranspiler]
	[HarmonyPatch(typeof(KeyHints), nameof(KeyHints.UpdateHints))]
	private static IEnumerable<CodeInstruction> KeyHints_UpdateHints(IEnumerable<CodeInstruction> codes)
	{
		MethodInfo isSkillsPanelOpenGetter = AccessTools.PropertyGetter(typeof(InventoryGui), nameof(InventoryGui.IsSkillsPanelOpen));
		MethodInfo isSkillsPanelOpenIntercept = AccessTools.Method(typeof(SkillsPanel), nameof(IsSkillsPanelOpenIntercept));
		
		// Every call to the IsSkillsPanelOpen getter inside UpdateHints is swapped for the
		// intercept, which receives the instance as its argument.
		return Transpilers.MethodReplacer(codes, isSkillsPanelOpenGetter, isSkillsPanelOpenIntercept);
	}
	
	private static bool IsSkillsPanelOpenIntercept(InventoryGui gui)
	{
		// While the option is on this is always false, so UpdateHints treats the panel as closed.
		return !Configs.AutoOpenSkillsPanel.Value && gui.IsSkillsPanelOpen;
	}
	
	#endregion
}
