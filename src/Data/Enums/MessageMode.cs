/*
 * Lists the kinds of change a message can carry.
 */
namespace Dallanix.Data.Enums
{
    public enum MessageMode
    {
        Insert = 0,
        Update = 1,
        Delete = 2,
        KickUser = 5,
    }
}
