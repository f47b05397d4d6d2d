/*
 * Publishes a JSON-serialized message to RabbitMQ, naming the target exchange or queue from the
 * option key, value and durability. EnqueueMessageAsync runs EnqueueMessageMQ on the thread pool
 * and logs any exception, discarding its Boolean result. EnqueueMessageMQ reads its settings on
 * each call, opens a fresh connection and channel, publishes once, then closes both. In
 * development, a "DEV:" prefix makes every name distinct from the non-development names.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Core.Util;
using EntLib = Microsoft.Practices.EnterpriseLibrary.Logging;
using RabbitMQ.Client;
using Dallanix.Data.Enums;

namespace Dallanix
{
    public class WebSocket : IWebSocket
    {
        public WebSocket()
        {
        }

        public virtual Task EnqueueMessageAsync(OptionKey _key, String _value, MessageTag _tag, MessageMode _mode, String _data, String _userData = null, Durable _durable = Durable.Active)
        {
            // Exceptions are caught inside the delegate, so the returned task completes normally
            // and failures show up only in the log.
            Action task = () =>
            {
                try
                {
                    EnqueueMessageMQ(_key, _value, _tag, _mode, _data, _userData, _durable);
                }
                catch (Exception ex)
                {
                    EntLib.Logger.Write(ex);
                }
            };

            return Task.Run(task);
        }

        public virtual Boolean EnqueueMessageMQ(OptionKey _key, String _value, MessageTag _tag, MessageMode _mode, String _data, String _userData = null, Durable _durable = Durable.Active)
        {
            // Any value other than the exact string "true", including a missing setting, turns
            // publishing off and reports success without touching the broker.
            if (ConfigurationManager.GetAppSetting("isUseWebSocket") != "true")
            {
                return true;
            }

            Boolean isDev = ConfigurationManager.GetAppSetting("isWebSocketDev") == "true";

            var data = new MessageModel
            {
                tag = _tag,
                mode = _mode,
                data = _data,
                userData = _userData
            };

            var connectionFactory = new ConnectionFactory();
            connectionFactory.UserName = ConfigurationManager.GetAppSetting("RabbitMQUsername");
            connectionFactory.Password = ConfigurationManager.GetAppSetting("RabbitMQPassword");

            // Durable.Active selects the main broker settings, and every other Durable value
            // selects the buffer virtual host, host and port.
            switch (_durable)
            {
                case Durable.Active:
                    connectionFactory.VirtualHost = ConfigurationManager.GetAppSetting("RabbitMQVirtualhost");
                    connectionFactory.HostName = ConfigurationManager.GetAppSetting("RabbitMQHost");
                    connectionFactory.Port = Convert.ToInt32(ConfigurationManager.GetAppSetting("RabbitMQPort"));
                    break;
                default:
                    connectionFactory.VirtualHost = ConfigurationManager.GetAppSetting("RabbitMQBufferVirtualhost");
                    connectionFactory.HostName = ConfigurationManager.GetAppSetting("RabbitMQBufferHost");
                    connectionFactory.Port = Convert.ToInt32(ConfigurationManager.GetAppSetting("RabbitMQBufferPort"));
                    break;
            }

            // Connection and channel creation, like the port conversion above, sit outside the try
            // blocks, so their exceptions propagate, and through EnqueueMessageAsync they are only
            // logged.
            var connection = connectionFactory.CreateConnection();
            var channel = connection.CreateModel();

            var durable = _durable.ToString();

            var message = JsonConvert.SerializeObject(data);
            var body = UTF8Encoding.UTF8.GetBytes(message);

            // fanout
            if (_key == OptionKey.BroadcastWeb || _key == OptionKey.BroadcastMobile)
            {
                // For example, BroadcastWeb with Durable.Active gives "Active:BroadcastWeb", or
                // "DEV:Active:BroadcastWeb" in development; _value is not used.
                var bindKey = durable + ":" + _key.ToString();
                if (isDev)
                {
                    bindKey = "DEV:" + bindKey;
                }

                try
                {
                    // The exchange is durable and not auto-deleted, and with an empty routing key
                    // the message reaches every queue bound to it; DeliveryMode 2 marks the
                    // message persistent.
                    channel.ExchangeDeclare(bindKey, "fanout", true, false, null);
                    var properties = channel.CreateBasicProperties();
                    properties.ContentType = "text/plain";
                    properties.DeliveryMode = 2;
                    channel.BasicPublish(bindKey, "", properties, body);
                }
                catch (Exception ex)
                {
                    // A failed declare or publish is logged, the channel and connection are
                    // closed, and false is returned.
                    EntLib.Logger.Write("Exchange " + bindKey + " was assert already.");
                    EntLib.Logger.Write(ex);
                    channel.Close();
                    connection.Close();
                    return false;
                }
            }
            else if (_key == OptionKey.AccessToken)
            {
                // The queue is named per token, with no durability segment; _value "abc" gives
                // "AccessToken:abc".
                var bindKey = _key.ToString() + ":" + _value;
                if (isDev)
                {
                    bindKey = "DEV:" + bindKey;
                }

                try
                {
                    // The queue is durable, not exclusive, and auto-deleted; publishing to the
                    // default exchange "" with the queue name as routing key delivers straight to
                    // it.
                    channel.QueueDeclare(bindKey, true, false, true, null);
                    var properties = channel.CreateBasicProperties();
                    properties.ContentType = "text/plain";
                    properties.DeliveryMode = 2;
                    channel.BasicPublish("", bindKey, properties, body);
                }
                catch (Exception ex)
                {
                    EntLib.Logger.Write("Queue " + bindKey + " was assert already.");
                    EntLib.Logger.Write(ex);
                    channel.Close();
                    connection.Close();
                    return false;
                }
            }
            else
            {
                // Durable.Active with _value "42" gives "Active:<key>:42".
                var bindKey = durable + ":" + _key.ToString() + ":" + _value;
                if (isDev)
                {
                    bindKey = "DEV:" + bindKey;
                }

                try
                {
                    // Unlike the broadcast exchange, this one is declared non-durable.
                    channel.ExchangeDeclare(bindKey, "fanout", false, false, null);
                    var properties = channel.CreateBasicProperties();
                    properties.ContentType = "text/plain";
                    properties.DeliveryMode = 2;
                    channel.BasicPublish(bindKey, "", properties, body);
                }
                catch (Exception ex)
                {
                    EntLib.Logger.Write("Exchange " + bindKey + " was assert already.");
                    EntLib.Logger.Write(ex);
                    channel.Close();
                    connection.Close();
                    return false;
                }
            }

            // Reached only after a successful publish in whichever branch ran.
            channel.Close();
            connection.Close();

            return true;
        }
    }
}
