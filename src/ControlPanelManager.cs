/*
 * Opens, restores and tears down control panel windows, keeping three records in step under one
 * panel ID: the controlPanels list, the serializer's registration and the UIManager window. Create
 * and RestorePanels both open a window through UIManager and subscribe to its destruction, so
 * closing a window unregisters the panel and drops it from the list. Create uses the serializer
 * with no null check, so Initialize must run first. RestorePanels and RegisterAllPanels can run
 * without a serializer, and ClearAllPanels undoes all three records for every tracked panel.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using SynapseRack.UIToolkit;
using DG.Tweening;

namespace SynapseRack.ModularSystemV2
{
    public class ControlPanelManager : MonoBehaviour
    {
        /// <summary>
        /// Set only by Initialize.
        /// </summary>
        NodeProjectSerializer serializer;

        /// <summary>
        /// Each entry's PanelID is also its serializer key and its UIManager window instance ID.
        /// </summary>
        public List<ControlPanel> controlPanels = new List<ControlPanel>();

        public void Initialize(NodeProjectSerializer serializer)
        {
            this.serializer = serializer;
            Debug.Log("[ControlPanelManager] Initialized");
        }

        public void Create()
        {
            // The "N" format gives 32 hex digits with no hyphens, and that one string serves as
            // the window instance ID, the PanelID and the serializer key.
            string panelID = System.Guid.NewGuid().ToString("N");

            var (window, panel) = UIManager.instance.ShowWindow<ControlPanel>(
                "ControlPanel", 
                new Vector2(100, 100), 
                new Vector2(400, 300),
                panelID,
                canPin: true,
                closeOption: true,
                resizable: true
            );
            
            // When the window is destroyed, the panel is unregistered, its window is destroyed by
            // ID and it leaves the list; AddTo(this) ends the subscription if the manager is
            // destroyed first.
            window.OnDestroyAsObservable().Subscribe(_ =>
            {
                serializer.UnregisterControlPanel(panel.PanelID);
                UIManager.instance.DestroyWindow(panel.PanelID);
                controlPanels.Remove(panel);
            }).AddTo(this);

            // The destroy handler reads panel.PanelID when it fires, so it sees the ID assigned
            // here.
            panel.PanelID = panelID;
            controlPanels.Add(panel);
            serializer.RegisterControlPanel(panelID, panel);
        }
        
        public void RestorePanels(List<ControlPanelData> panelDataList)
        {
            if (panelDataList == null || panelDataList.Count == 0)
            {
                Debug.Log("[ControlPanelManager] No panels to restore");
                return;
            }
            
            Debug.Log($"[ControlPanelManager] Restoring {panelDataList.Count} panels");
            
            foreach (var panelData in panelDataList)
            {
                // Restored windows reuse the saved ID, position and size, and unlike Create they
                // are opened with closeOption false.
                var (window, panel) = UIManager.instance.ShowWindow<ControlPanel>(
                    windowTypeID: "ControlPanel",
                    initialPosition: panelData.windowData.position,
                    initialDimension: panelData.windowData.size,
                    instanceID: panelData.panelID,
                    canPin: true,
                    closeOption: false,
                    resizable: true
                );
                
                // A panel already in the list gets no second destroy handler, list entry or
                // registration.
                if (!controlPanels.Contains(panel))
                {
                    window.OnDestroyAsObservable()
                        .Subscribe(_ =>
                        {
                            serializer.UnregisterControlPanel(panel.PanelID);
                            UIManager.instance.DestroyWindow(panel.PanelID);
                            controlPanels.Remove(panel);
                        }).AddTo(this);
                    
                    panel.PanelID = panelData.panelID;
                    controlPanels.Add(panel);
                    
                    // A panel restored before Initialize is still tracked, and RegisterAllPanels
                    // can register it later.
                    if (serializer != null)
                    {
                        serializer.RegisterControlPanel(panelData.panelID, panel);
                    }
                }
            }
            
            // The logged count is the input size and includes panels skipped by the Contains
            // check.
            Debug.Log($"[ControlPanelManager] Restored {panelDataList.Count} panel windows");
        }
        
        public void RegisterAllPanels()
        {
            if (serializer == null)
            {
                Debug.LogWarning("[ControlPanelManager] Serializer is not set!");
                return;
            }
            
            foreach (var panel in controlPanels)
            {
                serializer.RegisterControlPanel(panel.PanelID, panel);
            }
            
            Debug.Log($"[ControlPanelManager] Registered {controlPanels.Count} panels");
        }
        
        public void ClearAllPanels()
        {
            foreach (var panel in controlPanels)
            {
                // The null-conditional call lets clearing proceed even if Initialize never ran.
                serializer?.UnregisterControlPanel(panel.PanelID);
                if (UIManager.instance != null)
                {
                    UIManager.instance.DestroyWindow(panel.PanelID);
                }
            }
            // The list is emptied only after the loop has handled every panel.
            controlPanels.Clear();
            Debug.Log("[ControlPanelManager] Cleared all panels");
        }
        
    }
}
