/*
 * Resolves and checks every install, user and helper path the application uses, along with
 * version, processor and company strings taken from HostAssemblyInfo. The constructor validates
 * the product name, then runs the Setup methods with verification switched off, because later
 * paths are built from earlier ones through the guarded property getters. After setup it turns
 * verification on and runs the Process methods. These check or create each directory or file whose
 * Require flag was passed, export the GDAL and PROJ variables and extend PATH. From then on a
 * guarded getter throws InvalidOperationException unless its flag was declared, while ToString
 * lifts that guard briefly to report all paths, memory and disk space.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Configuration;


namespace TelveLix.Utils
{
  //==================================


  /// <summary>
  ///  Provides information about installation paths, user paths, etc.
  /// </summary>
  /// <remarks>
  ///  Rather than "hard-coding" paths, this class provides programmatic access
  ///  to file and directory locations.
  /// </remarks>
  internal class HostEnvironmentImp
  {
    //---------------------------
    
    
    private HostEnvironmentInstallFlags m_installFlags;
    private HostEnvironmentUserFlags m_userFlags;
    private HostEnvironmentSpecialFlags m_specialFlags;
    /// <summary>
    /// While true, Verify returns at once. It is true during the constructor's Setup calls and
    /// inside ToString and false otherwise, so the public getters enforce declared flags only after
    /// construction.
    /// </summary>
    private bool m_verificationDisabled;


    // Strings
    private string m_externalProductName;


    //---------------------------


    // Paths specified by the user.
    private string m_userDirectory;
    /// <summary>
    /// Path of the per-user configuration file from System.Configuration; its property is private
    /// and has no flag check.
    /// </summary>
    private string m_userConfigFile;
    private string m_tempDirectory;
    private string m_logDirectory;
    private string m_databaseDirectory;
    private string m_userJpeg2000Directory;
    private string m_userDocumentsDirectory;
    private string m_userLocalHistogramDirectory;
    private string m_userCrsFile;


    // Product paths
    private string m_installationDirectory;
    private string m_binDirectory;
    private string m_docDirectory;
    private string m_etcDirectory;
    private string m_webHelpFile;
    private string m_crsFile;
    private string m_jpeg2000Directory;
    private string m_gmlDirectory;
    private string m_oracleDirectory;
    private string m_gdalDataDirectory;
    private string m_projSoFile;
    private string m_projLibDirectory;


    /// <summary>
    ///  Constructs a HostEnvironment object.
    /// </summary>
    public HostEnvironmentImp( 
      string externalProductName, 
      HostEnvironmentInstallFlags installFlags, 
      HostEnvironmentUserFlags userFlags, 
      HostEnvironmentSpecialFlags specialFlags )
    {
      // Null and empty names both raise ArgumentNullException, since the name becomes a folder
      // segment under the user and histogram directories.
      if( String.IsNullOrEmpty( externalProductName ) )
      {
        throw new ArgumentNullException( "externalProductName" );
      }

      Char[] invalidChars = Path.GetInvalidPathChars();
      if( ( externalProductName.IndexOfAny( invalidChars ) != -1 ) )
      {
        throw new ArgumentException( "Product contains invalid characters", "externalProductName" );
      }

      // Backslash, slash and asterisk are rejected on top of the platform's invalid path
      // characters, so the name stays a single path segment when combined into the user paths.
      if( ( externalProductName.IndexOf( @"\" ) != -1 ) ||
          ( externalProductName.IndexOf( @"/" ) != -1 ) || 
          ( externalProductName.IndexOf( @"*" ) != -1 ) )
      {
        throw new ArgumentException( "Product may not contain a directory separator character", "externalProductName" );
      }


      m_installFlags = installFlags;
      m_userFlags = userFlags;
      m_specialFlags = specialFlags;
      m_externalProductName = externalProductName;
      // Verification stays off while the Setup methods run, because they read properties such as
      // UserDirectory, InstallationDirectory and EtcDirectory whose getters would otherwise throw
      // for undeclared flags.
      m_verificationDisabled = true;


      // Housekeeping
      SetupVersion();
      // Version, set just above, and CompanyName, set two lines below, must both exist before
      // SetupUserDirectory joins them into the user path, which is why the housekeeping calls come
      // first.
      SetupProcessor();
      SetAssemblyProductName();
      SetupCompanyName();

      // User directories
      SetupUserDirectory();
      // Temp, log, database, jpeg2000 and user CRS paths all sit under UserDirectory, so
      // SetupUserDirectory must run before them; the histogram path in turn needs
      // UserDocumentsDirectory set first.
      SetupUserConfigFile();
      SetupTempDirectory();
      SetupLogDirectory();
      SetupDatabaseDirectory();
      SetupUserJpeg2000Directory();
      SetupUserCrsFile();
      SetupUserDocumentsDirectory();
      SetupUserLocalHistogramDirectory();

      // Installation directories
      SetupInstallationDirectory();
      // Bin, doc and etc hang off InstallationDirectory, WebHelp needs DocDirectory, CRS, jpeg2000
      // and GML need EtcDirectory, and Oracle needs BinDirectory, so this order must hold if calls
      // are added or moved.
      SetupBinDirectory();
      SetupDocDirectory();
      SetupEtcDirectory();
      SetupWebHelpFile();
      SetupCrsFile();
      SetupJpeg2000Directory();
      SetupGmlDirectory();
      SetupOracleDirectory();
      SetupGdalDataDirectory();
      SetupProjSoFile();
      SetupProjLibDirectory();


      // Verification is switched on before the Process methods; they only read getters behind
      // matching IsSet tests, so they do not trip it.
      m_verificationDisabled = false;
      // Install checks run first and only read the disk, user checks may create directories, and
      // special flags set process environment variables and validate the housekeeping strings. Any
      // failed check throws HostEnvironmentException out of the constructor.
      ProcessInstallFlags();
      ProcessUserFlags();
      ProcessSpecialFlags();
    }


    //===============================


    private bool IsSet( HostEnvironmentInstallFlags flag )
    {
      // True only when every bit of flag is present, so a combined flag needs all its parts
      // declared; a zero-valued flag always counts as set.
      return ( ( m_installFlags & flag ) == flag );
    }

    private bool IsSet( HostEnvironmentUserFlags flag )
    {
      return ( ( m_userFlags & flag ) == flag );
    }

    private bool IsSet( HostEnvironmentSpecialFlags flag )
    {
      return ( ( m_specialFlags & flag ) == flag );
    }

    private void Verify( HostEnvironmentInstallFlags flag )
    {
      if( m_verificationDisabled ) 
      { 
        return; 
      }

      if( IsSet( flag ) ) 
      { 
        return; 
      }

      // Reaching here means a guarded getter was read after construction without its Require flag
      // having been passed to the constructor.
      throw new InvalidOperationException( "Install flag was used but not declared to HostEnvironment: " + flag.ToString() );
    }

    private void Verify( HostEnvironmentUserFlags flag )
    {
      if( m_verificationDisabled ) 
      { 
        return; 
      }

      if( IsSet( flag ) ) 
      { 
        return; 
      }

      throw new InvalidOperationException( "User flag was used but not declared to HostEnvironment: " + flag.ToString() );
    }

    private void Verify( HostEnvironmentSpecialFlags flag )
    {
      if( m_verificationDisabled )
      {
        return;
      }

      if( IsSet( flag ) )
      {
        return;
      }

      throw new InvalidOperationException( "Special flag was used but not declared to HostEnvironment: " + flag.ToString() );
    }


    //===============================


    private void UpdateEnvironmentVariable( String variable, String value )
    {
      // Adds value to a process environment variable. A missing or empty variable is set to value;
      // otherwise value is appended after a semicolon, so PATH "A;B" with value "C" becomes
      // "A;B;C".
      String currentValue = Environment.GetEnvironmentVariable( variable );

      // Don't overwrite any variables that already exist, they might be set just for debugging
      if( !String.IsNullOrEmpty( currentValue ) )
      {
        // Don't append more than once
        if( !currentValue.Contains( value ) )
        {
          // Contains is a plain substring test, so a value already found anywhere in the string,
          // even inside a longer entry, is not appended again; repeating a call with the same
          // value changes nothing.
          currentValue += String.Concat( ";", value );
        }
      }
      else
      {
        currentValue = value; 
      }

      // The two-argument overload changes only this process's environment block, which processes
      // started from it afterwards inherit.
      Environment.SetEnvironmentVariable( variable, currentValue );
    }


    //===============================


    private void ProcessInstallFlags()
    {
      // Product locations
      if( this.IsSet( HostEnvironmentInstallFlags.RequireInstallationDirectory ) )
      {
        // Install paths are only checked for existence and are never created; a missing one throws
        // HostEnvironmentException.
        ValidateReadDirectory( this.InstallationDirectory, "Installation" );
      }
      if( this.IsSet( HostEnvironmentInstallFlags.RequireBinDirectory ) )
      {
        ValidateReadDirectory( this.BinDirectory, "Bin" );
      }
      if( this.IsSet( HostEnvironmentInstallFlags.RequireDocDirectory ) )
      {
        ValidateReadDirectory( this.DocDirectory, "Doc" );
      }
      if( this.IsSet( HostEnvironmentInstallFlags.RequireEtcDirectory ) )
      {
        ValidateReadDirectory( this.EtcDirectory, "Etc" );
      }
      if( this.IsSet( HostEnvironmentInstallFlags.RequireWebHelpFile ) )
      {
        ValidateReadFile( this.WebHelpFile, "WebHelp" );
      }
      if( this.IsSet( HostEnvironmentInstallFlags.RequireCrsFile ) )
      {
        ValidateReadFile( this.CrsFile, "Crs" );
      }
      if( this.IsSet( HostEnvironmentInstallFlags.RequireJpeg2000Directory ) )
      {
        ValidateReadDirectory( this.Jpeg2000Directory, "Jpeg2000" );
      }
      if( this.IsSet( HostEnvironmentInstallFlags.RequireGmlDirectory ) )
      {
        ValidateReadDirectory( this.GmlDirectory, "Gml" );
      }
      if( this.IsSet( HostEnvironmentInstallFlags.RequireOracleDirectory ) )
      {
        ValidateReadDirectory( this.OracleDirectory, "Oracle" );
      }
    }

    private void ProcessUserFlags()
    {
      // User directories
      if( this.IsSet( HostEnvironmentUserFlags.RequireUserDirectory ) )
      {
        // The user directory is created if absent and must then be writable;
        // Directory.CreateDirectory also builds missing parents such as the company and product
        // folders.
        ValidateWriteDirectory( this.UserDirectory, "User", false );
      }
      if( this.IsSet( HostEnvironmentUserFlags.RequireTempDirectory ) )
      {
        ValidateWriteDirectory( this.TempDirectory, "Temp", true );
      }
      if( this.IsSet( HostEnvironmentUserFlags.RequireDatabaseDirectory ) )
      {
        ValidateWriteDirectory( this.DatabaseDirectory, "Database", true );
      }
      if( this.IsSet( HostEnvironmentUserFlags.RequireLogDirectory ) )
      {
        ValidateWriteDirectory( this.LogDirectory, "Log", true );
      }
      if( this.IsSet( HostEnvironmentUserFlags.RequireUserCrsFile ) )
      {
        ValidateWriteFile( this.UserCrsFile, "UserCrs" );
      }
      if( this.IsSet( HostEnvironmentUserFlags.RequireUserJpeg2000Directory ) )
      {
        ValidateWriteDirectory( this.UserJpeg2000Directory, "jpeg2000", true );
      }
      if( this.IsSet( HostEnvironmentUserFlags.RequireDocumentsDirectory ) )
      {
        ValidateWriteDirectory( this.UserDocumentsDirectory, "Documents", true );
      }
      if( this.IsSet( HostEnvironmentUserFlags.RequireLocalHistogramDirectory ) )
      {
        ValidateWriteDirectory( this.UserLocalHistogramDirectory, "Local Histograms", true );
      }
    }

    private void ProcessSpecialFlags()
    {
      // Special Stuff
      if( this.IsSet( HostEnvironmentSpecialFlags.RequireGdal ) )
      {
        // GDAL_DATA is replaced outright rather than appended like PATH below, and the directory
        // it names must already exist.
        Environment.SetEnvironmentVariable( "GDAL_DATA", this.GdalDataDirectory );
        ValidateReadDirectory( this.GdalDataDirectory, "GdalData" );
        ValidateEnvironmentVariable( "GDAL_DATA" );
      }
      if( this.IsSet( HostEnvironmentSpecialFlags.RequireProj ) )
      {
        // PROJSO names the proj.dll file and PROJ_LIB its data folder; only the file is checked on
        // disk, while PROJ_LIB is checked only as a non-empty variable.
        Environment.SetEnvironmentVariable( "PROJSO", this.ProjSoFile );
        Environment.SetEnvironmentVariable( "PROJ_LIB", this.ProjLibDirectory );
        ValidateReadFile( this.ProjSoFile, "ProjSo" );
        ValidateEnvironmentVariable( "PROJSO" );
        ValidateEnvironmentVariable( "PROJ_LIB" );
      }
      // These two tests use install flags, so PATH gains the bin and Oracle directories whenever
      // those directories were required, independent of the special flags; bin is appended before
      // Oracle.
      if( this.IsSet( HostEnvironmentInstallFlags.RequireBinDirectory ) )
      {
        UpdateEnvironmentVariable( "PATH", this.BinDirectory );
      }
      if( this.IsSet( HostEnvironmentInstallFlags.RequireOracleDirectory ) )
      {
        UpdateEnvironmentVariable( "PATH", this.OracleDirectory );
      }

      // Housekeeping stuff
      ValidateString( this.Version, "Version" );
      // Version, Processor and CompanyName are checked regardless of flags, so an empty value
      // makes construction fail.
      ValidateString( this.Processor, "Processor" );
      ValidateString( this.CompanyName, "CompanyName" );
    }


    //==================================


    private void SetupUserDirectory()
    {

      // LTX_USER_FOLDER, when set and non-empty, replaces the roaming application-data folder as
      // the base.
      String dir = Environment.GetEnvironmentVariable( "LTX_USER_FOLDER" );

      if( String.IsNullOrEmpty( dir ) )
      {
        dir = Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData );
      }
      dir = Path.Combine( dir, this.CompanyName );
      dir = Path.Combine( dir, this.ExternalProductName );
      dir = Path.Combine( dir, this.Version );


      this.UserDirectory = dir;
    }


    /// <summary>
    /// Guarded by RequireUserDirectory after construction; TempDirectory, LogDirectory,
    /// DatabaseDirectory, UserJpeg2000Directory and UserCrsFile are all derived from it.
    /// </summary>
    public String UserDirectory
    {
      get
      {
        Verify( HostEnvironmentUserFlags.RequireUserDirectory );
        return m_userDirectory;
      }
      private set
      {
        m_userDirectory = value;
      }
    }


    //---------------------------


    private void SetupUserConfigFile()
    {
      // PerUserRoamingAndLocal yields the local per-user config location; only its path is kept.
      Configuration config = ConfigurationManager.OpenExeConfiguration( ConfigurationUserLevel.PerUserRoamingAndLocal );
      m_userConfigFile = config.FilePath;
    }


    /// <summary>
    /// Unlike the other paths, this one has no Require flag and is never validated.
    /// </summary>
    private String UserConfigFile
    {
      get
      {
        return m_userConfigFile;
      }
      set
      {
        m_userConfigFile = value;
      }
    }


    //---------------------------


    private void SetupTempDirectory()
    {
      // For example <UserDirectory>\temp; log, db and jpeg2000 below follow the same pattern.
      this.TempDirectory = Path.Combine( UserDirectory, "temp" );
    }


    public String TempDirectory
    {
      get
      {
        Verify( HostEnvironmentUserFlags.RequireTempDirectory );
        return m_tempDirectory;
      }
      private set
      {
        m_tempDirectory = value;
      }
    }


    //---------------------------


    private void SetupLogDirectory()
    {
      m_logDirectory = Path.Combine( UserDirectory, "log" );
    }


    public String LogDirectory
    {
      get
      {
        Verify( HostEnvironmentUserFlags.RequireLogDirectory );
        return m_logDirectory;
      }
      private set
      {
        m_logDirectory = value;
      }
    }


    //---------------------------


    private void SetupDatabaseDirectory()
    {
      m_databaseDirectory = Path.Combine( UserDirectory, "db" );
    }


    public String DatabaseDirectory
    {
      get
      {
        Verify( HostEnvironmentUserFlags.RequireDatabaseDirectory );
        return m_databaseDirectory;
      }
      private set
      {
        m_databaseDirectory = value;
      }
    }


    //---------------------------


    private void SetupUserJpeg2000Directory()
    {
      m_userJpeg2000Directory = Path.Combine( UserDirectory, "jpeg2000" );
    }


    public String UserJpeg2000Directory
    {
      get
      {
        Verify( HostEnvironmentUserFlags.RequireUserJpeg2000Directory );
        return m_userJpeg2000Directory;
      }
      private set
      {
        m_userJpeg2000Directory = value;
      }
    }


    //---------------------------


    private void SetupUserDocumentsDirectory()
    {
      // Same LTX_USER_FOLDER override as the user directory, but used as is. With the override
      // set, documents point at that folder itself rather than a company, product and version
      // subfolder; otherwise the Personal folder is used.
      String dir = Environment.GetEnvironmentVariable( "LTX_USER_FOLDER" );
      
      if( String.IsNullOrEmpty( dir ) )
      {
        dir = Environment.GetFolderPath( Environment.SpecialFolder.Personal );
      }
      
      this.UserDocumentsDirectory = dir;
    }


    public String UserDocumentsDirectory
    {
      get
      {
        Verify( HostEnvironmentUserFlags.RequireDocumentsDirectory );
        return m_userDocumentsDirectory;
      }
      private set
      {
        m_userDocumentsDirectory = value;
      }
    }


    //---------------------------


    private void SetupUserLocalHistogramDirectory()
    {
      // Builds <UserDocumentsDirectory>\<CompanyName>\<ExternalProductName>\<major>\histograms,
      // reading UserDocumentsDirectory through its getter, so SetupUserDocumentsDirectory must
      // already have run.
      UserLocalHistogramDirectory = Path.Combine( UserDocumentsDirectory, this.CompanyName );
      UserLocalHistogramDirectory = Path.Combine( UserLocalHistogramDirectory, this.ExternalProductName );
      UserLocalHistogramDirectory = Path.Combine( UserLocalHistogramDirectory, HostAssemblyInfo.Version.Major.ToString( CultureInfo.InvariantCulture ) );
      UserLocalHistogramDirectory = Path.Combine( UserLocalHistogramDirectory, "histograms" );
    }


    public String UserLocalHistogramDirectory
    {
      get
      {
        Verify( HostEnvironmentUserFlags.RequireLocalHistogramDirectory );
        return m_userLocalHistogramDirectory;
      }
      private set
      {
        m_userLocalHistogramDirectory = value;
      }
    }


    //---------------------------


    private void SetupUserCrsFile()
    {
      m_userCrsFile = Path.Combine( this.UserDirectory, "user_crs.xml" );
    }


    public String UserCrsFile
    {
      get
      {
        Verify( HostEnvironmentUserFlags.RequireUserCrsFile );
        return m_userCrsFile;
      }
      private set
      {
        m_userCrsFile = value;
      }
    }


    //---------------------------


    private void SetupVersion()
    {
      this.Version = HostAssemblyInfo.Version.ToString();
    }

    
    public String Version
    {
      get;
      private set;
    }


    //---------------------------


    private void SetupProcessor()
    {
      this.Processor = HostAssemblyInfo.Get32or64BitBuildString();
    }

    
    public String Processor
    {
      get;
      private set;
    }


    //---------------------------


    public String ExternalProductName
    {
      get { return m_externalProductName; }
    }


    private void SetAssemblyProductName()
    {
      this.AssemblyProductName = HostAssemblyInfo.Product;
    }


    public String AssemblyProductName
    {
      get;
      private set;
    }


    private void SetupCompanyName()
    {
      this.CompanyName = HostAssemblyInfo.Company;
    }


    public String CompanyName
    {
      get;
      private set;
    }


    //---------------------------


    private void SetupInstallationDirectory()
    {
      // LTX_INSTALL_FOLDER, when set and non-empty, overrides the install root.
      String dir = Environment.GetEnvironmentVariable( "LTX_INSTALL_FOLDER" );

      if( String.IsNullOrEmpty( dir ) )
      {
        String exeDir = Path.GetDirectoryName( Process.GetCurrentProcess().MainModule.FileName );
        // Otherwise the root is the parent of the executable's folder. An executable at
        // <root>\bin\app.exe gives exeDir <root>\bin and dir <root>, so BinDirectory below points
        // back at the executable's own folder.
        dir = Path.GetDirectoryName( exeDir );
      }

      m_installationDirectory = dir;
    }


    public String InstallationDirectory
    {
      get
      {
        Verify( HostEnvironmentInstallFlags.RequireInstallationDirectory );
        return m_installationDirectory;
      }
      private set
      {
        m_installationDirectory = value;
      }
    }


    //---------------------------


    private void SetupBinDirectory()
    {
      m_binDirectory = Path.Combine( this.InstallationDirectory, "bin" );
    }


    public String BinDirectory
    {
      get
      {
        Verify( HostEnvironmentInstallFlags.RequireBinDirectory );
        return m_binDirectory;
      }
      private set
      {
        m_binDirectory = value;
      }
    }


    //---------------------------


    private void SetupDocDirectory()
    {
      m_docDirectory = Path.Combine( this.InstallationDirectory, "doc" );
    }


    public String DocDirectory
    {
      get
      {
        Verify( HostEnvironmentInstallFlags.RequireDocDirectory );
        return m_docDirectory;
      }
      private set
      {
        m_docDirectory = value;
      }
    }


    //---------------------------


    private void SetupEtcDirectory()
    {
      m_etcDirectory = Path.Combine( this.InstallationDirectory, "etc" );
    }


    public String EtcDirectory
    {
      get
      {
        Verify( HostEnvironmentInstallFlags.RequireEtcDirectory );
        return m_etcDirectory;
      }
      private set
      {
        m_etcDirectory = value;
      }
    }


    //---------------------------


    private void SetupWebHelpFile()
    {
      // For example <InstallationDirectory>\doc\WebHelp\index.html, built from DocDirectory.
      String fileName = this.DocDirectory;
      fileName = Path.Combine( fileName, "WebHelp" );
      fileName = Path.Combine( fileName, "index.html" );
      m_webHelpFile = fileName;
    }


    public String WebHelpFile
    {
      get
      {
        Verify( HostEnvironmentInstallFlags.RequireWebHelpFile );
        return m_webHelpFile;
      }
      private set
      {
        m_webHelpFile = value;
      }
    }


    //---------------------------


    private void SetupCrsFile()
    {
      // For example <InstallationDirectory>\etc\epsg\crs.xml, built from EtcDirectory.
      String fileName = this.EtcDirectory;
      fileName = Path.Combine( fileName, "epsg" );
      fileName = Path.Combine( fileName, "crs.xml" );
      m_crsFile = fileName;
    }


    public String CrsFile
    {
      get
      {
        Verify( HostEnvironmentInstallFlags.RequireCrsFile );
        return m_crsFile;
      }
      private set
      {
        m_crsFile = value;
      }
    }


    //---------------------------


    private void SetupJpeg2000Directory()
    {
      String path = this.EtcDirectory;
      path = Path.Combine( path, "jpeg2000" );
      m_jpeg2000Directory = path;
    }


    public String Jpeg2000Directory
    {
      get
      {
        Verify( HostEnvironmentInstallFlags.RequireJpeg2000Directory );
        return m_jpeg2000Directory;
      }
      private set
      {
        m_jpeg2000Directory = value;
      }
    }


    //---------------------------


    private void SetupGmlDirectory()
    {
      String path = this.EtcDirectory;
      path = Path.Combine( path, "gml" );
      m_gmlDirectory = path;
    }


    public String GmlDirectory
    {
      get
      {
        Verify( HostEnvironmentInstallFlags.RequireGmlDirectory );
        return m_gmlDirectory;
      }
      private set
      {
        m_gmlDirectory = value;
      }
    }


    //---------------------------


    private void SetupOracleDirectory()
    {
      // Oracle lives under bin, giving <InstallationDirectory>\bin\oracle, so it depends on
      // SetupBinDirectory having run.
      String path = this.BinDirectory;
      path = Path.Combine( path, "oracle" );
      m_oracleDirectory = path;
    }


    public String OracleDirectory
    {
      get
      {
        Verify( HostEnvironmentInstallFlags.RequireOracleDirectory );
        return m_oracleDirectory;
      }
      private set
      {
        m_oracleDirectory = value;
      }
    }


    //---------------------------


    private void SetupGdalDataDirectory()
    {
      // Built from InstallationDirectory directly rather than EtcDirectory, but yields the same
      // <InstallationDirectory>\etc\gdal path.
      String path = this.InstallationDirectory;
      path = Path.Combine( path, "etc" );
      path = Path.Combine( path, "gdal" );
      m_gdalDataDirectory = path;
    }


    /// <summary>
    /// Private and guarded by RequireGdal; read by ProcessSpecialFlags and by the ToString report.
    /// </summary>
    private String GdalDataDirectory
    {
      get
      {
        Verify( HostEnvironmentSpecialFlags.RequireGdal );

        String path = this.InstallationDirectory;
        path = Path.Combine( path, "etc" );
        path = Path.Combine( path, "gdal" );

        return m_gdalDataDirectory;
      }
      set { m_gdalDataDirectory = value; }
    }


    //---------------------------


    private void SetupProjSoFile()
    {
      // For example <InstallationDirectory>\bin\proj4\proj.dll; this step also writes the
      // resulting path to standard output.
      String path = this.InstallationDirectory;
      path = Path.Combine( path, "bin" );
      path = Path.Combine( path, "proj4" );
      path = Path.Combine( path, "proj.dll" );

      m_projSoFile = path;
      Console.WriteLine( "ProjSoFile is set to: " + this.m_projSoFile );
    }


    private String ProjSoFile
    {
      get
      {
        Verify( HostEnvironmentSpecialFlags.RequireProj );
        return m_projSoFile;
      }
      set { m_projSoFile = value; }
    }


    //---------------------------


    private void SetupProjLibDirectory()
    {
      // For example <InstallationDirectory>\etc\proj4, which ProcessSpecialFlags exports as
      // PROJ_LIB.
      String path = this.InstallationDirectory;
      path = Path.Combine( path, "etc" );
      path = Path.Combine( path, "proj4" );
      m_projLibDirectory = path;
    }


    private String ProjLibDirectory
    {
      get
      {
        Verify( HostEnvironmentSpecialFlags.RequireProj );
        return m_projLibDirectory;
      }
      set { m_projLibDirectory = value; }
    }


    //==================================
    

    private void ValidateEnvironmentVariable( String varName )
    {
      // Reads the variable back from the process environment and throws if it is missing or empty.
      String strValue = Environment.GetEnvironmentVariable( varName );
      if( String.IsNullOrEmpty( strValue ) )
      {
        throw new HostEnvironmentException( "Environment variable not set internally: " + varName );
      }
    }

    private void ValidateReadDirectory( String dir, String name )
    {
      if( String.IsNullOrEmpty( dir ) )
      {
        throw new HostEnvironmentException( "Directory name not set: " + name );
      }
      // Read directories must already exist; they are never created here.
      if( !Directory.Exists( dir ) )
      {
        throw new HostEnvironmentException( "Directory does not exist: " + dir );
      }
    }
    /// <summary>
    /// Empty names throw. An absent directory is created, parents included, and must then pass the
    /// write permission check in FileUtils. Failures inside CreateDirectory surface as its own IO
    /// or access exceptions rather than HostEnvironmentException.
    /// </summary>
    private void ValidateWriteDirectory( String dir, String name, Boolean createIfNeeded )
    {
      if( String.IsNullOrEmpty( dir ) )
      {
        throw new HostEnvironmentException( "Directory name not set: " + name );
      }
      if( !Directory.Exists( dir ) )
      {
        Directory.CreateDirectory( dir );
      }
      if( !FileUtils.HasPermission( dir, FileUtils.AccessType.Write ) )
      {
        throw new HostEnvironmentException( "Directory does not have write-access: " + dir );
      }
    }

    private void ValidateReadFile( String file, String name )
    {
      if( String.IsNullOrEmpty( file ) )
      {
        throw new HostEnvironmentException( "File name not set: " + name );
      }
      if( !File.Exists( file ) )
      {
        throw new HostEnvironmentException( "File does not exist: " + file );
      }
    }
    /// <summary>
    /// Only an existing file is tested for write permission; an empty name still throws.
    /// </summary>
    private void ValidateWriteFile( String file, String name )
    {
      if( String.IsNullOrEmpty( file ) )
      {
        throw new HostEnvironmentException( "File name not set: " + name );
      }
      if( !File.Exists( file ) )
      {
        // This is OK - it may not exist yet
        return;
      }
      if( !FileUtils.HasPermission( file, FileUtils.AccessType.Write ) )
      {
        throw new HostEnvironmentException( "File does not have write-access: " + file );
      }
    }

    private void ValidateString( String str, String name )
    {
      if( String.IsNullOrEmpty( str ) )
      {
        throw new HostEnvironmentException( "Property not set: " + name );
      }
    }


    //---------------------------


    public override String ToString()
    {
      String summary = String.Empty;

      // Saves and restores the verification setting so the report can read every guarded path
      // whatever flags were declared; the old value is put back afterwards rather than forced to
      // false.
      Boolean oldDisabledSetting = this.m_verificationDisabled;
      this.m_verificationDisabled = true;

      summary += this.GetHostEnvInfo();
      summary += this.GetMemoryInfo();
      summary += this.GetDiskInfo();

      this.m_verificationDisabled = oldDisabledSetting;
      return summary;
    }

    private String GetHostEnvInfo()
    {
      // Platform, OS version and service pack joined with " - ".
      String os = Environment.OSVersion.Platform + " - " + Environment.OSVersion.Version.ToString() + " - " + Environment.OSVersion.ServicePack;
      String cr = Environment.NewLine;

      //---------------------------

      String summary = String.Empty;

      summary += "Product Information" + cr;
      summary += "-------------------" + cr;

      summary += "ExternalProductName:         " + this.ExternalProductName + cr;
      summary += "AssemblyProductName:         " + this.AssemblyProductName + cr;
      summary += "CompanyName:                 " + this.CompanyName + cr;
      summary += "Version:                     " + this.Version + cr;
      summary += cr;

      summary += "Install Paths" + cr;
      summary += "-----------------" + cr;

      summary += "InstallationDirectory:       " + this.InstallationDirectory + cr;
      // Labels here differ from property names: ExecutableDirectory shows BinDirectory,
      // HelpDirectory shows DocDirectory, and ProjSoDirectory below shows the proj.dll file path.
      summary += "ExecutableDirectory:         " + this.BinDirectory + cr;
      summary += "HelpDirectory:               " + this.DocDirectory + cr;
      summary += "WebHelpFile:                 " + this.WebHelpFile + cr;
      summary += "CrsFile:                     " + this.CrsFile + cr;
      summary += "Jpeg2000Directory:           " + this.Jpeg2000Directory + cr;
      summary += cr;

      summary += "Gdal Paths" + cr;
      summary += "-----------------" + cr;

      summary += "GdalDataDirectory:           " + this.GdalDataDirectory + cr;
      summary += "ProjSoDirectory:             " + this.ProjSoFile + cr;
      summary += "ProjLibDirectory:            " + this.ProjLibDirectory + cr;
      summary += cr;

      summary += "User Paths" + cr;
      summary += "-----------------" + cr;

      summary += "UserDirectory:               " + this.UserDirectory + cr;
      summary += "LogDirectory:                " + this.LogDirectory + cr;
      summary += "TempDirectory:               " + this.TempDirectory + cr;
      summary += "UserConfigFile:              " + this.UserConfigFile + cr;
      summary += "DatabaseDirectory:           " + this.DatabaseDirectory + cr;
      summary += "UserCrsFile:                 " + this.UserCrsFile + cr;
      summary += "UserJpeg2000Directory:       " + this.UserJpeg2000Directory + cr;
      summary += "UserDocumentsDirectory:      " + this.UserDocumentsDirectory + cr;
      summary += "UserLocalHistogramDirectory: " + this.UserLocalHistogramDirectory + cr;
      summary += cr;

      summary += "Host Machine" + cr;
      summary += "------------" + cr;
      summary += "CommandLine:                 " + Environment.CommandLine + cr;
      summary += "Processor:                   " + this.Processor + cr;
      summary += "CLR Version:                 " + Environment.Version.ToString() + cr;
      summary += "OS Version:                  " + os + cr;
      summary += cr;

      return summary;
    }


    private String GetMemoryInfo()
    {
      String summary = String.Empty;
      String cr = Environment.NewLine;

      summary += "Memory Usage" + cr;
      summary += "------------" + cr;

      NativeMethods.MemoryStatus memoryStatus = new NativeMethods.MemoryStatus();
      // GlobalMemoryStatusEx needs the structure's length field filled in before the call; if the
      // call reports failure, the section prints "(not available)" instead of numbers.
      memoryStatus.Length = 64;
      bool memoryRet = NativeMethods.GlobalMemoryStatusEx( ref memoryStatus );

      if( memoryRet == true )
      {
        // Working Set comes from the runtime, the rest from the native structure. N0 adds
        // current-culture group separators and no decimals, so 8589934592 becomes 8,589,934,592
        // under en-US.
        summary += "Working Set:                  " + Environment.WorkingSet.ToString( "N0", CultureInfo.CurrentCulture ) + cr;
        summary += "MemoryLoad:                   " + memoryStatus.MemoryLoad + cr;
        summary += "TotalPhysical:                " + memoryStatus.TotalPhysical.ToString( "N0", CultureInfo.CurrentCulture ) + cr;
        summary += "AvailablePhysical:            " + memoryStatus.AvailablePhysical.ToString( "N0", CultureInfo.CurrentCulture ) + cr;
        summary += "TotalPageFile:                " + memoryStatus.TotalPageFile.ToString( "N0", CultureInfo.CurrentCulture ) + cr;
        summary += "AvailablePageFile:            " + memoryStatus.AvailablePageFile.ToString( "N0", CultureInfo.CurrentCulture ) + cr;
        summary += "TotalVirtual:                 " + memoryStatus.TotalVirtual.ToString( "N0", CultureInfo.CurrentCulture ) + cr;
        summary += "AvailableVirtual:             " + memoryStatus.AvailableVirtual.ToString( "N0", CultureInfo.CurrentCulture ) + cr;
      }
      else
      {
        summary += "  (not available)" + cr;
      }
      summary += cr;

      return summary;
    }


    private String GetDiskInfo()
    {
      String summary = String.Empty;
      String cr = Environment.NewLine;

      summary += "Disk Usage" + cr;
      summary += "----------" + cr;

      // One block per location; UserDirectory and TempDirectory are read through their guarded
      // getters, which works because ToString has disabled verification.
      summary += this.GetDiskInfo( Environment.SystemDirectory, "System Drive" );
      summary += this.GetDiskInfo( Environment.CurrentDirectory, "Current Drive" );
      summary += this.GetDiskInfo( this.UserDirectory, "UserDirectory Drive" );
      summary += this.GetDiskInfo( this.TempDirectory, "TempDirectory Drive" );

      summary += cr;

      return summary;
    }


    private String GetDiskInfo( String path, String driveDescription )
    {
      String summary = String.Empty;
      String cr = Environment.NewLine;

      // An empty path, or one with no root such as a relative path for which GetPathRoot returns
      // empty, prints the description with "(not available)" instead of querying the disk.
      if( String.IsNullOrEmpty( path ) )
      {
        summary += driveDescription + cr;
        summary += "  (not available)" + cr;
        return summary;
      }

      // For example D:\data\temp gives D:\; the drive root, not the full path, is what gets
      // queried.
      String driveRoot = Path.GetPathRoot( path );
      if( String.IsNullOrEmpty( driveRoot ) )
      {
        summary += driveDescription + " (" + path + ")" + cr;
        summary += "  (not available)" + cr;
        return summary;
      }

      //-------
      Int64 freeUserBytes = 0;
      Int64 totalUserBytes = 0;
      Int64 freeAllBytes = 0;
      // The three counters start at zero and are printed, in bytes, only when the native call
      // reports success.
      bool diskRet = NativeMethods.GetDiskFreeSpace( driveRoot,
                                      ref freeUserBytes,
                                      ref totalUserBytes,
                                      ref freeAllBytes );
      if( diskRet == true )
      {
        summary += driveDescription + " (" + driveRoot + ")" + cr;
        summary += "  UserFreeBytes:              " + freeUserBytes.ToString( "N0", CultureInfo.CurrentCulture ) + cr;
        summary += "  UserTotalBytes:             " + totalUserBytes.ToString( "N0", CultureInfo.CurrentCulture ) + cr;
        summary += "  AllFreeBytes:               " + freeAllBytes.ToString( "N0", CultureInfo.CurrentCulture ) + cr;
      }
      else
      {
        summary += driveDescription + " (" + driveRoot + ")" + cr;
        summary += "  (not available)" + cr;
      }

      return summary;
    }
  }
}
