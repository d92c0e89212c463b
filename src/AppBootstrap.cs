/*
 * Boots the scene: Awake adds the UI manager, the plugin loader and a panel manager handed the
 * shared serializer, and Start, run by the first frame, loads the plugins.
 */
using SynapseRack.UIToolkit;
using UnityEngine;

namespace SynapseRack.ModularSystemV2
{
    // The scene's start: creates the program's managers and loads the plugins.
    public class AppBootstrap : MonoBehaviour
    {
        public NodeProjectSerializer serializer = new NodeProjectSerializer();

        void Awake()
        {
            gameObject.AddComponent<UIManager>();
            gameObject.AddComponent<PluginLoader>();
            gameObject.AddComponent<ControlPanelManager>().Initialize(serializer);
        }

        void Start()
        {
            PluginLoader.instance.LoadPlugins();
        }
    }
}
