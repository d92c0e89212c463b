/*
 * Opens and closes windows by instance id: ShowWindow builds a GameObject with a configured
 * UIWindow and a panel of type T and records both, and DestroyWindow forgets and destroys them.
 * instance is the last UIManager to wake.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SynapseRack.UIToolkit
{
    public class UIManager : MonoBehaviour
    {
        public static UIManager instance;

        // Open windows by instance ID, each with the panel it holds.
        readonly Dictionary<string, (UIWindow window, MonoBehaviour panel)> windows = new Dictionary<string, (UIWindow, MonoBehaviour)>();

        void Awake()
        {
            instance = this;
        }

        public (UIWindow window, T panel) ShowWindow<T>(string windowTypeID, Vector2 initialPosition, Vector2 initialDimension,
            string instanceID, bool canPin, bool closeOption, bool resizable) where T : MonoBehaviour
        {
            // An open id returns the existing pair and ignores the new position, size and flags;
            // the cast throws if that panel is not a T.
            if (windows.TryGetValue(instanceID, out var open))
            {
                return (open.window, (T)open.panel);
            }

            var windowObject = new GameObject(windowTypeID);
            var window = windowObject.AddComponent<UIWindow>();
            window.windowTypeID = windowTypeID;
            window.instanceID = instanceID;
            window.position = initialPosition;
            window.size = initialDimension;
            window.canPin = canPin;
            window.closeOption = closeOption;
            window.resizable = resizable;
            var panel = windowObject.AddComponent<T>();
            windows[instanceID] = (window, panel);
            return (window, panel);
        }

        public void DestroyWindow(string instanceID)
        {
            // The id is freed at once though the object goes only at the end of the frame, so
            // reopening it before then makes a new window.
            if (windows.Remove(instanceID, out var open))
            {
                Destroy(open.window.gameObject);
            }
        }
    }
}
