/*
 * Captures a desktop window through DesktopCaptureSession and publishes it as a RenderTexture on
 * the node's output port. The choice flows through selectedIndex, whose subscription calls
 * OnChangeValue to start capture and raise isChange; the next Update launches
 * HandleTextureChangeAsync, which waits five frames, resizes the texture to the window frame and
 * publishes it, while every Update blits the latest frame flipped vertically. captureGeneration
 * lets a newer selection, or destruction, cancel a publish that is still waiting. Index -1 means
 * None and publishes a black texture at once. The window title is stored beside the index and used
 * to find the window again after the list changes.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using mcDesktopCapture;
using SynapseRack.UIToolkit;
using UniRx;
using UnityEngine;
using UnityEngine.UIElements;

namespace SynapseRack.ModularSystemV2
{
    /// <summary>
    /// This attribute is what plugin discovery filters on when registering module types with the
    /// node library.
    /// </summary>
    [NodeCategory("Source", "Window Capture", "WindowCapture", 0, "WindowCapture", false, null)]
    public class WindowCaptureModule : Module
    {
        /// <summary>
        /// Dropdown value standing for None; the wrapping control characters keep it from equalling
        /// an ordinary window title.
        /// </summary>
        const string NoneToken = "\u0001__none__\u0001";
        
        /// <summary>
        /// Filled on load and written back in GetDerivedModuleData with the current index and name.
        /// </summary>
        [SerializeField] WindowCaptureModuleData windowCaptureModuleData;
        
        /// <summary>
        /// Created in SetupEvent and disposed and nulled in OnModuleDestroy; later calls use ?. to
        /// tolerate null.
        /// </summary>
        DesktopCaptureSession _macCaptureSession;
        List<WindowProperty> _macWindows = new();
        /// <summary>
        /// The last window passed to StartCaptureWithWindowID; its frame size sets the published
        /// texture size, and it is not cleared when None is chosen.
        /// </summary>
        WindowProperty _currentWindow;
        
        /// <summary>
        /// Titles in the same order as _macWindows, so one index addresses both; both lists are
        /// always rebuilt together.
        /// </summary>
        List<string> _sourceNames = new();

        /// <summary>
        /// -1 means None, any other value indexes _sourceNames; the subscription in SetupEvent
        /// routes changes to OnChangeValue.
        /// </summary>
        public ReactiveProperty<int> selectedIndex = new ReactiveProperty<int>(0);

        [OutputPort("Out", "Capture Texture", 0)] 
        public RenderTextureOutput renderTextureOutput = new RenderTextureOutput();
        RenderTexture captureRenderTexture;

        /// <summary>
        /// Empty string while None is selected.
        /// </summary>
        public ReactiveProperty<string> selectedWindowName = new ReactiveProperty<string>("");

        /// <summary>
        /// Set by OnChangeValue and consumed by the next Update.
        /// </summary>
        bool isChange = false;

        // Incremented whenever the selected window (or "None") changes. Used to
        // invalidate the debounced publish below.
        int captureGeneration = 0;
        
        /// <summary>
        /// With scale (1,-1) and offset (0,1) the Blit reads source y as 1 - y, flipping the image
        /// vertically.
        /// </summary>
        Vector2 scale = new Vector2(1.0f,-1.0f);
        Vector2 offset = new Vector2(0,1);
        
        /// <summary>
        /// Set during a refresh so moving the index does not restart capture through OnChangeValue.
        /// </summary>
        bool _disableCallback;
        DropdownField windowDropdown;
        
        [System.Serializable]
        public class WindowCaptureModuleData : PolymorphicModuleData
        {
            public int captureWindowIndex;
            public string captureWindowName = "";
        }
        
        protected override PolymorphicModuleData OnInitializeDerivedModuleData(string id)
        {
            windowCaptureModuleData = new WindowCaptureModuleData();
            windowCaptureModuleData.moduleType = ModuleType.Normal;
            windowCaptureModuleData.moduleID = id;
            windowCaptureModuleData.captureWindowIndex = 0;
            windowCaptureModuleData.captureWindowName = "";
            return windowCaptureModuleData;
        }
        
        /// <summary>
        /// On success the loaded values are pushed into the reactive properties, and moduleData
        /// refers to the same typed instance.
        /// </summary>
        protected override bool TryLoadModuleData(PolymorphicModuleData baseData, string rawJson)
        {
            if (PolymorphicModuleData.TryCast<WindowCaptureModuleData>(baseData, rawJson, out var typed))
            {
                windowCaptureModuleData = typed;
                selectedIndex.Value = windowCaptureModuleData.captureWindowIndex;
                selectedWindowName.Value = windowCaptureModuleData.captureWindowName;
                moduleData = windowCaptureModuleData;
                return true;
            }
            return false;
        }
        
       
        
        protected override void SetupEvent()
        {
            // Initialize render texture
            captureRenderTexture = new RenderTexture(GlobalSettings.Instance.Global_x_width,
                GlobalSettings.Instance.Global_y_height, 0, RenderTextureFormat.ARGB32);

            // The window list must exist before the saved index is resolved below.
            InitializePlatformSpecific();
            
            // A UniRx ReactiveProperty replays its current value on subscribe, so OnChangeValue
            // also runs once here with the loaded index.
            selectedIndex.Subscribe(index =>
            {
                if (!_disableCallback)
                    OnChangeValue(index);
            }).AddTo(this);

            // The saved index is only a hint — resolve it against the live window
            // list, where the saved name finds the window if it is still open.
            int savedNameIndex = _sourceNames.IndexOf(windowCaptureModuleData.captureWindowName);
            // Example: saved index 3 and name "Editor", with "Editor" now at position 1, gives
            // index 1; a negative index keeps None.
            if (windowCaptureModuleData.captureWindowIndex >= 0 && savedNameIndex >= 0)
                windowCaptureModuleData.captureWindowIndex = savedNameIndex;
            if (windowCaptureModuleData.captureWindowIndex < 0)
            {
                // ForceNotify makes the subscription run even when the value is unchanged.
                selectedIndex.SetValueAndForceNotify(-1);
            }
            else if (windowCaptureModuleData.captureWindowIndex < _sourceNames.Count)
            {
                selectedIndex.SetValueAndForceNotify(windowCaptureModuleData.captureWindowIndex);
            }
            else if (_sourceNames.Count > 0)
            {
                // An index past the end with no name match captures the first window by calling
                // OnChangeValue directly; an empty list selects nothing.
                OnChangeValue(0);
            }
        }

        void InitializePlatformSpecific()
        {
            _macCaptureSession = new DesktopCaptureSession();
            // A snapshot taken once; only RefreshWindowList updates it.
            _macWindows = _macCaptureSession.WindowList.ToList();
            _sourceNames = _macWindows.Select(window => window.title).ToList();
        }
        
        void Update()
        {
            if (isChange)
            {
                HandleTextureChangeAsync().Forget();
                // Clearing after launch means each change starts exactly one delayed publish.
                isChange = false;
            }

            // Runs every frame, independent of any pending publish.
            UpdateCaptureTexture();
        }
        
        private async UniTaskVoid HandleTextureChangeAsync()
        {
            int gen = captureGeneration;
            // Waits five Update frames before resizing and publishing.
            await UniTask.DelayFrame(5, PlayerLoopTiming.Update);

            // A newer window (or "None") was selected while waiting — drop this
            // publish, otherwise consumers receive a stale texture of the
            // previous window's size.
            if (gen != captureGeneration)
                return;

            if (_currentWindow != null)
            {
                // A created RenderTexture cannot change size, so it is released, resized and
                // recreated.
                captureRenderTexture.Release();
                // The float frame size truncates, e.g. 800.6 becomes 800.
                captureRenderTexture.width = (int)_currentWindow.frame.width;
                captureRenderTexture.height = (int)_currentWindow.frame.height;
                captureRenderTexture.Create();
                
                renderTextureOutput.OnNext(captureRenderTexture);
            }
            else
            {
                // With no window ever chosen, the texture is published at its current size.
                renderTextureOutput.OnNext(captureRenderTexture);
            }
            
        }
        
        void UpdateCaptureTexture()
        {
            // Under None nothing is blitted, so the black fill from OnChangeValue stays.
            if (selectedIndex.Value < 0) return;

            // A null session or frame skips the Blit and the texture keeps its last contents.
            var sourceTexture = _macCaptureSession?.GetTexture2D();
            if (sourceTexture != null)
            {
                Graphics.Blit(sourceTexture, captureRenderTexture, scale, offset);
            }
        }
        
        void RefreshWindowList()
        {
            // After the session is disposed this yields empty lists.
            _macWindows = _macCaptureSession?.WindowList.ToList() ?? new List<WindowProperty>();
            _sourceNames = _macWindows.Select(window => window.title).ToList();
        }
        
        void OnChangeValue(int value)
        {
            // Every call bumps the generation, even None and rejected values, so any publish still
            // waiting is dropped.
            captureGeneration++;

            if (value < 0)
            {
                selectedWindowName.Value = "";
                // Clearing the flag stops the next Update from launching a publish for None.
                isChange = false;
                // Supply a live texture so downstream consumers don't receive
                // null while "None" is selected.
                if (captureRenderTexture == null)
                {
                    // Used only if no texture exists yet, so None still has something to publish.
                    captureRenderTexture =
                        new RenderTexture(16, 16, 0);
                    captureRenderTexture.Create();
                }

                // None is published immediately, without the five-frame wait.
                Graphics.Blit(Texture2D.blackTexture, captureRenderTexture);
                renderTextureOutput.OnNext(captureRenderTexture);
                return;
            }

            // Refuse out-of-range values outright.
            if (_sourceNames.Count == 0 || value >= _sourceNames.Count)
                return;

            // Out-of-range values return before this, leaving the current window, name and capture
            // untouched.
            _currentWindow = _macWindows[value];
            _macCaptureSession?.StartCaptureWithWindowID(_currentWindow.windowID,
                (int)_currentWindow.frame.width, (int)_currentWindow.frame.height, true);

            selectedWindowName.Value = _currentWindow.title;
            // The next Update picks this up and starts the delayed resize and publish.
            isChange = true;
        }

        public override void InitCustomUI()
        {
            var wrapper = new VisualElement();
            wrapper.style.flexDirection = FlexDirection.Column;
            wrapper.AddToClassList("non-draggable-node-ui");

            var refreshButton = new Button(() => OnRefreshClicked()) { text = "Refresh" };
            refreshButton.style.marginBottom = 4;
            wrapper.Add(refreshButton);

            // Choices come from the saved name and the live titles; the starting index 0 is
            // overridden just below.
            windowDropdown = new DropdownField("Window", SourceDropdownChoices.Build(selectedWindowName.Value, _sourceNames), 0);
            SourceDropdownChoices.ConfigureNoneDisplay(windowDropdown, "None", null);
            windowDropdown.RegisterValueChangedCallback(evt =>
            {
                // Titles not in the list are ignored.
                if (evt.newValue == NoneToken) { selectedIndex.Value = -1; return; }
                int idx = _sourceNames.IndexOf(evt.newValue);
                if (idx >= 0) selectedIndex.Value = idx;
            });
            // SetValueWithoutNotify keeps the dropdown from feeding the change back into
            // selectedIndex.
            windowDropdown.SetValueWithoutNotify(selectedIndex.Value >= 0 && selectedIndex.Value < _sourceNames.Count
                ? _sourceNames[selectedIndex.Value] : NoneToken);

            // Stay in sync when the selection changes from the endpoint API.
            selectedIndex.Subscribe(index =>
            {
                if (windowDropdown == null) return;
                windowDropdown.SetValueWithoutNotify(index >= 0 && index < _sourceNames.Count
                    ? _sourceNames[index] : NoneToken);
            }).AddTo(this);

            wrapper.Add(windowDropdown);
            // Registered under "window", the same ID as the endpoint below.
            ControlEndpointAnchors.Register(this, "window", windowDropdown);
            GeneratedNode.AddContent(wrapper);
        }

        private void OnRefreshClicked()
        {
            // Only the lists are rebuilt; the capture session keeps running.
            RefreshWindowList();
            // The index follows the captured window to its new position; the capture itself goes on.
            int newIndex = _sourceNames.IndexOf(selectedWindowName.Value);
            // Example: "Editor" captured at index 2 moves to 0 after refresh, so selectedIndex
            // becomes 0 without restarting capture; under None, or if the title is gone, the index
            // is left as is.
            if (selectedIndex.Value >= 0 && newIndex >= 0)
            {
                _disableCallback = true;
                selectedIndex.Value = newIndex;
                _disableCallback = false;
            }
            if (windowDropdown != null)
            {
                // Choices are rebuilt from the saved name and the new titles.
                windowDropdown.choices = SourceDropdownChoices.Build(selectedWindowName.Value, _sourceNames);
                windowDropdown.SetValueWithoutNotify(selectedIndex.Value >= 0 && selectedIndex.Value < _sourceNames.Count
                    ? _sourceNames[selectedIndex.Value] : NoneToken);
            }
        }

        // Mirrors the Window DropdownField semantics exactly: empty name ⇒
        // deselect (-1, "None"). Never falls back to 0 on a name miss.
        public override IEnumerable<ControlEndpoint> GetControlEndpoints()
        {
            // The base class endpoints come first, then this module's own window endpoint.
            foreach (var ep in base.GetControlEndpoints()) yield return ep;
            yield return new OptionsEndpoint(
                "window", "Window",
                getter: () => selectedWindowName.Value ?? "",
                setter: name =>
                {
                    // An empty or null name selects None; an unknown name logs a warning and
                    // changes nothing.
                    if (string.IsNullOrEmpty(name)) { selectedIndex.Value = -1; return; }
                    int idx = _sourceNames.IndexOf(name);
                    if (idx < 0)
                    {
                        Debug.LogWarning($"[WindowCapture:{windowCaptureModuleData?.moduleID}] 一覧に無いウィンドウ名は選べない: '{name}'");
                        return;
                    }
                    selectedIndex.Value = idx;
                },
                changed: selectedWindowName.Select(name => name ?? ""),
                buildChoices: () => SourceDropdownChoices.BuildOptions(selectedWindowName.Value, _sourceNames, "None", null));
        }

        protected override PolymorphicModuleData GetDerivedModuleData(PolymorphicModuleData md)
        {
            // The direct cast throws InvalidCastException if md is another data type; the live
            // index and name are then written into it.
            windowCaptureModuleData = (WindowCaptureModuleData)md;
            windowCaptureModuleData.captureWindowIndex = selectedIndex.Value;
            windowCaptureModuleData.captureWindowName = selectedWindowName.Value;
            return windowCaptureModuleData;
        }

        public override VisualElement CreateControlUI()
        {
            var controlUI = new VisualElement();
            var nameLabel = new Label($"Capturing: {selectedWindowName.Value}");

            // Each call adds another subscription tied to this module's lifetime.
            selectedWindowName.Subscribe(name =>
            {
                nameLabel.text = $"Capturing: {name}";
            }).AddTo(this);

            controlUI.Add(nameLabel);

            var refreshButton = new Button(() => OnRefreshClicked())
            {
                text = "Refresh Windows"
            };
            controlUI.Add(refreshButton);

            return controlUI;
        }

        protected override void OnModuleDestroy()
        {
            // The session is disposed and nulled first, so the null-conditional calls elsewhere
            // stop using it.
            _macCaptureSession?.Dispose();
            _macCaptureSession = null;
            // Drops a publish still waiting, as the texture is destroyed below.
            captureGeneration++;

            if (captureRenderTexture != null)
            {
                // Null is published before the texture is destroyed, so consumers drop their
                // reference to it.
                renderTextureOutput?.OnNext(null);
                captureRenderTexture.Release();
                Destroy(captureRenderTexture);
                captureRenderTexture = null;
            }
        }

    }

}
