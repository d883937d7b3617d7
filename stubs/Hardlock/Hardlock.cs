// Stand-in for the dongle's COM interop assembly. No dongle is attached here: OpenEx always
// throws, so the library treats every licence slot as unset. It grants nothing.
using System;

namespace Garnotix.Interop.Hardlock
{
    public enum PTCHardlockApplications
    {
    }

    public enum PTCLicenseSourceType
    {
    }

    public enum PTCHardlockSlots
    {
    }

    public interface IHardlockProtection6
    {
        int SerialNumber { get; }

        int MaintenanceExpirationDate { get; }

        string Warning { get; }

        string Report { get; }

        string LicensedToMessage { get; }

        string LicensedTo { get; }

        bool PeriodicVerification { set; }

        void OpenEx(PTCHardlockApplications application, uint version, PTCLicenseSourceType source);

        int get_Slot(PTCHardlockSlots slot);

        string get_Advertisement(uint date);
    }

    public class HardlockClass : IHardlockProtection6
    {
        public int SerialNumber => 0;

        public int MaintenanceExpirationDate => 0;

        public string Warning => string.Empty;

        public string Report => string.Empty;

        public string LicensedToMessage => string.Empty;

        public string LicensedTo => string.Empty;

        public bool PeriodicVerification
        {
            set
            {
            }
        }

        public void OpenEx(PTCHardlockApplications application, uint version, PTCLicenseSourceType source)
        {
            throw new InvalidOperationException("No dongle");
        }

        public int get_Slot(PTCHardlockSlots slot)
        {
            return 0;
        }

        public string get_Advertisement(uint date)
        {
            return string.Empty;
        }
    }
}
