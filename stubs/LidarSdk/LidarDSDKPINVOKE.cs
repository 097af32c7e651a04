// Stands in for the native lidar library's core module behind LidarDSDK, ProgressDelegate and
// the point sources and readers: managed calls in place of its DllImports. LAS files are read
// for real (LasSource); MG4 and other formats fail with an error naming the format.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace TelveLix.LidarSDK {

class LidarDSDKPINVOKE : NativeLibrary {
  public static string CHANNEL_NAME_X_get() => "X";
  public static string CHANNEL_NAME_Y_get() => "Y";
  public static string CHANNEL_NAME_Z_get() => "Z";
  public static string CHANNEL_NAME_Intensity_get() => "Intensity";
  public static string CHANNEL_NAME_ReturnNum_get() => "ReturnNum";
  public static string CHANNEL_NAME_NumReturns_get() => "NumReturns";
  public static string CHANNEL_NAME_ScanDir_get() => "ScanDir";
  public static string CHANNEL_NAME_EdgeFlightLine_get() => "EdgeFlightLine";
  public static string CHANNEL_NAME_ScannerChannel_get() => "ScannerChannel";
  public static string CHANNEL_NAME_ClassId_get() => "ClassId";
  public static string CHANNEL_NAME_ClassFlags_get() => "ClassFlags";
  public static string CHANNEL_NAME_ScanAngle_get() => "ScanAngle";
  public static string CHANNEL_NAME_UserData_get() => "UserData";
  public static string CHANNEL_NAME_SourceId_get() => "SourceId";
  public static string CHANNEL_NAME_GPSTime_Week_get() => "GPSTime_Week";
  public static string CHANNEL_NAME_GPSTime_Adjusted_get() => "GPSTime_Adjusted";
  public static string CHANNEL_NAME_Red_get() => "Red";
  public static string CHANNEL_NAME_Green_get() => "Green";
  public static string CHANNEL_NAME_Blue_get() => "Blue";
  public static string CHANNEL_NAME_NearInfrared_get() => "NearInfrared";
  public static string CHANNEL_NAME_Skip_get() => "Skip";
  public static string METADATA_KEY_FileSourceID_get() => "FileSourceID";
  public static string METADATA_KEY_ProjectID_get() => "ProjectID";
  public static string METADATA_KEY_SystemID_get() => "SystemID";
  public static string METADATA_KEY_GeneratingSoftware_get() => "GeneratingSoftware";
  public static string METADATA_KEY_FileCreationDate_get() => "FileCreationDate";
  public static string METADATA_KEY_PointRecordsByReturnCount_get() => "PointRecordsByReturnCount";
  public static string METADATA_KEY_PreCompressionPointCount_get() => "PreCompressionPointCount";
  public static string METADATA_KEY_LASBBox_get() => "LASBBox";

  public static IntPtr new_ProgressDelegate() => Add(new NativeProgress());
  public static void delete_ProgressDelegate(HandleRef jarg1) => Delete(jarg1);

  public static void ProgressDelegate_director_connect(HandleRef jarg1, ProgressDelegate.SwigDelegateProgressDelegate_0 delegate0, ProgressDelegate.SwigDelegateProgressDelegate_1 delegate1, ProgressDelegate.SwigDelegateProgressDelegate_2 delegate2) => Run(() => {
    NativeProgress p = Get<NativeProgress>(jarg1);
    p.Report = delegate0;
    p.Cancelled = delegate1;
    p.Warn = delegate2;
  });

  public static void ProgressDelegate_reportProgress(HandleRef jarg1, double progress, string message) => Run(() => Get<NativeProgress>(jarg1).Report?.Invoke(progress, message));
  public static bool ProgressDelegate_getCancelled(HandleRef jarg1) => Run(() => Get<NativeProgress>(jarg1).Cancelled?.Invoke() ?? false);
  public static void ProgressDelegate_setTotal(HandleRef jarg1, double total) => Run(() => { Get<NativeProgress>(jarg1).Total = total; });

  public static void ProgressDelegate_updateCompleted(HandleRef jarg1, double delta, string message) => Run(() => {
    NativeProgress p = Get<NativeProgress>(jarg1);
    p.Completed += delta;
    p.Report?.Invoke(p.Progress, message);
  });

  public static double ProgressDelegate_getProgress(HandleRef jarg1) => Run(() => Get<NativeProgress>(jarg1).Progress);

  public static void ProgressDelegate_warning(HandleRef jarg1, string format) => ProgressDelegate_displayWarning(jarg1, format);

  public static void ProgressDelegate_displayWarning(HandleRef jarg1, string message) => Run(() => {
    NativeProgress p = Get<NativeProgress>(jarg1);
    if (p.Warn != null) p.Warn(message); else Trace.TraceWarning(message);
  });

  public static void ProgressDelegate_displayWarningSwigExplicitProgressDelegate(HandleRef jarg1, string message) => Trace.TraceWarning(message);

  public static void delete_PointSource(HandleRef jarg1) => Delete(jarg1);
  public static long PointSource_getNumPoints(HandleRef jarg1) => Run(() => Get<NativeSource>(jarg1).Count);
  public static double[] PointSource_getBounds(HandleRef jarg1) => Run(() => (double[])Get<NativeSource>(jarg1).Bounds.Clone());
  public static double[] PointSource_getScale(HandleRef jarg1) => Run(() => (double[])Get<NativeSource>(jarg1).Scale.Clone());
  public static double[] PointSource_getOffset(HandleRef jarg1) => Run(() => (double[])Get<NativeSource>(jarg1).Offset.Clone());
  public static string PointSource_getFileFormat(HandleRef jarg1) => Run(() => Get<NativeSource>(jarg1).Format);
  public static string[] PointSource_getChannelNames(HandleRef jarg1) => Run(() => (string[])Get<NativeSource>(jarg1).Channels.Clone());
  public static uint PointSource_read(HandleRef jarg1, long first, uint step, PointData[] points) => Run(() => (uint)Get<NativeSource>(jarg1).Read(first, step, points, 0));

  public static IntPtr PointReader_SWIGUpcast(IntPtr jarg1) => jarg1;
  public static IntPtr LASPointReader_SWIGUpcast(IntPtr jarg1) => jarg1;
  public static IntPtr MG4PointReader_SWIGUpcast(IntPtr jarg1) => jarg1;

  public static IntPtr new_LASPointReader() => Add(new LasSource());
  public static void LASPointReader_init(HandleRef jarg1, string path) => Run(() => Get<LasSource>(jarg1).Open(path));
  public static IntPtr new_MG4PointReader() => Add(new NativeSource());
  public static void MG4PointReader_init(HandleRef jarg1, string path) => Run(() => Unsupported("MG4 point file " + path));

  public static void delete_SimplePointWriter(HandleRef jarg1) => Delete(jarg1);
}

class NativeProgress {
  internal double Total, Completed;
  internal ProgressDelegate.SwigDelegateProgressDelegate_0 Report;
  internal ProgressDelegate.SwigDelegateProgressDelegate_1 Cancelled;
  internal ProgressDelegate.SwigDelegateProgressDelegate_2 Warn;

  internal double Progress {
    get { return Total > 0 ? Completed / Total : 0; }
  }
}

}
