/*
 * Checks ControlPanelManager on a booted scene: creating, closing, saving, clearing and restoring
 * panels, restoring one list twice, and registering panels restored before the manager had a
 * serializer. Each test compares the manager's controlPanels list with what the serializer would
 * save, and a frame is run after closing or clearing because destruction finishes only in
 * RunFrame.
 */
using System.Linq;
using SynapseRack.ModularSystemV2;
using SynapseRack.UIToolkit;
using UnityEngine;
using Xunit;

public class ControlPanelTests
{
    [Fact]
    public void CreateCloseSaveClearAndRestore()
    {
        var boot = TestScene.Boot();
        var manager = boot.GetComponent<ControlPanelManager>();
        manager.Create();
        manager.Create();
        var kept = manager.controlPanels[0];
        kept.GetComponent<UIWindow>().position = new Vector2(250, 180);
        var closed = manager.controlPanels[1].PanelID;

        UIManager.instance.DestroyWindow(closed);
        EngineLoop.RunFrame();

        Assert.Equal(new[] { kept }, manager.controlPanels);
        var saved = boot.serializer.GetControlPanelData();
        Assert.Equal(kept.PanelID, Assert.Single(saved).panelID);

        manager.ClearAllPanels();
        EngineLoop.RunFrame();
        Assert.Empty(manager.controlPanels);
        Assert.Empty(boot.serializer.GetControlPanelData());

        manager.RestorePanels(saved);
        var window = Assert.Single(manager.controlPanels).GetComponent<UIWindow>();
        // One tuple checks the restored window's id, the moved position, a 400 by 300 size and
        // that closeOption is false.
        Assert.Equal((kept.PanelID, new Vector2(250, 180), new Vector2(400, 300), false), (window.instanceID, window.position, window.size, window.closeOption));
        Assert.Equal(kept.PanelID, Assert.Single(boot.serializer.GetControlPanelData()).panelID);
    }

    [Fact]
    public void RestoringTheSameListTwiceOpensNothingTwice()
    {
        var boot = TestScene.Boot();
        var manager = boot.GetComponent<ControlPanelManager>();
        var saved = new[] { "a", "b" }.Select(id => new ControlPanelData { panelID = id }).ToList();

        manager.RestorePanels(saved);
        // The second call must open nothing new: the list stays a, b and the serializer still
        // holds two entries.
        manager.RestorePanels(saved);

        Assert.Equal(new[] { "a", "b" }, manager.controlPanels.Select(p => p.PanelID));
        Assert.Equal(2, boot.serializer.GetControlPanelData().Count);
    }

    [Fact]
    public void PanelsRestoredBeforeInitializeAreRegisteredByRegisterAllPanels()
    {
        TestScene.Boot();
        var manager = new GameObject("Panels").AddComponent<ControlPanelManager>();
        var serializer = new NodeProjectSerializer();
        manager.RestorePanels(new[] { new ControlPanelData { panelID = "early" } }.ToList());
        // The serializer arrives after the restore, so it stays empty until RegisterAllPanels
        // registers the panels already open.
        manager.Initialize(serializer);
        Assert.Empty(serializer.GetControlPanelData());

        manager.RegisterAllPanels();

        Assert.Equal("early", Assert.Single(serializer.GetControlPanelData()).panelID);
    }
}
