/*
 * Represents a firmware source backed by files picked from the local disk. AddFile checks a path
 * with CanAddFile, wraps it in a new FWRFirmwareSet kept in an internal list, and raises
 * FirmwareSetAdded. Adding a path that is already known raises the event for the existing set
 * instead of creating another. Cache, binary and temp folders come from the parent library, and
 * each set's folders are subfolders of these named after the set's hash code. The finalizer tries
 * to delete the source's three folders.
 */
using System;
using System.Collections.Generic;
using GARTARO.FirmwareUpdater.Interfaces;
using System.IO;

namespace GARTARO.FirmwareUpdater.FWRHanders {
    class FWRLocalSource : IFirmwareSource, IEquatable<IFirmwareSource> {
        private FWRLocalSource() { }

        public FWRLocalSource(IFirmwareLibrary parentLibrary,string name) {
            m_name = name;
            m_parentLibrary = parentLibrary;
        }

        ~FWRLocalSource() {
            // Each folder is deleted recursively in its own try block, so a failure on one, such
            // as a missing folder, does not stop the others, and no exception leaves the
            // finalizer.
            try { Directory.Delete(BinariesFolder, true); }
            catch { }
            try { Directory.Delete(CacheFolder, true); }
            catch { }
            try { Directory.Delete(TempFolder, true); }
            catch { }
        }

        #region Properties
        
        public string Name {
            get {
                // Spaces become underscores, so "Local Files" gives "Local_Files". Path and Equals
                // use this form, while DisplayName keeps the original.
                return m_name.Replace(' ', '_');
            }
        }

        public string DisplayName {
            get {
                return m_name;
            }
        }

        public string Path {
            get {
                return Name;
            }
        }

        public ICollection<IFirmwareSet> FirmwareSets {
            get {
                // Builds a new list on every call, so callers who change it do not alter the
                // source's own sets.
                List<IFirmwareSet> firmwareSets = new List<IFirmwareSet>(FWRFirmwareSets.ToArray());
                return firmwareSets;
            }
        }

        public IFirmwareLibrary ParentLibrary {
            get {
                return m_parentLibrary;
            }
        }

        public string CacheFolder {
            get {
                return ParentLibrary.GetCacheFolder(this);
            }
        }

        public string BinariesFolder {
            get {
                return ParentLibrary.GetBinaryFolder(this);
            }
        }

        public string TempFolder {
            get {
                return ParentLibrary.GetTempFolder(this);
            }
        }

        #endregion

        #region Public Methods

        public bool CanAddFile(string fileName) {
            if (string.IsNullOrEmpty(fileName)) return false;
            FileInfo info;
            // FileInfo throws on malformed paths; that case is reported as not addable instead of
            // letting the exception propagate.
            try {
                info = new FileInfo(fileName);
            } catch {
                return false;
            }

            // The file must exist, and the extension comparison is case-sensitive, so "a.fwr" is
            // accepted while "a.FWR" is rejected.
            if (info.Exists
                && (info.Extension == ".fwr" || info.Extension == ".fwp")) {
                return true;
            }

            return false;
        }

        public void AddFile(string fileName) {
            if (!CanAddFile(fileName)) {
                throw new IFirmwareSourceUnsupportedFileException();
            }
            foreach (FWRFirmwareSet set in FWRFirmwareSets) {
                // Paths are compared as exact strings, so only the same spelling of the path finds
                // the existing set.
                if (set.OriginalFileName == fileName) {
                    if (FirmwareSetAdded != null) {
                        FirmwareSetAdded(set);
                    }
                    return;
                }
            }
            FileInfo info = new FileInfo(fileName);

            // The directory is passed with a trailing separator, and the bare file name fills two
            // arguments. The time recorded is the moment of adding.
            FWRFirmwareSet fwrSet = new FWRFirmwareSet(this,info.Directory.FullName + System.IO.Path.DirectorySeparatorChar,info.Name,info.Name,DateTime.Now,null,null,null);
            FWRFirmwareSets.Add(fwrSet);
            if (FirmwareSetAdded != null) {
                FirmwareSetAdded(fwrSet);
            }
        }

        public string GetCacheFolder(IFirmwareSet set) {
            // A set whose hash code is 12345 gets the folder "12345" under this source's cache
            // folder; the temp and binary folders follow the same scheme.
            return System.IO.Path.Combine(ParentLibrary.GetCacheFolder(this), set.GetHashCode().ToString());
        }

        public string GetTempFolder(IFirmwareSet set) {
            return System.IO.Path.Combine(ParentLibrary.GetTempFolder(this), set.GetHashCode().ToString());
        }

        public string GetBinaryFolder(IFirmwareSet set) {
            return System.IO.Path.Combine(ParentLibrary.GetBinaryFolder(this), set.GetHashCode().ToString());
        }
        #endregion

        #region EventHandlers
        public event IFirmwareLibraryChangedHandler FirmwareSetAdded;
        public event IFirmwareLibraryChangedHandler FirmwareSetRemoved;
        public event IFirmwareSourceReadyHandler FirmwareSourceReady;
        #endregion

        #region Private Properties
        private List<FWRFirmwareSet> FWRFirmwareSets {
            get {
                return m_firmwareSets;
            }
        }
        #endregion

        #region variables

        List<FWRFirmwareSet> m_firmwareSets = new List<FWRFirmwareSet>();

        string m_name;
        IFirmwareLibrary m_parentLibrary;

        #endregion

        #region IEquatable<IFirmwareSource> Members

        public bool Equals(IFirmwareSource other) {
            if (other == null) {
                return false;
            }
            FWRLocalSource local = other as FWRLocalSource;
            if (local == null) {
                return false;
            }
            // Only another FWRLocalSource can be equal, and the comparison uses the underscored
            // Name, so sources named "My Source" and "My_Source" are equal.
            return this.Name == local.Name;
        }


        #endregion
    }
}
