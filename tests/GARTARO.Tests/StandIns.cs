using System;
using System.IO;
using GARTARO.FirmwareUpdater;

namespace GARTARO.Tests
{
	/// <summary>
	/// The stand-ins' files for one test: a temporary folder with the CamLoad description that
	/// CAMLOAD_DEVICES points at and the DBLoad state file that DBLOAD_STATE points at (no back until
	/// one is written there). Start runs the start code of Main; Dispose shuts the program down,
	/// restores both variables and removes the folder.
	/// </summary>
	internal sealed class StandIns : IDisposable
	{
		private readonly string m_oldDevices = Environment.GetEnvironmentVariable("CAMLOAD_DEVICES");
		private readonly string m_oldState = Environment.GetEnvironmentVariable("DBLOAD_STATE");
		private bool m_started;

		public readonly string Folder = Path.Combine(Path.GetTempPath(), "standins-" + Guid.NewGuid().ToString("N"));
		public readonly string Devices;
		public readonly string State;

		public StandIns(string devices)
		{
			Directory.CreateDirectory(Folder);
			Devices = Write("devices.xml", devices);
			State = Path.Combine(Folder, "dbload-state.xml");
			Environment.SetEnvironmentVariable("CAMLOAD_DEVICES", Devices);
			Environment.SetEnvironmentVariable("DBLOAD_STATE", State);
		}

		public string Write(string name, string text)
		{
			string path = Path.Combine(Folder, name);
			File.WriteAllText(path, text);
			return path;
		}

		/// <summary>
		/// Program.Initialize on the given application folder, as Main calls it.
		/// </summary>
		public void Start(string applicationFolder)
		{
			// A firmware library of an earlier start deletes the shared temp folder when it is
			// finalized, so earlier ones are finalized before this start works there.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			Program.Initialize(applicationFolder);
			m_started = true;
		}

		public void Dispose()
		{
			if (m_started)
			{
				Program.Shutdown();
			}
			Environment.SetEnvironmentVariable("CAMLOAD_DEVICES", m_oldDevices);
			Environment.SetEnvironmentVariable("DBLOAD_STATE", m_oldState);
			// The firmware library may still be writing its cache here.
			try
			{
				Directory.Delete(Folder, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
