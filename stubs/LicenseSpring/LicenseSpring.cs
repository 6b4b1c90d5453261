// Stand-in for the licence service's client library (LicenseSpring), which is not served here and
// would talk to the vendor's licence server. As a licence server's stand-in it always refuses: it
// holds no stored licence, an activation leaves no current licence, and a trial request gives no
// key. No key, date, setting or file changes that.
using System;

namespace LicenseSpring
{
    /// <summary>
    /// The settings the client is started with. The stand-in reaches no server, so it keeps none.
    /// </summary>
    public class LicenseSpringConfiguration
    {
        public LicenseSpringConfiguration(string apiKey, string sharedKey, string productCode, string appName, string appVersion, object extendedOptions)
        {
        }
    }

    public interface ILicenseManager
    {
        void Initialize(LicenseSpringConfiguration configuration);
        ILicense CurrentLicense();
        ILicense ActivateLicense(string licenseKey);
        string GetTrialLicense(string email);
        bool IsOnline(bool throwExceptions);
    }

    /// <summary>
    /// The one licence manager of the process.
    /// </summary>
    public class LicenseManager : ILicenseManager
    {
        private static readonly LicenseManager INSTANCE = new LicenseManager();

        private LicenseManager() { }

        public static ILicenseManager GetInstance()
        {
            return INSTANCE;
        }

        public void Initialize(LicenseSpringConfiguration configuration) { }

        /// <summary>
        /// No licence is ever stored.
        /// </summary>
        public ILicense CurrentLicense()
        {
            return null;
        }

        /// <summary>
        /// Every key is refused: no licence results.
        /// </summary>
        public ILicense ActivateLicense(string licenseKey)
        {
            return null;
        }

        /// <summary>
        /// No trial is given: no key results.
        /// </summary>
        public string GetTrialLicense(string email)
        {
            return null;
        }

        /// <summary>
        /// There is no licence server to reach.
        /// </summary>
        public bool IsOnline(bool throwExceptions)
        {
            return false;
        }
    }

    /// <summary>
    /// A licence as the server issues it. The stand-in issues none.
    /// </summary>
    public interface ILicense
    {
        int DaysRemaining();
        bool IsTrial();
        bool IsValid();
        void Check();
        void Deactivate(bool removeLocalData);
        int DaysPassedSinceLastCheck();
        Customer Owner();
        string Key();
        DateTime ValidityPeriodUTC();
    }

    public class Customer
    {
        public string Email { get; set; }
    }

    public class NetworkException : Exception { }

    public class LicenseServerException : Exception { }

    public class UnknownLicenseSpringException : Exception { }
}
