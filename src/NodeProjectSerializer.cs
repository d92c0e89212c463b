/*
 * Keeps the open control panels by id and turns them into saveable data, each entry holding a
 * panel's id and its window's position and size at the time of the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SynapseRack.UIToolkit;
using UnityEngine;

namespace SynapseRack.ModularSystemV2
{
    [Serializable]
    public class WindowData
    {
        public Vector2 position;
        public Vector2 size;
    }

    [Serializable]
    public class ControlPanelData
    {
        public string panelID;
        public WindowData windowData = new WindowData();
    }

    public class NodeProjectSerializer
    {
        readonly Dictionary<string, ControlPanel> controlPanels = new Dictionary<string, ControlPanel>();

        public void RegisterControlPanel(string id, ControlPanel panel)
        {
            // An id registered again replaces the panel under it.
            controlPanels[id] = panel;
        }

        public void UnregisterControlPanel(string id)
        {
            controlPanels.Remove(id);
        }

        public List<ControlPanelData> GetControlPanelData()
        {
            // Every registered panel needs a UIWindow on its GameObject; the result is made of new
            // objects, and Vector2 is copied, so later window moves leave it unchanged.
            return controlPanels.Select(entry =>
            {
                var window = entry.Value.GetComponent<UIWindow>();
                return new ControlPanelData
                {
                    panelID = entry.Key,
                    windowData = new WindowData { position = window.position, size = window.size }
                };
            }).ToList();
        }
    }
}
