/*
 * Builds an update site with python3, serves it from a local HTTP server, and points the program's
 * config at it and at an address where nothing listens. It then checks the firmware library and
 * download manager that the program builds. The areas covered are fetching and caching the update
 * list, refusing a newer list version, matching firmware by model, revision and serial, queued
 * downloads and their progress properties, extraction, and dropped files. All tests of the class
 * share one fixture, and the library, the download manager and the site are global. A test
 * therefore sees what others did to them, such as a deleted site file or sets already downloaded.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using GARTARO.FirmwareUpdater;
using GARTARO.FirmwareUpdater.DBLoad;
using GARTARO.FirmwareUpdater.DBLoad.OldFWUpdaterCode;
using GARTARO.FirmwareUpdater.FWRHanders;
using GARTARO.FirmwareUpdater.Interfaces;
using Xunit;

namespace GARTARO.Tests
{
	/// <summary>
	/// Builds and serves the update-server stand-in (stubs/UpdateServer) on a free loopback port,
	/// then starts the program's objects with Program.Initialize and a config that selects it
	/// (plus a server "Gone" that nothing answers), with four simulated cameras and no back.
	/// </summary>
	public class UpdateServerFixture : IDisposable
	{
		/// <summary>
		/// Four devices: two rev B iX bodies that differ only in serial prefix, one rev A body, and
		/// a lens. The compatibility test tells them apart by these fields.
		/// </summary>
		private const string Devices = @"<CamLoadDevices>
  <Device id='21' name='iX' type='CAMLOAD_DEVICE_TYPE_INDUSTRIAL_CAMERA'><Model name='iX Camera' type='CAMLOAD_MODEL_TYPE_CAMBODY_iX' modelId='150' serial='IX000123' hardwareRevision='B' /></Device>
  <Device id='22' name='iX' type='CAMLOAD_DEVICE_TYPE_INDUSTRIAL_CAMERA'><Model name='iX Camera' type='CAMLOAD_MODEL_TYPE_CAMBODY_iX' modelId='150' serial='IX900001' hardwareRevision='B' /></Device>
  <Device id='23' name='iX' type='CAMLOAD_DEVICE_TYPE_INDUSTRIAL_CAMERA'><Model name='iX Camera' type='CAMLOAD_MODEL_TYPE_CAMBODY_iX' modelId='150' serial='IX000777' hardwareRevision='A' /></Device>
  <Device id='24' name='645DF+' type='CAMLOAD_DEVICE_TYPE_VERTGRIP_DIRECT'><Model name='Lens 80mm' type='CAMLOAD_MODEL_TYPE_LENS_GENERIC' modelId='80' serial='LS000042' hardwareRevision='1' /></Device>
</CamLoadDevices>";

		/// <summary>
		/// Servers are keyed by the URL they serve, so Stop and Dispose can reach them.
		/// </summary>
		private readonly Dictionary<string, Process> m_servers = new Dictionary<string, Process>();
		private readonly StandIns m_standIns = new StandIns(Devices);

		public readonly string Folder;
		public readonly string Site;
		public readonly string Url;
		/// <summary>
		/// A free port is taken here but nothing is started on it, so requests to it fail.
		/// </summary>
		public readonly string GoneUrl = "http://127.0.0.1:" + StandIns.FreePort() + "/";

		public UpdateServerFixture()
		{
			Folder = m_standIns.Folder;
			Site = Path.Combine(Folder, "site");
			// build.py writes the site into Site, and the constructor waits for it before serving.
			using (Process build = Process.Start(new ProcessStartInfo("python3", "\"" + StandIns.StubFile(Path.Combine("UpdateServer", "build.py")) + "\" \"" + Site + "\"") { UseShellExecute = false }))
			{
				build.WaitForExit();
			}
			Url = Serve(Site);

			string app = Path.Combine(Folder, "app");
			Directory.CreateDirectory(app);
			// selected names the server the program uses. Gone is listed too, so the library tries
			// it and logs the failure.
			File.WriteAllText(Path.Combine(app, "FirmwareUpdater.cfg"), "<config><server_list selected='Stand-in'><server name='Stand-in'>" + Url +
				"</server><server name='Gone'>" + GoneUrl + "</server></server_list></config>");
			m_standIns.Start(app);
			// Waits up to 5 seconds for the four cameras to appear in the devices list.
			SpinWait.SpinUntil(() => Program.DevicesList.Devices.Count == 4, 5000);
		}

		/// <summary>
		/// Serves the folder with python3 -m http.server and returns its address once it answers.
		/// </summary>
		public string Serve(string folder)
		{
			int port = StandIns.FreePort();
			string url = "http://127.0.0.1:" + port + "/";
			m_servers[url] = StandIns.StartServer("-m http.server " + port + " --bind 127.0.0.1", port, folder);
			return url;
		}

		public void Stop(string url)
		{
			// Kills the server and then waits, so it is gone before a test goes on to read
			// offline.
			m_servers[url].Kill();
			m_servers[url].WaitForExit();
		}

		public void Dispose()
		{
			// Only servers still running are killed.
			foreach (Process server in m_servers.Values.Where(p => !p.HasExited))
			{
				server.Kill();
			}
			m_standIns.Dispose();
		}
	}

	/// <summary>
	/// The firmware side through the FirmwareLibrary and DownloadManager that Program.Initialize
	/// builds: web and local sources, the compatibility filter, downloads and extraction.
	/// </summary>
	public class FirmwareSourceTests : IClassFixture<UpdateServerFixture>
	{
		private readonly UpdateServerFixture m_server;

		public FirmwareSourceTests(UpdateServerFixture server)
		{
			m_server = server;
		}

		private static IEnumerable<IFirmwareSet> Served(string name)
		{
			// Sets from the configured server with the given name. A name can appear more than
			// once, as 1.3.0 does.
			return Program.FirmwareLibrary.FirmwareFiles.Where(s => s.Source.Name == "Stand-in" && s.Name == name);
		}

		private static IDeviceItem Camera(string serial)
		{
			return Program.DevicesList.Devices.Single(d => d.SerialNumber == serial);
		}

		/// <summary>
		/// The P45+ back of the DBLoad.exe stand-in's sample state, from the lines it prints.
		/// </summary>
		private static DBLoadDeviceItem Back()
		{
			// Built from parsed lines without running the loader, so no back has to be plugged.
			DBLoadResult result = new DBLoadResult();
			foreach (string line in new[] { "#MODEL: P45+", "#MODEL_ID: 1A", "#MOUNT: H", "#SERIAL: DB012345", "#FIRMWARE: 3.1" })
			{
				result.InterpretOutput(line);
			}
			return new DBLoadDeviceItem(result);
		}

		private static bool Logged(string text)
		{
			// Polls the program's log for up to 5 seconds for any line containing the text.
			return SpinWait.SpinUntil(() => Program.Log.ConsoleContent.Any(l => l.Contains(text)), 5000);
		}

		private static void Download(IFirmwareSet set)
		{
			set.Download(Program.DownloadManager);
			// Download returns before the file arrives, so IsDownloading is polled for up to 10
			// seconds.
			Assert.True(SpinWait.SpinUntil(() => !set.IsDownloading, 10000));
		}

		[Fact]
		public void WebSourceDownloadsAndCachesTheUpdateList_AndASourceThatCannotBeBuiltIsLeftOut()
		{
			IFirmwareSet set = Served("1.3.0").First();
			string cached = Path.Combine(set.Source.GetCacheFolder(set), "update_list.xml");
			// The cached list has the same text as the served one.
			Assert.Equal(File.ReadAllText(Path.Combine(m_server.Site, "update_list.xml")), File.ReadAllText(cached));
			// 1.3.0 appears twice because it is listed for two generations.
			Assert.Equal(new[] { "1.1.5", "1.3.0", "1.3.0", "1.4.0", "2.4.0", "4.0" },
				Program.FirmwareLibrary.FirmwareFiles.Where(s => s.Source.Name == "Stand-in").Select(s => s.Name).OrderBy(n => n));

			// The Gone source cannot be built because nothing listens at its address. The library
			// logs the failure and leaves the source out.
			Assert.True(Logged("Failed to add Gone to the firmware Library"));
			Assert.DoesNotContain(Program.FirmwareLibrary.FirmwareFiles, s => s.Source.Name == "Gone");

			// A secure address with a port gets a cache folder without colons.
			int port = StandIns.FreePort();
			// Nothing answers on this port, so construction throws. The cache folder has already
			// been created by then, named host_port.
			Assert.Throws<WebException>(() => new FWRWebSource(Program.FirmwareLibrary, "https://127.0.0.1:" + port + "/", "Secure", Program.MaxCompatibleFWRUpdateListVersion));
			Assert.True(Directory.Exists(Path.Combine(Program.ApplicationFolder, "Cache", "127.0.0.1_" + port)));
		}

		[Fact]
		public void NewerUpdateListIsRefusedAndFlagged_AndTheCachedListServesWhenTheServerIsGone()
		{
			string copy = Path.Combine(m_server.Folder, "copy");
			Directory.CreateDirectory(copy);
			string list = Path.Combine(copy, "update_list.xml");
			File.Copy(Path.Combine(m_server.Site, "update_list.xml"), list);
			string url = m_server.Serve(copy);
			int max = Program.MaxCompatibleFWRUpdateListVersion;

			// A fresh source at the copy's own address, so its cache starts from this list.
			FWRWebSource first = new FWRWebSource(Program.FirmwareLibrary, url, "Copy", max);
			Assert.False(first.IsNewerUnsupportedVersionAvailableOnline);
			Assert.Equal(6, first.FirmwareSets.Count);

			// Rewritten with a compatible_version one above what the program supports.
			File.WriteAllText(list, "<update_list compatible_version='" + (max + 1) + "'><family models='iX Camera'><generation>" +
				"<fwr_file version='9.0'>ix/new.fwr</fwr_file></generation></family></update_list>");
			FWRWebSource newer = new FWRWebSource(Program.FirmwareLibrary, url, "Copy", max);
			Assert.True(newer.IsNewerUnsupportedVersionAvailableOnline);
			// The newer list is refused. The six sets come from the cached copy of the earlier
			// list, since the new list names only one file.
			Assert.Equal(6, newer.FirmwareSets.Count);
			// Sources at one address are equal and hash alike, whatever their names.
			Assert.Contains(new FWRWebSource(Program.FirmwareLibrary, url, "Other name", max), new HashSet<FWRWebSource> { first });

			m_server.Stop(url);
			// The server is stopped, so the list cannot be fetched, and the cached copy still
			// gives six sets.
			FWRWebSource offline = new FWRWebSource(Program.FirmwareLibrary, url, "Copy", max);
			Assert.Equal(6, offline.FirmwareSets.Count);
			Assert.True(Logged("Failed downloading latest version of update list from " + url));
		}

		[Fact]
		public void CompatibleFirmwareMatchesModelHardwareRevisionAndSerialPrefix_EachSetOnce()
		{
			// Sorted names of the sets the library finds compatible from the configured server. A
			// set returned twice would show up as a repeated name.
			Func<IDeviceItem, string[]> names = device => Program.FirmwareLibrary.GetCompatibleFirmware(device).Where(s => s.Source.Name == "Stand-in").Select(s => s.Name).OrderBy(n => n).ToArray();

			// 1.3.0 is listed for two generations that both match this camera.
			Assert.Equal(new[] { "1.3.0" }, names(Camera("IX000123")));
			// For this rev B body, the IX9 serial prefix alone adds 1.4.0.
			Assert.Equal(new[] { "1.3.0", "1.4.0" }, names(Camera("IX900001")));
			// The rev A body gets the revA package 1.1.5 instead.
			Assert.Equal(new[] { "1.1.5" }, names(Camera("IX000777")));
			Assert.Equal(new[] { "2.4.0" }, names(Camera("LS000042")));
			// The two sets of that one package hash alike.
			Assert.Single(new HashSet<IFirmwareSet>(Served("1.3.0")));

			using (DBLoadDeviceItem back = Back())
			{
				// The back is matched to the 4.0 system package.
				Assert.Equal(new[] { "4.0" }, names(back));
			}
		}

		[Fact]
		public void DownloadManagerQueuesSetsWithProgressStatusAndFileName_AndReportsAFailureByFileName()
		{
			// Removing the 1.1.5 file from the site makes its download fail.
			File.Delete(Path.Combine(m_server.Site, "ix", "iX_Camera_1.1.5_revA.fwr"));
			// Each name must match exactly one served set, which is why 1.3.0, served twice, is
			// left out.
			IFirmwareSet[] sets = new[] { "2.4.0", "4.0", "1.1.5", "1.4.0" }.Select(n => Served(n).Single()).ToArray();
			ConcurrentQueue<string> changes = new ConcurrentQueue<string>();
			ConcurrentQueue<string> completed = new ConcurrentQueue<string>();
			IDownloadManager manager = Program.DownloadManager;
			PropertyChangedEventHandler onChange = (sender, e) =>
				changes.Enqueue(e.PropertyName + "=" + manager.GetType().GetProperty(e.PropertyName).GetValue(manager));
			// Completions wait until all four are queued, so that a fast first file does not end the batch early.
			ManualResetEventSlim queued = new ManualResetEventSlim();
			IDownloadManagerDownloadCompleteHandler onCompleted = (success, message, remote, target) =>
			{
				queued.Wait(10000);
				// Keeps only the remote file name, to compare with the site's files.
				completed.Enqueue(success + " " + remote.Split('/').Last());
			};
			Assert.All(sets, s => Assert.True(s.NeedsDownload));
			manager.PropertyChanged += onChange;
			manager.DownloadOperationCompleted += onCompleted;
			try
			{
				foreach (IFirmwareSet set in sets)
				{
					set.Download(manager);
				}
				// Released once all four are queued; completions blocked in Wait then continue.
				queued.Set();
				// Waits for all four completions and for every set's IsDownloading to clear.
				Assert.True(SpinWait.SpinUntil(() => completed.Count == 4 && sets.All(s => !s.IsDownloading), 10000));
			}
			finally
			{
				manager.PropertyChanged -= onChange;
				manager.DownloadOperationCompleted -= onCompleted;
			}

			// Sorted because the completion order is not fixed. The deleted 1.1.5 file is the only
			// failure.
			Assert.Equal(new[] { "False iX_Camera_1.1.5_revA.fwr", "True 645DF_2.4.0.fwr", "True iX_Camera_1.4.0_beta.fwr", "True P45_System_4.0.fwr" }, completed.OrderBy(c => c));
			Assert.Contains("TotalDownloadQueueSize=4", changes);
			Assert.Contains("CurrentDownloadFileName=645DF_2.4.0.fwr", changes);
			Assert.Contains("CurrentDownloadFileName=iX_Camera_1.4.0_beta.fwr", changes);
			Assert.Contains(changes, c => c.StartsWith("TotalDownloadProgress=") && c != "TotalDownloadProgress=0");
			Assert.Contains("StatusMessage=Downloading file", changes);
			Assert.Contains("StatusMessage=File download failed", changes);
			Assert.Contains("StatusMessage=File download finished", changes);
			// Once the batch is done the queue size is back to 0.
			Assert.Equal(0, manager.TotalDownloadQueueSize);

			// The manifests were read after the downloads: the release keyed by model id, the system package.
			Assert.Equal(new[] { false, false, true, false }, sets.Select(s => s.NeedsDownload));
			Assert.Equal(3, sets[0].Components.Count);
			Assert.Equal("2.4.0", sets[0].PackageVersion);
			Assert.True(sets[1].IsSuperPack);
			using (DBLoadDeviceItem back = Back())
			{
				// For the back, the display name adds the system version in brackets.
				Assert.Equal("4.0 (Sys. 4.0)", sets[1].DisplayName(back));
			}
		}

		[Fact]
		public void FileQueuedByACompletionCallbackIsDownloadedToo()
		{
			IDownloadManager manager = Program.DownloadManager;
			string folder = Path.Combine(m_server.Folder, "callback");
			ConcurrentQueue<string> results = new ConcurrentQueue<string>();
			// The first completion callback queues a second download from inside itself.
			manager.DownloadFileAsync(m_server.Url + "update_list.xml", Path.Combine(folder, "first.xml"), (success, message, remote, target) =>
			{
				results.Enqueue("first " + success);
				manager.DownloadFileAsync(m_server.Url + "645df/645DF_2.4.0.fwr", Path.Combine(folder, "second.fwr"),
					(secondSuccess, secondMessage, secondRemote, secondTarget) => results.Enqueue("second " + secondSuccess));
			});

			// Both callbacks must run and the queue must be empty, so a download queued from a
			// callback is not dropped.
			Assert.True(SpinWait.SpinUntil(() => results.Count == 2 && manager.TotalDownloadQueueSize == 0, 10000));
			Assert.Equal(new[] { "first True", "second True" }, results);
		}

		[Fact]
		public void ReleaseNotesAndBinariesAreExtractedFromADownloadedSet()
		{
			IFirmwareSet set = Served("1.3.0").First();
			// Before the download, ReleaseNotes throws instead of returning a path.
			Assert.Throws<IFirmwareSetDownloadRequiredExcepiton>(() => set.ReleaseNotes);
			Download(set);

			string notes = set.ReleaseNotes;
			// Before extraction, the notes are taken from the temp folder.
			Assert.StartsWith(set.Source.GetTempFolder(set), notes);
			Assert.Contains("iX Camera firmware 1.3.0", File.ReadAllText(notes));

			Assert.True(set.NeedsExtraction);
			Assert.True(set.Extract());
			Assert.False(set.NeedsExtraction);
			string binaries = set.Source.GetBinaryFolder(set);
			// After extraction, ReleaseNotes points into the binary folder.
			Assert.StartsWith(binaries, set.ReleaseNotes);
			// GetFirmwareBinary is only on the concrete FWRFirmwareSet. Here it asks for the FPGA
			// binary for a rev B body.
			string fpga = ((FWRFirmwareSet)set).GetFirmwareBinary("FPGA", Camera("IX000123"));
			Assert.Equal(Path.Combine(binaries, "iX_FPGA_01.05.0000.bin"), fpga);
			Assert.Contains("VERSION=01.05.0000", File.ReadAllText(fpga));
		}

		[Fact]
		public void DroppedFwrAndFwpFilesJoinTheLocalSourceOnce_AndOtherFilesAreRefused()
		{
			string drop = Path.Combine(m_server.Folder, "drop");
			Directory.CreateDirectory(drop);
			string fwr = Path.Combine(drop, "iX.fwr");
			string fwp = Path.Combine(drop, "645DF.fwp");
			string bin = Path.Combine(drop, "Main.bin");
			File.Copy(Path.Combine(m_server.Site, "ix", "iX_Camera_1.3.0.fwr"), fwr);
			File.Copy(Path.Combine(m_server.Site, "645df", "645DF_2.4.0.fwr"), fwp);
			File.WriteAllText(bin, "VERSION=1.3.0");
			IFirmwareLibrary library = Program.FirmwareLibrary;
			List<string> events = new List<string>();
			IFirmwareLibraryChangedHandler onAdded = set => events.Add("added " + set.Name);
			EventHandler onFinished = (sender, e) => events.Add("finished");
			library.ItemAdded += onAdded;
			library.ModificationsFinished += onFinished;
			try
			{
				Assert.True(library.IsFileSupported(fwr));
				Assert.True(library.IsFileSupported(fwp));
				Assert.False(library.IsFileSupported(bin));
				library.StartBatchOperation();
				Assert.True(library.IsBatchOperationInProgress);
				// The .fwr is offered twice and the .bin once. The second .fwr still raises
				// ItemAdded but adds no second set, and the .bin raises nothing.
				foreach (string file in new[] { fwr, fwp, fwr, bin })
				{
					library.AddFirmwareFile(file);
				}
				library.FinishBatchOperation();
			}
			finally
			{
				library.ItemAdded -= onAdded;
				library.ModificationsFinished -= onFinished;
			}

			// ModificationsFinished is raised once, by FinishBatchOperation.
			Assert.Equal(new[] { "added iX.fwr", "added 645DF.fwp", "added iX.fwr", "finished" }, events);
			IFirmwareSet[] local = library.FirmwareFiles.Where(s => s.Source.Name == "User_added_File").ToArray();
			// Only one iX.fwr is kept in the local source.
			Assert.Equal(new[] { "iX.fwr", "645DF.fwp" }, local.Select(s => s.Name));
			// A dropped file needs no download, and its version is read from the file itself.
			Assert.False(local[0].NeedsDownload);
			Assert.Equal("1.3.0", local[0].PackageVersion);
			// The .fwp file matches the lens, just as the same file served as .fwr does.
			Assert.Contains(local[1], library.GetCompatibleFirmware(Camera("LS000042")));
		}
	}
}
