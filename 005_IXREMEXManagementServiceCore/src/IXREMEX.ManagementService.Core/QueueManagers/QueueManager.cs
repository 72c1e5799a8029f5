using System.Configuration;

namespace IXREMEX.ManagementService.Core.QueueManagers
{
    public class QueueManager
    {
        private readonly string _activeMqAddress = ConfigurationManager.AppSettings["activeMqAddress"];
        private readonly QueueProducer _filterRegistratorProducer;


        public QueueManager()
        {
            var registrator = new QuereRegistrator(_activeMqAddress);

            _filterRegistratorProducer = registrator.CreateProducer("decisionTrees");
        }

        public void MessageToClient(int serviceInstanceId)
        {
            _filterRegistratorProducer.SendMessage(serviceInstanceId.ToString());
        }
    }
}
