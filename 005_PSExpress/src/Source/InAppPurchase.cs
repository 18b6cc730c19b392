/*
 * Runs store purchases through CurrentApp as a lazily created singleton and reports each outcome
 * to a caller-supplied callback and to TrackingHelper. Every access to Instance retries loading
 * the listing until a load succeeds. Because initializeCurrentApp is async void, the flag is set
 * later, and several accesses made before that can each start a load. purchaseInAppProductAsync
 * turns the store result into OK, Failed or Cancelled, using isProductPurchased for the check.
 * isProductPurchased also returns true for any product while the Oz connection reports a login.
 */
using System;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Store;
using Windows.Storage;
using Windows.Storage.Streams;
using OzComponent;

using PSExpress.Pages;
using static PSExpress.Pages.EditPage;

namespace PSExpress.Source
{
    class InAppPurchase
    {
        private static InAppPurchase instance = null;
        /// <summary>
        /// Set only after the listing load completes, and Instance reads it to decide whether to
        /// load again.
        /// </summary>
        private bool isInfoLoaded = false;

        private InAppPurchase() {}

        /// <summary>
        /// There is no locking, and the instance is returned before its listing load finishes.
        /// </summary>
        public static InAppPurchase Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new InAppPurchase();
                    instance.initializeCurrentApp();

                }
                else if (!instance.isInfoLoaded)
                {
                    instance.initializeCurrentApp();
                }

                return instance;
            }
        }

        private async void initializeCurrentApp()
        {
            try
            {
                // If this throws, the flag stays false and the next Instance access tries again.
                var listInfo = await CurrentApp.LoadListingInformationAsync();
                this.isInfoLoaded = true;
            }
            catch (Exception ex)
            {
                this.isInfoLoaded = false;
            }

            return;
        }

        /// <summary>
        /// A non-empty result string counts as a completed store flow, and an empty one as a
        /// cancel. Tracking covers only the two known product ids, but every id still reaches the
        /// callback, which gets sender and id back unchanged.
        /// </summary>
        public async void purchaseInAppProductAsync(String inAppProductID, Pages.EditPage.InAppCaller UICallerFunc,Object sender = null )
        {
            try
            {
                String result = await CurrentApp.RequestProductPurchaseAsync(inAppProductID, true);

                if (!String.IsNullOrEmpty(result))
                {
                   if (this.isProductPurchased(inAppProductID) &&
                        inAppProductID == AppConstants.InAppDenoiseProduct)
                    {
                        TrackingHelper.TrackCustomAppState("Denoise Purchase", "Purchased");
                    }
                    else if (this.isProductPurchased(inAppProductID) &&
                               inAppProductID == AppConstants.InAppLooksProduct)
                    {
                        TrackingHelper.TrackCustomAppState("PremiumLooks Purchase", "Purchased");
                    }
                   // A non-empty result still yields Failed when the license check is false. A
                   // logged-in user gets OK, because the check passes on login alone.
                   if (this.isProductPurchased(inAppProductID))
                   {
                       UICallerFunc(InAppError.InAppError_OK, sender, inAppProductID);
                    }
                    else
                    {
                        UICallerFunc(InAppError.InAppError_Failed, sender, inAppProductID);
                    }

                }
                else
                {
                    if (inAppProductID == AppConstants.InAppDenoiseProduct)
                    {
                        TrackingHelper.TrackCustomAppState("Denoise Purchase", "Cancelled");
                    }
                    else if (inAppProductID == AppConstants.InAppLooksProduct)
                    {
                        TrackingHelper.TrackCustomAppState("PremiumLooks Purchase", "Cancelled");
                    }

                    // Inapp purchased cancelled!
                    UICallerFunc(InAppError.InAppError_Cancelled, sender, inAppProductID);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the store call and from the callback inside the try both land
                // here, so a callback that throws is called again with Failed.
                if (inAppProductID == AppConstants.InAppDenoiseProduct)
                {
                    TrackingHelper.TrackCustomAppState("Denoise Purchase", "Failed");
                }
                else if (inAppProductID == AppConstants.InAppLooksProduct)
                {
                    TrackingHelper.TrackCustomAppState("PremiumLooks Purchase", "Failed");
                }

                // Purchase failed!
                UICallerFunc(InAppError.InAppError_Failed, sender, inAppProductID);
            }

            return;

        }

        /// <summary>
        /// True when the store license for this id is active, or when the Oz connection is logged
        /// in, whatever the id.
        /// </summary>
        public bool isProductPurchased(String inAppProductID)
        {
            if (
                ((CurrentApp.LicenseInformation != null) &&
                (CurrentApp.LicenseInformation.ProductLicenses.Count > 0) &&
                (CurrentApp.LicenseInformation.ProductLicenses[inAppProductID].IsActive)) ||
                OzConnection.GetInstance().IsLoggedIn()
            )
            {
                return true;
            }
            return false;
        }
    }
}
