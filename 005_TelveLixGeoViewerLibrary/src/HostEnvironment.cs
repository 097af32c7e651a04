/*
 * Gathers paths, environment variables and build details for the host process once, in a single
 * instance built by a static field initializer. Static properties read from that instance. The
 * constructor runs its init helpers in a fixed order; an exception stops it, leaves the later
 * fields null and leaves IsFullyInitialized false. It also creates a random folder under the temp
 * path, which the finalizer deletes with its contents. CheckEnvVars points the GDAL and PROJ
 * variables at folders beside the executable, and ToString assembles a sectioned text report of
 * product, path, host, memory and disk details.
 */
using System;
using System.IO;
using System.Reflection;
using System.Configuration;
using TelveLix.GeoViewer.Base;

namespace TelveLix.GeoViewer.Library
{
    /// <summary>
    /// This class is a singleton that contains useful strings, most of which are set to the initial values at startup.  Strings that are time-dependent, such as MemoryLoad, are gotten dynamically.
    /// </summary>
    public sealed class HostEnvironment
    {
        /// <summary>
        /// Stays false unless every step of the constructor finishes; ToString checks it before
        /// building its report.
        /// </summary>
        bool _isFullyInitialized = false;

        /// <summary>
        /// IsFullyInitialized, which means that all strings in  the singleton were initialized correctly
        /// </summary>
        public static bool IsFullyInitialized
        {
            // Reading any static property goes through Instance, so the first such read triggers
            // the static initializer and with it the constructor.
            get { return Instance._isFullyInitialized; }
        }

        // Application Paths
        string _applicationExecutableFolder;
        string _userDataFolder;
        string _userConfigFile;
        string _helpFileFolder;
        string _helpFile;
        string _gdalFolder;
        string _projsoEnvironment;
        string _gdalEnvironment;
        /// <summary>
        /// Full path of the temp folder made at startup; it stays null if an earlier constructor
        /// step threw, and then the finalizer skips the delete.
        /// </summary>
        string _sandboxSharedTempDirectory;

        Assembly _assembly;

        private HostEnvironment()
        {
            try
            {
                _assembly = Assembly.GetEntryAssembly();
                // Uses the folder of the assembly that contains this class, not the entry
                // assembly, as the base for the GDAL_DATA and PROJSO folders.
                _applicationExecutableFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                _userDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // Order matters: HelpFileInit reads _helpFileFolder, so HelpFileFolderInit must
                // run before it. OpenExeConfiguration can throw if the configuration cannot be
                // opened, and that lands in the catch below.
                _userConfigFile = UserConfigFileInit();
                _helpFileFolder = HelpFileFolderInit();
                _helpFile = HelpFileInit();
                _gdalFolder = Path.Combine(_applicationExecutableFolder, "GDAL_DATA");
                // These record GDAL_DATA and PROJSO as they stand at startup, before CheckEnvVars
                // overwrites them; an unset or empty variable is stored as an empty string.
                _gdalEnvironment = GDALEnvironmentInit();
                _projsoEnvironment = PROJSOEnvironmentInit();

                // Runs last, so the temp folder is created only when every earlier step succeeded.
                _sandboxSharedTempDirectory = SandboxSharedTempDirectoryInit();
            }
            catch (Exception)
            {
                // Fields assigned before the failing step keep their values; the later ones stay
                // null, and so do their properties.
                _isFullyInitialized = false;
                return;
            }

            _isFullyInitialized = true;
        } // ctor

        /// <summary>
        /// Deletes the temp folder and everything in it. The static field keeps the instance
        /// reachable, so this can run no earlier than process shutdown.
        /// </summary>
        ~HostEnvironment()
        {
            if (!String.IsNullOrEmpty(_sandboxSharedTempDirectory))
                Directory.Delete(_sandboxSharedTempDirectory, true);
        }

        /// <summary>
        /// The static readonly initializer builds the one instance before first use, and the
        /// private constructor allows no other.
        /// </summary>
        private static readonly HostEnvironment _instance = new HostEnvironment();

        /// <summary>
        /// This is the singleton instance
        /// </summary>
        public static HostEnvironment Instance
        {
            get { return _instance; }
        }

        static public string GDALFolder
        {
            get { return Instance._gdalFolder; }
        }

        private string GDALEnvironmentInit()
        {
            string tmp = Environment.GetEnvironmentVariable("GDAL_DATA");

            if (!string.IsNullOrEmpty(tmp))
                return tmp;
            else
                return "";
        }

        static public string GDALEnvironment
        {
            get
            {
                return Instance._gdalEnvironment;
            }
        }

        private string PROJSOEnvironmentInit()
        {
            string tmp = Environment.GetEnvironmentVariable("PROJSO");

            if (!string.IsNullOrEmpty(tmp))
                return tmp;
            else
                return "";
        }

        static public string PROJSOEnvironment
        {
            get
            {
                return Instance._projsoEnvironment;
            }
        }
        
        /// <summary>
        /// GetRandomFileName gives each process a new folder name under the user's temp path;
        /// CreateDirectory returns the folder without error if it already exists.
        /// </summary>
        private string SandboxSharedTempDirectoryInit()
        {
            System.IO.DirectoryInfo dirInfo = System.IO.Directory.CreateDirectory(
                System.IO.Path.Combine(
                    System.IO.Path.GetTempPath(),
                    System.IO.Path.GetRandomFileName()));

            return dirInfo.FullName;
        }

        static public string SandboxSharedTempDirectory
        {
            get { return Instance._sandboxSharedTempDirectory; }
        }

        public static string ApplicationExecutableFolder
        {
            get { return Instance._applicationExecutableFolder; }
        }

        public static string UserDataFolder
        {
            get { return Instance._userDataFolder; }
        }

        public static string UserConfigFile
        {
            get { return Instance._userConfigFile; }
        }

        private string UserConfigFileInit()
        {
            // Asks for the per-user local configuration level and keeps only the file path from
            // it.
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);

            return config.FilePath;
        }

        public static string HelpFileFolder
        {
            get { return Instance._helpFileFolder; }
        }

        private string HelpFileFolderInit()
        {
            // BaseDirectory is the folder the runtime loads the application from. A null result
            // makes this return null, and HelpFileInit then skips its lookup.
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            if (folder != null)
            {
                folder = Path.Combine(folder, "docs");
                return folder;
            }
            return null;
        }

        public static string HelpFile
        {
            get { return Instance._helpFile; }
        }

        private string HelpFileInit()
        {
            if (_helpFileFolder != null)
            {
                string helpFile = Path.Combine(_helpFileFolder, "index.html");
                // Returns null when docs/index.html is missing, so users of HelpFile must handle
                // null.
                if (File.Exists(helpFile))
                    return helpFile;
            }

            return null;
        }

        /// <summary>
        /// Sets GDAL_DATA and PROJSO both through the Base utilities and in this process's
        /// environment. They point at GDAL_DATA and PROJSO/proj.dll beside the executable,
        /// overwriting any earlier values, and the method then reports whether the PROJ setup is
        /// valid. It needs _applicationExecutableFolder, so Path.Combine throws if the constructor
        /// failed before setting it.
        /// </summary>
        public bool CheckEnvVars()
        {
            string PROJSO_Folder = Path.Combine(_applicationExecutableFolder, "PROJSO");
            string PROJ_File = Path.Combine(PROJSO_Folder, "proj.dll");

            TelveLix.GeoViewer.Base.Utils.SetEnvPROJSO(PROJ_File);
            TelveLix.GeoViewer.Base.Utils.SetEnvGDAL_DATA(_gdalFolder);

            // The cached GDALEnvironment and PROJSOEnvironment properties still return their
            // startup values after this.
            Environment.SetEnvironmentVariable("GDAL_DATA", _gdalFolder);
            Environment.SetEnvironmentVariable("PROJSO", PROJ_File);

            return TelveLix.GeoViewer.Base.Utils.IsPROJEnvValid();
        }

        /// <summary>
        /// These forward to HostAssemblyInfo and do not depend on the constructor having succeeded.
        /// </summary>
        public static Version Version
        {
           get { return TelveLix.Utils.HostAssemblyInfo.Version; }
        }

        public static string ProcessorArchitecture
        {
           get { return TelveLix.Utils.HostAssemblyInfo.Get32or64BitBuildString(); }
        }

        public static string ProductName
        {
           get { return TelveLix.Utils.HostAssemblyInfo.Product; }
        }
        public static string CompanyName
        {
           get { return TelveLix.Utils.HostAssemblyInfo.Company; }
        }

        public string ToString()
        {
            if (!IsFullyInitialized)
                return "Host environment could not initialize.";

            try
            {
                string osVersion = Environment.OSVersion.Platform.ToString()
                    + " - " + Environment.OSVersion.Version.ToString()
                    + " - " + Environment.OSVersion.ServicePack;

                // The null check in the memory section covers MemoryStatus.get yielding nothing.
                MemoryStatus ms = MemoryStatus.get();

                string newline = Environment.NewLine;
                string str = "";

                // Product Information

                str += "Product Information" + newline;
                str += "-------------------" + newline;

                str += "ProductName:                  " + ProductName + newline;
                str += "CompanyName:                  " + CompanyName + newline;
                str += "Version:                      " + Version + newline;

                str += newline;

                // Application Paths

               str += "Application Paths" + newline;
               str += "-----------------" + newline;

               str += "ApplicationExecutableFolder:  " + ApplicationExecutableFolder + newline;
               str += "UserDataFolder:               " + UserDataFolder + newline;
               str += "HelpFileFolder:               " + HelpFileFolder + newline;
               str += "UserConfigFile:               " + UserConfigFile + newline;

               str += newline;

               // Host Machine

               str += "Host Machine" + newline;
               str += "------------" + newline;

                str += "CommandLine:                  " + Environment.CommandLine + newline;
                str += "ProcessorArchitecture:        " + ProcessorArchitecture + newline;
                str += "CLR Version:                  " + Environment.Version.ToString() + newline;
                str += "OS Version:                   " + osVersion + newline;

                str += newline;

                // Memory Usage

                str += "Memory Usage" + newline;
                str += "------------" + newline;

                if (ms != null)
                {
                    // Working Set comes from Environment, not from ms, but it is printed only when
                    // ms is present.
                    str += "Working Set:                  " +
                        Environment.WorkingSet.ToString("N0") + newline;
                    str += "MemoryLoad:                   " + ms.MemoryLoad + newline;
                    str += "TotalPhysical:                " + ms.TotalPhysical.ToString("N0") + newline;
                    str += "AvailablePhysical:            " + ms.AvailablePhysical.ToString("N0") + newline;
                    str += "TotalPageFile:                " + ms.TotalPageFile.ToString("N0") + newline;
                    str += "AvailablePageFile:            " + ms.AvailablePageFile.ToString("N0") + newline;
                    str += "TotalVirtual:                 " + ms.TotalVirtual.ToString("N0") + newline;
                    str += "AvailableVirtual:             " + ms.AvailableVirtual.ToString("N0") + newline;
                }
                else
                {
                    str += "  (not available)" + newline;
                }

                str += newline;

                // Disk Usage

                str += "Disk Usage" + newline;
                str += "----------" + newline;

                // Roots are upper-cased for display; GetPathRoot of the system directory gives a
                // drive root such as C:\.
                string sysRoot = Path.GetPathRoot(Environment.SystemDirectory).ToUpper();
                string currentRoot = Path.GetPathRoot(Environment.CurrentDirectory).ToUpper();

                ulong userFreeBytes, userTotalBytes, allFreeBytes;
                ulong userFreeBytesCd, userTotalBytesCd, allFreeBytesCd;

                // Counters start at zero so they hold defined values even if a query fails. The
                // bool result, not the numbers, decides whether figures or a not-available line
                // are printed.
                userFreeBytes = userTotalBytes = allFreeBytes = 0;
                userFreeBytesCd = userTotalBytesCd = allFreeBytesCd = 0;
                bool sys = TelveLix.GeoViewer.Base.Utils.GetDiskFreeSpace(sysRoot, ref userFreeBytes, ref userTotalBytes, ref allFreeBytes);
                bool cur = TelveLix.GeoViewer.Base.Utils.GetDiskFreeSpace(currentRoot, ref userFreeBytesCd, ref userTotalBytesCd, ref allFreeBytesCd);

                str += "System Drive (" + sysRoot + ")" + newline;
                if (sys)
                {
                    str += "  UserFreeBytes:              " + userFreeBytes.ToString("N0") + newline;
                    str += "  UserTotalBytes:             " + userTotalBytes.ToString("N0") + newline;
                    str += "  AllFreeBytes:               " + allFreeBytes.ToString("N0") + newline;
                }
                else
                {
                    str += "  (not available)" + newline;
                }

                str += "Current Drive (" + currentRoot + ")" + newline;
                if (cur)
                {
                    str += "  UserFreeBytes:              " + userFreeBytesCd.ToString("N0") + newline;
                    str += "  UserTotalBytes:             " + userTotalBytesCd.ToString("N0") + newline;
                    str += "  AllFreeBytes:               " + allFreeBytesCd.ToString("N0") + newline;
                }
                else
                {
                    str += "  (not available)" + newline;
                }

                str += newline;

                return str;

            }
            catch (Exception)
            {
                // Any exception, for example from a memory or disk query, discards the partial
                // report and returns this fixed message.
                return "Host environment not available.";
            }
        }
    } // HostEnvironment class
} // namespace
