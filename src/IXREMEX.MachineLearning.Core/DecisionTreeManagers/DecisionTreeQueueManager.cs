/*
 * Polls a message queue for tree requests and runs the learning pipeline for each one.
 * ReceiveMessageFromServer loops while Active and takes one message without blocking, waiting the
 * configured delay when none is there. Otherwise it parses the text as a service instance id,
 * builds the learning set, and creates a tree only when that set holds at least one sample.
 */
using System;
using System.Configuration;
using System.Threading.Tasks;
using Apache.NMS;
using IXREMEX.ManagementService.Core.QueueManagers;

namespace IXREMEX.MachineLearning.Core.DecisionTreeManagers
{
	public class DecisionTreeQueueManager
	{
		private readonly DecisionTreeCreator _decisionTreeCreator;
		private readonly DecisionTreeInputProcessor _decisionTreeInputProcessor;
		private readonly QueueRegistrator _registrator;
		private readonly string _activeMqAddress = ConfigurationManager.AppSettings["activeMqAddress"];
		private readonly int _threadSleepTime = System.Convert.ToInt32(ConfigurationManager.AppSettings["threadSleepTime"]);

		public bool Active { get; set; }

		public DecisionTreeQueueManager(DecisionTreeCreator decisionTreeCreator, DecisionTreeInputProcessor decisionTreeInputProcessor)
		{
			_decisionTreeCreator = decisionTreeCreator;
			_decisionTreeInputProcessor = decisionTreeInputProcessor;
			_registrator = new QueueRegistrator(_activeMqAddress);
			Active = true;
		}

		public async Task ReceiveMessageFromServer()
		{
			// The prefetchSize=1 destination option limits the consumer to one message buffered
			// ahead at a time.
			var consumer = _registrator.CreateConsumer("decisionTrees?consumer.prefetchSize=1");
			while (Active)
			{
				System.Console.WriteLine("Starting job.");
				var message = consumer.ReceiveNoWait() as ITextMessage;
				if (message == null)
				{
					await Task.Delay(_threadSleepTime);
				}
				else
				{
					System.Console.WriteLine("Received message with ID:   " + message.NMSMessageId);
					int serviceInstanceId;
					// Text that is not an integer is skipped with no error output.
					if (int.TryParse(message.Text, out serviceInstanceId))
					{
						try
						{
							var numberOfSamples = _decisionTreeInputProcessor.CreateLearningSet(serviceInstanceId);
							if (numberOfSamples > 0)
							{
								_decisionTreeCreator.CreateTree(serviceInstanceId, numberOfSamples);
							}
							System.Console.WriteLine("Creating tree: " + message.Text);
						}
						catch (Exception exception)
						{
							System.Console.Error.WriteLine("Creating tree " + message.Text + " failed: " + exception);
						}
					}
				}
				System.Console.WriteLine("Job done.");
			}
			consumer.Close();
		}
	}
}
