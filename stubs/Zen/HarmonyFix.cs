// Works around a fault of Lib.Harmony 2.4.3 for the Zen replacement: a prefix's `ref bool __runOriginal` was passed by value
// (ldloc where ldloca belongs), so the runtime rejected every method patched with such a prefix ("invalid program").
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;

namespace Zen;

internal static class HarmonyFix
{
    static bool _applied;

    // Once, before any patching; does nothing on a Harmony without that internal method.
    internal static void Apply()
    {
        if (_applied) return;
        _applied = true;
        MethodInfo emit = AccessTools.Method("HarmonyLib.MethodCreatorTools:EmitCallParameter");
        if (emit != null) new Harmony("Zen.Lib.HarmonyFix").Patch(emit, postfix: new HarmonyMethod(typeof(HarmonyFix), nameof(Postfix)));
    }

    // __args: (MethodCreator creator, MethodInfo patch, ...); __result: the loads of the patch's arguments.
    static void Postfix(object[] __args, List<CodeInstruction> __result)
    {
        if (__args[1] is not MethodInfo patch || !patch.GetParameters().Any(p => p.Name == "__runOriginal" && p.ParameterType.IsByRef)) return;
        var runOriginal = Traverse.Create(__args[0]).Field("config").Field("runOriginalVariable").GetValue<LocalBuilder>();
        foreach (CodeInstruction code in __result)
            if (code.opcode == OpCodes.Ldloc && code.operand == runOriginal) code.opcode = OpCodes.Ldloca;
    }
}
