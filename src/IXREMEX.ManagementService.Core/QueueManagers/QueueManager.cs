using System;
using System.Configuration;

namespace IXREMEX.ManagementService.Core.QueueManagers
{
    public class QueueManager : IDisposable
    {
        private readonly string _activeMqAddress = ConfigurationManager.AppSettings["activeMqAddress"];
        private readonly QueueProducer _filterRegistratorProducer;
        private readonly QuereRegistrator _registrator;


        public QueueManager()
        {
            _registrator = new QuereRegistrator(_activeMqAddress);

            _filterRegistratorProducer = _registrator.CreateProducer("decisionTrees");
        }

        public void MessageToClient(int serviceInstanceId)
        {
            _filterRegistratorProducer.SendMessage(serviceInstanceId.ToString());
        }

        public void Dispose()
        {
            _registrator.Dispose();
        }
    }
}
