/*
 * Builds and stores a decision tree for one service instance. CreateTree loads the latest tree
 * configuration, gets inputs and labels from the input manager, encodes the labels as class
 * indices, and builds one decision variable per metric type and computed metric. It then picks an
 * algorithm, trains the tree through the matching interpreter, and serializes the tree,
 * codification and variables into one record for the repository.
 */
using System;
using System.IO;
using System.Linq;
using Accord.MachineLearning.DecisionTrees;
using Accord.Math;
using Accord.Statistics.Filters;
using IXREMEX.MachineLearning.Core.AlgorithmInterpreters;
using IXREMEX.ManagementService.Core.TreeManagers;
using IXREMEX.ManagementService.DataEntities.Entities;
using IXREMEX.ManagementService.DataEntities.Repositories;

namespace IXREMEX.MachineLearning.Core.DecisionTreeManagers
{
	public class DecisionTreeCreator
	{
		private readonly MetricTypeInterpreterFactory _metricTypeInterpreterFactory;
		private readonly DecisionTreeAlgorithmInterpreterFactory _algorithmInterpreterFactory;
		private readonly ServiceRepository _serviceRepository;
		private readonly TreeInputManager _treeInputManager;

		public DecisionTreeCreator(ServiceRepository serviceRepository, TreeInputManager treeInputManager, MetricTypeInterpreterFactory metricTypeInterpreterFactory, DecisionTreeAlgorithmInterpreterFactory algorithmInterpreterFactory)
		{
			this._serviceRepository = serviceRepository;
			this._treeInputManager = treeInputManager;
			this._metricTypeInterpreterFactory = metricTypeInterpreterFactory;
			this._algorithmInterpreterFactory = algorithmInterpreterFactory;
		}

		private void SerializeTree(
			DecisionTree tree,
			Codification codification,
			DecisionVariable[] metrics,
			DecisionTreeConfiguration config)
		{
			var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

			// The tree, codification and variable array each get their own stream and byte field
			// on the record, which is saved once at the end along with the configuration they came
			// from.
			var data = new DecisionTreeData { TreeConfiguration = config };
			using (var stream = new MemoryStream())
			{
				formatter.Serialize(stream, tree);
				data.Data = stream.ToArray();
			}
			using (var stream = new MemoryStream())
			{
				formatter.Serialize(stream, codification);
				data.Codification = stream.ToArray();
			}
			using (var stream = new MemoryStream())
			{
				formatter.Serialize(stream, metrics);
				data.Metrics = stream.ToArray();
			}

			_serviceRepository.SaveOrUpdate(data);
		}

		public void CreateTree(int serviceInstanceId, int numberOfSamples)
		{
			var decisionTreeConfiguration = _serviceRepository.GetLastOrCreateTreeConfiguration(serviceInstanceId);

			var result = _treeInputManager.PrepareBuildTreeData(serviceInstanceId, decisionTreeConfiguration.MetricTypes.Select(x => x.ValueType).ToList(), decisionTreeConfiguration.ComputedMetrics.Select(x => x.ValueType).ToList(), numberOfSamples);

			// Labels are mapped to integer class indices, with equal labels sharing one index,
			// because the learners take integer outputs.
			var codification = new Codification("ResultClass", result.Labels);
			var treeOutput = codification.Translate("ResultClass", result.Labels);

			// Variables are built in the same order as the two lists passed to
			// PrepareBuildTreeData: metric types first, then computed metrics.
			var decisionVariables = decisionTreeConfiguration.MetricTypes.Select(metricType => _metricTypeInterpreterFactory.GetInterpreterByType(metricType.ValueType)).Select(x => x.GetDecisionVariable()).ToList();
			decisionVariables.AddRange(decisionTreeConfiguration.ComputedMetrics.Select(metricType => _metricTypeInterpreterFactory.GetInterpreterByType(metricType.ValueType)).Select(x => x.GetDecisionVariable()).ToList());

			// The class count is the number of distinct labels, so labels {A, B, A} give 2
			// classes.
			var treeClasses = Matrix.DistinctCount(result.Labels);
			var tree = new DecisionTree(decisionVariables.ToArray(), treeClasses);

			var algorithm = GetAlgorithm(decisionVariables, decisionTreeConfiguration.Algorithm);
			_algorithmInterpreterFactory.GetInterpreterByType(algorithm).LearnTree(tree, result.Inputs, treeOutput);

			SerializeTree(tree, codification, decisionVariables.ToArray(), decisionTreeConfiguration);
		}

		/// <summary>
		/// Returns C4.5 unchanged. Any other algorithm is kept only when every variable is discrete
		/// and is otherwise replaced by C4.5. Example: ID3 with one continuous variable returns
		/// C45, while ID3 with only discrete variables returns ID3.
		/// </summary>
		private CreateTreeAlgorithm GetAlgorithm(System.Collections.Generic.List<DecisionVariable> decisionVariables, CreateTreeAlgorithm algorithm)
		{
			if (algorithm.Equals(CreateTreeAlgorithm.C45))
			{
				return algorithm;
			}
			if (!decisionVariables.Any(decisionVariable => decisionVariable.Nature.Equals(DecisionVariableKind.Continuous)))
			{
				return algorithm;
			}
			return CreateTreeAlgorithm.C45;
		}
	}
}
