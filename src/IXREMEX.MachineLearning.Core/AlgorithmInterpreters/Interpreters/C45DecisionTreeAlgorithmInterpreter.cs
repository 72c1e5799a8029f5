/*
 * Trains a tree with the C4.5 learner, which accepts continuous inputs, then gives every leaf
 * still lacking an output the class index of the first training row.
 */
using Accord.MachineLearning.DecisionTrees;
using Accord.MachineLearning.DecisionTrees.Learning;
using IXREMEX.MachineLearning.Core.AlgorithmInterpreters.Attributes;
using IXREMEX.ManagementService.DataEntities.Entities;

namespace IXREMEX.MachineLearning.Core.AlgorithmInterpreters.Interpreters
{
	[AlgorithmTypeInterpreter(CreateTreeAlgorithm.C45)]
	public class C45DecisionTreeAlgorithmInterpreter : DecisionTreeAlgorithmInterpreterBase
	{
		public override CreateTreeAlgorithm TreeAlgorithm
		{
			get
			{
				return CreateTreeAlgorithm.C45;
			}
		}

		public override void LearnTree(DecisionTree decisionTree, double[][] treeInput, int[] treeOutput)
		{
			var c45Learning = new C45Learning(decisionTree);
			c45Learning.Learn(treeInput, treeOutput);

			// Example: if treeOutput is {2, 0, 1}, every leaf left without an output after
			// learning is set to class 2.
			foreach (var node in decisionTree.Traverse(DecisionTreeTraversal.DepthFirst))
			{
				if (!node.Output.HasValue && node.IsLeaf)
				{
					node.Output = treeOutput[0];
				}
			}
		}
	}
}
