// The start: plays the engine's part (a scene with the boot component, and its frames) and the user's.
// Arguments are the desktop's open windows: "Title=WidthxHeight".
using System;
using System.Linq;
using mcDesktopCapture;
using SynapseRack.ModularSystemV2;
using SynapseRack.UIToolkit;
using UniRx;
using UnityEngine;
using UnityEngine.UIElements;

static class Program
{
    static void Main(string[] args)
    {
        foreach (var arg in args)
        {
            OpenWindow(arg);
        }

        // AddComponent runs AppBootstrap's Awake at once, adding the managers; the RunFrame calls
        // each new behaviour's Start, which for AppBootstrap loads the plugins.
        var boot = new GameObject("Boot").AddComponent<AppBootstrap>();
        EngineLoop.RunFrame();

        Console.WriteLine("\n== 1. Plugins");
        foreach (var category in NodeLibrary.Categories)
        {
            Console.WriteLine($"{category.Key}: {string.Join(", ", category.Value.Select(n => $"{n.DisplayName} ({n.ID})"))}");
        }
        Console.WriteLine($"Loaded plugins: {string.Join(", ", PluginLoader.instance.GetLoadedPluginNames())}");

        Console.WriteLine("\n== 2. Control panels");
        var panels = boot.GetComponent<ControlPanelManager>();
        panels.Create();
        panels.Create();
        panels.controlPanels[0].GetComponent<UIWindow>().position = new Vector2(250, 180);
        // DestroyWindow only marks the window's GameObject; the next RunFrame removes it and sends
        // OnDestroy, so that frame must run before the panels are printed.
        UIManager.instance.DestroyWindow(panels.controlPanels[1].PanelID);
        EngineLoop.RunFrame();
        Console.WriteLine($"Panels left after closing one: {string.Join(", ", panels.controlPanels.Select(p => p.PanelID))}");
        // The snapshot is a new list of new ControlPanelData objects, so clearing the panels
        // afterwards leaves it intact for RestorePanels.
        var saved = boot.serializer.GetControlPanelData();
        panels.ClearAllPanels();
        EngineLoop.RunFrame();
        Console.WriteLine($"Panels after ClearAllPanels: {panels.controlPanels.Count}");
        panels.RestorePanels(saved);
        foreach (var panel in panels.controlPanels)
        {
            var window = panel.GetComponent<UIWindow>();
            Console.WriteLine($"Restored {panel.PanelID} at {window.position}, size {window.size}");
        }

        Console.WriteLine("\n== 3. Window Capture");
        var node = new GameObject("WindowCapture").AddComponent<WindowCaptureModule>();
        node.Initialize(Guid.NewGuid().ToString("N"));
        RenderTexture received = null;
        // received keeps the last texture sent on the Out port; while it is null the size prints
        // as just "x".
        node.renderTextureOutput.Subscribe(texture => received = texture);
        var dropdown = node.GeneratedNode.Q<DropdownField>();
        PrintChoices(dropdown);
        if (args.Length > 0)
        {
            dropdown.value = DesktopCaptureSession.OpenWindows.Last().title;
            // DelayFrame continuations resume only inside RunFrame, so several frames run before
            // the texture is read.
            for (int i = 0; i < 6; i++) EngineLoop.RunFrame();
            Console.WriteLine($"Picked '{dropdown.value}'; Out port texture: {received?.width}x{received?.height}");
        }
        // The title and windowID both come from the count: with two windows open this adds "Window
        // 3" with windowID 3.
        OpenWindow($"Window {DesktopCaptureSession.OpenWindows.Count + 1}=640x480");
        node.GeneratedNode.Q<Button>().Click();
        PrintChoices(dropdown);

        var endpoint = (OptionsEndpoint)node.GetControlEndpoints().First(e => e.Id == "window");
        var label = node.CreateControlUI().Q<Label>();
        endpoint.Setter("No Such Window");
        Console.WriteLine($"After 'No Such Window': {label.text}");
        var json = node.GetModuleDataJson();
        Console.WriteLine($"Saved: {json}");
        endpoint.Setter("");
        Console.WriteLine($"After '': {label.text}; Out port texture: {received?.width}x{received?.height}");
        // Destroy only marks the object; its OnDestroy and destroyed event, which disposes AddTo
        // subscriptions, run in the next RunFrame.
        UnityEngine.Object.Destroy(node.gameObject);
        EngineLoop.RunFrame();
        Console.WriteLine($"Node destroyed; Out port texture: {received?.ToString() ?? "null"}");

        var restored = new GameObject("WindowCapture").AddComponent<WindowCaptureModule>();
        // With JSON, Initialize builds the default data and then lets the module load the saved
        // text; a failed load only logs a warning.
        restored.Initialize(Guid.NewGuid().ToString("N"), json);
        Console.WriteLine($"Restored from the saved data: '{restored.selectedWindowName.Value}'");
    }

    static void OpenWindow(string spec)
    {
        // "Notes=800x600" splits into title "Notes", width 800 and height 600; the first window
        // added gets windowID 1.
        var parts = spec.Split('=');
        var size = parts[1].Split('x');
        DesktopCaptureSession.OpenWindows.Add(new WindowProperty
        {
            title = parts[0],
            windowID = DesktopCaptureSession.OpenWindows.Count + 1,
            frame = new WindowFrame { width = int.Parse(size[0]), height = int.Parse(size[1]) }
        });
    }

    static void PrintChoices(DropdownField dropdown)
    {
        // Shows each choice as the dropdown's list would, through formatListItemCallback, which
        // must be set, so NoneToken appears as the label that callback gives.
        Console.WriteLine($"Choices: {string.Join(" | ", dropdown.choices.Select(dropdown.formatListItemCallback))}");
    }
}
