// Stands in for the licence library behind SLMUtils: the local requester, its error records and
// the locking utilities. It always refuses: no key, file, setting or date makes a request succeed.
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;

namespace TelveLix
{
    public class MRainbowError
    {
        public int errCode;
        public string errString;
    }

    public class MLTLocalRequester
    {
        // The one answer: no licence is granted for the requested feature.
        private const int NoLicenseGranted = 18;

        private string m_feature;
        private string m_version;

        public int initialize(string company, string feature, string version)
        {
            m_feature = feature;
            m_version = version;
            return 0;
        }

        public int doRequests()
        {
            return NoLicenseGranted;
        }

        public MRainbowError[] getErrors()
        {
            return new[] { new MRainbowError { errCode = NoLicenseGranted,
                errString = string.Format("No license granted for feature '{0}' version '{1}'.", m_feature, m_version) } };
        }
    }

    public static class MRainbowUtils
    {
        // Facts of this machine a code can be locked to; bit i of the selector stands for fact i.
        private static string[] MachineFacts()
        {
            NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetPhysicalAddress().GetAddressBytes().Length > 0);
            return new[] { Environment.MachineName, nic == null ? "" : nic.GetPhysicalAddress().ToString(), Environment.ProcessorCount.ToString() };
        }

        public static uint getLockSelector()
        {
            string[] facts = MachineFacts();
            uint selector = 0;
            for (int i = 0; i < facts.Length; ++i)
            {
                if (facts[i].Length > 0)
                    selector |= 1u << i;
            }
            return selector;
        }

        public static string getNewLockingCode()
        {
            // FNV-1a hash over the facts the selector picks.
            uint hash = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(string.Join("|", MachineFacts().Where(f => f.Length > 0))))
                hash = (hash ^ b) * 16777619;
            return hash.ToString("X8");
        }

        public static void GetTrialPeriodLeft(string feature, string version, ref uint seconds)
        {
            seconds = 0;
        }
    }
}
