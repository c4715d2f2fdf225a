using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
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

		/// <summary>
		/// A file of the stand-ins under stubs/. The build artifacts may lie outside the tree, so it
		/// is found from this source file.
		/// </summary>
		public static string StubFile(string relativePath, [CallerFilePath] string source = null)
		{
			return Path.Combine(Path.GetDirectoryName(source), "..", "..", "stubs", relativePath);
		}

		public static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// Starts python3 with the arguments in the folder and returns it once a server answers on
		/// the loopback port.
		/// </summary>
		public static Process StartServer(string arguments, int port, string workingDirectory)
		{
			Process server = Process.Start(new ProcessStartInfo("python3", arguments)
				{ WorkingDirectory = workingDirectory, UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
			SpinWait.SpinUntil(() =>
			{
				try { using (new TcpClient("127.0.0.1", port)) { return true; } }
				catch (SocketException) { return false; }
			}, 10000);
			return server;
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
