/*
 * Exposes host and installation settings through a static facade whose every property forwards to
 * one HostEnvironmentImp instance kept in a static field. Initialize builds that instance from a
 * product name and three flag values. It must run before any property or ToString is read, because
 * those members use the field without a null check and would throw NullReferenceException. Calling
 * Initialize again replaces the instance, and Reset_DO_NOT_USE clears it so IsInitialized reads
 * false again. HostEnvironmentException, an InvalidOperationException, adds a constructor that
 * formats its message with arguments.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.Serialization;

namespace TelveLix.Utils
{
    public static class HostEnvironment
    {
        /// <summary>
        /// Shared state for the whole facade: null until Initialize runs and again after
        /// Reset_DO_NOT_USE. Reads and assignments take no lock, and a later Initialize simply
        /// overwrites the earlier instance.
        /// </summary>
        private static HostEnvironmentImp m_imp;

        /// <summary>
        /// Tells whether HostEnvironment has been initialized yet.
        /// </summary>
        public static bool IsInitialized
        {
            [DebuggerStepThrough]
            get
            {
                // Callers can check this before reading the forwarding properties, which fail with
                // NullReferenceException while the field is null.
                return m_imp != null;
            }
        }

        /// <summary>
        /// Initializes host environment with the specified core product.
        /// </summary>
        public static void Initialize(
                string externalProductName,
                HostEnvironmentInstallFlags installFlags,
                HostEnvironmentUserFlags userFlags,
                HostEnvironmentSpecialFlags specialFlags )
        {
            // There is no check for an existing instance, so each call builds a fresh
            // HostEnvironmentImp and drops the previous one. Values read afterwards come from the
            // latest arguments.
            m_imp = new HostEnvironmentImp(
                        externalProductName,
                        installFlags, userFlags, specialFlags );
        }

        /// <summary>
        /// Returns an informative string about the host environment.
        /// </summary>
        /// <returns>
        /// an informative string about the host environment
        /// </returns>
        public static string ToString()
        {
            // This static member shares its name with object.ToString, so calls made through the
            // HostEnvironment type reach this one. The text comes entirely from the implementation
            // instance.
            return m_imp.ToString();
        }

        /// <summary>
        /// resets the static class: needed for test cases!
        /// </summary>
        public static void Reset_DO_NOT_USE()
        {
            // Returns the facade to its uninitialized state so a following Initialize can start
            // from scratch; property reads in between throw NullReferenceException.
            m_imp = null;
        }

        /********************************************************************
         *
         * PROPERTIES
         *
         ********************************************************************/
        public static string UserDirectory
        {
            [DebuggerStepThrough]
            get
            {
                // Like each property below, this getter only forwards to the same-named member of
                // the instance. DebuggerStepThrough makes the debugger step over these one-line
                // wrappers.
                return m_imp.UserDirectory;
            }
        }

        public static string TempDirectory
        {
            [DebuggerStepThrough]
            get
            {
                return m_imp.TempDirectory;
            }
        }

        public static string LogDirectory
        {
            [DebuggerStepThrough]
            get
            {
                return m_imp.LogDirectory;
            }
        }

        public static string DatabaseDirectory
        {
            [DebuggerStepThrough]
            get
            {
                return m_imp.DatabaseDirectory;
            }
        }

        public static string UserJpeg2000Directory
        {
            [DebuggerStepThrough]
            get
            {
                return m_imp.UserJpeg2000Directory;
            }
        }

        public static string UserCrsFile
        {
            [DebuggerStepThrough]
            get
            {
                return m_imp.UserCrsFile;
            }
        }

        public static string UserDocumentsDirectory
        {
            [DebuggerStepThrough]
            get
            {
                return m_imp.UserDocumentsDirectory;
            }
        }

        public static string UserLocalHistogramDirectory
        {
            [DebuggerStepThrough]
            get
            {
                return m_imp.UserLocalHistogramDirectory;
            }
        }

        public static string Version
        {
            [DebuggerStepThrough]
            get
            {
                return m_imp.Version;
            }
        }

        public static string Processor
        {
            [DebuggerStepThrough]
            get
            {
                return m_imp.Processor;
            }
        }

        public static string ExternalProductName
        {
            [DebuggerStepThrough]
            get
            {
                return m_imp.ExternalProductName;
            }
        }
        public static string AssemblyProductName
        {
            [DebuggerStepThrough]
            get
            {
                return m_imp.AssemblyProductName;
            }
        }

        public static string CompanyName
        {
            [DebuggerStepThrough]
            get
            {
                return m_imp.CompanyName;
            }
        }

        public static string InstallationDirectory
        {
            [DebuggerStepThrough]
            get
            {
                return m_imp.InstallationDirectory;
            }
        }

        public static string BinDirectory
        {
            [DebuggerStepThrough]
            get
            {
                return m_imp.BinDirectory;
            }
        }

        public static string DocDirectory
        {
            [DebuggerStepThrough]
            get
            {
                return m_imp.DocDirectory;
            }
        }

        public static string EtcDirectory
        {
            [DebuggerStepThrough]
            get
            {
                return m_imp.EtcDirectory;
            }
        }

        public static string WebHelpFile
        {
            [DebuggerStepThrough]
            get
            {
                return m_imp.WebHelpFile;
            }
        }

        public static string CrsFile
        {
            [DebuggerStepThrough]
            get
            {
                return m_imp.CrsFile;
            }
        }

        public static string Jpeg2000Directory
        {
            [DebuggerStepThrough]
            get
            {
                return m_imp.Jpeg2000Directory;
            }
        }

        public static string GmlDirectory
        {
            [DebuggerStepThrough]
            get
            {
                return m_imp.GmlDirectory;
            }
        }

        public static string OracleDirectory
        {
            [DebuggerStepThrough]
            get
            {
                return m_imp.OracleDirectory;
            }
        }
    }

    /// <summary>
    /// Serializable, together with the protected SerializationInfo and StreamingContext
    /// constructor, lets the exception be rebuilt from serialized data.
    /// </summary>
    [Serializable]
    public class HostEnvironmentException : InvalidOperationException
    {
        public HostEnvironmentException()
        {
            // EMPTY
        }

        public HostEnvironmentException( string message )
            : base( message )
        {
            // EMPTY
        }

        public HostEnvironmentException(
            string message,
            Exception inner )
            : base( message, inner )
        {
            // EMPTY
        }

        /// <summary>
        /// Treats message as a composite format string filled from args under the current culture;
        /// for example, "Missing {0}" with "Etc" gives "Missing Etc". A placeholder index beyond
        /// the supplied args makes string.Format throw FormatException. A call with only a string
        /// still binds to the single-string constructor, and a call passing an Exception second
        /// binds to the inner-exception constructor, because those overloads are more specific.
        /// </summary>
        public HostEnvironmentException(
            string message,
            params object[] args )
            : this( string.Format(
                        CultureInfo.CurrentCulture, message, args ) )
        {
            // EMPTY
        }

        protected HostEnvironmentException(
            SerializationInfo info,
            StreamingContext context )
            : base( info, context )
        {
            // EMPTY
        }
    }
}
