/*
 * Carries one message's tag, mode and two string payloads as plain settable properties.
 */
using Dallanix.Data.Enums;

namespace Dallanix
{
    public class MessageModel
    {
        public MessageTag tag { get; set; }
        public MessageMode mode { get; set; }
        public string data { get; set; }
        public string userData { get; set; }
    }
}
