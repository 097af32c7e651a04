/*
 * Determines whether the application runs licensed, in trial or in a restricted mode, through one
 * lazily created shared instance. Initialize stores the licensed and trial feature/version pairs
 * and a message callback, and SetRainbowRunMode then checks for the lservrc file beside the
 * executable. It asks MLTLocalRequester for the licensed feature, falls back to the trial feature,
 * and maps any failure to a mode through LSErrorCodeToRunMode. Results land in Mode,
 * TrialDaysRemaining and RainbowErrors, each raising PropertyChanged when it changes, while status
 * text goes to the callback. SaveNewLicense appends a code to the same file, which takes effect at
 * the next check.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace TelveLix
{
	public enum LicenseStatus { OK, NO_FILE, EXPIRED_TRIAL, INVALID_LICENSE, WRITE_ERROR, WRITE_SUCCESS, TRIAL };

    public sealed class SLMUtils : INotifyPropertyChanged
    {
        /// <summary>
        /// Volatile so the unlocked null check in Instance reads a fully published reference from
        /// another thread.
        /// </summary>
        private static volatile SLMUtils instance;
        private static object syncRoot = new object();

        private static string companyName = "TelveLix, Inc.";

        #region Public Fields

        public enum RunMode { Trial, Licensed, NoLicenseFile, InvalidLicense, TrialExpired, TerminalServices };

        private RunMode m_mode;
        private uint m_trialDaysRemaining;
        public String m_rainbowErrors;

        /// <summary>
        /// Set by Initialize and read by SetRainbowRunMode and the trial-days lookup; these stay
        /// null until Initialize runs.
        /// </summary>
        string Feature_Trial;
        string Version_Trial;
        string Feature_Licensed;
        string Version_Licensed;

        #endregion

        #region Singleton Implementation

        private SLMUtils()
        {
        }

        public static SLMUtils Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists; the inner check stops
                // two threads that both saw null from creating two instances.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new SLMUtils();
                    }
                }

                return instance;
            }
        }

        #endregion

        #region Public Properties

        System.Action<LicenseStatus, string> notifyMessage;

        public RunMode Mode
        {
            get
            {
                return m_mode;
            }
            private set
            {
                // Notifies only on a real change, so assigning the same mode twice raises
                // PropertyChanged once.
                if (value != m_mode)
                {
                    m_mode = value;
                    Instance.NotifyPropertyChanged("Mode");
                }
            }
        }

        public uint TrialDaysRemaining
        {
            get
            {
                return m_trialDaysRemaining;
            }
            private set
            {
                if (value != m_trialDaysRemaining)
                {
                    m_trialDaysRemaining = value;
                    Instance.NotifyPropertyChanged("TrialDaysRemaining");
                }
            }
        }

        public string RainbowErrors
        {
            get
            {
                return m_rainbowErrors;
            }
            private set
            {
                if (value != m_rainbowErrors)
                {
                    m_rainbowErrors = value;
                    Instance.NotifyPropertyChanged("RainbowErrors");
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Walks the requester's errors in array order and returns the mode of the first code among
        /// 88, 37 and 18; if no error carries one of those codes, or there are none, the result
        /// stays InvalidLicense.
        /// </summary>
        public RunMode LSErrorCodeToRunMode( MLTLocalRequester requester )
        {
            RunMode runMode = RunMode.InvalidLicense;

            MRainbowError[] it = requester.getErrors();
            for( int i=0 ; i<it.Length ; ++i ) // there can be more than 1 problem, give back the "most worst" one
            {
                // Each error is appended as "code, 'text'" plus a newline, so the property raises
                // a change notification once per error.
                RainbowErrors += string.Format("{0}, '{1}'{2}", it[i].errCode.ToString(), it[i].errString, Environment.NewLine);
                if( it[i].errCode == 88 )
                {
                    runMode = RunMode.TerminalServices; break;
                }
                if( it[i].errCode == 37 ) // Trial expired
                {
                    runMode = RunMode.TrialExpired; break; 
                }
                if (it[i].errCode == 18)
                {
                    runMode = RunMode.InvalidLicense; break;
                }
            }

            return runMode;
        }

        /// <summary>
        /// SetRainbowRunMode relies on the stored feature and version strings, so these are
        /// assigned first; passing setRunMode false lets the caller run the check later.
        /// </summary>
        public void Initialize(string featureTrial, string versionTrial, string featureLicensed, string versionLicensed, System.Action<LicenseStatus, string> messageCallback = null, bool setRunMode = true)
        {
            Feature_Trial = featureTrial;
            Version_Trial = versionTrial;
            Feature_Licensed = featureLicensed;
            Version_Licensed = versionLicensed;
            notifyMessage = messageCallback;
            if (setRunMode)
            {
                SetRainbowRunMode();
            }
        }

        public string GetFormattedLockingCode()
        {
            string eDLockingCode = MRainbowUtils.getNewLockingCode();
            uint d = MRainbowUtils.getLockSelector();
            // The selector is printed in hex, e.g. 499 becomes "1F3"; the locking code is a
            // string, so the X format does not apply and it appears as returned.
            return string.Format("{0:X}-{1:X}", d, eDLockingCode);
        }

        public void SetRainbowRunMode()
        {
            // Check for the license and set Mode correctly.
            int res = -1;

            // If the license file doesn't exist, there's no reason to go anywhere else - we know the Mode right now.

            string licensePath = GetLicensePath();

            // Without the file the requester is never contacted; the mode is NoLicenseFile and the
            // NO_FILE message is sent.
            if (!System.IO.File.Exists(licensePath))
            {
                Mode = RunMode.NoLicenseFile;
                if (notifyMessage != null)
                {
                    notifyMessage(LicenseStatus.NO_FILE, "No License File Found.");
                }
                return;
            }
            
            MLTLocalRequester requester = new MLTLocalRequester();

            res = requester.initialize(companyName, Feature_Licensed, Version_Licensed);
            // Only the doRequests result decides success, with zero meaning the feature was
            // granted.
            res = requester.doRequests();

            // a return of zero means success...       
            if (res == 0)
            {
                Mode = RunMode.Licensed;
            }
            else
            {
                Mode = LSErrorCodeToRunMode(requester);
            }

            // for an invalid license, attempt a trial license.
            if (Mode == RunMode.InvalidLicense)
            {
                // Reuses the same requester for the trial feature; only InvalidLicense falls back
                // here, so TerminalServices or TrialExpired from the licensed check is kept.
                res = requester.initialize(companyName, Feature_Trial, Version_Trial);
                res = requester.doRequests();

                // zero = success
                if (res == 0)
                {
                    Mode = RunMode.Trial;
                }
                else
                {
                    Mode = LSErrorCodeToRunMode(requester);
                }
            }

            // If we're in trial mode, get the time remaining.

            if (Mode == RunMode.Trial)
            {
                uint secondsRemaining = 0;
                MRainbowUtils.GetTrialPeriodLeft(Feature_Trial, Version_Trial, ref secondsRemaining);
                // Integer division truncates partial days: 200000 seconds gives 2 days, and
                // anything under 86400 seconds gives 0.
                TrialDaysRemaining = secondsRemaining / (60 * 60 * 24);

                if (notifyMessage != null)
                {
                    notifyMessage(LicenseStatus.TRIAL, string.Format("Trial Mode:  {0} days remaining.", TrialDaysRemaining));
                }
            }
            else if (Mode == RunMode.TrialExpired)
            {
                if (notifyMessage != null)
                {
                    // Licensed and TerminalServices results reach none of these branches, so they
                    // send no callback message.
                    notifyMessage(LicenseStatus.EXPIRED_TRIAL, "Trial expired.");
                }
            }
            else if (Mode == RunMode.InvalidLicense)
            {
                if (notifyMessage != null)
                {
                    notifyMessage(LicenseStatus.INVALID_LICENSE, "Please provide a valid license.");
                }
            }
        }

        public string GetLicensePath()
        {
            return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lservrc");
        }
        
        public void SaveNewLicense(string licensecode)
        {
            if (!string.IsNullOrEmpty(licensecode))
            {
                string message = string.Empty;

                try
                {
                    string licensePath = Instance.GetLicensePath();
                    // Appends rather than overwrites, with a newline before the code so it starts
                    // on its own line after any existing content.
                    File.AppendAllText(licensePath, Environment.NewLine + licensecode);
                }
                catch (Exception)
                {
                    // Any exception from building the path or writing ends the method after the
                    // WRITE_ERROR message, so WRITE_SUCCESS is sent only after a completed append.
                    message = "An error occurred writing the license file. Please restart the application in administrative mode while licensing and try again.";
                    if (notifyMessage != null)
                    {
                        notifyMessage(LicenseStatus.WRITE_ERROR, message);
                    }
                    return;
                }

                // The mode is not rechecked here; SetRainbowRunMode has to run again before the
                // new code affects Mode.
                message = string.Format("Thank you.{0}{0}Updated license information will be effective the next time you start the application.", Environment.NewLine);
                if (notifyMessage != null)
                {
                    notifyMessage(LicenseStatus.WRITE_SUCCESS, message);
                }
            }
        }

        #endregion

        #region Property Changed Event Handling

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            // Raised on the shared instance as sender, which is this object since only one
            // instance is ever created.
            if (Instance.PropertyChanged != null)
            {
                Instance.PropertyChanged(Instance, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
