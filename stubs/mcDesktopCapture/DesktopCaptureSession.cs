// Stand-in for the macOS window-capture plugin: the desktop is a list of windows that the host fills.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace mcDesktopCapture
{
    public struct WindowFrame
    {
        public float width;
        public float height;
    }

    public class WindowProperty
    {
        public string title;
        public int windowID;
        public WindowFrame frame;
    }

    public class DesktopCaptureSession : IDisposable
    {
        // The desktop's open windows.
        public static readonly List<WindowProperty> OpenWindows = new List<WindowProperty>();

        Texture2D capture;

        public List<WindowProperty> WindowList => OpenWindows;

        public void StartCaptureWithWindowID(int windowID, int width, int height, bool showsCursor) => capture = new Texture2D(width, height);

        public Texture2D GetTexture2D() => capture;

        public void Dispose() => capture = null;
    }
}
