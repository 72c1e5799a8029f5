/*
 * Trains a tree with the ID3 learner, which takes integer inputs, so each double feature is
 * rounded to the nearest integer before learning.
 */
using System;
using Accord.MachineLearning.DecisionTrees;
using Accord.MachineLearning.DecisionTrees.Learning;
using IXREMEX.MachineLearning.Core.AlgorithmInterpreters.Attributes;
using IXREMEX.ManagementService.DataEntities.Entities;

namespace IXREMEX.MachineLearning.Core.AlgorithmInterpreters.Interpreters
{
	[AlgorithmTypeInterpreter(CreateTreeAlgorithm.ID3)]
	public class ID3DecisionTreeAlgorithmInterpreter : DecisionTreeAlgorithmInterpreterBase
	{
		public override CreateTreeAlgorithm TreeAlgorithm
		{
			get
			{
				return CreateTreeAlgorithm.ID3;
			}
		}

		public override void LearnTree(DecisionTree decisionTree, double[][] treeInput, int[] treeOutput)
		{
			var id3Learning = new ID3Learning(decisionTree) { Rejection = true };

			var learningSet = ConvertInput(treeInput);

			id3Learning.Learn(learningSet, treeOutput);
		}

		private int[][] ConvertInput(double[][] treeInput)
		{
			// Each row keeps its own length, so jagged input stays jagged, and an empty input
			// gives an empty array.
			var result = new int[treeInput.Length][];
			var i = 0;
			foreach (var newResult in treeInput)
			{
				var j = 0;
				result[i] = new int[newResult.Length];
				foreach (var singleResult in newResult)
				{
					// Math.Round defaults to banker's rounding: 2.5 becomes 2, 3.5 becomes 4, and
					// 1.4 becomes 1.
					result[i][j] = (int)Math.Round(singleResult);
					j++;
				}
				i++;
			}
			return result;
		}
	}
}
