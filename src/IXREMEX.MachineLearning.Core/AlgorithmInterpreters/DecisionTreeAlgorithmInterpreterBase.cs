/*
 * Defines the contract for algorithm interpreters: report the algorithm they handle and train a
 * given tree from numeric inputs and integer class labels.
 */
using Accord.MachineLearning.DecisionTrees;
using IXREMEX.ManagementService.DataEntities.Entities;

namespace IXREMEX.MachineLearning.Core.AlgorithmInterpreters
{
	public abstract class DecisionTreeAlgorithmInterpreterBase
	{
		public abstract CreateTreeAlgorithm TreeAlgorithm { get; }

		public abstract void LearnTree(DecisionTree decisionTree, double[][] treeInput, int[] treeOutput);
	}
}
