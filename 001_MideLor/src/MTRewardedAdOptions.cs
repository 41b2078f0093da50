/*
 * Holds optional custom data and a user id for a rewarded ad.
 */
namespace MideLor
{
    public class MTRewardedAdOptions
    {
        public string CustomData { get; set; }
        public string UserId { get; set; }
    }
}
