/*
 * Creates interpreters for a requested algorithm. On construction it scans this assembly for types
 * carrying the interpreter attribute and records them in a static algorithm-to-type map. Each
 * lookup then creates a new instance of the mapped type through its parameterless constructor.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using IXREMEX.MachineLearning.Core.AlgorithmInterpreters.Attributes;
using IXREMEX.ManagementService.DataEntities.Entities;

namespace IXREMEX.MachineLearning.Core.AlgorithmInterpreters
{
	public class DecisionTreeAlgorithmInterpreterFactory
	{
		private static readonly Dictionary<CreateTreeAlgorithm, Type> InterpreterTypes = new Dictionary<CreateTreeAlgorithm, Type>();

		public DecisionTreeAlgorithmInterpreterFactory()
		{
			InitializeInterpreterTypes();
		}

		public DecisionTreeAlgorithmInterpreterBase GetInterpreterByType(CreateTreeAlgorithm createTreeAlgorithm)
		{
			// An algorithm with no tagged type makes the dictionary indexer throw
			// KeyNotFoundException.
			return (DecisionTreeAlgorithmInterpreterBase)Activator.CreateInstance(InterpreterTypes[createTreeAlgorithm]);
		}

		private void InitializeInterpreterTypes()
		{
			foreach (var type in typeof(DecisionTreeAlgorithmInterpreterFactory).Assembly.GetTypes())
			{
				var attribute = type.GetCustomAttribute<AlgorithmTypeInterpreterAttribute>();
				if (attribute != null)
				{
					InterpreterTypes.Add(attribute.Algorithm, type);
				}
			}
		}
	}
}
