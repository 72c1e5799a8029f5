// Stand-in for Accord.NET (not served by any registry here), written for IXREMEX from its callers:
// ID3 induction over discrete columns only — the column with the highest information gain is
// split into one Equal child per value of its range (each column once per path). Leaves carry the
// majority class; with Rejection a leaf that saw no training samples has Output = null, so
// DecisionTree.Decide returns -1 for such inputs.
using System;

namespace Accord.MachineLearning.DecisionTrees.Learning
{
    public class ID3Learning
    {
        private readonly DecisionTree tree;

        public ID3Learning(DecisionTree tree)
        {
            this.tree = tree ?? throw new ArgumentNullException(nameof(tree));
            Rejection = true;
        }

        /// <summary>
        /// When true (the default), leaves reached by no training sample decide nothing (Output = null);
        /// when false they take the majority class of their parent.
        /// </summary>
        public bool Rejection { get; set; }

        /// <summary>Maximum depth of the tree (0 = unlimited).</summary>
        public int MaxHeight { get; set; }

        /// <summary>Builds the tree's nodes from the samples (replacing any previous Root) and returns the tree.</summary>
        public DecisionTree Learn(int[][] inputs, int[] outputs)
        {
            if (inputs == null)
                throw new ArgumentNullException(nameof(inputs));
            if (MaxHeight < 0)
                throw new InvalidOperationException("MaxHeight must be 0 (unlimited) or positive.");

            var x = new double[inputs.Length][];
            for (int i = 0; i < inputs.Length; i++)
            {
                if (inputs[i] == null)
                    throw new ArgumentException("Input row " + i + " is null.", nameof(inputs));
                x[i] = new double[inputs[i].Length];
                for (int j = 0; j < x[i].Length; j++)
                    x[i][j] = inputs[i][j];
            }

            return new TreeGrower(tree, x, outputs, allowContinuous: false, useGainRatio: false,
                                  rejection: Rejection, maxHeight: MaxHeight).Grow();
        }
    }
}
