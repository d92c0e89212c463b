using mcDesktopCapture;
using SynapseRack.ModularSystemV2;
using SynapseRack.UIToolkit;
using UnityEngine;
using Xunit;

// The player loop and the singletons are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestScene
{
    // A new scene: the boot object as the program starts it, after its first frame.
    public static AppBootstrap Boot()
    {
        PluginLoader.instance = null;
        UIManager.instance = null;
        var boot = new GameObject("Boot").AddComponent<AppBootstrap>();
        EngineLoop.RunFrame();
        return boot;
    }

    public static void RunFrames(int count)
    {
        for (int i = 0; i < count; i++) EngineLoop.RunFrame();
    }

    public static void OpenWindows(params (string title, int width, int height)[] windows)
    {
        DesktopCaptureSession.OpenWindows.Clear();
        foreach (var (title, width, height) in windows)
        {
            DesktopCaptureSession.OpenWindows.Add(new WindowProperty
            {
                title = title,
                windowID = DesktopCaptureSession.OpenWindows.Count + 1,
                frame = new WindowFrame { width = width, height = height }
            });
        }
    }
}
