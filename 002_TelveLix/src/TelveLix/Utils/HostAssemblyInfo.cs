using System;
using System.Reflection;

namespace TelveLix.Utils
{
    /// <summary>
    /// Convenient to call functions like Version and Product rather than fetching an extra attribute.
    /// </summary>
    public static class HostAssemblyInfo
    {
        public static Assembly Assembly
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return Assembly.GetEntryAssembly();
            }
        }

        public static Version Version
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return Assembly.GetName().Version;
            }
        }

        public static string Product
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                object[] attributes =
                    Assembly.GetCustomAttributes(
                        typeof(AssemblyProductAttribute), false );
                if (attributes == null || attributes.Length == 0)
                    return string.Empty;
                return ((AssemblyProductAttribute) attributes[0]).Product;
            }
        }

        public static string Configuration
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                object[] attributes =
                    HostAssemblyInfo.Assembly.GetCustomAttributes(
                        typeof(AssemblyConfigurationAttribute), false);
                if (attributes == null || attributes.Length == 0)
                    return string.Empty;
                return ((AssemblyConfigurationAttribute)attributes[0]).Configuration;
            }
        }

        public static string Company
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                object[] attributes =
                    HostAssemblyInfo.Assembly.GetCustomAttributes(
                        typeof(AssemblyCompanyAttribute), false);
                if (attributes == null || attributes.Length == 0)
                    return string.Empty;
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }

        public static string Copyright
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                object[] attributes =
                    Assembly.GetCustomAttributes(
                        typeof( AssemblyCopyrightAttribute ), false );
                if (attributes == null || attributes.Length == 0)
                    return string.Empty;
                return ((AssemblyCopyrightAttribute) attributes[0]).Copyright;
            }
        }

        public static string Legal
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                object[] attributes = HostAssemblyInfo.Assembly.GetCustomAttributes(
                    typeof(AssemblyTrademarkAttribute), false);
                if (attributes == null || attributes.Length == 0)
                    return string.Empty;
                return ((AssemblyTrademarkAttribute)attributes[0]).Trademark;
            }
        }

        public static bool? IsDebugBuild
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                string configLower = Configuration.ToLowerInvariant();
                if (string.IsNullOrEmpty( configLower ))
                    return null;

                if (configLower.Contains("debug"))
                    return true;
                if (configLower.Contains("release"))
                    return false;
                return null;
            }
        }

        public static bool? Is64BitBuild
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                string configLower = Configuration.ToLowerInvariant();
                if (string.IsNullOrEmpty( configLower ))
                    return null;
                if (configLower.Contains("win64"))
                    return true;
                if (configLower.Contains("win32"))
                    return false;
                return null;
            }
        }

        static string threeway( bool? b, string ifNull, string ifTrue,
                                string ifFalse )
        {
            if (!b.HasValue)
                return ifNull;
            if (b == true)
                return ifTrue;
            return ifFalse;
        }

        public static string Get32or64BitBuildString()
        {
            return threeway( Is64BitBuild, string.Empty, "64-bit", "32-bit" );
        }

        public static string GetDebugOrReleaseBuildString()
        {
            return threeway( IsDebugBuild, string.Empty,"Debug", "Release" );
        }
    }
}
