/*
 * Process-wide RabbitMQ publisher. InitMessenger opens a connection and a channel and declares a
 * fanout exchange. BroadcastMessage then publishes each message to that exchange as UTF-8 JSON.
 * InitMessenger must run first, because BroadcastMessage uses the channel and exchange name it
 * stores.
 */
using System;
using System.Text.Json;
using RabbitMQ.Client;
using SLib.TDMessage.Core;

namespace JalneNia.CommonClasses
{
    public class JalneNiaMessageClientHelper
    {
        public static JalneNiaMessageClientHelper Instance { get; } = new JalneNiaMessageClientHelper();

        private IModel m_Channel;
        private string m_BrokerName;

        public void InitMessenger(string provider, string brokerName, string host, int port,
            string user, string password, MessageSerializerEnum serializer)
        {
            if (provider != "RabbitMQ")
            {
                throw new NotSupportedException($"Messenger provider '{provider}' is not supported");
            }

            var factory = new ConnectionFactory { HostName = host, Port = port, UserName = user, Password = password };
            m_Channel = factory.CreateConnection().CreateModel();
            // A fanout exchange ignores routing keys and copies each message to every bound queue,
            // which is why BroadcastMessage passes an empty key.
            m_Channel.ExchangeDeclare(brokerName, ExchangeType.Fanout);
            m_BrokerName = brokerName;
        }

        public void BroadcastMessage(object sender, object message)
        {
            m_Channel.BasicPublish(m_BrokerName, "", null, JsonSerializer.SerializeToUtf8Bytes(message));
        }
    }
}
