/*
 * Names the plugins folder, Plugins under Application.persistentDataPath, computed once when the
 * class is first used.
 */
using System.IO;
using UnityEngine;

namespace SynapseRack.Content
{
    public static class ContentPathManager
    {
        public static string pluginsFolder = Path.Combine(Application.persistentDataPath, "Plugins");
    }
}
