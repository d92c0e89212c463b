/*
 * Describes what a node exposes to the control API: every endpoint has an id and a label, and an
 * options endpoint adds delegates to read, write and watch a string value and to build its (value,
 * label) choices. The anchors map each module and endpoint id to the element that shows it, and a
 * later Register for the same pair replaces the earlier element.
 */
using System;
using System.Collections.Generic;
using SynapseRack.ModularSystemV2;
using UnityEngine.UIElements;

namespace SynapseRack.UIToolkit
{
    // What a node offers the control API.
    public abstract class ControlEndpoint
    {
        public string Id { get; }
        public string Label { get; }

        protected ControlEndpoint(string id, string label)
        {
            Id = id;
            Label = label;
        }
    }

    public class OptionsEndpoint : ControlEndpoint
    {
        public Func<string> Getter { get; }
        public Action<string> Setter { get; }
        public IObservable<string> Changed { get; }
        /// <summary>
        /// A delegate, so each call can build the list afresh; SourceDropdownChoices.BuildOptions
        /// returns this shape.
        /// </summary>
        public Func<List<(string value, string label)>> BuildChoices { get; }

        public OptionsEndpoint(string id, string label, Func<string> getter, Action<string> setter,
            IObservable<string> changed, Func<List<(string value, string label)>> buildChoices) : base(id, label)
        {
            Getter = getter;
            Setter = setter;
            Changed = changed;
            BuildChoices = buildChoices;
        }
    }

    // The element that shows each endpoint in its node.
    public static class ControlEndpointAnchors
    {
        static readonly Dictionary<(Module module, string endpointId), VisualElement> anchors = new Dictionary<(Module, string), VisualElement>();

        public static void Register(Module module, string endpointId, VisualElement element)
        {
            anchors[(module, endpointId)] = element;
        }
    }
}
