/*
 * Holds one firmware component of a set: its name, an alert message and flag, the firmware files
 * that may apply to different devices, and optional language components. Device queries scan the
 * files in the order they were added and use the first one whose IsCompatible accepts the device.
 * That order therefore decides which binary and version win when several files match. When no file
 * matches, GetCompatibleBinary and GetVersion throw UnsupportedDeviceException, while
 * IsCompatibleWith just returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARTARO.FirmwareUpdater.Interfaces;

namespace GARTARO.FirmwareUpdater.FWRHanders {
    class FWRFirmwareComponent : IFirmwareComponent {
        private readonly List<FWRFirmwareFile> m_files;

        private readonly List<LanguageComponent> m_languageComponents = new List<LanguageComponent>(10);

        private string m_alertMessage;
        private bool m_hasAlertMessage;
        private readonly string m_name;
        private readonly IFirmwareSet m_parent;

        public FWRFirmwareComponent(
            IFirmwareSet parent,
            string name,
            string alertMessage,
            bool hasAlert) {
            // The parent is required, and a null one raises NullReferenceException before any
            // field is set. A null name or alert message is stored as an empty string, so Name
            // never returns null.
            if (parent == null) throw new NullReferenceException("Unable to initialize FWRFirmwareComponent without parent");

            m_files = new List<FWRFirmwareFile>();
            m_name = name ?? string.Empty;
            m_alertMessage = alertMessage ?? string.Empty;
            m_parent = parent;

            m_hasAlertMessage = hasAlert;
        }
        public void AddFWRFirmwareFile(FWRFirmwareFile file) {
            if (file == null) throw new NullReferenceException("Attempt to add null file to the FWR Component");

            m_files.Add(file);
        }

        /// <summary>
        /// Returns the live list, so callers who add or remove through it change what the
        /// compatibility lookups below see.
        /// </summary>
        public List<FWRFirmwareFile> Files {
            get {
                return m_files;
            }
        }

        public string GetCompatibleBinary(IDeviceItem device) {
            foreach (FWRFirmwareFile fwr in m_files)
                if (fwr.IsCompatible(device)) return fwr.File;
            throw new UnsupportedDeviceException();
        }

        public IEnumerable<LanguageComponent> LanguageComponents {
            get {
                // Filtered lazily on each enumeration, so components whose IsValid is false stay
                // in storage but are never yielded.
                return m_languageComponents.Where(languageComponent => languageComponent.IsValid);
            }
        }

        public bool HasLanguageComponents {
            get {
                // True only when at least one stored component is valid; with three stored
                // components that are all invalid the result is false.
                return m_languageComponents != null
                       && m_languageComponents.Count > 0
                       && m_languageComponents.Any(c => c.IsValid);
            }
        }

        public void AddLanguageComponent(string name, string version) {
            // No duplicate check is made, so adding the same name and version twice stores two
            // entries.
            m_languageComponents.Add(new LanguageComponent(name, version));
        }

        public IFirmwareSet ParentSet {
            get {
                return m_parent;
            }
        }

        public string Name {
            get {
                return m_name;
            }
        }

        public string AlertMessage {
            get {
                return m_alertMessage;
            }
            // Unlike the constructor, the setter stores null as given.
            set {
                m_alertMessage = value;
            }
        }

        public bool HasAlert {
            get {
                return m_hasAlertMessage;
            }
            set {
                m_hasAlertMessage = value;
            }
        }

        public bool IsCompatibleWith(IDeviceItem device) {
            foreach (FWRFirmwareFile fwr in m_files) {
                if (fwr.IsCompatible(device)) {
                    return true;
                }
            }
            return false;
        }

        public string GetVersion(IDeviceItem device) {
            foreach (FWRFirmwareFile fwr in m_files) {
                if (fwr.IsCompatible(device)) {
                    return fwr.Version;
                }
            }
            throw new UnsupportedDeviceException();
        }
    }
}
