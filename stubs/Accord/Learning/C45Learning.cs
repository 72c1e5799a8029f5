// Stand-in for Accord.NET (not served by any registry here), written for IXREMEX from its callers:
// C4.5 induction — continuous columns split on a threshold (midpoint between neighbouring distinct
// values: <= / > children, reusable deeper), discrete columns split one child per value (Equal,
// once per path); the split is chosen by gain ratio. Leaves carry the majority class; a leaf with
// no training samples gets the parent's majority class.
using System;

namespace Accord.MachineLearning.DecisionTrees.Learning
{
    public class C45Learning
    {
        private readonly DecisionTree tree;

        public C45Learning(DecisionTree tree)
        {
            this.tree = tree ?? throw new ArgumentNullException(nameof(tree));
        }

        /// <summary>Maximum depth of the tree (0 = unlimited, grow until leaves are pure or no split helps).</summary>
        public int MaxHeight { get; set; }

        /// <summary>Builds the tree's nodes from the samples (replacing any previous Root) and returns the tree.</summary>
        public DecisionTree Learn(double[][] inputs, int[] outputs)
        {
            if (MaxHeight < 0)
                throw new InvalidOperationException("MaxHeight must be 0 (unlimited) or positive.");
            return new TreeGrower(tree, inputs, outputs, allowContinuous: true, useGainRatio: true,
                                  rejection: false, maxHeight: MaxHeight).Grow();
        }
    }
}
