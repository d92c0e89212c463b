/*
 * Checks the window capture node against a fake window list: Terminal at 800x600 as window 1 and
 * Browser at 1280x720 as window 2. Each test creates nodes through AddNode, either fresh or from
 * saved JSON, and collects every texture the node publishes in one list. A window is picked
 * through the node's dropdown, through the "window" options endpoint or from saved JSON. The tests
 * then read selectedIndex, selectedWindowName, the control label and the published textures,
 * including the null published on destroy.
 */
using System.Collections.Generic;
using System.Linq;
using SynapseRack.ModularSystemV2;
using SynapseRack.UIToolkit;
using UniRx;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

public class WindowCaptureTests
{
    readonly List<RenderTexture> published = new List<RenderTexture>();

    public WindowCaptureTests()
    {
        // Runs before every test, so each test starts from the same two windows, whatever an
        // earlier test opened.
        TestScene.OpenWindows(("Terminal", 800, 600), ("Browser", 1280, 720));
    }

    WindowCaptureModule AddNode(string json = null)
    {
        var node = new GameObject("WindowCapture").AddComponent<WindowCaptureModule>();
        node.Initialize("node", json);
        // Every value published, null included, is appended in order.
        node.renderTextureOutput.Subscribe(published.Add);
        return node;
    }

    /// <summary>
    /// Single throws unless the node offers exactly one endpoint with this Id.
    /// </summary>
    static OptionsEndpoint WindowEndpoint(WindowCaptureModule node) => (OptionsEndpoint)node.GetControlEndpoints().Single(e => e.Id == "window");

    [Fact]
    public void PickPublishSelectNoneSaveAndRestore()
    {
        var node = AddNode();
        var dropdown = node.GeneratedNode.Q<DropdownField>();
        // "None" is listed first, followed by the open window titles in their list order.
        Assert.Equal(new[] { "None", "Terminal", "Browser" }, dropdown.choices.Select(dropdown.formatListItemCallback));

        dropdown.value = "Browser";
        // Nothing is published after five frames; the Browser texture, at 1280x720, arrives on the
        // sixth.
        TestScene.RunFrames(5);
        Assert.Empty(published);
        EngineLoop.RunFrame();
        Assert.Equal((1280, 720), (published.Single().width, published.Single().height));

        var label = node.CreateControlUI().Q<Label>();
        Assert.Equal("Capturing: Browser", label.text);
        var json = node.GetModuleDataJson();
        // An empty title clears the pick: a second publish follows, the label loses its title and
        // the dropdown shows the none token.
        WindowEndpoint(node).Setter("");
        Assert.Equal(2, published.Count);
        Assert.Equal("Capturing: ", label.text);
        Assert.Equal(SourceDropdownChoices.NoneToken, dropdown.value);

        Assert.Equal("Browser", AddNode(json).selectedWindowName.Value);
    }

    [Fact]
    public void ATitleThatIsNotOpenLeavesThePick()
    {
        var node = AddNode();
        WindowEndpoint(node).Setter("Browser");
        // "Editor" is not open, so the pick stays on Browser, which has the zero-based index 1.
        WindowEndpoint(node).Setter("Editor");

        Assert.Equal(1, node.selectedIndex.Value);
        Assert.Equal("Browser", WindowEndpoint(node).Getter());
    }

    [Fact]
    public void ASecondPickWithinFiveFramesDropsTheFirstPublish()
    {
        var node = AddNode();
        EngineLoop.RunFrame();
        node.GeneratedNode.Q<DropdownField>().value = "Browser";
        // Across ten frames only the Browser texture arrives, so no publish still pending from the
        // node's creation comes through.
        TestScene.RunFrames(10);

        Assert.Equal((1280, 720), (published.Single().width, published.Single().height));
    }

    [Fact]
    public void TheWindowIsFoundByItsTitleAfterTheWindowsMove()
    {
        var node = AddNode();
        WindowEndpoint(node).Setter("Browser");
        var json = node.GetModuleDataJson();
        // Inserting Editor first moves Browser to index 2; clicking the button makes the node look
        // Browser up again by its title.
        TestScene.OpenWindows(("Editor", 640, 480), ("Terminal", 800, 600), ("Browser", 1280, 720));
        node.GeneratedNode.Q<Button>().Click();

        Assert.Equal("Browser", node.GeneratedNode.Q<DropdownField>().value);
        Assert.Equal(2, node.selectedIndex.Value);
        Assert.Equal("Browser", AddNode(json).selectedWindowName.Value);
    }

    [Fact]
    public void ASavedIndexBeyondTheWindowsCapturesWindowZero()
    {
        // Index 5 is beyond the two windows, so the name resolves to window zero, Terminal, while
        // the stored index remains 5.
        var node = AddNode("{\"captureWindowIndex\":5,\"captureWindowName\":\"Gone\"}");

        Assert.Equal("Terminal", node.selectedWindowName.Value);
        Assert.Equal(5, node.selectedIndex.Value);
    }

    [Fact]
    public void DestroyingTheNodePublishesNull()
    {
        var node = AddNode();
        // Object.Destroy takes effect at the end of the frame, so a frame must run before null
        // shows up as the last publish.
        Object.Destroy(node.gameObject);
        EngineLoop.RunFrame();

        Assert.Null(published.Last());
    }
}
