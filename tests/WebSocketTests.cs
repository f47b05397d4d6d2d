/*
 * Publishes through WebSocket to the local RabbitMQ and reads back what arrived on the broker.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dallanix.Data.Enums;
using Newtonsoft.Json;
using RabbitMQ.Client;
using Xunit;

namespace Dallanix.Tests
{
    /// <summary>
    /// Checks WebSocket against a local RabbitMQ broker by binding a queue to the exchange each
    /// message should reach, publishing, and reading the JSON body back. Trace output is captured
    /// in a StringWriter so failure cases can assert on what was logged. Set rewrites appSettings
    /// in the running program's config file, and Dispose writes back isUseWebSocket true,
    /// isWebSocketDev false and RabbitMQPort 5672 so later tests start alike.
    /// </summary>
    public class WebSocketTests : IDisposable
    {
        private readonly WebSocket webSocket = new WebSocket();
        /// <summary>
        /// Collects every trace line written during the test; the failure checks search it for
        /// exception names and messages.
        /// </summary>
        private readonly StringWriter log = new StringWriter();
        private readonly TextWriterTraceListener listener;

        public WebSocketTests()
        {
            listener = new TextWriterTraceListener(log);
            // xUnit builds a new instance per test, so each test gets its own listener and log.
            Trace.Listeners.Add(listener);
        }

        public void Dispose()
        {
            // Removing the listener stops later tests from writing into this instance's log.
            Trace.Listeners.Remove(listener);
            // Set saves to the config file on disk, so without this reset a changed value would
            // persist into later tests.
            Set("isUseWebSocket", "true");
            Set("isWebSocketDev", "false");
            Set("RabbitMQPort", "5672");
        }

        [Fact]
        public void BroadcastReachesItsFanoutExchange()
        {
            var channel = Open("/");
            // Declared durable, unlike the per-value exchanges; RabbitMQ refuses a redeclare whose
            // durability differs.
            var queue = Bind(channel, "Active:BroadcastWeb", true);
            // The non-ASCII name checks that the body survives the UTF-8 round trip.
            Assert.True(webSocket.EnqueueMessageMQ(OptionKey.BroadcastWeb, "", MessageTag.Contact, MessageMode.Delete, "Müller", "u1"));
            var message = Read(channel, queue);
            Assert.Equal(MessageTag.Contact, message.tag);
            Assert.Equal(MessageMode.Delete, message.mode);
            Assert.Equal("Müller", message.data);
            Assert.Equal("u1", message.userData);
        }

        [Fact]
        public void TargetReachesTheExchangeOfItsValue()
        {
            var channel = Open("/");
            var queue = Bind(channel, "Active:CompanyId:7", false);
            Assert.True(webSocket.EnqueueMessageMQ(OptionKey.CompanyId, "7", MessageTag.Document, MessageMode.Insert, "target"));
            Assert.Equal("target", Read(channel, queue).data);
        }

        [Fact]
        public void SessionMessageWaitsInItsQueue()
        {
            var channel = Open("/");
            // Purging drops messages left by earlier runs, so Read returns this publish.
            channel.QueueDeclare("AccessToken:t1", true, false, true, null);
            channel.QueuePurge("AccessToken:t1");
            Assert.True(webSocket.EnqueueMessageMQ(OptionKey.AccessToken, "t1", MessageTag.User, MessageMode.KickUser, "session"));
            Assert.Equal("session", Read(channel, "AccessToken:t1").data);
        }

        [Fact]
        public void BufferGoesToTheBufferBroker()
        {
            // Buffer messages are expected on the buffer virtual host, under a Buffer: prefix.
            var channel = Open("buffer");
            var queue = Bind(channel, "Buffer:UserId:3", false);
            Assert.True(webSocket.EnqueueMessageMQ(OptionKey.UserId, "3", MessageTag.Payroll, MessageMode.Update, "buffer", null, Durable.Buffer));
            Assert.Equal("buffer", Read(channel, queue).data);
        }

        [Fact]
        public async Task AsyncDeliversAndLogsWhatFails()
        {
            var channel = Open("/");
            var queue = Bind(channel, "Active:UserId:5", false);
            await webSocket.EnqueueMessageAsync(OptionKey.UserId, "5", MessageTag.Employee, MessageMode.Insert, "async");
            Assert.Equal("async", Read(channel, queue).data);
            // Nothing listens on port 1, so the second publish fails; the await still completes
            // and the failure shows only in the log.
            Set("RabbitMQPort", "1");
            await webSocket.EnqueueMessageAsync(OptionKey.UserId, "5", MessageTag.Employee, MessageMode.Insert, "async");
            Assert.Contains("BrokerUnreachableException", log.ToString());
        }

        [Fact]
        public void SettingsAndDeclareErrorsRuleThePublish()
        {
            var channel = Open("/");
            var queue = Bind(channel, "Active:CompanyId:8", false);
            Set("isUseWebSocket", "false");
            Assert.True(webSocket.EnqueueMessageMQ(OptionKey.CompanyId, "8", MessageTag.Company, MessageMode.Update, "off"));
            // With publishing off, Read gives null after its 20 polls of 100 ms each.
            Assert.Null(Read(channel, queue));

            Set("isUseWebSocket", "true");
            Set("isWebSocketDev", "true");
            queue = Bind(channel, "DEV:Active:CompanyId:8", false);
            Assert.True(webSocket.EnqueueMessageMQ(OptionKey.CompanyId, "8", MessageTag.Company, MessageMode.Update, "dev"));
            Assert.Equal("dev", Read(channel, queue).data);

            Set("isWebSocketDev", "false");
            // Pre-declaring this exchange durable makes the publisher's declare fail, so it
            // returns false and logs the message.
            channel.ExchangeDeclare("Active:UserId:9", "fanout", true, false, null);
            Assert.False(webSocket.EnqueueMessageMQ(OptionKey.UserId, "9", MessageTag.Company, MessageMode.Update, "durable"));
            Assert.Contains("Exchange Active:UserId:9 was assert already.", log.ToString());
        }

        private static IModel Open(String _virtualHost)
        {
            // Only the virtual host is set; host, port and credentials keep the RabbitMQ.Client
            // defaults.
            return new ConnectionFactory { VirtualHost = _virtualHost }.CreateConnection().CreateModel();
        }

        private static String Bind(IModel _channel, String _exchange, Boolean _durable)
        {
            _channel.ExchangeDeclare(_exchange, "fanout", _durable, false, null);
            // The server-named queue must be bound before publishing, because a fanout exchange
            // drops messages with no bound queue.
            var queue = _channel.QueueDeclare().QueueName;
            _channel.QueueBind(queue, _exchange, "");
            return queue;
        }

        private static MessageModel Read(IModel _channel, String _queue)
        {
            for (var i = 0; i < 20; i++)
            {
                // Auto-ack removes the message from the queue as it is read.
                var result = _channel.BasicGet(_queue, true);
                if (result != null)
                {
                    return JsonConvert.DeserializeObject<MessageModel>(Encoding.UTF8.GetString(result.Body.ToArray()));
                }
                Thread.Sleep(100);
            }
            return null;
        }

        private static void Set(String _key, String _value)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The key must already exist in the file, or the indexer yields null.
            config.AppSettings.Settings[_key].Value = _value;
            config.Save();
            // Without the refresh, AppSettings keeps the cached values and the publisher would not
            // see the change.
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
