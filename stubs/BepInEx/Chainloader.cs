// Stand-in for BepInEx's chainloader: finds the plug-in classes in the given assemblies, orders
// them by their dependencies, skips those meant for another process, and adds each as a
// component on one manager object, registered in PluginInfos under its GUID.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        private static readonly ManualLogSource Log = Logger.CreateLogSource("BepInEx");

        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
        public static GameObject ManagerObject { get; private set; }

        public static void LoadPlugins(params Assembly[] assemblies)
        {
            var candidates = new Dictionary<string, Type>();
            foreach (Type type in assemblies.SelectMany(a => a.GetTypes()))
            {
                if (type.IsAbstract || !typeof(BaseUnityPlugin).IsAssignableFrom(type)) continue;
                BepInPlugin meta = type.GetCustomAttribute<BepInPlugin>();
                if (meta == null) continue;
                var processes = type.GetCustomAttributes<BepInProcess>().ToList();
                if (processes.Count > 0 && !processes.Any(p => string.Equals(p.ProcessName, Paths.ProcessName, StringComparison.OrdinalIgnoreCase)))
                {
                    Log.LogInfo($"Skipping [{meta.Name} {meta.Version}]: not meant for {Paths.ProcessName}");
                    continue;
                }
                candidates[meta.GUID] = type;
            }

            if (ManagerObject == null)
                ManagerObject = new GameObject("BepInEx_Manager");

            var visiting = new HashSet<string>();
            foreach (string guid in candidates.Keys.ToList())
                Load(guid, candidates, visiting);
        }

        // Depth first, so every dependency that is present loads before the plug-in that names it.
        private static bool Load(string guid, Dictionary<string, Type> candidates, HashSet<string> visiting)
        {
            if (PluginInfos.ContainsKey(guid)) return true;
            if (!candidates.TryGetValue(guid, out Type type) || !visiting.Add(guid)) return false;

            BepInPlugin meta = type.GetCustomAttribute<BepInPlugin>();
            foreach (BepInDependency dependency in type.GetCustomAttributes<BepInDependency>())
            {
                bool loaded = Load(dependency.DependencyGUID, candidates, visiting);
                if (!loaded && (dependency.Flags & BepInDependency.DependencyFlags.HardDependency) != 0)
                {
                    Log.LogError($"Could not load [{meta.Name} {meta.Version}]: it needs {dependency.DependencyGUID}");
                    return false;
                }
            }

            Log.LogInfo($"Loading [{meta.Name} {meta.Version}]");
            var info = new PluginInfo { Metadata = meta };
            PluginInfos[guid] = info;
            info.Instance = (BaseUnityPlugin)ManagerObject.AddComponent(type);
            return true;
        }

        // What quitting the game does: the manager object goes and every plug-in's OnDestroy runs.
        public static void Unload()
        {
            if (ManagerObject != null)
                Object.DestroyImmediate(ManagerObject);
            ManagerObject = null;
            PluginInfos.Clear();
        }
    }
}
