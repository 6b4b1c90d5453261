using System;
using Flare_Target_Spreadsheets.Command;
using Flare_Target_Spreadsheets.License;

namespace Flare_Target_Spreadsheets
{
    static class Program
    {
        /// <summary>
        /// Checks the licence, opening the licence window when there is none or when /license is
        /// given, and then runs the command-line mode with the arguments.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            var arguments = new ArgumentSplitter(args);

            var licenseManager = new ZENVITIALicenseManager();
            licenseManager.InitializeLicenseManager();

            if (!licenseManager.HasValidLicense || arguments.HasFlag("license"))
                licenseManager.LaunchLicenseWindow();

            if (!licenseManager.HasValidLicense)
            {
                Console.WriteLine("A valid license is needed to use this program. Start it again to activate a license or start a trial.");
                return 1;
            }

            new CommandControlInterface(arguments).Launch();
            return 0;
        }
    }
}
