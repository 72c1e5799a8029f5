/*
 * Owns one started ActiveMQ connection and a shared session. Producers are created on that
 * session, while each consumer gets a new session on the same connection. A consumer can be
 * limited to messages whose topic property equals a given name.
 */
using System;
using Apache.NMS;
using Apache.NMS.ActiveMQ;
using Apache.NMS.ActiveMQ.Commands;

namespace IXREMEX.ManagementService.Core.QueueManagers
{
    public class QueueRegistrator: IDisposable
    {
        private readonly IConnection _connection;
        private readonly ISession _session;

        public QueueRegistrator(string activeMqUri)
        {
            var factory = new ConnectionFactory(activeMqUri);
            _connection = factory.CreateConnection();
            // The connection must be started before consumers receive messages.
            _connection.Start();
            _session = _connection.CreateSession();
        }

        public void Dispose()
        {
            // Closing the connection also closes its sessions, producers and consumers.
            _connection?.Close();
        }

        public QueueProducer CreateProducer(string queueName)
        {
            var destination = new ActiveMQQueue(queueName);

            var producer = _session.CreateProducer(destination);
            return new QueueProducer(producer);
        }

        public IMessageConsumer CreateConsumer(string queueName, string topicName = null)
        {
            var session = _connection.CreateSession();

            var destination = new ActiveMQQueue(queueName);
            var consumer = string.IsNullOrWhiteSpace(topicName)
                ? session.CreateConsumer(destination)
                : session.CreateConsumer(destination, $"topic = '{topicName.Replace("'", "''")}'");
            return consumer;
        }
    }
}
