/*
 * Declares the contract for queuing a tagged message to subscribers without blocking the caller.
 */
using System;
using System.Threading.Tasks;
using Dallanix.Data.Enums;

namespace Dallanix
{
    public interface IWebSocket
    {
        Task EnqueueMessageAsync(OptionKey _key, String _value, MessageTag _tag, MessageMode _mode, String _data, String _userData = null, Durable _durable = Durable.Active);
    }
}
