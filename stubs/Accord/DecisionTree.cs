// Stand-in for Accord.NET decision trees, written for IXREMEX from its callers: the tree, its nodes and
// input variables (field names kept, as trees are stored with BinaryFormatter).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Accord.MachineLearning.DecisionTrees
{
    // Cast to IXREMEX's ComparisonKindEntity: keep the order.
    [Serializable]
    public enum ComparisonKind { None, Equal, NotEqual, GreaterThanOrEqual, GreaterThan, LessThan, LessThanOrEqual }

    [Serializable]
    public enum DecisionVariableKind { Discrete, Continuous }

    [Serializable]
    public class DecisionVariable
    {
        private readonly string name;
        private readonly DecisionVariableKind nature;
        internal readonly int numberOfSymbols;

        public DecisionVariable(string name, int range) { this.name = name; numberOfSymbols = range; }

        public DecisionVariable(string name, DecisionVariableKind kind) { this.name = name; nature = kind; }

        public string Name => name;

        public DecisionVariableKind Nature => nature;
    }

    [Serializable]
    public class DecisionNode
    {
        private readonly DecisionBranchNodeCollection branches;

        public DecisionNode() { branches = new DecisionBranchNodeCollection(this); }

        public double? Value { get; set; }

        public ComparisonKind Comparison { get; set; }

        public int? Output { get; set; }

        public DecisionNode Parent { get; set; }

        public DecisionBranchNodeCollection Branches => branches;

        public bool IsLeaf => branches.Count == 0;

        internal bool Compute(double x)
        {
            var v = Value ?? double.NaN;
            switch (Comparison)
            {
                case ComparisonKind.None: return true;
                case ComparisonKind.Equal: return x == v;
                case ComparisonKind.NotEqual: return x != v;
                case ComparisonKind.GreaterThanOrEqual: return x >= v;
                case ComparisonKind.GreaterThan: return x > v;
                case ComparisonKind.LessThan: return x < v;
                default: return x <= v;
            }
        }
    }

    [Serializable]
    public class DecisionBranchNodeCollection : Collection<DecisionNode>
    {
        private readonly DecisionNode owner;

        public DecisionBranchNodeCollection(DecisionNode owner) { this.owner = owner; }

        public int AttributeIndex { get; set; }

        protected override void InsertItem(int index, DecisionNode item)
        {
            item.Parent = owner;
            base.InsertItem(index, item);
        }
    }

    public delegate IEnumerable<DecisionNode> DecisionTraversalMethod(DecisionNode root);

    public static class DecisionTreeTraversal
    {
        public static IEnumerable<DecisionNode> DepthFirst(DecisionNode root)
        {
            if (root == null) yield break;
            yield return root;
            foreach (var child in root.Branches)
                foreach (var node in DepthFirst(child))
                    yield return node;
        }
    }

    [Serializable]
    public class DecisionTree
    {
        internal readonly DecisionVariable[] attributes;
        internal readonly int numberOfClasses;

        public DecisionTree(DecisionVariable[] inputs, int classes)
        {
            attributes = (DecisionVariable[])inputs.Clone();
            numberOfClasses = classes;
        }

        public DecisionNode Root { get; set; }

        /// <summary>Follows the first branch that holds; -1 when none holds or the node reached has no Output.</summary>
        public int Decide(double[] input)
        {
            var node = Root;
            while (node != null && !node.IsLeaf)
            {
                DecisionNode next = null;
                foreach (var child in node.Branches)
                    if (child.Compute(input[node.Branches.AttributeIndex])) { next = child; break; }
                // When no branch accepts the input, Accord's Decide throws
                // InvalidOperationException; this stub stops instead and returns the Output of the
                // inner node reached, or -1 when that node has none.
                if (next == null) break;
                node = next;
            }
            return node?.Output ?? -1;
        }

        public IEnumerable<DecisionNode> Traverse(DecisionTraversalMethod method) => method(Root);
    }
}
