// Stand-in for Accord.NET (not served by any registry here), written for IXREMEX from its callers:
// a node of a decision tree. A node is reached when its Comparison against Value holds for the
// input column named by its parent's Branches.AttributeIndex; leaves carry the Output class.
using System;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Accord.MachineLearning.DecisionTrees
{
    [Serializable]
    public class DecisionNode
    {
        private readonly DecisionBranchNodeCollection branches;

        public DecisionNode()
        {
            branches = new DecisionBranchNodeCollection(this);
        }

        /// <summary>Value the parent's attribute is compared against (null for the root).</summary>
        public double? Value { get; set; }

        /// <summary>How the parent's attribute is compared against Value (None for the root).</summary>
        public ComparisonKind Comparison { get; set; }

        /// <summary>Class decided at this node (set on leaves; null means "no decision").</summary>
        public int? Output { get; set; }

        /// <summary>Parent node, or null for the root.</summary>
        public DecisionNode Parent { get; set; }

        /// <summary>Children of this node; Branches.AttributeIndex is the input column they test.</summary>
        public DecisionBranchNodeCollection Branches => branches;

        public bool IsLeaf => branches.Count == 0;

        public bool IsRoot => Parent == null;

        /// <summary>Whether the value x satisfies this node's Comparison against Value.</summary>
        public bool Compute(double x)
        {
            if (Comparison == ComparisonKind.None)
                return true;
            if (!Value.HasValue)
                return false;

            double v = Value.Value;
            switch (Comparison)
            {
                case ComparisonKind.Equal: return x == v;
                case ComparisonKind.NotEqual: return x != v;
                case ComparisonKind.GreaterThanOrEqual: return x >= v;
                case ComparisonKind.GreaterThan: return x > v;
                case ComparisonKind.LessThan: return x < v;
                case ComparisonKind.LessThanOrEqual: return x <= v;
                default: return false;
            }
        }

        public override string ToString()
        {
            string test;
            if (Parent == null || Comparison == ComparisonKind.None)
                test = "Root";
            else
                test = "x[" + Parent.Branches.AttributeIndex + "] " + Symbol(Comparison) + " "
                       + (Value.HasValue ? Value.Value.ToString(CultureInfo.InvariantCulture) : "?");
            return IsLeaf ? test + " => " + (Output.HasValue ? Output.Value.ToString(CultureInfo.InvariantCulture) : "null") : test;
        }

        private static string Symbol(ComparisonKind kind)
        {
            switch (kind)
            {
                case ComparisonKind.Equal: return "==";
                case ComparisonKind.NotEqual: return "!=";
                case ComparisonKind.GreaterThanOrEqual: return ">=";
                case ComparisonKind.GreaterThan: return ">";
                case ComparisonKind.LessThan: return "<";
                case ComparisonKind.LessThanOrEqual: return "<=";
                default: return "";
            }
        }
    }

    /// <summary>The children of a decision node, all testing the same input column.</summary>
    [Serializable]
    public class DecisionBranchNodeCollection : Collection<DecisionNode>
    {
        private readonly DecisionNode owner;

        public DecisionBranchNodeCollection(DecisionNode owner)
        {
            this.owner = owner;
        }

        /// <summary>Index of the input column the nodes of this collection test.</summary>
        public int AttributeIndex { get; set; }

        /// <summary>The node these branches belong to.</summary>
        public DecisionNode Owner => owner;

        protected override void InsertItem(int index, DecisionNode item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            item.Parent = owner;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, DecisionNode item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            item.Parent = owner;
            base.SetItem(index, item);
        }
    }
}
