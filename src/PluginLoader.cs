/*
 * Loads plugin assemblies from the content plugins folder and registers their module types with
 * NodeLibrary. LoadPlugins scans the folder and its subfolders for DLLs and passes each to
 * LoadPlugin, which skips assemblies whose name is already loaded, loads the file and hands the
 * assembly to RegisterModulesFromAssembly. That method picks concrete Module types marked with
 * NodeCategoryAttribute and registers each through RegisterToNodeLibrary, keeping only the
 * successes in loadedModuleTypes. Errors are logged and turned into false or a zero count rather
 * than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using SynapseRack.UIToolkit;
using SynapseRack.ModularSystemV2;
using SynapseRack.Content;

namespace SynapseRack.ModularSystemV2
{
    public class PluginLoader : MonoBehaviour
    {
        /// <summary>
        /// The first instance to run Awake claims this; any later instance destroys its own
        /// GameObject.
        /// </summary>
        public static PluginLoader instance;
        
        /// <summary>
        /// Holds every assembly that loaded, even one that registered no modules; it drives the
        /// duplicate check and GetLoadedPluginNames.
        /// </summary>
        private List<Assembly> loadedAssemblies = new List<Assembly>();
        /// <summary>
        /// Only types whose NodeLibrary registration succeeded.
        /// </summary>
        private List<Type> loadedModuleTypes = new List<Type>();
        
        public IReadOnlyList<Type> LoadedModuleTypes => loadedModuleTypes;
        
        void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        public void LoadPlugins()
        {
            string pluginsPath = GetPluginsPath();
            
            // On a missing folder it is created and the method returns, so nothing loads on that
            // call.
            if (!Directory.Exists(pluginsPath))
            {
                Directory.CreateDirectory(pluginsPath);
                Debug.Log($"[PluginLoader] Created plugins folder: {pluginsPath}");
                return;
            }
            
            // AllDirectories includes DLLs in nested subfolders.
            string[] dllFiles = Directory.GetFiles(pluginsPath, "*.dll", SearchOption.AllDirectories);
            Debug.Log($"[PluginLoader] Found {dllFiles.Length} DLL files in {pluginsPath}");
            
            foreach (string dllPath in dllFiles)
            {
                LoadPlugin(dllPath);
            }
            
            Debug.Log($"[PluginLoader] Loaded {loadedModuleTypes.Count} module types from {loadedAssemblies.Count} assemblies");
        }
        
        public bool LoadPlugin(string dllPath)
        {
            try
            {
                string assemblyName = Path.GetFileName(dllPath);

                // The file name without extension is compared with each loaded assembly's simple
                // name, e.g. "Foo.dll" matches an assembly named "Foo"; a file whose name differs
                // from its assembly name passes this check.
                if (loadedAssemblies.Any(a => a.GetName().Name == Path.GetFileNameWithoutExtension(dllPath)))
                {
                    Debug.LogWarning($"[PluginLoader] Already loaded: {assemblyName}");
                    return false;
                }

                Assembly assembly = Assembly.LoadFrom(dllPath);
                // The assembly is recorded before any module registration, so it stays listed even
                // if it contributes no modules.
                loadedAssemblies.Add(assembly);

                int moduleCount = RegisterModulesFromAssembly(assembly);

                Debug.Log($"[PluginLoader] Loaded {assemblyName}: {moduleCount} modules registered");
                return true;
            }
            catch (Exception e)
            {
                // Any exception from loading or registering ends here and yields false.
                Debug.LogError($"[PluginLoader] Failed to load {dllPath}: {e.Message}");
                return false;
            }
        }
        
        private int RegisterModulesFromAssembly(Assembly assembly)
        {
            int count = 0;
            
            try
            {
                // GetTypes throws ReflectionTypeLoadException if some types cannot load; the catch
                // below then leaves count at zero, so none of that assembly's modules are
                // registered.
                var allTypes = assembly.GetTypes();
                
                // Keeps non-abstract types assignable to Module; interfaces are abstract and so
                // drop out.
                var moduleTypes = allTypes
                    .Where(t => typeof(Module).IsAssignableFrom(t) && !t.IsAbstract)
                    .ToList();
                
                // Module types without NodeCategoryAttribute are ignored entirely.
                var customModuleTypes = moduleTypes
                    .Where(t => t.GetCustomAttribute<NodeCategoryAttribute>() != null)
                    .ToList();
                
                foreach (var moduleType in customModuleTypes)
                {
                    var nodeAttr = moduleType.GetCustomAttribute<NodeCategoryAttribute>();
                    
                    // Only successful registrations are counted and remembered.
                    if (RegisterToNodeLibrary(moduleType, nodeAttr))
                    {
                        loadedModuleTypes.Add(moduleType);
                        count++;
                        Debug.Log($"[PluginLoader] Registered: {nodeAttr.Category}/{nodeAttr.DisplayName} ({moduleType.FullName})");
                    }
                }
            }
            catch (ReflectionTypeLoadException e)
            {
                Debug.LogError($"[PluginLoader] ReflectionTypeLoadException: {e.Message}");
                // LoaderExceptions can hold null entries, which are skipped.
                foreach (var ex in e.LoaderExceptions)
                {
                    if (ex != null)
                    {
                        Debug.LogError($"  - {ex.Message}");
                    }
                }
            }
            
            return count;
        }
        
        private bool RegisterToNodeLibrary(Type moduleType, NodeCategoryAttribute attr)
        {
            try
            {
                // Missing attribute values fall back: the display name to the type's Name, the
                // description to an empty string and the ID to the type's FullName, e.g. a null ID
                // on type A.B.Foo gives "A.B.Foo".
                var nodeInfo = new NodeInfo(
                    attr.DisplayName ?? moduleType.Name,
                    moduleType,
                    attr.Description ?? "",
                    attr.Order,
                    attr.ID ?? moduleType.FullName
                );
                
                // If this throws, the catch below skips just this module and the rest continue.
                NodeLibrary.RegisterPluginNode(attr.Category, nodeInfo);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError($"[PluginLoader] Failed to register {moduleType.Name}: {e.Message}");
                return false;
            }
        }
        
        private string GetPluginsPath()
        {
            return ContentPathManager.pluginsFolder;
        }
        
        public List<string> GetLoadedPluginNames()
        {
            // Returns simple assembly names, not file paths.
            return loadedAssemblies.Select(a => a.GetName().Name).ToList();
        }
    }
}
