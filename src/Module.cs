/*
 * Base of every node. Initialize builds the derived class's default data, loads saved JSON over it
 * when given, wires events, then creates the view and runs the custom UI hook. Saving goes through
 * GetDerivedModuleData, and OnDestroy forwards to OnModuleDestroy; the data classes and port
 * attribute describe what a node stores and sends.
 */
using System;
using System.Collections.Generic;
using SynapseRack.UIToolkit;
using UniRx;
using UnityEngine;
using UnityEngine.UIElements;

namespace SynapseRack.ModularSystemV2
{
    // The base of every node.
    public abstract class Module : MonoBehaviour
    {
        public PolymorphicModuleData moduleData;

        public GeneratedNode GeneratedNode { get; private set; }

        public void Initialize(string id, string json = null)
        {
            moduleData = OnInitializeDerivedModuleData(id);
            // The JSON is read once as base data and passed with the raw text, so the derived
            // class can cast it or re-read the text; false only logs a warning and the defaults
            // stay.
            if (json != null && !TryLoadModuleData(JsonUtility.FromJson<PolymorphicModuleData>(json), json))
            {
                Debug.LogWarning($"[Module] Could not load the saved data of {id}");
            }
            SetupEvent();
            // GeneratedNode is null during the hooks above and is set just before InitCustomUI.
            GeneratedNode = new GeneratedNode();
            InitCustomUI();
        }

        public string GetModuleDataJson() => JsonUtility.ToJson(GetDerivedModuleData(moduleData));

        protected abstract PolymorphicModuleData OnInitializeDerivedModuleData(string id);
        protected abstract bool TryLoadModuleData(PolymorphicModuleData baseData, string rawJson);
        protected abstract void SetupEvent();

        public virtual void InitCustomUI() { }
        public virtual IEnumerable<ControlEndpoint> GetControlEndpoints() { yield break; }
        protected virtual PolymorphicModuleData GetDerivedModuleData(PolymorphicModuleData md) => md;
        public virtual VisualElement CreateControlUI() => null;
        protected virtual void OnModuleDestroy() { }

        void OnDestroy()
        {
            OnModuleDestroy();
        }
    }

    // The node's view.
    public class GeneratedNode : VisualElement
    {
        public void AddContent(VisualElement content) => Add(content);
    }

    public enum ModuleType { Normal }

    [Serializable]
    public class PolymorphicModuleData
    {
        public ModuleType moduleType;
        public string moduleID;

        public static bool TryCast<T>(PolymorphicModuleData baseData, string rawJson, out T typed) where T : PolymorphicModuleData
        {
            // The as-cast works only if baseData already is a T; otherwise the raw JSON is read
            // again as T so the derived fields are kept.
            typed = baseData as T ?? JsonUtility.FromJson<T>(rawJson);
            return typed != null;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class OutputPortAttribute : Attribute
    {
        public string Name { get; }
        public string Description { get; }
        public int Index { get; }

        public OutputPortAttribute(string name, string description, int index)
        {
            Name = name;
            Description = description;
            Index = index;
        }
    }

    public class RenderTextureOutput : Subject<RenderTexture> { }
}
