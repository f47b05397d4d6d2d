/*
 * Keys for broadcast and targeting options, with fixed numeric values 0 to 5.
 */
namespace Dallanix.Data.Enums
{
    public enum OptionKey
    {
        BroadcastWeb = 0,
        BroadcastMobile = 1,
        CompanyId = 2,
        UserId = 3,
        AccessToken = 4,
        CompanyIdUserId = 5,
    }
}
