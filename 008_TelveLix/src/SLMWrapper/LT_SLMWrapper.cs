/*
 * Wraps a native license-manager library (SLM) for a view model. Initialize points the library at
 * the lservrc file beside the executing assembly, initializes it and installs callbacks that
 * append to ErrorLog and TraceLog. RequestAuthorization then asks for license features in a fixed
 * order of preference shaped by the Require* flags. It gathers the granted handles into an
 * Authorization, classifies the license breed from the library's feature info and publishes the
 * result as AuthorizationToRun. ReleaseAuthorization disposes that Authorization, releasing its
 * handles, then calls the library cleanup. Setting LockingSelector recomputes LockingCode from
 * this machine's ID.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace TelveLix.SLMWrapper
{
    public class LT_SLMWrapper : ViewModelBase
    {
        #region member variables

        /// <summary>
        /// The delegates are kept in fields so the garbage collector cannot reclaim them while the
        /// native library still holds their function pointers.
        /// </summary>
        SLM.VLSsetErrorHandlerDelegate LT_SRM_ErrorHandler;
        SLM.VLSsetTraceHandlerDelegate LT_SRM_TraceHandler;

        /// <summary>
        /// Set only by RequestAuthorization on success and cleared by ReleaseAuthorization; both go
        /// through the property so change notification fires.
        /// </summary>
        Authorization _AuthorizationToRun;

        string _LockingCode;
        string _LockingSelector;

        #endregion


        #region constructors

        /// <summary>
        /// Assigning LockingSelector runs CalculateLockingCode, so constructing the wrapper already
        /// calls into the native library and can throw if lock-code conversion fails.
        /// </summary>
        public LT_SLMWrapper()
        {
            InitStatus = InitStatus_t.Unintialized;

            // The path is built by plain concatenation with a backslash, so the license file is
            // expected beside the assembly on Windows paths.
            Lservrc = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\lservrc";
            LockingSelector = "4";
            TraceLog = new ObservableCollection<string>();
            ErrorLog = new ObservableCollection<string>();
            PreferredServer = string.Empty;
            RequireNITFLicense = false;
            RequireTSLicense = false;
            RequireUnlimitedLicense = false;
            RequireVMLicense = false;
            RequireTrialLicense = false;
        }

        #endregion


        #region properties

        /// <summary>
        /// Returns -1 both when nothing is authorized and when the status query itself fails, so -1
        /// cannot be told apart from a library error number of -1.
        /// </summary>
        public int LastErrorCode
        {
            get
            {
                if (AuthorizationToRun == null)
                    return -1;

                int errno = 0;
                var result = SLM.VLSgetLastErrorStatusFromHandle(AuthorizationToRun.keyHandle, ref errno);
                if (result != 0)
                    return -1;

                return errno;
            }
        }
        public string Lservrc { get; set; }
        public InitStatus_t InitStatus { get; set; }
        public bool RequireNITFLicense { get; set; }
        public bool RequireUnlimitedLicense { get; set; }
        public bool RequireTrialLicense { get; set; }
        public bool RequireTSLicense { get; set; }
        public bool RequireVMLicense { get; set; }
        public ObservableCollection<string> TraceLog { get; set; }
        public ObservableCollection<string> ErrorLog { get; set; }

        /// <summary>
        /// The setter is private and raises change notification, so bound views see each
        /// replacement or clearing of the authorization.
        /// </summary>
        public Authorization AuthorizationToRun
        {
            get { return _AuthorizationToRun; }
            private set
            {
                _AuthorizationToRun = value;
                OnPropertyChanged("AuthorizationToRun");
            }
        }
        public string LockingCode
        {
            get { return _LockingCode; }
            private set
            {
                _LockingCode = value;
                OnPropertyChanged("LockingCode");
            }
        }

        public string PreferredServer { get; set; }

        /// <summary>
        /// Each assignment recomputes LockingCode. A value that is not valid hex, or a failed
        /// machine-ID init, leaves LockingCode empty rather than throwing.
        /// </summary>
        public string LockingSelector
        {
            get { return _LockingSelector; }
            set
            {
                _LockingSelector = value;
                CalculateLockingCode();
            }
        }

        #endregion


        #region methods

        /// <summary>
        /// Any throw leaves InitStatus at Unintialized, because the status is only set to
        /// Initialized after every step has succeeded.
        /// </summary>
        public void Initialize()
        {
            // Tracing is switched off while the previous authorization is released and the library
            // cleaned up; it is raised again only once the new handlers are installed.
            SLM.VLSsetTraceLevel(0);
            ReleaseAuthorization();
            InitStatus = InitStatus_t.Unintialized;

            int result;

            // The license file path must be registered before VLSinitialize, so that
            // initialization reads the intended lservrc.
            result = SLM.VLSsetFileName(VLS_FILE_TYPE.VLS_LSERVRC, Lservrc, string.Empty, string.Empty);
            if (result != 0)
                throw new InvalidOperationException("VLSsetFileName failed.");

            //init
            result = SLM.VLSinitialize();
            if (result != 0)
                throw new InvalidOperationException("Failed to initialize License Manager.");


            //set handlers
            LT_SRM_ErrorHandler = LT_SRM_ErrorHandlerImpl;
            // The field assignment just above is what keeps this delegate reachable for as long as
            // the native side may call it.
            result = SLM.VLSsetErrorHandler(LT_SRM_ErrorHandler, 0);
            if (result != 0)
                throw new InvalidOperationException("Failed to install License Manager Error Handler");
            LT_SRM_TraceHandler = LT_SRM_TraceHandlerImpl;
            result = SLM.VLSsetTraceHandler(LT_SRM_TraceHandler);
            if (result != 0)
                throw new InvalidOperationException("Failed to install License Manager Trace Handler");
            SLM.VLSsetTraceLevel(3);	// high trace messages

            // Clearing happens after the handlers are installed, so messages produced during
            // installation are discarded and the logs start empty for this session.
            ErrorLog.Clear();
            TraceLog.Clear();

            InitStatus = InitStatus_t.Initialized;
        }
        /// <summary>
        /// Disposing releases every handle in the authorization's HandleList. If a release throws,
        /// AuthorizationToRun stays set and VLScleanup is not reached.
        /// </summary>
        public void ReleaseAuthorization()
        {
            if (AuthorizationToRun != null)
                AuthorizationToRun.Dispose();

            AuthorizationToRun = null;

            SLM.VLScleanup();
        }
        /// <summary>
        /// The license text is prefixed with a newline so it starts on its own line;
        /// File.AppendAllText creates the file if it does not exist.
        /// </summary>
        public void AddLicense(string s)
        {
            string licenseString = Environment.NewLine + s;
            File.AppendAllText(Lservrc, licenseString);
        }
        /// <summary>
        /// Only Feature.Run is handled; any other feature falls to default, leaves result false and
        /// returns false after disposing the empty authorization.
        /// </summary>
        public bool RequestAuthorization(Feature feature)
        {
            bool result = false;
            int ret = 0;

            var authorization = new Authorization();
            authorization.AuthorizedFeature = feature;
            switch (feature)
            {
                case Feature.Run:
                    {
                        // ack, challenge and handle are shared by every LSRequest below. Each
                        // successful call overwrites handle, which is why it is copied into
                        // HandleList right away.
                        CHALLENGE challenge = default(CHALLENGE);
                        uint ack = 1;
                        int handle = 0;

                        // The trial path forces a local-only contact, tries one trial feature and
                        // falls back to a second. It breaks out of the switch before the server
                        // selection and the other license checks.
                        if (RequireTrialLicense)
                        {
                            SLM.VLSsetContactServer("no-net");
                            authorization.keyFeature = "GX8_Trial";
                            authorization.keyVersion = "200";
                            ret = SLM.LSRequest("", "TelveLix, Inc.", authorization.keyFeature, authorization.keyVersion,
                                            ref ack, string.Empty, ref challenge, ref handle);
                            if (ret != 0)
                            {
                                authorization.keyFeature = "mrsidtrial";
                                authorization.keyVersion = "60";
                                ret = SLM.LSRequest("", "TelveLix, Inc.", authorization.keyFeature, authorization.keyVersion,
                                                ref ack, string.Empty, ref challenge, ref handle);
                            }

                            if (ret == 0)
                            {
                                authorization.keyHandle = handle;
                                authorization.HandleList.Add(handle);
                                authorization.IsUnlimited = true;

                                result = true;
                            }

                            break;
                        }

                        // A non-empty PreferredServer always wins. Otherwise, when neither
                        // LSFORCEHOST nor LSHOST is set, the library is told not to use the
                        // network; if either is set, the contact server is left as configured.
                        if (PreferredServer != string.Empty)
                            ret = SLM.VLSsetContactServer(PreferredServer);
                        else
                            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LSFORCEHOST")) &&
                                string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LSHOST")))
                                ret = SLM.VLSsetContactServer("no-net");

                        // The first terminal-services feature only marks IsTerminalServices and
                        // leaves keyFeature unset, so the general chain below still has to supply
                        // the main license. The two fallbacks also count as unlimited, and the
                        // version 50 one additionally marks IsNITF.
                        if (RequireTSLicense)
                        {
                            if (SLM.LSRequest("", "TelveLix, Inc.", "GX8_TerminalServices", "200",
                                          ref ack, string.Empty, ref challenge, ref handle) == 0)
                            {
                                authorization.HandleList.Add(handle);
                                authorization.IsTerminalServices = true;
                            }
                            else if (SLM.LSRequest("", "TelveLix, Inc.", "mrsidtsunlim", "150",
                                                   ref ack, string.Empty, ref challenge, ref handle) == 0)
                            {
                                authorization.HandleList.Add(handle);
                                authorization.IsUnlimited = true;
                                authorization.keyFeature = "mrsidtsunlim";
                                authorization.keyVersion = "150";
                                authorization.keyHandle = handle;
                                authorization.IsTerminalServices = true;
                            }
                            else if (SLM.LSRequest("", "TelveLix, Inc.", "mrsidtsunlim", "50",
                                                  ref ack, string.Empty, ref challenge, ref handle) == 0)
                            {
                                authorization.HandleList.Add(handle);
                                authorization.IsUnlimited = true;
                                authorization.IsNITF = true;
                                authorization.IsTerminalServices = true;
                                authorization.keyFeature = "mrsidtsunlim";
                                authorization.keyVersion = "50";
                                authorization.keyHandle = handle;
                            }
                        }

                        // A granted VM feature only adds a handle and a flag; it never sets
                        // keyFeature or counts toward result by itself.
                        if (RequireVMLicense)
                        {
                            if (SLM.LSRequest("", "TelveLix, Inc.", "GX8_VirtualMachine", "200",
                                          ref ack, string.Empty, ref challenge, ref handle) == 0)
                            {
                                authorization.HandleList.Add(handle);
                                authorization.IsVirtualMachine = true;
                            }
                        }

                        // Skipped when a terminal-services fallback already granted an unlimited
                        // feature. Otherwise the else-if chain takes the first success: unlimited
                        // features first, then usage-meter ones unless RequireUnlimitedLicense.
                        // The version 150 work feature is also skipped under RequireNITFLicense,
                        // because only the version 50 feature sets IsNITF.
                        if (!authorization.IsUnlimited && !authorization.IsUsageMeter)
                        {
                            if (SLM.LSRequest("", "TelveLix, Inc.", "GX8_Unlimited", "200",
                                                  ref ack, string.Empty, ref challenge, ref handle) == 0)
                            {
                                authorization.HandleList.Add(handle);
                                authorization.IsUnlimited = true;
                                authorization.keyFeature = "GX8_Unlimited";
                                authorization.keyVersion = "200";
                                authorization.keyHandle = handle;
                            }
                            else if (SLM.LSRequest("", "TelveLix, Inc.", "mrsidunlim", "150",
                                              ref ack, string.Empty, ref challenge, ref handle) == 0)
                            {
                                authorization.HandleList.Add(handle);
                                authorization.IsUnlimited = true;
                                authorization.keyFeature = "mrsidunlim";
                                authorization.keyVersion = "150";
                                authorization.keyHandle = handle;
                            }
                            else if (SLM.LSRequest("", "TelveLix, Inc.", "mrsidunlim", "50",
                                                  ref ack, string.Empty, ref challenge, ref handle) == 0)
                            {
                                authorization.HandleList.Add(handle);
                                authorization.IsUnlimited = true;
                                authorization.IsNITF = true;
                                authorization.keyFeature = "mrsidunlim";
                                authorization.keyVersion = "50";
                                authorization.keyHandle = handle;
                            }
                            else if (!RequireUnlimitedLicense && SLM.LSRequest("", "TelveLix, Inc.", "GX8_UsageMeter", "200",
                                              ref ack, string.Empty, ref challenge, ref handle) == 0)
                            {
                                authorization.HandleList.Add(handle);
                                authorization.IsUsageMeter = true;
                                authorization.keyFeature = "GX8_UsageMeter";
                                authorization.keyVersion = "200";
                                authorization.keyHandle = handle;
                            }
                            else if (!RequireUnlimitedLicense && !RequireNITFLicense && SLM.LSRequest("", "TelveLix, Inc.", "mrsidwork", "150",
                                              ref ack, string.Empty, ref challenge, ref handle) == 0)
                            {
                                authorization.HandleList.Add(handle);
                                authorization.IsUsageMeter = true;
                                authorization.keyFeature = "mrsidwork";
                                authorization.keyVersion = "150";
                                authorization.keyHandle = handle;
                            }
                            else if (!RequireUnlimitedLicense && SLM.LSRequest("", "TelveLix, Inc.", "mrsidwork", "50",
                                                  ref ack, string.Empty, ref challenge, ref handle) == 0)
                            {
                                authorization.HandleList.Add(handle);
                                authorization.IsUsageMeter = true;
                                authorization.IsNITF = true;
                                authorization.keyFeature = "mrsidwork";
                                authorization.keyVersion = "50";
                                authorization.keyHandle = handle;
                            }
                        }

                        // Base success requires a granted unlimited or usage-meter feature; each
                        // Require flag that is set then demands its matching attribute. For
                        // example, with RequireTSLicense and RequireNITFLicense, a grant at
                        // version 150 gives IsUnlimited and IsTerminalServices, the general chain
                        // is skipped, and the NITF check turns result false.
                        result = (authorization.Breed == LicenseBreed_t.Trial ||
                                  authorization.IsUnlimited ||
                                  authorization.IsUsageMeter);

                        result = RequireNITFLicense ? result && authorization.IsNITF : result;
                        result = RequireTrialLicense ? result && authorization.Breed == LicenseBreed_t.Trial : result;
                        result = RequireTSLicense ? result && authorization.IsTerminalServices : result;
                        result = RequireUnlimitedLicense ? result && authorization.IsUnlimited : result;
                        result = RequireVMLicense ? result && authorization.IsVirtualMachine : result;
                    }
                    break;
                default:
                    break;
            }
            // Classification uses keyFeature and keyVersion, the last main feature recorded. It
            // checks that the returned feature_name matches, so info for a different feature is
            // not trusted.
            if (result)
            {

                var ret2 = 0;
                var feature_info = new VLSFeatureInfo();
                // structSz must hold the managed struct's marshalled size before the call, as the
                // library reads it to know the layout it is filling.
                feature_info.structSz = Marshal.SizeOf(feature_info);
                ret2 = SLM.VLSgetFeatureInfo(authorization.keyFeature, authorization.keyVersion, 0, null, ref feature_info);

                if (ret2 == 0 && feature_info.feature_name == authorization.keyFeature)
                {

                    // The node-lock, standalone and commuter codes are matched as exact
                    // combinations; any combination not listed falls through to the throw at the
                    // end.
                    if (feature_info.is_node_locked == 3 && feature_info.is_standalone == 1 && feature_info.isCommuter == 0)
                    {
                        authorization.Breed = LicenseBreed_t.StandAlone;
                    }
                    else if (feature_info.is_node_locked == 3 && feature_info.is_standalone == 1 && feature_info.isCommuter == 2)
                    {
                        authorization.Breed = LicenseBreed_t.Commuter;
                        var ci = new VLScommuterInfo();
                        ret2 = SLM.VLSgetCommuterInfo(authorization.keyFeature, authorization.keyVersion, 0, ref ci);

                        if (ret2 == 0 && ci.feature_name == authorization.keyFeature)
                        {
                            authorization.IssuingServer = ci.issuing_server;
                            // The expiration comes from the commuter record's year, month and day
                            // fields; the DateTime constructor throws if they do not form a valid
                            // date.
                            authorization.ExpirationDate = new DateTime(ci.death_year, ci.death_month, ci.death_day);
                        }
                        else
                        {
                            throw new InvalidOperationException("unexpected commuter license");
                        }

                    }
                    else if (feature_info.is_node_locked == 2 && feature_info.is_standalone == 1)
                    {
                        authorization.Breed = LicenseBreed_t.Trial;

                        var ti = new VLStrialUsageInfo();
                        ti.structSz = Marshal.SizeOf(ti);
                        ret2 = SLM.VLSgetTrialUsageInfo(authorization.keyFeature, authorization.keyVersion, 0, ref ti);
                        if (ret2 == 0 && ti.feature_name == authorization.keyFeature)
                        {
                            authorization.Breed = LicenseBreed_t.Trial;
                            // The expiration is today plus the remaining cumulative trial days, so
                            // it is recomputed from the current date on every request.
                            authorization.ExpirationDate = DateTime.Today.AddDays(ti.cumulative_trial_calendar_period_left);
                        }
                        else
                        {
                            throw new InvalidOperationException("unexpected trial license");
                        }

                    }
                    else if (feature_info.is_node_locked == 1 && feature_info.is_standalone == 0)
                    {
                        authorization.Breed = LicenseBreed_t.Floating;
                        var sb = new StringBuilder(256);
                        // The floating license's server name is read into a 256-character buffer
                        // through the main key handle.
                        SLM.VLSgetServerNameFromHandle(authorization.keyHandle, sb, 256);
                        var IssuingServer = sb.ToString();
                        authorization.IssuingServer = IssuingServer;

                    }
                    else
                    {
                        throw new InvalidOperationException("unexpected feature_info");
                    }
                }
                else
                {
                    // The library's message text for ret2 is attached to the exception, so the
                    // cause is visible to the caller.
                    var sb = new StringBuilder(128);
                    SLM.LSGetMessage(0, ret2, sb, 128);
                    throw new InvalidOperationException("VLSsetFileName failed: " + sb.ToString());
                }
                //now we have a good authorization


                AuthorizationToRun = authorization;
            }
            else
            {
                // Disposing releases every handle collected during a failed attempt, including a
                // partial grant such as a terminal-services or VM feature whose main license was
                // missing.
                authorization.Dispose();
            }

            return result;
        }

        #endregion


        #region private methods

        /// <summary>
        /// LockingSelector is parsed as hex, so "4" gives 4 and "1F" gives 31. A failed machine-ID
        /// init, a bad parse or a failed VLSgetMachineID leaves result empty; only a failed
        /// lock-code conversion throws.
        /// </summary>
        void CalculateLockingCode()
        {
            string result = string.Empty;
            uint lockingSelector;
            uint uiLength = 0;

            var machineID = new VLSmachineID();
            var ret = SLM.VLSinitMachineID(ref machineID);
            if (ret == 0 && uint.TryParse(LockingSelector,
                                          System.Globalization.NumberStyles.HexNumber,
                                          null,
                                          out lockingSelector))
            {
                if (SLM.VLSgetMachineID(2047, ref machineID, ref uiLength) == 0)
                {
                    // The lock code is written into a 17-character buffer, and the same size is
                    // passed as the buffer length.
                    var sb = new StringBuilder(17);
                    int error = SLM.VLSmachineIDToLockCodeEx(ref machineID,
                                                             lockingSelector,
                                                             sb,
                                                             17,
                                                             0);
                    if (error == 0)
                    {
                        result = sb.ToString();
                    }
                    else
                    {
                        var sbErr = new StringBuilder(128);
                        SLM.LSGetMessage(0, error, sbErr, 128);
                        throw new InvalidOperationException("VLSmachineIDToLockCodeEx failed: " + sbErr.ToString().Trim());
                    }
                }
            }


            LockingCode = result;
        }
        /// <summary>
        /// Formats each library error as the feature name plus ". " (or two spaces when the feature
        /// is null) followed by the trimmed library message. For example, feature "X" and message
        /// "msg" give "X. msg". Returning 0 tells the library the error was handled.
        /// </summary>
        int LT_SRM_ErrorHandlerImpl(int err, string feature)
        {
            var sendMsg = string.Empty;

            string ftStr = (feature == null) ? "  " : feature + ". ";

            var szMsg = new StringBuilder(512);

            SLM.LSGetMessage(0, err, szMsg, 512);

            sendMsg = ftStr + szMsg.ToString().Trim();

            ErrorLog.Add(sendMsg);

            return (0);
        }
        /// <summary>
        /// Splits the native trace line on ':' and logs it only when there are more than five parts
        /// and the sixth starts with "VLS". For example, "a:b:c:d:e:VLSx: y" becomes "VLSx:y:".
        /// Embedded newlines in the kept parts are indented, and all other lines are dropped.
        /// </summary>
        public uint LT_SRM_TraceHandlerImpl(int traceLevel, string buffer, int bufferSize)
        {
            // Construct a reasonable trace message.
            var log = string.Format("{0}({1}, {2})", buffer, traceLevel, bufferSize);

            // Truncate all of the stuff preceeding the actual trace text.
            var parts = buffer.Split(':');
            if (parts.Length > 5)
                if (parts[5].StartsWith("VLS")) // to remove junk messages
                {
                    log = string.Empty;
                    for (int i = 5; i < parts.Length; i++)
                    {
                        parts[i] = parts[i].Replace("\n", "\n  ");
                        log += parts[i].Trim() + ":";
                    }

                    TraceLog.Add(log);
                }
            return 0;
        }

        #endregion


        /// <summary>
        /// Tracks whether Initialize completed; it is reset to Unintialized at the start of every
        /// Initialize call.
        /// </summary>
        public enum InitStatus_t
        {
            Unintialized = 0,
            Initialized = 1,
        }
        /// <summary>
        /// Unknown until RequestAuthorization classifies the feature info after a successful
        /// request.
        /// </summary>
        public enum LicenseBreed_t
        {
            Unknown = 0,
            Trial = 1,
            StandAlone = 2,
            Floating = 3,
            Commuter = 4
        }

        /// <summary>
        /// Holds every handle granted for one request and releases them together on disposal.
        /// keyFeature, keyVersion and keyHandle identify the main feature used for feature-info
        /// lookups and for LastErrorCode.
        /// </summary>
        public class Authorization : IDisposable
        {
            #region member variables

            public Feature AuthorizedFeature;
            /// <summary>
            /// Every granted handle is added here, including secondary ones whose feature is not
            /// recorded in keyFeature.
            /// </summary>
            public List<int> HandleList;

            #endregion


            #region constructors

            public Authorization()
            {
                IsUsageMeter = false;
                IsUnlimited = false;
                IsNITF = false;
                IsTerminalServices = false;
                IsVirtualMachine = false;
                Breed = LicenseBreed_t.Unknown;
                keyFeature = string.Empty;
                keyVersion = string.Empty;
                keyHandle = 0;
                IssuingServer = string.Empty;

                HandleList = new List<int>();
            }

            #endregion


            #region properties

            public LicenseBreed_t Breed { get; set; }
            public bool IsUsageMeter { get; set; }
            public bool IsUnlimited { get; set; }
            public bool IsNITF { get; set; }
            public bool IsTerminalServices { get; set; }
            public bool IsVirtualMachine { get; set; }
            public DateTime ExpirationDate { get; set; }
            public string IssuingServer { get; set; }
            public string keyFeature;
            public string keyVersion;
            /// <summary>
            /// Stays 0 until a main feature is granted; a grant of only secondary features leaves
            /// it at 0.
            /// </summary>
            public int keyHandle;

            #endregion


            #region IDisposable

            /// <summary>
            /// Guards against releasing the handles twice when Dispose is called again or the
            /// finalizer runs after an explicit Dispose.
            /// </summary>
            bool disposed = false;

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            /// <summary>
            /// Used by both Dispose and the finalizer. The flag is set only after Release returns,
            /// so a Release that throws leaves the object eligible to try again.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!this.disposed)
                {
                    Release();

                    this.disposed = true;
                }
            }
            /// <summary>
            /// Runs only when Dispose was never called, because Dispose suppresses finalization.
            /// </summary>
            ~Authorization()
            {
                Dispose(false);
            }

            #endregion


            #region private methods

            /// <summary>
            /// Releases each handle with one unit and a fixed log string. It throws on the first
            /// failure, which leaves the later handles in the list unreleased.
            /// </summary>
            private void Release()
            {
                int ret;
                foreach (var handle in HandleList)
                {
                    ret = 0;
                    ret = SLM.LSRelease(handle, 1u, "Garuda");
                    if (ret != 0)
                        throw new InvalidOperationException("Failure to release SLM handle.");
                }
            }

            #endregion

        }

        /// <summary>
        /// RequestAuthorization handles only Run; any other value makes it return false.
        /// </summary>
        public enum Feature
        {
            Run = 0
        }
    }
}
