using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MideLor.config;
using MideLor.debug;
using MideLor.helper;
using Plugin.InAppBilling;
using Xamarin.Forms;

namespace MideLor
{
    /// <summary>
    /// The in-app purchase that removes the ads, over the store's billing service. Owning the
    /// product switches the ads off: Ads_Allowed_Show is saved false, the no-ads event is raised
    /// and the page manager hides every ad.
    /// </summary>
    public static class CoreBilling
    {
        /// <summary>
        /// One store connection at a time: a purchase and a check must not overlap.
        /// </summary>
        private static readonly SemaphoreSlim Billing_Lock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Product to buy on this platform.
        /// </summary>
        private static string No_Ads_Billing_ID
        {
            get
            {
                if (CoreConfig.Operation_System == CoreDevice.iOS)
                    return CoreBillingConfig.No_Ads_Billing_ID_iOS_Preferred;
                return CoreBillingConfig.No_Ads_Billing_ID_Android_Preferred;
            }
        }

        /// <summary>
        /// Every product of this platform that counts as "no ads", older ones included.
        /// </summary>
        private static List<string> No_Ads_Billing_ID_List
        {
            get
            {
                List<string> IDs = new List<string>();
                if (CoreConfig.Operation_System == CoreDevice.iOS)
                    IDs.AddRange(CoreBillingConfig.No_Ads_Billing_ID_iOS_List);
                else
                    IDs.AddRange(CoreBillingConfig.No_Ads_Billing_ID_Android_List);
                IDs.Add(No_Ads_Billing_ID);
                return IDs;
            }
        }

        private static bool Billing_Allowed()
        {
            if (CoreConfig.Operation_System == CoreDevice.iOS)
                return CoreBillingConfig.Billing_IOS_Allowed;
            return CoreBillingConfig.Billing_Android_Allowed;
        }

        private static bool Is_Owned(InAppBillingPurchase Purchase)
        {
            return Purchase != null && (Purchase.State == PurchaseState.Purchased || Purchase.State == PurchaseState.Restored);
        }

        /// <summary>
        /// Buys the no-ads product. True when the store reports it bought; then the ads are
        /// switched off. A cancelled or failed purchase changes nothing.
        /// </summary>
        public static async Task<bool> Purchase_No_Ads()
        {
            CoreLog.debug("CoreBilling Purchase_No_Ads " + No_Ads_Billing_ID, false);

            if (!Billing_Allowed())
            {
                CoreLog.debug("CoreBilling Purchase_No_Ads billing not allowed", false);
                return false;
            }

            bool Purchased = false;
            await Billing_Lock.WaitAsync();
            try
            {
                if (await CrossInAppBilling.Current.ConnectAsync())
                {
                    InAppBillingPurchase Purchase = await CrossInAppBilling.Current.PurchaseAsync(No_Ads_Billing_ID, ItemType.InAppPurchase);
                    Purchased = Is_Owned(Purchase);
                    CoreLog.debug("CoreBilling Purchase_No_Ads state " + (Purchase == null ? "none" : Purchase.State.ToString()), false);
                }
                else
                {
                    CoreLog.debug("CoreBilling Purchase_No_Ads store not connected", false);
                }
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }
            finally
            {
                await Disconnect();
                Billing_Lock.Release();
            }

            if (Purchased)
            {
                No_Ads_Owned(true);
            }
            return Purchased;
        }

        /// <summary>
        /// Asks the store which products this account owns. When a no-ads product is owned the ads
        /// are switched off (restore = the user asked to restore the purchase). When the store
        /// answers that none is owned, the silent recheck (restore false) switches ads back on
        /// if they were off, and a restore tells the user that nothing was found. Returns true
        /// when a no-ads product is owned.
        /// </summary>
        public static async Task<bool> Check_No_Ads(bool restore)
        {
            CoreLog.debug("CoreBilling Check_No_Ads restore " + restore.ToString(), false);

            if (!Billing_Allowed())
            {
                return false;
            }

            bool Answered = false;
            bool Owned = false;
            await Billing_Lock.WaitAsync();
            try
            {
                if (await CrossInAppBilling.Current.ConnectAsync())
                {
                    IEnumerable<InAppBillingPurchase> Purchases = await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.InAppPurchase);
                    Answered = Purchases != null;
                    List<string> IDs = No_Ads_Billing_ID_List;
                    Owned = Purchases != null && Purchases.Any(p => IDs.Contains(p.ProductId) && Is_Owned(p));
                }
                else
                {
                    CoreLog.debug("CoreBilling Check_No_Ads store not connected", false);
                }
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }
            finally
            {
                await Disconnect();
                Billing_Lock.Release();
            }

            CoreLog.debug("CoreBilling Check_No_Ads answered " + Answered.ToString() + " owned " + Owned.ToString(), false);

            if (Owned)
            {
                // The menu is rebuilt only when the ads were still on before.
                No_Ads_Owned(restore || CoreRun.Get<bool>("Ads_Allowed_Show"));
            }
            else if (Answered)
            {
                if (restore)
                {
                    CoreAlert.Dialog(Translator.Instance["Remove_Ads"], Translator.Instance["No_Ads_Restore_Not_Found"]);
                }
                else if (!CoreRun.Get<bool>("Ads_Allowed_Show"))
                {
                    // The purchase is gone (refunded), so the ads come back.
                    CoreRun.Save<bool>("Ads_Allowed_Show", true);
                    CrossCoreAds.MOn_NoAds_Change();
                }
            }
            return Owned;
        }

        private static async Task Disconnect()
        {
            try
            {
                await CrossInAppBilling.Current.DisconnectAsync();
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }
        }

        /// <summary>
        /// Switches the ads off for good, as the screenshot mode does.
        /// </summary>
        private static void No_Ads_Owned(bool First_Purchased)
        {
            CoreLog.debug("CoreBilling No_Ads_Owned First_Purchased " + First_Purchased.ToString(), false);
            try
            {
                CoreRun.Save<bool>("Ads_Allowed_Show", false);
                CoreRun.Save<DateTime>("Ads_Allowed_Show_Last_DateTime", CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_UTC));
                CrossCoreAds.MOn_NoAds_Change();
                DependencyService.Get<MideLor.interfaces.IPage_Manager>()?.Hide_All_Ads(First_Purchased);
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }
        }
    }
}
