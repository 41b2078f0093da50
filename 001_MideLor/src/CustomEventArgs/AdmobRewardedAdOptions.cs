/*
 * Holds two settable strings, custom data and a user id.
 */
namespace MideLor.CustomEventArgs {
    public class AdmobRewardedAdOptions {
        public AdmobRewardedAdOptions() {

        }

        public string CustomData { get; set; }
        public string UserId { get; set; }
    }
}
