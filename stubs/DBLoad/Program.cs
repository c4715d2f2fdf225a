// Stand-in for the vendor's DBLoad.exe, the old digital-back loader that DBLoadWrapper runs. It
// talks to no hardware: the connected digital back is a state file, and uploads, calibration
// backups and calibration uploads read and change that file.
//
// Command lines, as DBLoadWrapper builds them (every run starts with -child):
//   -child                          the back's information
//   -child -calib <file> -fileinfo  the back's information and the calibration file's serial and date
//   -child -calib -backup <file>    writes the back's calibration into <file>
//   -child -calib <file>            uploads a calibration file made for this back
//   -child -<COMPONENT> <file>      uploads a component binary (a line VERSION=<version>)
//   -child -FIRMWARE <file>         uploads a package (a line PACKAGE=<version> and <component>=<version>
//                                   lines; in a zip such as a .fwr, the entry holding PACKAGE=)
// Output: the '#...:' lines DBLoadResult.InterpretOutput reads; exit code 0 on success, 1 on failure.
//
// State file: environment variable DBLOAD_STATE, else DBLoadState.xml in the current directory.
// No file, or no <Back>, means no back is connected.
//   <DBLoadState>
//     <Back Manufacturer="..." Model="P45+" ModelId="1A" Serial="DB012345" Mount="H" CalibDate="1262304000"
//           Package="3.1" RebootRequest="MAIN">
//       <Component Name="MAIN" Version="5.2.1" />
//     </Back>
//   </DBLoadState>
// ModelId is hexadecimal, Serial word characters only, CalibDate Unix seconds. Package (optional)
// marks a back that takes whole packages. RebootRequest (optional) lists components whose next
// upload asks for a physical restart (#REQUEST: REBOOT) and installs nothing; the name is then
// removed, as the restart has happened.
// Calibration files (.calib) are text with the lines SERIAL=<serial> and DATE=<Unix seconds>;
// a backup is written in the same form.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace DBLoad
{
    static class Program
    {
        static string s_statePath;
        static XDocument s_state;

        static int Main(string[] args)
        {
            Console.WriteLine("DBLoad Version 1.0 (stand-in)");
            s_statePath = Environment.GetEnvironmentVariable("DBLOAD_STATE");
            if (string.IsNullOrEmpty(s_statePath))
                s_statePath = Path.Combine(Environment.CurrentDirectory, "DBLoadState.xml");
            s_state = LoadState();
            XElement back = s_state == null ? null : s_state.Root.Element("Back");
            if (back == null)
            {
                Console.WriteLine("#INFO: No device found.");
                return 1;
            }

            Console.WriteLine("#MANUFACTURER: " + (string)back.Attribute("Manufacturer"));
            Console.WriteLine("#MODEL: " + (string)back.Attribute("Model"));
            Console.WriteLine("#MODEL_ID: " + (string)back.Attribute("ModelId"));
            Console.WriteLine("#MOUNT: " + (string)back.Attribute("Mount"));
            Console.WriteLine("#SERIAL: " + (string)back.Attribute("Serial"));
            Console.WriteLine("#CALIB_DATE: " + (string)back.Attribute("CalibDate"));
            if (back.Attribute("Package") != null)
                Console.WriteLine("#FIRMWARE: " + (string)back.Attribute("Package"));
            foreach (XElement component in back.Elements("Component"))
                Console.WriteLine("#" + (string)component.Attribute("Name") + ": " + (string)component.Attribute("Version"));

            List<string> options = args.Where(a => a != "-child").ToList();
            try
            {
                if (options.Count == 0)
                    return 0;
                if (options[0] == "-calib")
                    return Calibration(back, options);
                if (options.Count == 2 && options[0].StartsWith("-"))
                    return Upload(back, options[0].Substring(1).ToUpperInvariant(), options[1]);
                return Fail("Unknown command");
            }
            catch (Exception x) when (x is IOException || x is UnauthorizedAccessException || x is InvalidDataException)
            {
                return Fail("Cannot access file");
            }
        }

        /// <summary>
        /// A state file being written or removed by someone else is read again a moment later.
        /// </summary>
        static XDocument LoadState()
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return File.Exists(s_statePath) ? XDocument.Load(s_statePath) : null;
                }
                catch (FileNotFoundException)
                {
                    return null;
                }
                catch (Exception x) when ((x is IOException || x is System.Xml.XmlException) && attempt < 10)
                {
                    Thread.Sleep(50);
                }
            }
        }

        static int Calibration(XElement back, List<string> options)
        {
            if (options.Count == 3 && options[1] == "-backup")
            {
                string folder = Path.GetDirectoryName(Path.GetFullPath(options[2]));
                if (!Directory.Exists(folder))
                    return Fail("Cannot write backup file");
                Progress();
                File.WriteAllText(options[2], "SERIAL=" + (string)back.Attribute("Serial") + "\r\nDATE=" + (string)back.Attribute("CalibDate") + "\r\n");
                Console.WriteLine("#INFO: Calibration backed up");
                return 0;
            }

            if (options.Count < 2 || !File.Exists(options[1]))
                return Fail("Calibration file not found");
            Dictionary<string, string> calib = ReadValues(File.ReadAllLines(options[1]));
            if (!calib.ContainsKey("SERIAL") || !calib.ContainsKey("DATE"))
                return Fail("Not a calibration file");
            if (options.Count == 3 && options[2] == "-fileinfo")
            {
                Console.WriteLine("#CALIB_FILE: " + calib["SERIAL"] + ", " + calib["DATE"]);
                return 0;
            }
            if (options.Count != 2)
                return Fail("Unknown command");
            if (!string.Equals(calib["SERIAL"], (string)back.Attribute("Serial"), StringComparison.OrdinalIgnoreCase))
                return Fail("Calibration file belongs to another back");

            Progress();
            back.SetAttributeValue("CalibDate", calib["DATE"]);
            s_state.Save(s_statePath);
            Console.WriteLine("#INFO: Calibration uploaded");
            return 0;
        }

        static int Upload(XElement back, string name, string file)
        {
            if (!File.Exists(file))
                return Fail("Binary not found");

            if (name == "FIRMWARE")
            {
                if (back.Attribute("Package") == null)
                    return Fail("Back does not take firmware packages");
                Dictionary<string, string> package = ReadPackage(file);
                if (!package.ContainsKey("PACKAGE"))
                    return Fail("No package version in binary");
                Progress();
                foreach (KeyValuePair<string, string> entry in package)
                {
                    if (entry.Key == "PACKAGE")
                        back.SetAttributeValue("Package", entry.Value);
                    else
                        InstallComponent(back, entry.Key, entry.Value);
                }
                s_state.Save(s_statePath);
                Console.WriteLine("#INFO: Package uploaded");
                return 0;
            }

            XElement component = FindComponent(back, name);
            if (component == null)
                return Fail("Unknown component");
            Dictionary<string, string> binary = ReadValues(File.ReadAllLines(file));
            if (!binary.ContainsKey("VERSION"))
                return Fail("No version in binary");

            List<string> reboot = ((string)back.Attribute("RebootRequest") ?? "").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (reboot.RemoveAll(r => string.Equals(r, name, StringComparison.OrdinalIgnoreCase)) > 0)
            {
                back.SetAttributeValue("RebootRequest", reboot.Count == 0 ? null : string.Join(" ", reboot));
                s_state.Save(s_statePath);
                Console.WriteLine("#INFO: Restart the back to continue");
                Console.WriteLine("#REQUEST: REBOOT");
                return 0;
            }

            Progress();
            component.SetAttributeValue("Version", binary["VERSION"]);
            s_state.Save(s_statePath);
            Console.WriteLine("#INFO: Upload complete");
            return 0;
        }

        static XElement FindComponent(XElement back, string name)
        {
            return back.Elements("Component").FirstOrDefault(c => string.Equals((string)c.Attribute("Name"), name, StringComparison.OrdinalIgnoreCase));
        }

        static void InstallComponent(XElement back, string name, string version)
        {
            XElement component = FindComponent(back, name);
            if (component == null)
                back.Add(component = new XElement("Component", new XAttribute("Name", name.ToUpperInvariant())));
            component.SetAttributeValue("Version", version);
        }

        /// <summary>
        /// A package is a text file, or a zip (such as a .fwr) with an entry holding PACKAGE=.
        /// </summary>
        static Dictionary<string, string> ReadPackage(string file)
        {
            Dictionary<string, string> values = ReadValues(File.ReadAllLines(file));
            if (values.ContainsKey("PACKAGE"))
                return values;
            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(file))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        using (StreamReader reader = new StreamReader(entry.Open()))
                            values = ReadValues(reader.ReadToEnd().Split('\n'));
                        if (values.ContainsKey("PACKAGE"))
                            return values;
                    }
                }
            }
            catch (InvalidDataException)
            {
            }
            return new Dictionary<string, string>();
        }

        static Dictionary<string, string> ReadValues(IEnumerable<string> lines)
        {
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in lines)
            {
                int equals = line.IndexOf('=');
                if (equals > 0)
                    values[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
            return values;
        }

        static void Progress()
        {
            for (int percent = 0; percent <= 100; percent += 25)
            {
                Console.WriteLine("#PROGRESS: " + percent);
                Thread.Sleep(20);
            }
        }

        static int Fail(string message)
        {
            Console.WriteLine("#Error: " + message);
            return 1;
        }
    }
}
