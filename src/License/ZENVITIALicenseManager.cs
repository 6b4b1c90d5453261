/*
 * Wraps the LicenseSpring license manager to activate, check, trial and deactivate one license for
 * the app. InitializeLicenseManager has to run first, since it builds the configuration and
 * manager that every other call uses. The currentLicense field is the shared state: null means no
 * valid license, and the activation, trial and check paths each set or clear it.
 */
using System;
using System.Text.RegularExpressions;
using LicenseSpring;
using Flare_Target_Spreadsheets.UI;

namespace Flare_Target_Spreadsheets.License
{
    public class ZENVITIALicenseManager
    {
        public bool HasValidLicense { get { return currentLicense != null; } }
        /// <summary>
        /// Returns -1 when no license is held, so callers can tell that apart from a license with
        /// zero days left.
        /// </summary>
        public int DaysRemaining
        {
            get
            {
                if (!HasValidLicense)
                    return -1;

                return currentLicense.DaysRemaining();
            }
        }
        public bool IsOnTrial { get { return HasValidLicense && currentLicense.IsTrial(); } }

        private ILicenseManager licenseManager;

        private LicenseSpringConfiguration configuration;

        private ILicense currentLicense;

        // Input verification regexes
        private static readonly Regex REGEX_KEY = new Regex("[A-Z\\d]{4}-[A-Z\\d]{4}-[A-Z\\d]{4}-[A-Z\\d]{4}");
        private static readonly Regex REGEX_EMAIL = new Regex("^([\\w\\.\\-]+)@([\\w\\-]+)((\\.(\\w){2,3})+)$");

        private static readonly string API_KEY = "YOUR_API_KEY";
        private static readonly string SHARED_KEY = "YOUR_SHARED_KEY";
        private static readonly string PRODUCT_SHORT_CODE = "YOUR_PRODUCT_CODE";
        private static readonly string APP_NAME = "Target Control";
        private static readonly string APP_VERSION = "v1.0.0.1";
        private static readonly int OFFLINE_COOLDOWN_DAYS = 5;

        private LicenseMenu UI;

        public void InitializeLicenseManager()
        {
            configuration = new LicenseSpringConfiguration(API_KEY, SHARED_KEY, PRODUCT_SHORT_CODE, APP_NAME, APP_VERSION, null);
            licenseManager = LicenseManager.GetInstance();
            licenseManager.Initialize(configuration);

            currentLicense = licenseManager.CurrentLicense();

            // Licensing header checks
            if (currentLicense != null)
            {
                // A license stored from an earlier session is checked here. An exception is
                // ignored, but the check may already have cleared currentLicense, so
                // HasValidLicense still reflects its outcome.
                try
                {
                    CheckCurrentLicense();
                }
                catch (Exception e) { }
            }
        }

        /// <summary>
        /// The old license is deactivated before the new key is tried, so a failed activation
        /// leaves no license held rather than the previous one. Any exception propagates, and the
        /// license is then not shown.
        /// </summary>
        public void ActivateLicense(string licenseKey, bool showLicenseAfter)
        {
            // Check input
            if (licenseKey == null || !REGEX_KEY.IsMatch(licenseKey))
                throw new ArgumentException("Invalid license key format.");

            // Deactivate currently held license
            if (currentLicense != null)
                DeactivateLicense();

            // Activate new license, update internal license pointer
            licenseManager.ActivateLicense(licenseKey);
            if (licenseManager.CurrentLicense() == null)
                throw new Exception("License activation failed.");
            currentLicense = licenseManager.CurrentLicense();

            // Licensing header checks
            CheckCurrentLicense();

            if (showLicenseAfter)
                ShowLicense();
        }

        /// <summary>
        /// The key obtained for the email goes through ActivateLicense without being shown, so any
        /// held license is deactivated first and the trial key is checked like any other key.
        /// </summary>
        public void StartTrial(string email)
        {
            // Check input
            if (email == null || !REGEX_EMAIL.IsMatch(email))
                throw new ArgumentException("Invalid email format.");

            // Attempt to get license key with given email address
            var licenseKey = licenseManager.GetTrialLicense(email);
            if (licenseKey == null)
                throw new Exception("Trial obtainment failed.");


            // Activate the license
            ActivateLicense(licenseKey, false);
        }

        /// <summary>
        /// The server-side deactivation is attempted and its failure ignored, for example when
        /// offline; the local reference is cleared in every case.
        /// </summary>
        public void DeactivateLicense()
        {
            // Deactivate license if online
            try { currentLicense.Deactivate(true); }
            catch (Exception e) { }

            currentLicense = null;
        }

        public void LaunchLicenseWindow()
        {
            if (UI == null)
                UI = new Flare_Target_Spreadsheets.UI.LicenseMenu(this);

            UI.Run();
        }

        public void ShowLicense()
        {
            if (UI == null)
                UI = new Flare_Target_Spreadsheets.UI.LicenseMenu(this);

            UI.ShowLicense(currentLicense);
        }

        // Did not chose the name "Validate" because before it checks / amends the current license!
        private void CheckCurrentLicense()
        {
            // Check the license
            if (licenseManager.IsOnline(false))
            {
                // Network, server and unknown LicenseSpring errors keep the license, since they do
                // not mean the license was rejected; any other error deactivates it. Either way
                // the exception is rethrown so the caller sees the check fail.
                try
                {
                    currentLicense.Check();
                }
                catch (Exception e)
                {
                    // Server says license invalid, invalidate license!
                    if (!(e is NetworkException || e is LicenseServerException || e is UnknownLicenseSpringException))
                        DeactivateLicense();

                    // Let's tell the parent that the license is still invalid with this exception
                    throw e;
                }
            }
            else // Offline
            {
                // Custom offline grace period regardless of the LicenseSpring default value
                if (!currentLicense.IsValid() || currentLicense.DaysPassedSinceLastCheck() >= OFFLINE_COOLDOWN_DAYS)
                {
                    // The grace period counts days since the last check: with the limit of 5, a
                    // license last checked 4 days ago passes, and one checked 5 days ago is
                    // dropped.
                    currentLicense = null;
                    throw new Exception("Stored license is invalid.");
                }
            }

            // This also runs after an online check, so a license that passed Check without an
            // exception but is no longer valid is still cleared.
            if (currentLicense != null && !currentLicense.IsValid())
                currentLicense = null;
        }
    }
}
