/*
 * Tags an interpreter class with its algorithm value, which the factory reads by reflection to map
 * each algorithm to a class.
 */
using System;
using IXREMEX.ManagementService.DataEntities.Entities;

namespace IXREMEX.MachineLearning.Core.AlgorithmInterpreters.Attributes
{
	public class AlgorithmTypeInterpreterAttribute : Attribute
	{
		public CreateTreeAlgorithm Algorithm { get; }

		public AlgorithmTypeInterpreterAttribute(CreateTreeAlgorithm createTreeAlgorithm)
		{
			Algorithm = createTreeAlgorithm;
		}
	}
}
