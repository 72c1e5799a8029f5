/*
 * Resolves the queue manager from the container. Start runs the configured number of polling loops
 * on the thread pool and blocks until all of them finish. All loops share one manager, so Stop
 * clears its single Active flag and each loop exits after its current pass.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading.Tasks;
using IXREMEX.MachineLearning.Core.DecisionTreeManagers;

namespace IXREMEX.MachineLearning.Core.WindowsService
{
	class WindowsService
	{
		private readonly DecisionTreeQueueManager _decisionTreeQueueManager;

		public WindowsService()
		{
			_decisionTreeQueueManager = Container.Instance.Resolve<DecisionTreeQueueManager>();
		}

		public void Start()
		{
			var numberOfThreads = Convert.ToInt32(ConfigurationManager.AppSettings["numberOfThreads"]);

			var run = new List<Task>();

			for (var i = 0; i < numberOfThreads; i++)
			{
				var task = Task.Run(() => _decisionTreeQueueManager.ReceiveMessageFromServer());
				run.Add(task);
			}

			Task.WaitAll(run.ToArray());
		}

		public void Stop()
		{
			_decisionTreeQueueManager.Active = false;
			System.Console.Write("Stopping machine learning Windows application.");
		}
	}
}
