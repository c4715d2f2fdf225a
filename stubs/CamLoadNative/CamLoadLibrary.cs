// Stand-in for the native CamLoad library and the cameras it talks to: the cameras are simulated
// from a description file, and the library does their work (flashing, package uploads, serial
// numbers, the shutter service) on the file it is given.
//
// Description file: the path in the environment variable CAMLOAD_DEVICES, else CamLoadDevices.xml
// in the current folder; no file means no camera. The library polls it four times a second: a new
// <Device> is plugged in (DEVICE_CONNECTED), a removed one unplugged (DEVICE_DISCONNECTED), a changed
// one raises DEVICE_MODEL_DATA_CHANGED for each of its models. The library writes its own changes
// (installed versions, serial numbers, shutter parameters) back to the file.
//   <CamLoadDevices>
//     <Device id="1" name="iX Camera" manufacturer="..." type="CAMLOAD_DEVICE_TYPE_INDUSTRIAL_CAMERA">
//       <Model name="iX Camera" type="CAMLOAD_MODEL_TYPE_CAMBODY_iX" modelId="150" serial="IX000123"
//              serialRule="IX[0-9]{6}" hardwareRevision="B" programming="true" packageSupport="true"
//              packageVersion="1.2.0" disconnectsAfterPackage="true" serialUpgradeRequired="false">
//         <Component name="Main" version="1.2.0" />
//         <Service name="Update Shutter Parameters..." type="iX_DEVICE_SERVICE_FP_SHUTTER" />
//         <ShutterParams>(the last parameter file uploaded by the shutter service)</ShutterParams>
//       </Model>
//     </Device>
//   </CamLoadDevices>
// Types are EnumCamLoadDeviceType names. A missing attribute reads as empty or false. Model and
// component indexes are positions. serialRule is a regular expression that a whole serial number
// must match (without one, any non-empty serial number is valid).
// Firmware binaries are text: a component binary carries VERSION=<version>; a package binary
// carries PACKAGE=<version> and one <component>=<version> line per component it installs; given a
// .fwr package (a zip), the library reads the package binary in it.
// Shutter parameter files are text lines KEY=VALUE and must hold SERIAL=<serial number>. Actions:
// GET_FILE_SERIAL (1), parameters [file, output]: the output gets the file's serial number;
// UPLOAD_PARAMS (0), parameters [file]: the file's serial must be the model's; stores the file.
// Events reach the callback on the library's own thread: (EnumCamLoadEventType value, device id,
// model index, message, progress in percent).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace CamLoadNative
{
	public sealed unsafe class CamLoadLibrary : IDisposable
	{
		public delegate void EventCallback(int type, uint deviceId, uint modelIndex, string message, uint progress);

		private const int Connected = 1, Disconnected = 2, Progress = 3, Success = 4, Failure = 5, Stopped = 6,
			Status = 7, Started = 9, ReconnectNeeded = 10, ModelDataChanged = 11;
		private const int ShutterService = 0, UploadParams = 0, GetFileSerial = 1;
		private static readonly List<CamLoadLibrary> s_open = new List<CamLoadLibrary>();

		private readonly object m_lock = new object();
		private readonly string m_path;
		private readonly EventCallback m_callback;
		private readonly BlockingCollection<Action> m_jobs = new BlockingCollection<Action>();
		private readonly HashSet<uint> m_busyDevices = new HashSet<uint>();
		private readonly Thread m_thread;
		private XDocument m_doc = new XDocument(new XElement("CamLoadDevices"));
		private string m_text = string.Empty;
		private volatile bool m_closed;

		public string LogFile { get; set; }
		public bool DebugLog { get; set; }

		public CamLoadLibrary(EventCallback callback)
		{
			string path = Environment.GetEnvironmentVariable("CAMLOAD_DEVICES");
			m_path = Path.GetFullPath(string.IsNullOrEmpty(path) ? "CamLoadDevices.xml" : path);
			m_callback = callback;
			Reload(false);
			lock (s_open)
			{
				s_open.Add(this);
			}
			m_thread = new Thread(Run) { IsBackground = true, Name = "CamLoad library" };
			m_thread.Start();
		}

		public static void CloseAll()
		{
			List<CamLoadLibrary> open;
			lock (s_open)
			{
				open = new List<CamLoadLibrary>(s_open);
			}
			open.ForEach(library => library.Dispose());
		}

		public void Dispose()
		{
			if (m_closed)
			{
				return;
			}
			m_closed = true;
			m_jobs.CompleteAdding();
			if (Thread.CurrentThread != m_thread)
			{
				m_thread.Join();
			}
			lock (s_open)
			{
				s_open.Remove(this);
			}
		}

		#region Devices, models and components

		public uint[] DeviceIds()
		{
			lock (m_lock)
			{
				return m_doc.Root.Elements("Device").Select(d => (uint)d.Attribute("id")).ToArray();
			}
		}

		public string DeviceInfo(uint deviceId, string attribute)
		{
			lock (m_lock)
			{
				return (string)Device(deviceId).Attribute(attribute) ?? string.Empty;
			}
		}

		public int ModelCount(uint deviceId)
		{
			lock (m_lock)
			{
				return Device(deviceId).Elements("Model").Count();
			}
		}

		public uint ModelIndex(uint deviceId, string modelName)
		{
			lock (m_lock)
			{
				return IndexOf(Device(deviceId).Elements("Model"), modelName, "model");
			}
		}

		public string ModelInfo(uint deviceId, uint modelIndex, string attribute)
		{
			lock (m_lock)
			{
				return (string)Model(deviceId, modelIndex).Attribute(attribute) ?? string.Empty;
			}
		}

		public uint ComponentIndex(uint deviceId, uint modelIndex, string componentName)
		{
			lock (m_lock)
			{
				return IndexOf(Model(deviceId, modelIndex).Elements("Component"), componentName, "component");
			}
		}

		public string[] ComponentNames(uint deviceId, uint modelIndex)
		{
			return Components(deviceId, modelIndex, "name");
		}

		public string[] ComponentVersions(uint deviceId, uint modelIndex)
		{
			return Components(deviceId, modelIndex, "version");
		}

		/// <summary>Name and type name of each service of the model.</summary>
		public KeyValuePair<string, string>[] Services(uint deviceId, uint modelIndex)
		{
			lock (m_lock)
			{
				return Model(deviceId, modelIndex).Elements("Service")
					.Select(s => new KeyValuePair<string, string>((string)s.Attribute("name"), (string)s.Attribute("type"))).ToArray();
			}
		}

		/// <summary>Rereads the description at once, raising the events for what changed.</summary>
		public void Refresh()
		{
			if (Thread.CurrentThread == m_thread)
			{
				Reload(true);
				return;
			}
			using (ManualResetEventSlim done = new ManualResetEventSlim())
			{
				m_jobs.Add(() => { Reload(true); done.Set(); });
				done.Wait();
			}
		}

		#endregion

		#region Versions and serial numbers

		/// <summary>Compares the component's version with the offered one: positive when the offered one is newer.</summary>
		public int CompareComponentVersion(uint deviceId, uint modelIndex, uint componentIndex, string version)
		{
			return CompareVersions(ComponentVersion(deviceId, modelIndex, componentIndex), version);
		}

		public string FormatComponentVersion(uint deviceId, uint modelIndex, uint componentIndex, string version)
		{
			ComponentVersion(deviceId, modelIndex, componentIndex);
			return UserFriendly(version);
		}

		/// <summary>Dotted numbers compared field by field (a missing or non-numeric field counts 0).</summary>
		public static int CompareVersions(string installed, string offered)
		{
			long[] a = Fields(installed), b = Fields(offered);
			for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
			{
				long x = i < a.Length ? a[i] : 0, y = i < b.Length ? b[i] : 0;
				if (x != y)
				{
					return x < y ? 1 : -1;
				}
			}
			return 0;
		}

		/// <summary>The version without leading zeros in its fields: 01.04.0007 gives 1.4.7.</summary>
		public static string UserFriendly(string version)
		{
			long number;
			return string.Join(".", (version ?? string.Empty).Split('.')
				.Select(f => long.TryParse(f, out number) ? number.ToString() : f));
		}

		public bool IsSerialValid(uint deviceId, uint modelIndex, string serial)
		{
			lock (m_lock)
			{
				string rule = (string)Model(deviceId, modelIndex).Attribute("serialRule");
				return string.IsNullOrEmpty(rule) ? !string.IsNullOrEmpty(serial)
					: Regex.IsMatch(serial ?? string.Empty, "^(?:" + rule + ")$");
			}
		}

		public void UpgradeSerial(uint deviceId, uint modelIndex, string serial)
		{
			lock (m_lock)
			{
				if (!IsSerialValid(deviceId, modelIndex, serial))
				{
					throw new NativeCamLoadException("Serial number '" + serial + "' is not valid for this model");
				}
				XElement model = Model(deviceId, modelIndex);
				model.SetAttributeValue("serial", serial);
				model.SetAttributeValue("serialUpgradeRequired", "false");
				Save();
			}
			m_jobs.Add(() => Fire(ModelDataChanged, deviceId, modelIndex, null));
		}

		#endregion

		#region Firmware updates

		/// <summary>Starts flashing a component with the version the binary carries.</summary>
		public void UpdateComponent(string file, uint deviceId, uint modelIndex, uint componentIndex)
		{
			string component = ComponentNames(deviceId, modelIndex).ElementAtOrDefault((int)componentIndex);
			if (component == null)
			{
				throw new NativeCamLoadException("Unknown component index " + componentIndex);
			}
			Start(file, deviceId, modelIndex, component);
		}

		/// <summary>Starts uploading a package binary to the whole model.</summary>
		public void UploadPackage(string file, uint deviceId, uint modelIndex)
		{
			lock (m_lock)
			{
				if (!Flag(Model(deviceId, modelIndex), "packageSupport"))
				{
					throw new NativeCamLoadException("The model does not support package upload");
				}
			}
			Start(file, deviceId, modelIndex, null);
		}

		private void Start(string file, uint deviceId, uint modelIndex, string component)
		{
			lock (m_lock)
			{
				Model(deviceId, modelIndex);
				if (!m_busyDevices.Add(deviceId))
				{
					throw new NativeCamLoadException("Device " + deviceId + " is busy");
				}
			}
			m_jobs.Add(() => RunUpdate(file, deviceId, modelIndex, component));
		}

		/// <summary>Events in order: started, progress, status, success or failure, [model data changed, reconnect,] stopped.</summary>
		private void RunUpdate(string file, uint deviceId, uint modelIndex, string component)
		{
			string target = component ?? "Firmware package";
			string message;
			bool ok = false, reconnect = false;
			Fire(Started, deviceId, modelIndex, "Updating " + target);
			try
			{
				Dictionary<string, string> values = ReadValues(file);
				string version;
				if (!values.TryGetValue(component == null ? "PACKAGE" : "VERSION", out version))
				{
					throw new NativeCamLoadException(Path.GetFileName(file) + " carries no " + (component == null ? "package" : "firmware") + " version");
				}
				for (uint progress = 0; progress <= 100; progress += 25)
				{
					Fire(Progress, deviceId, modelIndex, null, progress);
					Thread.Sleep(20);
				}
				Fire(Status, deviceId, modelIndex, "Installing " + target + " " + version);
				lock (m_lock)
				{
					XElement model = Model(deviceId, modelIndex);
					IEnumerable<KeyValuePair<string, string>> versions = component == null
						? values.Where(v => v.Key != "PACKAGE") : new[] { new KeyValuePair<string, string>(component, version) };
					// Every component is looked up before any version changes, so an unknown one changes nothing.
					List<KeyValuePair<XElement, string>> installs = versions
						.Select(v => new KeyValuePair<XElement, string>(Component(model, v.Key), v.Value)).ToList();
					foreach (KeyValuePair<XElement, string> install in installs)
					{
						install.Key.SetAttributeValue("version", install.Value);
					}
					if (component == null)
					{
						model.SetAttributeValue("packageVersion", version);
						reconnect = Flag(model, "disconnectsAfterPackage");
					}
					Save();
				}
				message = target + " updated to " + version;
				ok = true;
			}
			catch (Exception ex)
			{
				message = target + " update failed: " + ex.Message;
			}
			Fire(ok ? Success : Failure, deviceId, modelIndex, message);
			if (ok && component == null)
			{
				// The package version is model data, so the model reports it changed.
				Fire(ModelDataChanged, deviceId, modelIndex, null);
			}
			if (reconnect)
			{
				Fire(ReconnectNeeded, deviceId, modelIndex, "Reconnect the device");
			}
			lock (m_lock)
			{
				m_busyDevices.Remove(deviceId);
			}
			Fire(Stopped, deviceId, modelIndex, message);
		}

		#endregion

		/// <summary>Runs a service action; on failure the error is left in the call parameters.</summary>
		public bool PerformServiceAction(ServiceCall.TypeSafeParams* callParams, std.ActionParams* actionParams)
		{
			std.TypedParams* call = &callParams->Params;
			try
			{
				if (call->ServiceType != ShutterService)
				{
					throw new NativeCamLoadException("Unknown service type " + call->ServiceType);
				}
				string file = NativeModule.GetActionParam(actionParams, 0);
				string serial;
				if (!ReadValues(file).TryGetValue("SERIAL", out serial))
				{
					throw new NativeCamLoadException(Path.GetFileName(file) + " holds no serial number");
				}
				lock (m_lock)
				{
					XElement model = Device(call->DeviceId).Elements("Model")
						.FirstOrDefault(m => m.Elements("Service").Any(s => (string)s.Attribute("type") == "iX_DEVICE_SERVICE_FP_SHUTTER"));
					if (model == null)
					{
						throw new NativeCamLoadException("The device has no shutter service");
					}
					if (call->ActionId == GetFileSerial)
					{
						if (actionParams->Count < 2)
						{
							throw new NativeCamLoadException("The serial number needs an output parameter");
						}
						NativeModule.SetWideString(actionParams->Items[1], serial);
					}
					else if (call->ActionId == UploadParams)
					{
						if (!string.Equals(serial, (string)model.Attribute("serial"), StringComparison.OrdinalIgnoreCase))
						{
							throw new NativeCamLoadException("The parameters are for serial number " + serial + ", not " + (string)model.Attribute("serial"));
						}
						model.SetElementValue("ShutterParams", File.ReadAllText(file));
						Save();
					}
					else
					{
						throw new NativeCamLoadException("Unknown service action " + call->ActionId);
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				Log("Service action failed: " + ex.Message, false);
				NativeModule.DeleteWideString(call->Error);
				call->Error = NativeModule.NewWideString(ex.Message);
				return false;
			}
		}

		#region Library thread, description file and log

		private void Run()
		{
			while (!m_closed)
			{
				Action job;
				if (m_jobs.TryTake(out job, 250))
				{
					job();
				}
				else if (!m_closed)
				{
					Reload(true);
				}
			}
		}

		/// <summary>Rereads the description; under the lock, so it never crosses the library's own writes.</summary>
		private void Reload(bool raiseEvents)
		{
			List<uint[]> events = new List<uint[]>();
			lock (m_lock)
			{
				XDocument doc;
				string text;
				try
				{
					text = File.Exists(m_path) ? File.ReadAllText(m_path) : string.Empty;
					if (text == m_text)
					{
						return;
					}
					doc = text.Length == 0 ? new XDocument(new XElement("CamLoadDevices")) : XDocument.Parse(text);
					doc.Root.Elements("Device").Select(d => (uint)d.Attribute("id")).ToList();
				}
				catch (Exception ex)
				{
					// A file being written, or one without device ids, is read again at the next poll.
					Log("Cannot read " + m_path + ": " + ex.Message, true);
					return;
				}
				Dictionary<uint, XElement> before = m_doc.Root.Elements("Device").ToDictionary(d => (uint)d.Attribute("id"));
				foreach (XElement device in doc.Root.Elements("Device"))
				{
					uint id = (uint)device.Attribute("id");
					XElement old;
					if (!before.TryGetValue(id, out old))
					{
						events.Add(new uint[] { Connected, id, 0 });
					}
					else if (!XNode.DeepEquals(old, device))
					{
						events.AddRange(device.Elements("Model").Select((m, i) => new uint[] { ModelDataChanged, id, (uint)i }));
					}
					before.Remove(id);
				}
				events.AddRange(before.Keys.Select(id => new uint[] { Disconnected, id, 0 }));
				m_doc = doc;
				m_text = text;
			}
			if (raiseEvents)
			{
				events.ForEach(e => Fire((int)e[0], e[1], e[2], null));
			}
		}

		/// <summary>Writes the cameras' state back to the description; called under m_lock.</summary>
		private void Save()
		{
			m_doc.Save(m_path);
			m_text = File.ReadAllText(m_path);
		}

		private void Fire(int type, uint deviceId, uint modelIndex, string message, uint progress = 0)
		{
			Log("Event " + type + " device " + deviceId + " model " + modelIndex + " " + (message ?? progress.ToString()), true);
			try
			{
				m_callback(type, deviceId, modelIndex, message, progress);
			}
			catch (Exception ex)
			{
				Log("Event handler failed: " + ex, false);
			}
		}

		private void Log(string message, bool debug)
		{
			string file = LogFile;
			if (string.IsNullOrEmpty(file) || (debug && !DebugLog))
			{
				return;
			}
			try
			{
				lock (s_open)
				{
					File.AppendAllText(file, DateTime.Now.ToString("s") + " " + message + Environment.NewLine);
				}
			}
			catch (IOException)
			{
			}
		}

		#endregion

		#region Helpers (called under m_lock)

		private XElement Device(uint deviceId)
		{
			XElement device = m_doc.Root.Elements("Device").FirstOrDefault(d => (uint)d.Attribute("id") == deviceId);
			if (device == null)
			{
				throw new NativeCamLoadException("Unknown device id " + deviceId);
			}
			return device;
		}

		private XElement Model(uint deviceId, uint modelIndex)
		{
			XElement model = Device(deviceId).Elements("Model").ElementAtOrDefault((int)modelIndex);
			if (model == null)
			{
				throw new NativeCamLoadException("Unknown model index " + modelIndex + " of device " + deviceId);
			}
			return model;
		}

		private static XElement Component(XElement model, string name)
		{
			return model.Elements("Component").ElementAt((int)IndexOf(model.Elements("Component"), name, "component"));
		}

		private string[] Components(uint deviceId, uint modelIndex, string attribute)
		{
			lock (m_lock)
			{
				return Model(deviceId, modelIndex).Elements("Component").Select(c => (string)c.Attribute(attribute) ?? string.Empty).ToArray();
			}
		}

		private string ComponentVersion(uint deviceId, uint modelIndex, uint componentIndex)
		{
			string version = ComponentVersions(deviceId, modelIndex).ElementAtOrDefault((int)componentIndex);
			if (version == null)
			{
				throw new NativeCamLoadException("Unknown component index " + componentIndex);
			}
			return version;
		}

		private static uint IndexOf(IEnumerable<XElement> elements, string name, string what)
		{
			int index = elements.Select(e => (string)e.Attribute("name")).ToList().IndexOf(name);
			if (index < 0)
			{
				throw new NativeCamLoadException("Unknown " + what + " '" + name + "'");
			}
			return (uint)index;
		}

		private static bool Flag(XElement element, string attribute)
		{
			return string.Equals((string)element.Attribute(attribute), "true", StringComparison.OrdinalIgnoreCase);
		}

		private static long[] Fields(string version)
		{
			long number;
			return (version ?? string.Empty).Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(f => long.TryParse(f, out number) ? number : 0).ToArray();
		}

		/// <summary>The KEY=VALUE lines of a firmware binary or parameter file.</summary>
		private static Dictionary<string, string> ReadValues(string file)
		{
			Dictionary<string, string> values = new Dictionary<string, string>();
			foreach (string line in Lines(file).Where(l => l.Contains("=")))
			{
				values[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
			}
			return values;
		}

		/// <summary>The lines of a text file; of a .fwr package (a zip), those of the package binary in it.</summary>
		private static string[] Lines(string file)
		{
			using (FileStream stream = File.OpenRead(file))
			{
				if (stream.ReadByte() != 'P' || stream.ReadByte() != 'K')
				{
					return File.ReadAllLines(file);
				}
				stream.Position = 0;
				using (ZipArchive zip = new ZipArchive(stream))
				{
					return zip.Entries.Select(e => new StreamReader(e.Open()).ReadToEnd().Split('\n').Select(l => l.TrimEnd('\r')).ToArray())
						.FirstOrDefault(lines => lines.Any(l => l.StartsWith("PACKAGE="))) ?? new string[0];
				}
			}
		}

		#endregion
	}
}
