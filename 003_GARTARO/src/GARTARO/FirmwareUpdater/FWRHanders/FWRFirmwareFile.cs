/*
 * Describes one firmware binary with its version, the device mount types and the serial-number
 * prefixes it applies to, parsed from comma-separated strings in the constructor. IsCompatible
 * needs both a mount match and a serial match. An empty list counts as matching every device.
 */
using System;
using GARTARO.FirmwareUpdater.Interfaces;

namespace GARTARO.FirmwareUpdater.FWRHanders {
    class FWRFirmwareFile {
        private string m_version;

        public string Version {
            get {
                return m_version;
            }
            set {
                m_version = value;
            }
        }

        private string m_fileName;

        public string File {
            get {
                return m_fileName;
            }
            set {
                m_fileName = value;
            }
        }

        private string[] m_mounts;

        public string[] CompatibleMounts {
            get {
                return m_mounts;
            }
            set {
                m_mounts = value;
            }
        }

        private string[] m_serialNumbers;

        public string[] CompatibleSerialNumbers {
            get {
                return m_serialNumbers;
            }
            set {
                m_serialNumbers = value;
            }
        }

        FWRFirmwareComponent m_FWRComponentParent;

        public FWRFirmwareComponent Parent {
            get {
                return m_FWRComponentParent;
            }
            set {
                m_FWRComponentParent = value;
            }
        }

        public bool IsCompatible(IDeviceItem device) {
            bool isCompatible;

            // An empty mount list starts as compatible and skips the loop. Otherwise the result is
            // true only if some entry equals the device's mount type, ignoring case.
            isCompatible = m_mounts.Length == 0;
            foreach (string mount in m_mounts) {
                isCompatible = string.Compare(mount, device.MountType, true) == 0;
                if (isCompatible) {
                    break;
                }
            }
            // A mount mismatch ends the check before the serial numbers are looked at.
            if (!isCompatible) {
                return false;
            }


            isCompatible = m_serialNumbers.Length == 0;
            foreach (string serialNumber in m_serialNumbers) {
                // Serial numbers match by prefix, ignoring case: with "AB,CD", a device serial
                // "ab1234" matches through "AB".
                isCompatible = device.SerialNumber.StartsWith(serialNumber, StringComparison.OrdinalIgnoreCase);
                if (isCompatible) {
                    break;
                }
            }
            return isCompatible;
        }

        public FWRFirmwareFile(FWRFirmwareComponent parent, string file, string version, string mounts, string serialNumbers) {
            if (parent == null) throw new NullReferenceException("FWRFirmwareComponent can't be initialized with no parent item");
            m_FWRComponentParent = parent;
            m_fileName = file;
            m_version = version;
            // Null or empty input gives an empty array, meaning any mount or serial. Entries are
            // split on commas without trimming, so "A, B" yields "A" and " B".
            m_mounts = !string.IsNullOrEmpty(mounts) ? mounts.Split(',') : new string[0];
            m_serialNumbers = !string.IsNullOrEmpty(serialNumbers) ? serialNumbers.Split(',') : new string[0];
        }
        private FWRFirmwareFile() { }
    }
}
