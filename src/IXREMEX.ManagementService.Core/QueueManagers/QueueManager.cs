/*
 * Opens an ActiveMQ connection at construction, using the activeMqAddress app setting, and sends
 * service instance ids to the decisionTrees queue; disposing closes the connection.
 */
using System;
using System.Configuration;

namespace IXREMEX.ManagementService.Core.QueueManagers
{
    public class QueueManager : IDisposable
    {
        private readonly string _activeMqAddress = ConfigurationManager.AppSettings["activeMqAddress"];
        private readonly QueueProducer _decisionTreesProducer;
        private readonly QueueRegistrator _registrator;


        public QueueManager()
        {
            _registrator = new QueueRegistrator(_activeMqAddress);

            _decisionTreesProducer = _registrator.CreateProducer("decisionTrees");
        }

        public void MessageToClient(int serviceInstanceId)
        {
            // The id is sent as decimal text with no topic property, so consumers created with a
            // topic selector will not match it.
            _decisionTreesProducer.SendMessage(serviceInstanceId.ToString());
        }

        public void Dispose()
        {
            _registrator.Dispose();
        }
    }
}
