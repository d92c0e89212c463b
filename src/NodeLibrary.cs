/*
 * Holds the node menu's entries: the attribute carries a node class's menu data, NodeInfo is one
 * registered entry, and NodeLibrary groups entries under their category name.
 */
using System;
using System.Collections.Generic;

namespace SynapseRack.ModularSystemV2
{
    [AttributeUsage(AttributeTargets.Class)]
    public class NodeCategoryAttribute : Attribute
    {
        public string Category { get; }
        public string DisplayName { get; }
        public string Description { get; }
        public int Order { get; }
        public string ID { get; }
        public bool Hidden { get; }
        public string IconPath { get; }

        public NodeCategoryAttribute(string category, string displayName, string description, int order, string id, bool hidden, string iconPath)
        {
            Category = category;
            DisplayName = displayName;
            Description = description;
            Order = order;
            ID = id;
            Hidden = hidden;
            IconPath = iconPath;
        }
    }

    public class NodeInfo
    {
        public string DisplayName { get; }
        public Type Type { get; }
        public string Description { get; }
        public int Order { get; }
        public string ID { get; }

        public NodeInfo(string displayName, Type type, string description, int order, string id)
        {
            DisplayName = displayName;
            Type = type;
            Description = description;
            Order = order;
            ID = id;
        }
    }

    // The nodes that the node menu offers, by category.
    public static class NodeLibrary
    {
        /// <summary>
        /// Keys compare exactly, so case matters; each list keeps registration order, and Order is
        /// not used to sort it here.
        /// </summary>
        static readonly Dictionary<string, List<NodeInfo>> categories = new Dictionary<string, List<NodeInfo>>();

        /// <summary>
        /// A read-only view of the same dictionary, so new registrations show up in it at once.
        /// </summary>
        public static IReadOnlyDictionary<string, List<NodeInfo>> Categories => categories;

        public static void RegisterPluginNode(string category, NodeInfo nodeInfo)
        {
            // A category's list is made with its first node, so no listed category is empty;
            // registering A then B under one category gives [A, B], and the same node registered
            // twice appears twice.
            if (!categories.TryGetValue(category, out var nodes))
            {
                nodes = new List<NodeInfo>();
                categories[category] = nodes;
            }
            nodes.Add(nodeInfo);
        }
    }
}
