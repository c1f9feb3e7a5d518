// Stand-in for the BepInEx chainloader: loads plugin assemblies and adds each plugin to one manager object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx.Bootstrap;

public static class Chainloader
{
    public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();
    public static GameObject ManagerObject { get; private set; }

    public static void Start(params string[] pluginAssemblyPaths)
    {
        if (!ManagerObject)
        {
            ManagerObject = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
        }

        foreach (string path in pluginAssemblyPaths)
        {
            foreach (Type type in Load(path).GetTypes().Where(t => t.IsSubclassOf(typeof(BaseUnityPlugin)) && !t.IsAbstract))
            {
                var meta = type.GetCustomAttribute<BepInPlugin>();
                if (meta == null || PluginInfos.TryGetValue(meta.GUID, out var known) && known.Instance) continue;
                var plugin = (BaseUnityPlugin)ManagerObject.AddComponent(type);
                PluginInfos[meta.GUID] = plugin.Info;
            }
        }
    }

    // An assembly already loaded under the same name is reused, so its types stay the ones the caller knows.
    static Assembly Load(string path)
    {
        string name = AssemblyName.GetAssemblyName(path).Name;
        return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name)
               ?? Assembly.LoadFrom(Path.GetFullPath(path));
    }
}
