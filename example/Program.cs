/*
 * Example caller: publishes one message with the settings of App.config.
 * Arguments: <key> <value> <tag> <mode> <data> [userData] [durable]
 */
using System;
using System.Diagnostics;
using Dallanix.Data.Enums;

namespace Dallanix.Example
{
    public static class Program
    {
        public static void Main(String[] _args)
        {
            Trace.Listeners.Add(new ConsoleTraceListener());
            IWebSocket webSocket = new WebSocket();
            webSocket.EnqueueMessageAsync(Enum.Parse<OptionKey>(_args[0]), _args[1], Enum.Parse<MessageTag>(_args[2]), Enum.Parse<MessageMode>(_args[3]), _args[4],
                _args.Length > 5 ? _args[5] : null, _args.Length > 6 ? Enum.Parse<Durable>(_args[6]) : Durable.Active).Wait();
        }
    }
}
