// Stand-in for Accord.NET (not served by any registry here), written for IXREMEX from its callers:
// a decision tree over DecisionVariable inputs, its Decide walk and node traversals.
using System;
using System.Collections.Generic;

namespace Accord.MachineLearning.DecisionTrees
{
    /// <summary>A way to enumerate the nodes of a tree starting at its root.</summary>
    public delegate IEnumerable<DecisionNode> DecisionTraversalMethod(DecisionNode root);

    /// <summary>Node traversals usable with <see cref="DecisionTree.Traverse"/>.</summary>
    public static class DecisionTreeTraversal
    {
        /// <summary>Pre-order depth-first: a node, then each of its branches in order.</summary>
        public static IEnumerable<DecisionNode> DepthFirst(DecisionNode root)
        {
            if (root == null)
                yield break;

            var stack = new Stack<DecisionNode>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                yield return node;
                for (int i = node.Branches.Count - 1; i >= 0; i--)
                    stack.Push(node.Branches[i]);
            }
        }

        /// <summary>Level by level, left to right.</summary>
        public static IEnumerable<DecisionNode> BreadthFirst(DecisionNode root)
        {
            if (root == null)
                yield break;

            var queue = new Queue<DecisionNode>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                var node = queue.Dequeue();
                yield return node;
                foreach (var child in node.Branches)
                    queue.Enqueue(child);
            }
        }
    }

    [Serializable]
    public class DecisionTree
    {
        private readonly DecisionVariable[] attributes;
        private readonly int numberOfClasses;

        public DecisionTree(DecisionVariable[] inputs, int classes)
        {
            if (inputs == null)
                throw new ArgumentNullException(nameof(inputs));
            if (classes < 1)
                throw new ArgumentOutOfRangeException(nameof(classes), classes, "A tree needs at least one class.");
            for (int i = 0; i < inputs.Length; i++)
                if (inputs[i] == null)
                    throw new ArgumentException("Input variable " + i + " is null.", nameof(inputs));

            attributes = (DecisionVariable[])inputs.Clone();
            numberOfClasses = classes;
        }

        /// <summary>The input columns, in order.</summary>
        public DecisionVariable[] Attributes => attributes;

        public int NumberOfInputs => attributes.Length;

        public int NumberOfClasses => numberOfClasses;

        public DecisionNode Root { get; set; }

        /// <summary>
        /// Walks from the root along the first branch whose comparison holds for the input and
        /// returns the class of the leaf reached. Returns -1 when the tree is empty, when no branch
        /// matches the input, or when the node reached has no Output (rejection).
        /// </summary>
        public int Decide(double[] input)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            var node = Root;
            if (node == null)
                return -1;

            while (!node.IsLeaf)
            {
                int attribute = node.Branches.AttributeIndex;
                if (attribute < 0 || attribute >= input.Length)
                    throw new ArgumentException("The input has " + input.Length + " values but the tree tests column " + attribute + ".", nameof(input));

                double x = input[attribute];
                DecisionNode next = null;
                foreach (var child in node.Branches)
                {
                    if (child.Compute(x))
                    {
                        next = child;
                        break;
                    }
                }

                if (next == null)
                    return node.Output ?? -1;
                node = next;
            }

            return node.Output ?? -1;
        }

        /// <summary>Same as <see cref="Decide(double[])"/> for integer (discrete) inputs.</summary>
        public int Decide(int[] input)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));
            var x = new double[input.Length];
            for (int i = 0; i < x.Length; i++)
                x[i] = input[i];
            return Decide(x);
        }

        /// <summary>Enumerates the nodes of the tree with the given traversal, e.g. DecisionTreeTraversal.DepthFirst.</summary>
        public IEnumerable<DecisionNode> Traverse(DecisionTraversalMethod method)
        {
            if (method == null)
                throw new ArgumentNullException(nameof(method));
            return method(Root);
        }
    }
}
