/*
 * Collects firmware sets from a list of sources and offers them to the rest of the updater as one
 * library. The constructor creates the cache, binaries and temp folders, then builds the source
 * list: the default web source from resources, the web servers from the user configuration, and a
 * local source for files the user picks. It then subscribes to each source's added and removed
 * events so they can be re-raised as the library's own events. Queries and file additions walk the
 * sources in list order, and each source gets its own subfolder under the three base folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GARTARO.FirmwareUpdater.FWRHanders;
using GARTARO.FirmwareUpdater.Interfaces;
using GARTARO.FirmwareUpdater.Properties;
using GARTARO.FirmwareUpdater.Utilities;

namespace GARTARO.FirmwareUpdater
{
    internal class FirmwareLibrary : IFirmwareLibrary
    {
        /// <summary>
        /// Upper limit on the length of a base folder plus the folder name made from a source path,
        /// used when that name is shortened in GenerateUniqueSourceName.
        /// </summary>
        private const int MAX_PATH_LENGTH = 200;

        private string m_cachePath;
        private string m_tempPath;
        private string m_binariesPath;
        private bool   m_isBatchStarted;
        private List<IFirmwareSource> m_sources = null;

        /// <summary>
        /// Being private, this keeps callers from making a library without a base path for its
        /// folders.
        /// </summary>
        private FirmwareLibrary(){}

        /// <summary>
        /// Order matters: folders exist before any source is built, the selected server is moved to
        /// the front, and the local source is inserted at index 0 last, so it ends up first and the
        /// selected server second. Events are hooked only after the list is complete, so every
        /// source in it is subscribed.
        /// </summary>
        public FirmwareLibrary(string pathsBase)
        {
            m_cachePath      = Path.Combine(pathsBase, @"Cache");
            m_binariesPath   = Path.Combine(pathsBase, @"Binaries");
            // Unlike cache and binaries, the temp folder sits under the system temp path, not
            // under pathsBase.
            m_tempPath       = Path.Combine(Path.GetTempPath(), @"IxdeVik\FirmwareUpdater");

            if (!Directory.Exists(m_cachePath))
            {
                CreateDir(m_cachePath);
            }
            
            if (!Directory.Exists(m_binariesPath))
            {
                CreateDir(m_binariesPath);
            }
            
            if (! Directory.Exists(m_tempPath))
            {
                CreateDir(m_tempPath);
            }

            m_sources = new List<IFirmwareSource>();

            // deal with the version number of the sources
            List<FWRWebSource> NewSources = new List<FWRWebSource>();

            // Add the default provided source
            try
            {
                // If building the default source throws, the error is logged and construction goes
                // on with the configured servers only.
                FWRWebSource defaultSource = new FWRWebSource(this, Resources.UPDATE_SERVER_ADDRESS, Resources.UPDATE_SERVER_NAME, Program.MaxCompatibleFWRUpdateListVersion);
                if (defaultSource.IsNewerUnsupportedVersionAvailableOnline)
                    NewSources.Add(defaultSource);
                m_sources.Add(defaultSource);
            }
            catch (Exception e)
            {
                Program.Log.LogLine("Failed to add " + Resources.UPDATE_SERVER_NAME + " to the firmware Library", LogMsgType.LogMsgError);
                Program.Log.LogLine(e.Message);
            }

            // Add the user web sources
            if (Program.Config != null)
            {
                foreach (KeyValuePair<string, string> kvPair in Program.Config.ServersList)
                {
                    try
                    {
                        FWRWebSource webSource = new FWRWebSource(this, kvPair.Value, kvPair.Key, Program.MaxCompatibleFWRUpdateListVersion);

                        // Contains relies on the source type's equality; a configured server equal
                        // to one already listed is not added again and is not checked for newer
                        // list versions.
                        if (!m_sources.Contains(webSource))
                        {
                            // Server names are compared ignoring case, so the selected server goes
                            // to the front even when its letter case differs from the
                            // configuration key.
                            if (String.Compare(Program.Config.SelectedServerName, kvPair.Key, true) == 0)
                            {
                                m_sources.Insert(0, webSource);
                            }
                            else
                            {
                                m_sources.Add(webSource);
                            }
                            if (webSource.IsNewerUnsupportedVersionAvailableOnline)
                                NewSources.Add(webSource);
                        }
                        else if (String.Compare(Program.Config.SelectedServerName, kvPair.Key, true) == 0)
                        {
                            // An equal source already in the list is moved to the front, so it is
                            // not listed twice.
                            int index = m_sources.IndexOf(webSource);
                            IFirmwareSource source = m_sources[index];
                            m_sources.RemoveAt(index);
                            m_sources.Insert(0, source);
                        }
                    }
                    catch (Exception e)
                    {
                        Program.Log.LogLine("Failed to add " + kvPair.Key + " to the firmware Library", LogMsgType.LogMsgError);
                        Program.Log.LogLine(e);
                    }
                }
            }

            // One dialog lists every source whose property reported a newer unsupported version,
            // with one name per line after the first line break.
            if (NewSources.Count > 0)
            {
                string strNames = Environment.NewLine;
                foreach (var source in NewSources)
                    strNames += source.Name + Environment.NewLine;
                System.Windows.Forms.MessageBox.Show("There are new updates available but to see them you need a newer version of application" + Environment.NewLine + "Sources which require update are:" + strNames, "Update needed", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }

            // Insert the local source for the user chosen files
            m_sources.Insert(0, new FWRLocalSource(this, "User added File"));

            // Handle updates to the sources
            foreach (IFirmwareSource source in m_sources)
            {
                // Each source raises these events and the handlers re-raise them as ItemAdded and
                // ItemRemoved.
                source.FirmwareSetAdded   += new IFirmwareLibraryChangedHandler(SourceFirmwareSetAdded);
                source.FirmwareSetRemoved += new IFirmwareLibraryChangedHandler(SourceFirmwareSetRemoved);
            }
        }

        /// <summary>
        /// Runs at finalization: binaries and temp folders are deleted with their contents, but the
        /// cache folder is kept. A failed delete is only written to the console, and the handlers
        /// are detached afterwards.
        /// </summary>
        ~FirmwareLibrary()
        {
            try
            {
                Directory.Delete(BinariesFolder, true);
            }
            catch
            {
                Console.WriteLine("Firmware Library: Failed to remove binaries folder");
            }

            try
            {
                Directory.Delete(TempFolder, true);
            }
            catch
            {
                Console.WriteLine("Firmware Library: Failed to remove temp folder");
            }

            foreach (IFirmwareSource source in m_sources)
            {
                // A new delegate for the same instance method compares equal to the one added in
                // the constructor, so this removes that subscription.
                source.FirmwareSetAdded   -= new IFirmwareLibraryChangedHandler(SourceFirmwareSetAdded);
                source.FirmwareSetRemoved -= new IFirmwareLibraryChangedHandler(SourceFirmwareSetRemoved);
            }
        }

        private static void CreateDir(string path)
        {
            Helpers.CreateSharedDirectory(path);
        }

        private static string GenerateUniqueSourceName(IFirmwareSource source, string PathToBeUsed)
        {
            string uniquePath = source.Path;

            uniquePath = uniquePath.Trim();

            // Remove protocol and make it a valid path
            if (uniquePath.StartsWith("http://"))
            {
                uniquePath = uniquePath.Remove(0, 7);
            }
            else if (uniquePath.StartsWith("https://"))
            {
                uniquePath = uniquePath.Remove(0, 8);
            }

            if (uniquePath.StartsWith("www."))
            {
                uniquePath = uniquePath.Remove(0, 4);
            }
            
            uniquePath = uniquePath.Replace('/', Path.DirectorySeparatorChar);

            // Remove any other illigal chars
            char[] chars = Path.GetInvalidPathChars();
            foreach(char c in chars)
            {
                uniquePath = uniquePath.Replace(c, '_');
            }
            // A colon, as before a port, is not allowed in a folder name either.
            uniquePath = uniquePath.Replace(':', '_');

            // If PathToBeUsed is 50 characters and the name is 180, the total of 230 exceeds 200,
            // so the name keeps its first 149 characters; with the separator Path.Combine adds,
            // the full path comes to 200.
            if (String.Concat(uniquePath, PathToBeUsed).Length > MAX_PATH_LENGTH)
            {
                uniquePath = uniquePath.Remove(MAX_PATH_LENGTH - PathToBeUsed.Length - 1);
            }

            return uniquePath;
        }

        /// <summary>
        /// With no subscribers the null check makes this a no-op; the set is passed on unchanged.
        /// </summary>
        private void SourceFirmwareSetAdded(IFirmwareSet set)
        {
            if (ItemAdded != null)
            {
                ItemAdded(set);
            }
        }

        private void SourceFirmwareSetRemoved(IFirmwareSet set)
        {
            if (ItemRemoved != null)
            {
                ItemRemoved(set);
            }
        }

        public string CacheFolder
        {
            get{ return m_cachePath; }
        }

        public string BinariesFolder
        {
            get { return m_binariesPath; }
        }

        public string TempFolder
        {
            get { return m_tempPath; }
        }

        /// <summary>
        /// Builds a new list on each call, in source order, and does not drop a set that more than
        /// one source returns.
        /// </summary>
        public ICollection<IFirmwareSet> FirmwareFiles
        {
            get
            {
                List<IFirmwareSet> files = new List<IFirmwareSet>();

                foreach (IFirmwareSource source in m_sources)
                {
                    foreach (IFirmwareSet file in source.FirmwareSets)
                    {
                        files.Add(file);
                    }
                }

                return files;
            }
        }

        public ICollection<IFirmwareSet> GetCompatibleFirmware(IDeviceItem device)
        {
            List<IFirmwareSet> files = new List<IFirmwareSet>();

            foreach (IFirmwareSource source in m_sources)
            {
                foreach (IFirmwareSet file in source.FirmwareSets)
                {
                    // The Contains check keeps a set that several sources return from appearing
                    // twice; the first source in list order decides its position.
                    if (file.IsCompatible(device) && !files.Contains(file))
                    {
                        files.Add(file);
                    }
                }
            }

            return files;
        }

        /// <summary>
        /// Returns the firmware compatible with the device from the named source only.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="sourceName"></param>
        /// <returns></returns>
        public ICollection<IFirmwareSet> GetCompatibleFirmware(IDeviceItem device, String sourceName)
        {
            // Unlike the overload above, this one does not remove duplicates, and it matches the
            // source name with a case-sensitive ==.
            List<IFirmwareSet> files = new List<IFirmwareSet>();

            foreach (IFirmwareSource source in m_sources)
            {
                // If several sources share the name, the sets of all of them are returned.
                if (source.Name == sourceName)
                {
                    foreach (IFirmwareSet file in source.FirmwareSets)
                    {
                        if (file.IsCompatible(device))
                        {
                            files.Add(file);
                        }
                    }
                }
            }

            return files;
        }

        /// <summary>
        /// True as soon as any source reports that it can take the file.
        /// </summary>
        public bool IsFileSupported(string fileName)
        {
            foreach(IFirmwareSource source in m_sources)
            {
                if (source.CanAddFile(fileName))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The file is given to every source that accepts it, not just the first; if none accepts
        /// it, nothing happens and no error is raised.
        /// </summary>
        public void AddFirmwareFile(string fileName)
        {
            foreach (IFirmwareSource source in m_sources)
            {
                if (source.CanAddFile(fileName))
                {
                    source.AddFile(fileName);
                }
            }
        }

        public event IFirmwareLibraryChangedHandler ItemAdded;

        public event IFirmwareLibraryChangedHandler ItemRemoved;
        
        /// <summary>
        /// The subfolder is made on first request. Sources whose paths give the same name share one
        /// folder, and the name is shortened against the length of m_cachePath.
        /// </summary>
        public string GetCacheFolder(IFirmwareSource source)
        {
            string folder = Path.Combine(m_cachePath, GenerateUniqueSourceName(source, m_cachePath));

            if (!Directory.Exists(folder))
            {
                CreateDir(folder);
            }

            return folder;
        }

        /// <summary>
        /// Same as GetCacheFolder, but under the temp folder, shortened against that folder's path
        /// length.
        /// </summary>
        public string GetTempFolder(IFirmwareSource source)
        {
            string folder = Path.Combine(m_tempPath, GenerateUniqueSourceName(source, m_tempPath));
            
            if (!Directory.Exists(folder))
            {
                CreateDir(folder);
            }

            return folder;
        }

        /// <summary>
        /// Same as GetCacheFolder, but under the binaries folder, which the finalizer deletes.
        /// </summary>
        public string GetBinaryFolder(IFirmwareSource source)
        {
            string folder = Path.Combine(m_binariesPath, GenerateUniqueSourceName(source, m_binariesPath));
            
            if (!Directory.Exists(folder))
            {
                CreateDir(folder);
            }

            return folder;
        }

        #region batch functionality

        /// <summary>
        /// True between a StartBatchOperation call and the next FinishBatchOperation call.
        /// </summary>
        public bool IsBatchOperationInProgress
        {
            get { return m_isBatchStarted; }
        }

        /// <summary>
        /// Calls do not nest: a second start while a batch is running does nothing, so one finish
        /// ends the batch however many starts came before it. The event is raised with null event
        /// arguments.
        /// </summary>
        public void StartBatchOperation()
        {
            if (m_isBatchStarted)
                return;

            m_isBatchStarted = true;

            if (ModificationsStarted != null)
                ModificationsStarted(this, null);
        }

        /// <summary>
        /// Without a running batch this returns at once and raises no event, so
        /// ModificationsFinished fires only after a matching ModificationsStarted.
        /// </summary>
        public void FinishBatchOperation()
        {
            if (!m_isBatchStarted)
                return;

            m_isBatchStarted = false;

            if (ModificationsFinished != null)
                ModificationsFinished(this, null);
        }

        /// <summary>
        /// Event is fired after batch operation was started.
        /// </summary>
        public event EventHandler ModificationsStarted;

        /// <summary>
        /// Event is fired after batch operation was finished.
        /// </summary>
        public event EventHandler ModificationsFinished;

        #endregion batch functionality
    }
}
