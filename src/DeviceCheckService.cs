/*
 * Gathers hardware, OS and network facts for the page and keeps the latest system and connection
 * snapshots in fields. SaveResult appends one CSV line per row to results.csv in the parent of the
 * working directory, combining the page's row with those snapshots. GetSystemInfo and
 * GetConnectionInfo must therefore have run before SaveResult. LastResult reads the file back and
 * parses school and room from its final line.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management; // /!\ requires Nuget package reference to System.Management
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace SelmeNex.DeviceCheck
{
    public class DeviceCheckService
    {
        private SystemInfo _currentSystemInfo = null;
        private ConnectionInfo _currentConnection = null;
        const string CheckResultsFile = @"..\results.csv";

        /// <summary>
        /// Returns the getter's value for the first object the WMI query yields. It returns
        /// default(T) when there are none, and error(x), or default(T) without a handler, when the
        /// query throws.
        /// </summary>
        private T QueryWmi<T>(string query, Func<ManagementObject, T> getter, Func<Exception, T> error = null)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("root\\CIMV2",
                    query))
                    foreach (var o in searcher.Get())
                        return getter((ManagementObject) o);
            }
            catch (Exception x)
            {
                return error == null ? default(T) : error(x);
            }

            return default(T);
        }


        public SystemInfo GetSystemInfo()
        {
            var res = new SystemInfo();
            var rect = Screen.PrimaryScreen.Bounds;
            res.display = new Display
            {
                resolutionX = rect.Width,
                resolutionY = rect.Height
            };
            var os = Environment.OSVersion;
            // Both the Windows NT and the Windows 9x platform ids report "win32". Any other
            // platform reports its enum name.
            res.software = new Software
            {
                name = os.VersionString,
                build = os.Version.ToString(),
                platform = os.Platform == PlatformID.Win32NT || os.Platform == PlatformID.Win32Windows ? "win32" : os.Platform.ToString(),
                servicePack = os.ServicePack
            };
            res.processor = QueryWmi("SELECT * FROM Win32_Processor",
                mo => new Processor
                {
                    brand = $"{mo["Name"]}",
                    manufacturer = $"{mo["Manufacturer"]}",
                    speed = $"{mo["MaxClockSpeed"]}",
                });

            // long? lets a failed or empty WMI query become null. In that case the total falls
            // back to this process's private memory size.
            res.memory = new Memory
            {
                total = QueryWmi<long?>("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem",
                        mo => Convert.ToInt64(mo["TotalPhysicalMemory"])) ??
                    Process.GetCurrentProcess().PrivateMemorySize64
            };

            // Picks the drive whose root name matches, ignoring case, the drive of the local
            // application data folder. If none matches, total and available are both zero.
            var windowsDrive = DriveInfo.GetDrives().Where(drive => drive.Name.Equals(new DriveInfo(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)).Name, StringComparison.OrdinalIgnoreCase)).Select(drive => new
            {
                total = drive.TotalSize,
                available = drive.AvailableFreeSpace,
            }).FirstOrDefault() ?? new
            {
                total = 0L,
                available = 0L
            };
            res.storage = new Storage
            {
                total = windowsDrive.total,
                available = windowsDrive.available,
            };
            // Stored so AppendToResultFile can read it when rows are saved.
            return _currentSystemInfo = res;
        }

        /// <summary>
        /// Sends a request with a 5-second timeout. A response with status up to 400 counts as
        /// reachable. A non-HTTP response, a timeout, a DNS failure or any other exception returns
        /// false.
        /// </summary>
        public bool IsUrlExists(string url)
        {
            try
            {
                var req = WebRequest.Create(url);
                req.Timeout = 5000;
                using (var resp = req.GetResponse() as HttpWebResponse)
                {
                    if (resp == null) return false;

                    return resp.StatusCode <= HttpStatusCode.BadRequest; // 400
                }

            }
            catch (Exception) // DNS missing etc
            {
                return false;
            }
        }

        /// <summary>
        /// Appends every row in array order. A null array throws.
        /// </summary>
        public void SaveResult(SaveResult[] results)
        {
            foreach (var saveResult in results)
                AppendToResultFile(CheckResultsFile, saveResult);
        }

        public void Exit()
        {
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Opens the file in append mode, sharing read and write. The columns are school, room,
        /// device, display, OS name, processor, memory, storage, web result, connection summary and
        /// isReady. A null school, room or device leaves its column empty.
        /// </summary>
        private void AppendToResultFile(string file, SaveResult result)
        {
            using (var sw = new StreamWriter(File.Open(file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)))
            {
                sw.WriteLineAsync($"{result.school?.ToCsv()}," +
                                  $"{result.room?.ToCsv()}," +
                                  $"{result.device?.ToCsv()}," +
                                  // INFO
                                  $"{ToResultFile(_currentSystemInfo.display)}," +
                                  $"{ToResultFile(_currentSystemInfo.software).ToCsv()}," +
                                  $"{ToResultFile(_currentSystemInfo.processor).ToCsv()}," +
                                  $"{ToResultFile(_currentSystemInfo.memory).ToCsv()}," +
                                  $"{ToResultFile(_currentSystemInfo.storage).ToCsv()}," +
                                  // CONNECTION
                                  $"{ToResultFile(_currentConnection.web)}," +
                                  $"{ToResultFile(_currentConnection.connections)}," +

                                  $"{result.isReady}");
            }
        }

        /// <summary>
        /// For 3 passed and 1 failed this gives "3 / 4 connected".
        /// </summary>
        private string ToResultFile(Connections connections)
        {
            return $"{connections.passed} / {connections.failed + connections.passed} connected";
        }
        private string ToResultFile(bool web)
        {
            return web ? "Success" : "Failed";
        }

        private string ToResultFile(Storage storage)
        {
            return storage.total.ByteSizeToHumanString();
        }

        private string ToResultFile(Memory memory)
        {
            return memory.total.ByteSizeToHumanString();
        }

        /// <summary>
        /// Manufacturer, model name and the WMI MaxClockSpeed value, which is in megahertz.
        /// </summary>
        private string ToResultFile(Processor processor)
        {
            return $"{processor.manufacturer} {processor.brand} {processor.speed}MHZ";
        }

        private string ToResultFile(Software software)
        {
            return software.name;
        }

        private string ToResultFile(Display display)
        {
            return $"{display.resolutionX} x {display.resolutionY}px";
        }

        /// <summary>
        /// Probes the configured web URL first, then each connection URL in turn, so every
        /// unreachable URL can add up to its request timeout. The counts are cached for the CSV.
        /// </summary>
        public ConnectionInfo GetConnectionInfo()
        {
            var config = Config.Read();
            int pass = 0, fail = 0;
            var webConnection = IsUrlExists(config.web);
            foreach (var connection in config.connections)
            {
                var success = IsUrlExists(connection);
                if (success) pass++; else fail++;
            }
            return _currentConnection = new ConnectionInfo
            {
                web = webConnection,
                connections = new Connections
                {
                    failed = fail,
                    passed = pass
                }
            };
        }

        /// <summary>
        /// OpenOrCreate creates a missing file empty. Every line is read and only the last is kept,
        /// so an empty file yields a null line and therefore an empty SaveResult.
        /// </summary>
        public SaveResult LastResult()
        {
            string line = null;
            using (var sr = new StreamReader(File.Open(CheckResultsFile, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite)))
            {
                while (sr.BaseStream.CanRead)
                {
                    var read = sr.ReadLine();
                    if (read == null)
                    {
                        break;
                    }

                    line = read;
                }
            }
            return ToSaveResult(line);
        }

        private SaveResult ToSaveResult(string csvLast)
        {
            if (csvLast == null)
                return new SaveResult();

            // Each match is one field: either quoted text with its doubled quotes undone, or plain
            // text up to the next comma. For "\"North, East\",Lab 2,PC1" the school is North, East
            // and the room is Lab 2. Only school and room are copied into the result.
            var firstFew = Regex.Matches(csvLast, "(?<=^|,)(?:\"((?:[^\"]|\"\")*)\"|[^,]*)").Cast<Match>().Take(4)
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value.Replace("\"\"", "\"") : m.Value).ToArray();
            return new SaveResult
            {
                school = firstFew[0],
                room = firstFew[1],
            };
        }
    }
}
