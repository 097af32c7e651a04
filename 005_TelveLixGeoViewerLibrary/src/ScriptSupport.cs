/*
 * Compiles a C# script file into a DLL in a new temporary directory and runs it inside a
 * restricted application domain, reporting failures as text instead of throwing them. The first
 * line of a script carries its version, and files below version 3 are rewritten with
 * regular-expression substitutions before compiling. Compilation references the assemblies loaded
 * in the host domain, except for a set of host-only ones. A ScriptLoader proxy created in the
 * sandbox then loads and runs the DLL. WriteScriptHeader and WriteScriptFooter produce the
 * skeleton these scripts use, and the two must bracket the script body.
 */
namespace TelveLix.GeoViewer.Library
{
    using System;
    using System.CodeDom.Compiler;
    using System.IO;
    using System.Reflection;
    using System.Security;
    using System.Security.Permissions;
    using System.Security.Policy;
    using System.Text;
    using System.Text.RegularExpressions;

    using TelveLix.GeoViewer.Base;
    using TelveLix.GeoViewer.Types;

    using LTIGeomIntPoint = TelveLix.GeoViewer.Types.LTIGeomIntPoint;

    internal static class ScriptSupport
    {
        /// <summary>
        /// This is the highest script version accepted. versionString, written by
        /// WriteScriptHeader, carries the same number, so generated scripts read back as version 4.
        /// </summary>
        private const uint version          = 4;

        private const string versionString  = "// script version 4";

        private const uint scriptVersion3 = 3; // 9.0.1 style

        private const uint scriptVersion4 = 4; // 9.1.0.2089 style

        /// <summary>
        /// Reads only the first line and splits it on single spaces, so "// script version 3"
        /// yields 3. A line that does not start with those three words yields 0. An unparsable
        /// fourth word, an empty file or any read error yields Int32.MaxValue, which callers treat
        /// as unknown.
        /// </summary>
        private static uint GetScriptVersion(string filename)
        {
            char[] space = new char[] { ' ' };
            uint fileVersion = Int32.MaxValue; // invalid
            try
            {
                using (FileStream fstream = File.OpenRead(filename))
                using (TextReader treader = new StreamReader(fstream))
                {
                    string firstLine = treader.ReadLine();
                    string[] versionParts = firstLine.Split(space);
                    // "// script version 3"
                    if ((versionParts.Length < 4) ||
                        (versionParts[0] != "//") ||
                        (versionParts[1] != "script") ||
                        (versionParts[2] != "version"))
                    {
                        // Returning 0 instead of the unknown marker makes a header-less file count
                        // as a legacy script below version 3, so it gets translated.
                        return 0;
                    }
                    if (!UInt32.TryParse(versionParts[3], out fileVersion))
                    {
                        fileVersion = Int32.MaxValue; // invalid
                    }
                }
            }
            catch (Exception) { }
            return fileVersion;
        }

        /// <summary>
        /// Unknown (Int32.MaxValue) gives None, anything above 4 gives NeedNewerClient, 0 to 2
        /// gives Translated, and 3 or 4 gives Compatible. The MaxValue test must come first because
        /// that value is also greater than 4. For example, a file whose first line is ordinary code
        /// reads as 0 and is reported as Translated.
        /// </summary>
        public static ScriptCompatibility ScriptVersionIsCompatible(string filename)
        {
            uint scriptVersion = GetScriptVersion(filename);
            if (scriptVersion == Int32.MaxValue)
            {
                return ScriptCompatibility.None; // No clue
            }
            if (scriptVersion > version)
            {
                return ScriptCompatibility.NeedNewerClient; // script is newer than this dll
            }
            if (scriptVersion < scriptVersion3)
            {
                return ScriptCompatibility.Translated; // translate down
            }
            return ScriptCompatibility.Compatible;
        }

        /// <summary>
        /// find is a regular expression, not literal text, which is why the callers escape the
        /// square brackets and the dot before CMD_.
        /// </summary>
        private static string ReplaceString(string script, string find, string replace)
        {
            return Regex.Replace(script, find, replace);
        }

        /// <summary>
        /// Reads the whole legacy script, applies three substitutions, writes the result as
        /// translatedScript.gvp in tempDir and returns that path. The substitutions swap the old
        /// using directive for the two current namespaces, wrap the dispatcher argument in
        /// CommandDispatchShim, and delete the hasUserBounds statements.
        /// </summary>
        private static string TranslateLegacyScriptFile(string scriptFile, string tempDir)
        {
            string translatedFile = Path.Combine(tempDir, "translatedScript.gvp");

            string script = String.Empty;
            using (FileStream sstream = File.OpenRead(scriptFile))
            using (TextReader sreader = new StreamReader(sstream))
            {
                script = sreader.ReadToEnd();
            }

            script = ReplaceString(script, "using TelveLix.GeoViewerLib;",
                String.Format("using TelveLix.GeoViewer.Library;{0}using TelveLix.GeoViewer.Types;", Environment.NewLine));
            script = ReplaceString(script, @"CommandDispatch cd = args\[0\] as CommandDispatch;",
                                    @"CommandDispatchShim cd = new CommandDispatchShim((CommandDispatch)args[0]);");
            // Without RegexOptions.Singleline, .*? cannot cross a line break, so this removal only
            // happens when everything from hasUserBounds to the CMD_SetGradientUserMinMax call
            // sits on one line.
            script = ReplaceString(script, @"bool hasUserBounds = .*?cd\.CMD_SetGradientUserMinMax\(hasUserBounds, Infinity, -Infinity\);",
                                    @"");

            using (FileStream tstream = File.OpenWrite(translatedFile))
            using (TextWriter twriter = new StreamWriter(tstream))
            {
                twriter.Write(script);
            }

            return translatedFile;
        }

        /// <summary>
        /// Returns true only when errorString stays empty, because every failure is caught and
        /// turned into that string. The steps run in a fixed order: translate if needed, compile
        /// into tempDir, build the sandbox, then create, initialize and invoke the loader inside
        /// it.
        /// </summary>
        public static bool ExecuteScript(string scriptFile, CommandDispatch commandDispatch, out string errorString)
        {
            errorString = String.Empty;
            bool translated = false;
            try
            {
                // A random name under the system temp path gives each run its own directory for
                // the translated source, the DLL and the compiler's temp files.
                DirectoryInfo info = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
                string tempDir = info.FullName;
                string runningDir = AppDomain.CurrentDomain.BaseDirectory; // directory in which GeoViewer.exe runs

                // Legacy and header-less files (version 0 to 2) are translated. An unreadable
                // header (Int32.MaxValue) is not.
                if (GetScriptVersion(scriptFile) < scriptVersion3)
                {
                    scriptFile = TranslateLegacyScriptFile(scriptFile, tempDir);
                    translated = true;
                }

                CompileSourceCode(scriptFile, "script.dll", tempDir, translated);

                // The sandbox starts with no permissions. It is then granted only execution,
                // restricted reflection, full file access to this run's directory and the shared
                // sandbox temp directory, and read access to the program directory.
                PermissionSet permissionSet = new PermissionSet(PermissionState.None);
                permissionSet.AddPermission(new SecurityPermission(SecurityPermissionFlag.Execution));
                permissionSet.AddPermission(new ReflectionPermission(ReflectionPermissionFlag.RestrictedMemberAccess));
                permissionSet.AddPermission(new FileIOPermission(FileIOPermissionAccess.AllAccess, tempDir));
                permissionSet.AddPermission(new FileIOPermission(FileIOPermissionAccess.AllAccess, HostEnvironment.SandboxSharedTempDirectory));
                permissionSet.AddPermission(new FileIOPermission(FileIOPermissionAccess.Read, runningDir));

                AppDomainSetup setup = new AppDomainSetup();
                setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
                setup.DisallowCodeDownload = true;

                Evidence evidence = new Evidence();
                evidence.AddHostEvidence(new Zone(SecurityZone.Internet));
                evidence.AddHostEvidence(new Url(tempDir));

                // Passed as the last argument of CreateDomain, this strong name gives full trust
                // inside the sandbox to assemblies that carry it, here the assembly defining
                // StatusException.
                StrongName assemblyName = typeof(StatusException).Assembly.Evidence.GetHostEvidence<StrongName>(); // TelveLix.GeoViewer.Base
                AppDomain appDomain = AppDomain.CreateDomain("sandbox", evidence, setup, permissionSet, assemblyName);

                string executingAssembly = Assembly.GetExecutingAssembly().GetName().Name;
                string typeName = typeof(ScriptLoader).FullName; // TelveLix.GeoViewer.Library.ScriptLoader
                string sourceFile = String.Empty;
                try
                {
                    // Because ScriptLoader derives from MarshalByRefObject, this is a proxy, and
                    // the DLL is loaded and run in the sandbox domain rather than here.
                    ScriptLoader loader = (ScriptLoader)appDomain.CreateInstanceAndUnwrap(executingAssembly, typeName);

                    // sourceFile becomes non-empty only at this point, and the finally block
                    // relies on that to decide whether to delete tempDir.
                    sourceFile = Path.Combine(tempDir, "script.dll");
                    loader.Initialize(sourceFile, "GeoViewerScriptNamespace.Script", commandDispatch);
                    loader.Invoke();
                }
                catch (TargetInvocationException exp)
                {
                    // Exceptions from the script arrive wrapped by the reflection call. The inner
                    // message is appended, and when the cause is a failed security demand, so are
                    // the flags of the SecurityPermission that was demanded.
                    errorString = exp.Message;
                    if (exp.InnerException != null)
                    {
                        errorString += String.Format("{0}InnerException:{0}{1}", Environment.NewLine, exp.InnerException.Message);

                        if (exp.InnerException.GetType().Equals(typeof(System.Security.SecurityException)) &&
                            ((SecurityException)exp.InnerException).Action == SecurityAction.Demand)
                        {
                            SecurityPermission perm = ((SecurityException)exp.InnerException).Demanded as SecurityPermission;
                            if (perm != null)
                            {
                                errorString += String.Format("{0}Demanded Flags: {1}", Environment.NewLine, perm.Flags.ToString());
                            }
                        }
                    }
                }
                catch (Exception exp)
                {
                    errorString = exp.Message;
                    if (exp.InnerException != null)
                    {
                        errorString += String.Format("{0}InnerException:{0}{1}", Environment.NewLine, exp.InnerException.Message);
                    }
                }
                finally
                {
                    AppDomain.Unload(appDomain);

                    if (!String.IsNullOrEmpty(sourceFile))
                    {
                        Directory.Delete(tempDir, true); // contains the script and the dll (and maybe tempfiles)
                    }
                }
            }
            catch (Exception exp)
            {
                // Failures outside the sandbox call end up here, including the compile errors
                // thrown by CompileSourceCode.
                errorString = exp.Message;
            }

            return String.IsNullOrEmpty(errorString);
        }

        /// <summary>
        /// Compiles one source file into dllFile inside tempDir, with debug information, warning
        /// level 4 and warnings treated as errors. On errors it throws an ApplicationException
        /// listing the entry count and each entry's line and text, which ExecuteScript then
        /// reports.
        /// </summary>
        public static void CompileSourceCode(string sourceFile, string dllFile, string tempDir, bool isTranslated)
        {
            const string cs           = "CSharp";

            if (!Directory.Exists(tempDir))
            {
                throw new ApplicationException("Temporary directory does not exist: " + tempDir);
            }

            CodeDomProvider provider = CodeDomProvider.CreateProvider(cs);

            CompilerParameters compilerParameters = new CompilerParameters();
            compilerParameters.GenerateInMemory = false;
            compilerParameters.GenerateExecutable = false;
            compilerParameters.OutputAssembly = Path.Combine(tempDir, dllFile);
            compilerParameters.TempFiles = new TempFileCollection(tempDir);
            compilerParameters.TreatWarningsAsErrors = true;
            compilerParameters.WarningLevel = 4;
            compilerParameters.IncludeDebugInformation = true;

            AddAllAssemblies(compilerParameters, isTranslated);

            CompilerResults compileResults = provider.CompileAssemblyFromFile(compilerParameters, sourceFile);
            if (compileResults.Errors.HasErrors)
            {
                StringBuilder errorStr = new StringBuilder();
                string newline = Environment.NewLine;

                errorStr.AppendFormat("Script: " + newline + "Errors:  {0}" + newline + newline, compileResults.Errors.Count);
                for (int i = 0; i < compileResults.Errors.Count; i++)
                {
                    errorStr.AppendFormat("Line {0}:  {1}" + newline + newline, compileResults.Errors[i].Line.ToString(), compileResults.Errors[i].ErrorText);
                }

                throw new ApplicationException(errorStr.ToString());
            }
        }

        /// <summary>
        /// References every assembly loaded in the current domain by the path taken from its code
        /// base, skipping host libraries matched by case-insensitive substring. LtiTreeControl.dll
        /// is referenced only for translated scripts. If any loaded assembly's path does not exist
        /// as a file, an exception is thrown.
        /// </summary>
        private static void AddAllAssemblies(CompilerParameters compilerParams, bool isTranslated)
        {
            AppDomain currentDomain = AppDomain.CurrentDomain;
            Assembly[] assemblies = currentDomain.GetAssemblies();

            string location;
            string prefix;

            foreach (Assembly asm in assemblies)
            {
                location = asm.GetName().CodeBase;
                prefix = "file:///";
                if (location.StartsWith(prefix))
                {
                    location = location.Substring(prefix.Length);
                }
                if (!File.Exists(location))
                {
                    throw new ApplicationException("Unable to load refrenced assembly " + asm.GetName().CodeBase);
                }

                if (!location.ToLowerInvariant().Contains("GeoViewer.exe".ToLowerInvariant()) &&
                    !location.ToLowerInvariant().Contains("GeoViewer.External.dll".ToLowerInvariant()) &&
                    !location.ToLowerInvariant().Contains("ColorPicker.dll".ToLowerInvariant()) &&
                    !location.ToLowerInvariant().Contains("LidarD3DImage.dll".ToLowerInvariant()) &&
                    !location.ToLowerInvariant().Contains("LidarRenderer.dll".ToLowerInvariant()) &&
                    !location.ToLowerInvariant().Contains("log4net.dll".ToLowerInvariant()))
                {
                    if (!isTranslated && location.ToLowerInvariant().Contains("LtiTreeControl.dll".ToLowerInvariant()))
                    {
                        continue;
                    }

                    compilerParams.ReferencedAssemblies.Add(location);
                }
            }
        }

        /// <summary>
        /// Writes the version 4 line first so that GetScriptVersion reads it back, then comment
        /// lines, the using directives and the opening of
        /// GeoViewerScriptNamespace.GeoViewerScriptClass.Script. These names match what
        /// ScriptLoader creates and invokes, and the blocks opened here stay open until
        /// WriteScriptFooter.
        /// </summary>
        public static void WriteScriptHeader(TextWriter writer)
        {
            string dateTimeString = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss tt");

            writer.WriteLine(versionString);
            writer.WriteLine("// script generated at {0}", dateTimeString);
            writer.WriteLine("// by {0} on machine {1}", Environment.UserName, Environment.MachineName);
            writer.WriteLine("// GeoViewer version " + HostEnvironment.Version.ToString());

            writer.WriteLine("");
            writer.WriteLine("using System;");
            writer.WriteLine("using System.Text;");
            writer.WriteLine("using System.Collections.Generic;");
            writer.WriteLine("using System.Windows.Media;");
            writer.WriteLine("");
            writer.WriteLine("using TelveLix.GeoViewer.Library;");
            writer.WriteLine("using TelveLix.GeoViewer.Types;");
            writer.WriteLine("");

            writer.WriteLine("namespace GeoViewerScriptNamespace");
            writer.WriteLine("{");
            writer.WriteLine("   public class GeoViewerScriptClass");
            writer.WriteLine("   {");
            writer.WriteLine("      public int Script(params object[] args)");
            writer.WriteLine("      {");
            writer.WriteLine("         CommandDispatch cd = args[0] as CommandDispatch;");
        }

        /// <summary>
        /// Returns 0 from Script and closes the three blocks that WriteScriptHeader left open.
        /// </summary>
        public static void WriteScriptFooter(TextWriter writer)
        {
            writer.WriteLine("         return 0;");
            writer.WriteLine("      }"); // Script fcn
            writer.WriteLine("   }"); // GeoViewerScriptClass
            writer.WriteLine("}");
        }
    }
}
