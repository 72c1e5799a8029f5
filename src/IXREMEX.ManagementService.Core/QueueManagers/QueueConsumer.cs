/*
 * Wraps an NMS message consumer and raises NewMessage with the body of each incoming text message.
 */
using System;
using Apache.NMS;

namespace IXREMEX.ManagementService.Core.QueueManagers
{
    public class QueueConsumer : IDisposable
    {
        private IMessageConsumer _consumer;

        public event EventHandler<string> NewMessage;

        public QueueConsumer(IMessageConsumer consumer)
        {
            _consumer = consumer;
            _consumer.Listener += OnConsumerOnListener;
        }

        private void OnConsumerOnListener(IMessage message)
        {
            // The cast throws InvalidCastException for non-text messages; null bodies are dropped
            // without raising the event.
            var data = ((ITextMessage)message).Text;
            if (data != null)
            {
                NewMessage?.Invoke(this, data);
            }
        }

        public void Dispose()
        {
            // Clearing the field makes later Dispose calls do nothing.
            if (_consumer != null)
            {
                _consumer.Close();
                _consumer = null;
            }
        }
    }
}
