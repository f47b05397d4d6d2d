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
        /// <summary>
        /// Values 3 and 4 are unassigned, so KickUser is 5 rather than the next number in sequence.
        /// </summary>
        KickUser = 5,
    }
}
