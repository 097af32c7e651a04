using System;

namespace TelveLix.Utils
{
  /// <summary>
  ///  Product locations that HostEnvironment must find when it is initialized.
  /// </summary>
  [Flags]
  public enum HostEnvironmentInstallFlags
  {
    None = 0,
    RequireInstallationDirectory = 0x0001,
    RequireBinDirectory = 0x0002,
    RequireDocDirectory = 0x0004,
    RequireEtcDirectory = 0x0008,
    RequireWebHelpFile = 0x0010,
    RequireCrsFile = 0x0020,
    RequireJpeg2000Directory = 0x0040,
    RequireGmlDirectory = 0x0080,
    RequireOracleDirectory = 0x0100
  }

  /// <summary>
  ///  Per-user locations that HostEnvironment must be able to write.
  /// </summary>
  [Flags]
  public enum HostEnvironmentUserFlags
  {
    None = 0,
    RequireUserDirectory = 0x0001,
    RequireTempDirectory = 0x0002,
    RequireDatabaseDirectory = 0x0004,
    RequireLogDirectory = 0x0008,
    RequireUserCrsFile = 0x0010,
    RequireUserJpeg2000Directory = 0x0020,
    RequireDocumentsDirectory = 0x0040,
    RequireLocalHistogramDirectory = 0x0080
  }

  /// <summary>
  ///  Third-party runtimes whose environment HostEnvironment sets up.
  /// </summary>
  [Flags]
  public enum HostEnvironmentSpecialFlags
  {
    None = 0,
    RequireGdal = 0x0001,
    RequireProj = 0x0002
  }
}
