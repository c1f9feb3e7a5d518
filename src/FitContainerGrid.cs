/*
 * Fits some containers' inventory grids into the container panel by scaling the grid root, and for
 * the one prefab marked as rotated, also rotating it. It also patches the game's grid code so that
 * layout, gamepad navigation and the empty-slot search follow the rotated layout. The Show prefix
 * re-anchors the grid and applies the scale. The ResetView postfix rotates the grid on the first
 * container update and recenters it horizontally, and the Hide postfix restores scale one and no
 * rotation. While the root is rotated, the IsRotated helpers swap axes in widget size, grid width,
 * selection reads and writes, left and right inputs, moves between grids and the order of the slot
 * search. Every patch except the widget-size scaling needs both config switches on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Zen.Lib;

namespace SyleMex.Section;

/// <summary>
/// The class-level attribute lets Harmony's patch-all scan find the annotated methods below; each
/// one names its own target.
/// </summary>
[HarmonyPatch]
internal static class FitContainerGrid
{
    /// <summary>
    /// Keyed by the piece's prefab name; containers missing from this table keep scale one and no
    /// rotation.
    /// </summary>
    private static readonly Dictionary<string /* PrefabName */, (float scale, bool isRotated)>
        RescaledContainers = new()
        {
            // The important part to get right is calculating slot offset, so that items don't go out of Container GUI
            ["piece_chest_grausten"] = (0.84f, false),
            ["piece_chest_warderobe"] = (0.80f, true),
        };

    /// <summary>
    /// Both switches must be on; the rotation checks also read this, so turning either off puts
    /// every rotation-dependent patch back on vanilla behaviour.
    /// </summary>
    private static bool IsFeatureEnabled => Configs.RescaleContainerGrid.Value && Configs.NoSlideAnimation.Value;

    /// <summary>
    /// Runs on every Show. Anchors stretch vertically and sit at the horizontal centre, and only
    /// the x of the pivot is forced to 0.5, so ResetAnchorPosition can place the root by x alone.
    /// </summary>
    private static InventoryGrid InitContainerGrid(this InventoryGui gui)
    {
        var grid = gui.ContainerGrid;
        // We need to change rect anchor from default (0.5, 0.5) to support negative position
        // As values == 0.5 mean that whole RectTransform is always in the middle of the grid UI
        grid.m_gridRoot.anchorMax = new Vector2(0.5f, 1f);
        grid.m_gridRoot.anchorMin = new Vector2(0.5f, 0f);
        grid.m_gridRoot.pivot = new Vector2(0.5f, grid.m_gridRoot.pivot.y);
        return grid;
    }


    [HarmonyPrefix, HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
    private static void InventoryGui_Show(InventoryGui __instance, Container container, ref bool __state)
    {
        if (!IsFeatureEnabled)
            return;

        // Re-anchoring happens before the scale is set, so ResetView's later centring works from
        // these anchors.
        var grid = __instance.InitContainerGrid(); // calls are not stateless, so call it in prefix
        // Unity's implicit bool on the container and its piece guards against missing or destroyed
        // objects before the name lookup.
        if (container && container.m_piece && RescaledContainers.TryGetValue(container.m_piece.GetPrefabName(), out var rescale))
        {
            var (scale, _) = rescale;
            // Only the scale is applied here; rotation waits for ResetView, because Hide will
            // already have reset it to none.
            grid.m_gridRoot.localScale = Vector3.one * scale;
        }
    }


    [HarmonyPostfix, HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.ResetView))]
    private static void InventoryGrid_ResetView(InventoryGrid __instance)
    {
        // Other grids, such as the player's, pass through untouched.
        if (!IsFeatureEnabled || !__instance.IsContainerGrid())
            return;

        // The rotation is applied only on the first update after opening; RotateGrid returns early
        // anyway when the rotation already matches.
        if (InventoryGui.instance.m_firstContainerUpdate)
        {
            var container = InventoryGui.instance.m_currentContainer;
            if (container && container.m_piece && RescaledContainers.TryGetValue(container.m_piece.GetPrefabName(), out var rescale))
            {
                var (_, isRotated) = rescale;
                if (isRotated)
                    __instance.RotateGrid(true);
            }
        }

        // Runs on every ResetView, whether or not this container is listed, so the root's
        // horizontal position is always recomputed.
        ResetAnchorPosition(__instance);
    }

    /// <summary>
    /// GetWidgetSize is patched below to return the scaled size, with the axes swapped when
    /// rotated, so this half-width is in real pixels. Unrotated, a 448-wide grid gets x = -224.
    /// Rotated, the sign flips and the parent's top offset is added after dividing by the scale:
    /// width 224, offsetMax.y -20 and scale 0.8 give 112 - 25 = 87.
    /// </summary>
    private static void ResetAnchorPosition(this InventoryGrid grid)
    {
        var gridRoot = grid.m_gridRoot;
        var x = -grid.GetWidgetSize().x * 0.5f;
        if (grid.IsRotated())
        {
            var parent = (RectTransform)gridRoot.parent; // "GridContainer" object
            x = -x + parent.offsetMax.y / gridRoot.localScale.x;
        }
        // The y position is left as it is.
        gridRoot.anchoredPosition = new Vector2(x, gridRoot.anchoredPosition.y);
    }


    [HarmonyPostfix, HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Hide))]
    private static void InventoryGui_Hide(InventoryGui __instance)
    {
        if (!IsFeatureEnabled)
            return;

        // Resetting on Hide means each container opens at scale one and unrotated unless it is
        // listed in the table.
        var grid = __instance.ContainerGrid;
        grid.m_gridRoot.localScale = Vector3.one;
        grid.RotateGrid(false);
    }

    /// <summary>
    /// Sets world rotation on the root, where -90 degrees about z turns it clockwise, then resets
    /// each child's world rotation to identity so the slot contents stay upright.
    /// </summary>
    private static void RotateGrid(this InventoryGrid grid, bool isRotated)
    {
        var rotation = Quaternion.Euler(0, 0, isRotated ? -90 : 0);
        // Unity's quaternion == compares approximately, so a rotation that is already in place
        // skips the loop over the slots.
        if (grid.m_gridRoot.rotation == rotation)
            return; // grid rotation already set correctly

        grid.m_gridRoot.rotation = rotation;
        foreach (Transform slot in grid.m_gridRoot)
        {
            slot.rotation = Quaternion.identity;
        }
    }

    private static bool IsContainerGrid(this InventoryGrid grid) => InventoryGui.instance && (InventoryGui.instance.ContainerGrid == grid);

    /// <summary>
    /// A rotation of -90 reads back as 270 in eulerAngles.z, which is nonzero; any rotation at all
    /// counts, and a disabled feature always reports false.
    /// </summary>
    private static bool IsRotated(this InventoryGrid grid) => IsFeatureEnabled && grid.IsContainerGrid() && grid.m_gridRoot.rotation.eulerAngles.z != 0f;

    /// <summary>
    /// True only for the inventory currently shown in the container grid, so other inventories keep
    /// vanilla slot search.
    /// </summary>
    private static bool IsRotated(this Inventory inv) => InventoryGui.instance && InventoryGui.instance.ContainerGrid.GetInventory() == inv && InventoryGui.instance.ContainerGrid.IsRotated();


    /// <summary>
    /// MatchEndForward leaves the cursor on the stloc.s that stores the result of v - w * 0.5f, and
    /// Insert puts the new calls before it. The computed vector is still on the stack: ldarg.0
    /// pushes the grid, and Intercept returns the vector to store. Only the first match is patched,
    /// and a failed match throws.
    /// </summary>
    [HarmonyTranspiler, HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.UpdateGui))]
    private static IEnumerable<CodeInstruction> InventoryGrid_UpdateGui(IEnumerable<CodeInstruction> codes)
    {
        // The stored offset becomes zero only for the container grid with the feature on, which
        // leaves horizontal placement to ResetAnchorPosition.
        Vector2 Intercept(Vector2 vanilla, InventoryGrid grid) => IsFeatureEnabled && grid.IsContainerGrid() ? Vector2.zero : vanilla;

        var matcher = new CodeMatcher(codes)
            .MatchEndForward(
                new CodeMatch(OpCodes.Ldc_R4, 0.5f), // load float32: 0.5f
                new CodeMatch(OpCodes.Call, AccessTools.DeclaredMethod(typeof(Vector2), "op_Multiply",
                    new[] { typeof(Vector2), typeof(float) })), // internal static Vector2 op_Multiply(Vector2 a, float b)
                new CodeMatch(OpCodes.Call, AccessTools.DeclaredMethod(typeof(Vector2), "op_Subtraction",
                    new[] { typeof(Vector2), typeof(Vector2) })), // internal static Vector2 op_Subtraction(Vector2 a, Vector2 b)
                new CodeMatch(OpCodes.Stloc_S)
            );

        CodeInstruction[] insertIntercept =
        {
            new(OpCodes.Ldarg_0), // load self: InventoryGrid
            new(OpCodes.Call, ((Func<Vector2, InventoryGrid, Vector2>)Intercept).Method),
        };

        return matcher
            .ThrowIfInvalid("Unable to match IL sequence")
            .Insert(insertIntercept)
            .InstructionEnumeration();
    }


    [HarmonyPostfix, HarmonyPatch(typeof(ScrollRectEnsureVisible), nameof(ScrollRectEnsureVisible.CenterOnItem))]
    private static void ScrollRectEnsureVisible_CenterOnItem(ScrollRectEnsureVisible __instance)
    {
        if (!InventoryGui.instance)
            return;

        // The condition matches only when the scroll rect moves the container grid root and does
        // not scroll horizontally. The x that ResetAnchorPosition computes is then restored,
        // keeping the y that CenterOnItem set.
        if (IsFeatureEnabled && __instance.mContent == InventoryGui.instance.ContainerGrid.m_gridRoot && !__instance.mScrollRect.horizontal)
            ResetAnchorPosition(InventoryGui.instance.ContainerGrid);
    }


    [HarmonyPostfix, HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.GetWidgetSize))]
    private static void InventoryGrid_GetWidgetSize(InventoryGrid __instance, ref Vector2 __result)
    {
        // This runs for every grid whether or not the feature is on; a root at scale one is
        // unchanged. For example, (560, 280) at scale 0.8 becomes (448, 224), and the rotated case
        // turns that into (224, 448).
        __result *= (Vector2)__instance.m_gridRoot.localScale; // get real size in pixels
        if (__instance.IsRotated())
            __result = new Vector2(__result.y, __result.x);
    }


    /// <summary>
    /// Rewrites the gamepad handler so that, in a rotated grid, it swaps the strings for left and
    /// right input and reads and writes the other coordinate of m_selected. Limits checked against
    /// m_width use m_height instead, and the reverse. Each block rewinds to the start and patches
    /// every match, and it throws if none is found.
    /// </summary>
    [HarmonyTranspiler, HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.UpdateGamepad))]
    private static IEnumerable<CodeInstruction> InventoryGrid_UpdateGamepad(IEnumerable<CodeInstruction> codes)
    {
        var sequenceInputs = new string[] { "JoyDPadLeft", "JoyDPadRight", "JoyLStickLeft", "JoyLStickRight" };
        var sequenceReadX = new CodeMatch[]
        {
            new(OpCodes.Ldarg_0), // load self
            new(OpCodes.Ldflda, AccessTools.Field(typeof(InventoryGrid), nameof(InventoryGrid.m_selected))),
            new(OpCodes.Ldfld, AccessTools.Field(typeof(Vector2i), nameof(Vector2i.x))),
        };
        var sequenceReadY = new CodeMatch[]
        {
            new(OpCodes.Ldarg_0), // load self
            new(OpCodes.Ldflda, AccessTools.Field(typeof(InventoryGrid), nameof(InventoryGrid.m_selected))),
            new(OpCodes.Ldfld, AccessTools.Field(typeof(Vector2i), nameof(Vector2i.y))),
        };
        var sequenceWriteX = new CodeMatch[]
        {
            new(OpCodes.Stfld, AccessTools.DeclaredField(typeof(Vector2i), nameof(Vector2i.x))),
        };
        var sequenceWriteY = new CodeMatch[]
        {
            new(OpCodes.Stfld, AccessTools.DeclaredField(typeof(Vector2i), nameof(Vector2i.y))),
        };
        var sequenceWidth = new CodeMatch[]
        {
            new(OpCodes.Ldarg_0), // load self
            new(OpCodes.Ldfld, AccessTools.Field(typeof(InventoryGrid), nameof(InventoryGrid.m_width))),
        };
        var sequenceHeight = new CodeMatch[]
        {
            new(OpCodes.Ldarg_0), // load self
            new(OpCodes.Ldfld, AccessTools.Field(typeof(InventoryGrid), nameof(InventoryGrid.m_height))),
        };
        // These local helpers take the grid from the ldarg.0 that is left on the stack, and they
        // behave like vanilla when the grid is not rotated.
        int readXtoY(InventoryGrid grid) => grid.IsRotated() ? grid.m_selected.y : grid.m_selected.x;
        int readYtoX(InventoryGrid grid) => grid.IsRotated() ? grid.m_selected.x : grid.m_selected.y;
        void writeXtoY(int value, InventoryGrid grid)
        {
            if (grid.IsRotated())
                grid.m_selected.y = value;
            else
                grid.m_selected.x = value;
        }
        void writeYtoX(int value, InventoryGrid grid)
        {
            if (grid.IsRotated())
                grid.m_selected.x = value;
            else
                grid.m_selected.y = value;
        }
        int widthToHeight(InventoryGrid grid) => grid.IsRotated() ? grid.m_height : grid.m_width;
        int heightToWidth(InventoryGrid grid) => grid.IsRotated() ? grid.m_width : grid.m_height;
        // Unknown action names pass through unchanged.
        string InterceptLeftRight(string vanillaAction, InventoryGrid grid)
        {
            if (!grid.IsRotated())
                return vanillaAction;

            return vanillaAction switch
            {
                "JoyDPadLeft" => "JoyDPadRight",
                "JoyDPadRight" => "JoyDPadLeft",
                "JoyLStickLeft" => "JoyLStickRight",
                "JoyLStickRight" => "JoyLStickLeft",
                _ => vanillaAction
            };
        }

        CodeInstruction[] insertInput =
        {
            new(OpCodes.Ldarg_0), // load self
            new(OpCodes.Call, ((Func<string, InventoryGrid, string>)InterceptLeftRight).Method),
        };
        return new CodeMatcher(codes)
            .Start()
            .MatchStartForward(new CodeMatch(ci => ci.opcode == OpCodes.Ldstr && sequenceInputs.ContainsString(ci.operand as string)))
            .ThrowIfInvalid("Unable to match IL: sequenceInputs")
            .Repeat(m =>
            {
                // No need to Rewind here because of how Transpiler works:
                // You don't need to account for changes in `IL` array because only instructions after current `Advance`-position get replaced
                m.Advance(1).Insert(insertInput); // Do not modify elements before `Start()`ing or `MatchStartForward()`ing again
            })
            .Start()
            .MatchStartForward(sequenceReadX)
            .ThrowIfInvalid("Unable to match IL: sequenceReadX")
            .Repeat(m =>
            {
                // The cursor starts on ldarg.0, which is kept so the grid stays on the stack. The
                // ldflda and ldfld become nop instead of being removed, so any labels on them
                // survive, and the helper call then replaces the field read.
                m.Advance(1)
                    .SetAndAdvance(OpCodes.Nop, null)
                    .SetAndAdvance(OpCodes.Nop, null)
                    .Insert(new CodeInstruction(OpCodes.Call, ((Func<InventoryGrid, int>)readXtoY).Method));
            })
            .Start()
            .MatchStartForward(sequenceReadY)
            .ThrowIfInvalid("Unable to match IL: sequenceReadY")
            .Repeat(m =>
            {
                m.Advance(1)
                    .SetAndAdvance(OpCodes.Nop, null)
                    .SetAndAdvance(OpCodes.Nop, null)
                    .Insert(new CodeInstruction(OpCodes.Call, ((Func<InventoryGrid, int>)readYtoX).Method));
            })
            .Start()
            .MatchStartForward(sequenceWriteX)
            .ThrowIfInvalid("Unable to match IL: sequenceWriteX")
            .Repeat(m =>
            {
                // Before the write the stack holds the address of m_selected and the value.
                // Inserting ldarg.0 adds the grid, the call to the helper consumes the value and
                // the grid, and the pop after it drops the leftover address.
                m.InsertAndAdvance(new CodeInstruction(OpCodes.Ldarg_0)) // load more args for future Func
                .SetAndAdvance(OpCodes.Call, ((Action<int, InventoryGrid>)writeXtoY).Method)
                .Insert(new CodeInstruction(OpCodes.Pop));
            })
            .Start()
            .MatchStartForward(sequenceWriteY)
            .ThrowIfInvalid("Unable to match IL: sequenceWriteY")
            .Repeat(m =>
            {
                m.InsertAndAdvance(new CodeInstruction(OpCodes.Ldarg_0)) // load more args for future Func
                .SetAndAdvance(OpCodes.Call, ((Action<int, InventoryGrid>)writeYtoX).Method)
                .Insert(new CodeInstruction(OpCodes.Pop));
            })
            .Start()
            .MatchStartForward(sequenceWidth)
            .ThrowIfInvalid("Unable to match IL: sequenceWidth")
            .Repeat(m =>
            {
                // ldarg.0 stays in place, and the ldfld is replaced by a call that takes the grid
                // and returns the swapped dimension.
                m.Advance(1).Set(OpCodes.Call, ((Func<InventoryGrid, int>)widthToHeight).Method);
            })
            .Start()
            .MatchStartForward(sequenceHeight)
            .ThrowIfInvalid("Unable to match IL: sequenceHeight")
            .Repeat(m =>
            {
                m.Advance(1).Set(OpCodes.Call, ((Func<InventoryGrid, int>)heightToWidth).Method);
            })
            .InstructionEnumeration();
    }


    [HarmonyPrefix, HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.MoveToUpperInventoryGrid))]
    private static void InventoryGui_MoveToUpperInventoryGrid(InventoryGui __instance, ref Vector2i previousGridPosition)
    {
        // This remaps the position before the vanilla method reads it. With m_height 6, (2, 4)
        // becomes x = 6 - 4 - 1 = 1 and y = 2.
        if (__instance.ContainerGrid.IsRotated()) // container grid is rotated
        {
            (previousGridPosition.x, previousGridPosition.y) = (__instance.ContainerGrid.m_height - previousGridPosition.y - 1, previousGridPosition.x);
        }
    }


    [HarmonyPrefix, HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.MoveToLowerInventoryGrid))]
    private static bool InventoryGui_MoveToLowerInventoryGrid(InventoryGui __instance, ref Vector2i previousGridPosition)
    {
        // Returning true lets the vanilla method run, along with the transpiler below, when the
        // grid is not rotated.
        if (!__instance.ContainerGrid.IsRotated())
            return true;

        // Returning false here skips the vanilla method, so nothing moves.
        if (!__instance.m_inventoryGroup.IsActive || !__instance.IsContainerOpen())
            return false;

        // The rotated container spans the last m_height player columns. With GridWidth 8, m_height
        // 6 and previous x 5: edge 2, deviation 3, so y = 6 - 1 - 3 = 2, screen column 3.
        var gridRightEdge = __instance.m_playerGrid.GridWidth - __instance.m_containerGrid.m_height;
        // Because of the Min, deviations of m_height or more clamp to y = 0, and x = 0 selects the
        // first column of the container.
        var selected = __instance.m_containerGrid.SelectionGridPosition;
        var deviation = Mathf.Max(0, previousGridPosition.x - gridRightEdge);
        selected.y = __instance.m_containerGrid.m_height - 1 - System.Math.Min(deviation, __instance.m_containerGrid.m_height - 1);
        selected.x = 0;
        __instance.m_containerGrid.SetGamepadSelection(selected);
        __instance.SetActiveGroup(__instance.m_activeGroup - 1, true);

        return false;
    }

    /// <summary>
    /// The VeryLow priority orders this after other transpilers on the method. Every call to the
    /// SelectionGridPosition getter is redirected, so with the feature on the vanilla code sees y
    /// forced to 0.
    /// </summary>
    [HarmonyTranspiler, HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.MoveToLowerInventoryGrid))]
    [HarmonyPriority(Priority.VeryLow)]
    private static IEnumerable<CodeInstruction> InventoryGui_MoveToLowerInventoryGrid(IEnumerable<CodeInstruction> codes)
    {
        Vector2i Intercept(InventoryGrid grid) => IsFeatureEnabled ? grid.SelectionGridPosition with { y = 0 } : grid.SelectionGridPosition;
        return codes.MethodReplacer(
            AccessTools.DeclaredPropertyGetter(typeof(InventoryGrid), nameof(InventoryGrid.SelectionGridPosition)),
            ((Func<InventoryGrid, Vector2i>)Intercept).Method);
    }


    [HarmonyPostfix, HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.GridWidth), MethodType.Getter)]
    private static void InventoryGrid_GridWidth(InventoryGrid __instance, ref int __result)
    {
        // A rotated grid reports its height as its width, which is what the calculation of the
        // right edge above relies on.
        if (__instance.IsRotated())
            __result = __instance.m_height;
    }


    /// <summary>
    /// Setting __runOriginal to false makes Harmony skip the original method and return __result.
    /// </summary>
    [HarmonyPrefix, HarmonyPatch(typeof(Inventory), nameof(Inventory.FindEmptySlot))]
    private static void Inventory_FindEmptySlot(Inventory __instance, bool topFirst, ref Vector2i __result, ref bool __runOriginal)
    {
        if (!__instance.IsRotated())
            return; // do not interfere with not rotated logic

        __runOriginal = false;
        if (topFirst)
        {
            // The search goes column by column from x = 0, taking the highest y first in each
            // column. With a 3×2 inventory where only (0, 1) is filled, it returns (0, 0).
            for (int i = 0; i < __instance.m_width; ++i)
                for (int j = __instance.m_height - 1; j >= 0; --j)
                    if (__instance.GetItemAt(i, j) == null)
                    {
                        __result = new Vector2i(i, j);
                        return;
                    }
        }
        else
        {
            // The same search starts from the last column.
            for (int i = __instance.m_width - 1; i >= 0; --i)
                for (int j = __instance.m_height - 1; j >= 0; --j)
                    if (__instance.GetItemAt(i, j) == null)
                    {
                        __result = new Vector2i(i, j);
                        return;
                    }
        }
        // (-1, -1) means that no empty slot was found.
        __result = new Vector2i(-1, -1);
    }
}
