/*
 * Sends text messages through one NMS producer and can tag each message with a topic property that
 * consumers select on.
 */
using System;
using Apache.NMS;

namespace IXREMEX.ManagementService.Core.QueueManagers
{
    public class QueueProducer : IDisposable
    {
        private IMessageProducer _producer;

        public QueueProducer(IMessageProducer producer)
        {
            _producer = producer;
        }

        public void SendMessage(string data, string topicName = null)
        {
            var queueMessage = _producer.CreateTextMessage(data);
            if (topicName != null)
            {
                // QueueRegistrator.CreateConsumer's selector matches against this property.
                queueMessage.Properties["topic"] = topicName;
            }

            _producer.Send(queueMessage);
        }

        public void Dispose()
        {
            // Clearing the field after Close makes repeated Dispose calls do nothing.
            if (_producer != null)
            {
                _producer.Close();
                _producer = null;
            }
        }
    }
}
