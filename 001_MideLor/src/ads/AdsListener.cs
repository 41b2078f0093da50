/*
 * Relays ad lifecycle callbacks to subscribers as events and logs each one, always with a null
 * sender; only failures carry arguments. Disposing detaches every subscriber before the base
 * CancellationTokenSource disposes, so later callbacks still log but reach no handler.
 */
using System;
using System.Threading;
using MideLor.debug;

namespace MideLor.ads {
	public class AdsListener : CancellationTokenSource {
		public event EventHandler AdLoaded;
		public event EventHandler AdOpened;
		public event EventHandler AdClosed;
		public event EventHandler<AdsEventArgs> AdFailedToLoad;

		public void OnAdLoaded() {
            AdLoaded?.Invoke(null, null);
			CoreLog.debug("Ads AdsListener OnAdLoaded", false);
		}

		public void OnAdOpened() {
            AdOpened?.Invoke(null, null);
			CoreLog.debug("Ads AdsListener OnAdOpened", false);
		}

		public void OnAdClosed() {
            AdClosed?.Invoke(null, null);
			CoreLog.debug("Ads AdsListener OnAdClosed", false);
		}

		/// <summary>
		/// The code is nullable, so a failure without a numeric id is passed on as null.
		/// </summary>
		public void OnAdFailedToLoad(int? adError_ID, string adError) {
            AdFailedToLoad?.Invoke(null, new AdsEventArgs() {
				ErrorCode = adError_ID,
				ErrorMessage = adError
            });
			CoreLog.debug("Ads AdsListener OnAdFailedToLoad", false);
		}

		protected override void Dispose(bool disposing) {
			CoreLog.debug("Ads AdsListener Dispose", false);

			//Reset Events
			AdLoaded = null;
			AdOpened = null;
			AdClosed = null;
			AdFailedToLoad = null;

			base.Dispose(disposing);
		}
	}
}
