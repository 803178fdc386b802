// Stand-in for the SharePodLib iPod library: the device is a folder (see IPod).
namespace SharePodLib
{
    /// <summary>
    /// Records the licensee and key it is given. The stand-in has no key check and unlocks nothing.
    /// </summary>
    public static class SharePodLib
    {
        public static string Licensee { get; private set; }
        public static string LicenceKey { get; private set; }

        public static void SetLicence(string licensee, string key)
        {
            Licensee = licensee;
            LicenceKey = key;
        }
    }
}
