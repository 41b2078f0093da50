/*
 * Ad event data: an optional error code, message and domain, and a reward amount and type.
 */
using System;

namespace MideLor
{
    public class AdsEventArgs : EventArgs
    {
        public int? ErrorCode;
        public string ErrorMessage;
        public string ErrorDomain;
        public int RewardAmount;
        public string RewardType;
    }
}
