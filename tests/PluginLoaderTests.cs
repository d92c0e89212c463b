/*
 * Checks that the plugin loader, once the boot object has run its first frame, creates the plugins
 * folder and loads plugin assemblies from its subfolders. It also checks that the loader refuses a
 * repeated or invalid file, registers attributed module types into the node library and remains a
 * single instance. Each test points ContentPathManager.pluginsFolder at a new random temp folder.
 * CopyPlugin then places this test assembly itself one level down, so the three module types
 * declared here are what the loader finds.
 */
using System.IO;
using System.Linq;
using SynapseRack.Content;
using SynapseRack.ModularSystemV2;
using UniRx;
using UnityEngine;
using Xunit;

/// <summary>
/// Implements the Module hooks as no-ops, so the subclasses below differ only in their attribute
/// and in whether they are abstract.
/// </summary>
public abstract class TestModule : Module
{
    protected override PolymorphicModuleData OnInitializeDerivedModuleData(string id) => new PolymorphicModuleData();
    protected override bool TryLoadModuleData(PolymorphicModuleData baseData, string rawJson) => true;
    protected override void SetupEvent() { }
}

/// <summary>
/// The display name, description, order 3 and ID given here are the values the first test reads
/// back from the node library.
/// </summary>
[NodeCategory("Test", "Marked", "A marked module", 3, "Test.Marked", false, null)]
public class MarkedModule : TestModule { }

/// <summary>
/// Marked but abstract, so registration must skip it even though it carries the attribute.
/// </summary>
[NodeCategory("Test", "Abstract", "", 4, "Test.Abstract", false, null)]
public abstract class AbstractMarkedModule : TestModule { }

public class UnmarkedModule : TestModule { }

public class PluginLoaderTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a folder that does not exist
    /// yet.
    /// </summary>
    readonly string pluginsFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "Plugins");
    readonly string pluginPath;

    public PluginLoaderTests()
    {
        ContentPathManager.pluginsFolder = pluginsFolder;
        pluginPath = Path.Combine(pluginsFolder, "sub", Path.GetFileName(typeof(MarkedModule).Assembly.Location));
    }

    void CopyPlugin()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(pluginPath));
        File.Copy(typeof(MarkedModule).Assembly.Location, pluginPath);
    }

    [Fact]
    public void StartCreatesTheMissingFolderThenLoadsPluginsFromSubfolders()
    {
        TestScene.Boot();
        Assert.True(Directory.Exists(pluginsFolder));
        Assert.Empty(PluginLoader.instance.GetLoadedPluginNames());

        CopyPlugin();
        PluginLoader.instance.LoadPlugins();

        Assert.Equal(new[] { typeof(MarkedModule).Assembly.GetName().Name }, PluginLoader.instance.GetLoadedPluginNames());
        // Boot does not reset NodeLibrary, so earlier tests may already have registered this type;
        // Last takes the newest entry.
        var node = NodeLibrary.Categories["Test"].Last(n => n.Type == typeof(MarkedModule));
        Assert.Equal(("Marked", "A marked module", 3, "Test.Marked"), (node.DisplayName, node.Description, node.Order, node.ID));
    }

    [Fact]
    public void RefusesARepeatedDllAndAFileThatIsNoAssembly()
    {
        TestScene.Boot();
        CopyPlugin();
        var badPath = Path.Combine(pluginsFolder, "bad.dll");
        File.WriteAllText(badPath, "not an assembly");

        Assert.True(PluginLoader.instance.LoadPlugin(pluginPath));
        // The same path a second time is refused, as is the text file, so exactly one plugin name
        // remains.
        Assert.False(PluginLoader.instance.LoadPlugin(pluginPath));
        Assert.False(PluginLoader.instance.LoadPlugin(badPath));
        Assert.Single(PluginLoader.instance.GetLoadedPluginNames());
    }

    [Fact]
    public void RegistersOnlyConcreteMarkedModules()
    {
        TestScene.Boot();
        CopyPlugin();
        PluginLoader.instance.LoadPlugins();

        // Of the four module types in the copied assembly, only the concrete, attributed one is
        // listed.
        Assert.Equal(new[] { typeof(MarkedModule) }, PluginLoader.instance.LoadedModuleTypes);
        Assert.DoesNotContain(NodeLibrary.Categories["Test"], n => n.Type == typeof(AbstractMarkedModule) || n.Type == typeof(UnmarkedModule));
    }

    [Fact]
    public void ASecondLoaderDestroysItsOwnGameObject()
    {
        var first = TestScene.Boot().GetComponent<PluginLoader>();
        var second = new GameObject("Second").AddComponent<PluginLoader>();
        bool destroyed = false;
        second.OnDestroyAsObservable().Subscribe(_ => destroyed = true);
        // The second loader needs one frame to remove itself, after which the first one stays the
        // instance.
        EngineLoop.RunFrame();

        Assert.True(destroyed);
        Assert.Same(first, PluginLoader.instance);
    }
}
