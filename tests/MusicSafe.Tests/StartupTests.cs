using System;
using System.IO;
using Manco.Licensing;
using Xunit;

namespace MusicSafe.Tests
{
    /// <summary>
    /// The program's start, from its Main: its licence check and what it does when it can't go on.
    /// </summary>
    public class StartupTests
    {
        /// <summary>
        /// Runs the test with the per-user settings (where the trial's first run is recorded)
        /// in a folder of its own, or at a path where none can be made.
        /// </summary>
        private static void WithConfigHome(string folder, Action test)
        {
            string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            try
            {
                using (new TestDevice())
                    test();
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            }
        }

        [Fact]
        public void ExpiredTrialIsShownAndTheProgramRefusesToGoOn()
        {
            string folder = Path.Combine(Path.GetTempPath(), "musicsafe-tests", Guid.NewGuid().ToString("N"));
            WithConfigHome(folder, delegate
            {
                LicenseProvider.SetFirstRun(typeof(MainForm), DateTime.Today.AddDays(-31));

                Assert.Equal(new[] { "Your evaluation of MusicSafe has expired.\n\nBuy MusicSafe to keep using it.",
                    "License  is expired" }, Ui.StartInOwnDomain("Continue", "OK"));
            });
            Directory.Delete(folder, true);
        }

        [Fact]
        public void WithNoDeviceTheProgramSaysSoAndEnds()
        {
            Environment.SetEnvironmentVariable("IPOD_ROOT", null);

            string message = Assert.Single(Ui.StartInOwnDomain("OK"));

            Assert.StartsWith("No iPod is connected.", message);
        }

        [Fact]
        public void AnErrorAtStartIsShownInTheExceptionForm()
        {
            string notAFolder = Path.GetTempFileName();
            WithConfigHome(notAFolder, delegate
            {
                Assert.Contains("System.IO.IOException", Assert.Single(Ui.StartInOwnDomain("OK")));
            });
            File.Delete(notAFolder);
        }
    }
}
