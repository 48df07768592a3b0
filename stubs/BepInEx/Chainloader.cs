// Stand-in for the BepInEx chainloader: loads the plug-in assemblies it is given, reads their
// BepInPlugin attributes and starts each plug-in on the manager object, after the plug-ins among them
// that it depends on. As the loader does, it lets a loaded assembly be found again by its name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public string Location { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
        public static GameObject ManagerObject { get; private set; }

        static Chainloader()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (_, e) =>
                AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == new AssemblyName(e.Name).Name);
        }

        public static void Start(params string[] assemblyPaths)
        {
            var waiting = new List<(PluginInfo info, Type type)>();
            foreach (var path in assemblyPaths)
            {
                var assembly = Assembly.LoadFrom(path);
                foreach (var type in assembly.GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract))
                    if (type.GetCustomAttribute<BepInPlugin>() is BepInPlugin meta)
                        waiting.Add((new PluginInfo { Metadata = meta, Location = assembly.Location }, type));
            }
            if (ManagerObject == null)
            {
                ManagerObject = new GameObject("BepInEx_Manager");
                UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
            }
            while (waiting.Count > 0)
            {
                // The first plug-in that depends on none of those still waiting; with a cycle, the first.
                var i = Math.Max(0, waiting.FindIndex(p => !p.type.GetCustomAttributes<BepInDependency>()
                    .Any(d => waiting.Any(o => o.info.Metadata.GUID == d.DependencyGUID))));
                var (info, type) = waiting[i];
                waiting.RemoveAt(i);
                PluginInfos[info.Metadata.GUID] = info;
                info.Instance = (BaseUnityPlugin)ManagerObject.AddComponent(type);
            }
        }
    }
}
