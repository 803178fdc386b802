// Stand-in for the Manco.Licensing component. There is no key: it only ever gives an evaluation
// licence, whose days are counted from the first run recorded for this user.
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Web;

namespace Manco.Licensing
{
    /// <summary>
    /// Implemented by the licensed class. The stand-in reads none of its answers.
    /// </summary>
    public interface ILicenseKeyProvider
    {
    }

    public class LicenseProvider : System.ComponentModel.LicenseProvider
    {
        public const int TrialDays = 30;

        public override System.ComponentModel.License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            return new License(FirstRun(type).AddDays(TrialDays) - DateTime.Today);
        }

        private static string RecordPath(Type type)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Manco.Licensing", type.FullName + ".firstrun");
        }

        /// <summary>
        /// The day of the first run, recorded on that run. A record that can't be read gives no days.
        /// </summary>
        private static DateTime FirstRun(Type type)
        {
            string path = RecordPath(type);
            if (!File.Exists(path))
                SetFirstRun(type, DateTime.Today);
            DateTime firstRun;
            if (DateTime.TryParseExact(File.ReadAllText(path).Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out firstRun))
                return firstRun;
            return DateTime.MinValue.AddYears(1);
        }

        /// <summary>
        /// Records the first run; only the stand-in's first run and tests call this.
        /// </summary>
        internal static void SetFirstRun(Type type, DateTime day)
        {
            string path = RecordPath(type);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// An evaluation licence: valid while the trial has days left.
    /// </summary>
    public class License : System.ComponentModel.License
    {
        internal License(TimeSpan daysLeft)
        {
            DaysLeft = daysLeft;
        }

        public override string LicenseKey
        {
            get { return null; }
        }

        public bool IsEvaluation
        {
            get { return true; }
        }

        public TimeSpan DaysLeft { get; private set; }

        public bool IsExpired
        {
            get { return DaysLeft < TimeSpan.Zero; }
        }

        public bool IsValid
        {
            get { return !IsExpired; }
        }

        public Assembly CallingAssembly { get; set; }
        public Assembly LicensedAssembly { get; set; }
        public HttpServerUtility HttpServer { get; set; }

        public override void Dispose()
        {
        }
    }
}
