// Stands in for the native lidar application-support module behind MosaicFilter,
// PointSourceManager and the AGCL readers and writers: managed calls in place of its DllImports.
// The mosaic and the manager's callbacks work; AGCL point collections fail with an error naming
// the format.
using System;
using System.Runtime.InteropServices;

namespace TelveLix.LidarSDK {

class LidarAppSupportPINVOKE : NativeLibrary {
  public static IntPtr new_AGCLPointReader() => Add(new NativeSource());
  public static void delete_AGCLPointReader(HandleRef jarg1) => Delete(jarg1);
  public static IntPtr AGCLPointReader_SWIGUpcast(IntPtr jarg1) => jarg1;
  public static void AGCLPointReader_init__SWIG_0(HandleRef jarg1, string path, int zone, char latitude_band, string[] collections, uint count, HandleRef order) => Run(() => Unsupported("AGCL point collection " + path));
  public static void AGCLPointReader_init__SWIG_1(HandleRef jarg1, HandleRef result, string[] collections, uint count, HandleRef order) => Run(() => Unsupported("AGCL point collection"));

  public static IntPtr new_AGCLPointWriter() => Add(new object());
  public static void delete_AGCLPointWriter(HandleRef jarg1) => Delete(jarg1);
  public static IntPtr AGCLPointWriter_SWIGUpcast(IntPtr jarg1) => jarg1;
  public static void AGCLPointWriter_init__SWIG_0(HandleRef jarg1, HandleRef src, string path, string name, string description, int zone, char latitude_band, long start_time, uint time_precision_us, uint horizontal_precision_mm, uint vertical_precision_mm) => Run(() => Unsupported("AGCL point collection " + path));
  public static void AGCLPointWriter_init__SWIG_1(HandleRef jarg1, HandleRef src, HandleRef database, HandleRef collection) => Run(() => Unsupported("AGCL point collection"));

  public static IntPtr new_AGCLPointReader_OrderParams(byte num_classes) => Add(new NativeOrderParams { NumClasses = num_classes, ClassList = Add(new byte[num_classes]) });
  public static void delete_AGCLPointReader_OrderParams(HandleRef jarg1) => Delete(jarg1);
  public static uint AGCLPointReader_OrderParams_time_precision_us_get(HandleRef jarg1) => Run(() => Get<NativeOrderParams>(jarg1).TimePrecision);
  public static void AGCLPointReader_OrderParams_time_precision_us_set(HandleRef jarg1, uint value) => Run(() => { Get<NativeOrderParams>(jarg1).TimePrecision = value; });
  public static uint AGCLPointReader_OrderParams_horizontal_precision_mm_get(HandleRef jarg1) => Run(() => Get<NativeOrderParams>(jarg1).HorizontalPrecision);
  public static void AGCLPointReader_OrderParams_horizontal_precision_mm_set(HandleRef jarg1, uint value) => Run(() => { Get<NativeOrderParams>(jarg1).HorizontalPrecision = value; });
  public static uint AGCLPointReader_OrderParams_vertical_precision_mm_get(HandleRef jarg1) => Run(() => Get<NativeOrderParams>(jarg1).VerticalPrecision);
  public static void AGCLPointReader_OrderParams_vertical_precision_mm_set(HandleRef jarg1, uint value) => Run(() => { Get<NativeOrderParams>(jarg1).VerticalPrecision = value; });
  public static bool AGCLPointReader_OrderParams_expand_duplicates_get(HandleRef jarg1) => Run(() => Get<NativeOrderParams>(jarg1).ExpandDuplicates);
  public static void AGCLPointReader_OrderParams_expand_duplicates_set(HandleRef jarg1, bool value) => Run(() => { Get<NativeOrderParams>(jarg1).ExpandDuplicates = value; });
  public static byte AGCLPointReader_OrderParams_num_classes_get(HandleRef jarg1) => Run(() => Get<NativeOrderParams>(jarg1).NumClasses);
  public static IntPtr AGCLPointReader_OrderParams_class_list_get(HandleRef jarg1) => Run(() => Get<NativeOrderParams>(jarg1).ClassList);
  public static void AGCLPointReader_OrderParams_class_list_set(HandleRef jarg1, HandleRef value) => Run(() => { Get<NativeOrderParams>(jarg1).ClassList = value.Handle; });
  public static int AGCLPointReader_OrderParams_get_class_list(HandleRef jarg1, byte idx) => Run(() => (int)Get<byte[]>(Get<NativeOrderParams>(jarg1).ClassList)[idx]);
  public static void AGCLPointReader_OrderParams_set_class_list(HandleRef jarg1, byte idx, byte value) => Run(() => { Get<byte[]>(Get<NativeOrderParams>(jarg1).ClassList)[idx] = value; });

  public static IntPtr new_MosaicFilter() => Add(new MosaicSource());
  public static void delete_MosaicFilter(HandleRef jarg1) => Delete(jarg1);
  public static IntPtr MosaicFilter_SWIGUpcast(IntPtr jarg1) => jarg1;
  public static void MosaicFilter_init__SWIG_0(HandleRef jarg1, HandleRef manager) => Run(() => Get<MosaicSource>(jarg1).Init(Get<NativeManager>(manager)));
  public static void MosaicFilter_init__SWIG_1(HandleRef jarg1, HandleRef info, HandleRef rtree, HandleRef manager) => Run(() => Unsupported("A mosaic from a point cloud index"));

  public static IntPtr new_PointSourceManager() => Add(new NativeManager());
  public static void delete_PointSourceManager(HandleRef jarg1) => Delete(jarg1);

  public static void PointSourceManager_director_connect(HandleRef jarg1, PointSourceManager.SwigDelegatePointSourceManager_0 delegate0, PointSourceManager.SwigDelegatePointSourceManager_1 delegate1, PointSourceManager.SwigDelegatePointSourceManager_2 delegate2) => Run(() => {
    NativeManager m = Get<NativeManager>(jarg1);
    m.Create = delegate0;
    m.Fraction = delegate1;
    m.Overview = delegate2;
  });

  public static IntPtr PointSourceManager_createPointSource(HandleRef jarg1, uint idx) => Run(() => Get<NativeManager>(jarg1).CreatePointSource(idx));
  public static IntPtr PointSourceManager_createOverviewPointSource(HandleRef jarg1) => Run(() => Get<NativeManager>(jarg1).Overview?.Invoke() ?? IntPtr.Zero);
  public static IntPtr PointSourceManager_createOverviewPointSourceSwigExplicitPointSourceManager(HandleRef jarg1) => IntPtr.Zero;
  public static double PointSourceManager_getOverviewFraction(HandleRef jarg1) => Run(() => Get<NativeManager>(jarg1).Fraction?.Invoke() ?? 0);
  public static double PointSourceManager_getOverviewFractionSwigExplicitPointSourceManager(HandleRef jarg1) => 0;
  public static uint PointSourceManager_getNumSources(HandleRef jarg1) => Run(() => Get<NativeManager>(jarg1).NumSources);
  public static void PointSourceManager_setNumSources(HandleRef jarg1, uint numSources) => Run(() => { Get<NativeManager>(jarg1).NumSources = numSources; });
}

class NativeOrderParams {
  internal uint TimePrecision, HorizontalPrecision, VerticalPrecision;
  internal bool ExpandDuplicates;
  internal byte NumClasses;
  internal IntPtr ClassList;
}

/// <summary>
/// The manager's sources come from its subclass through the createPointSource callback; without
/// one it has none.
/// </summary>
class NativeManager {
  internal uint NumSources;
  internal PointSourceManager.SwigDelegatePointSourceManager_0 Create;
  internal PointSourceManager.SwigDelegatePointSourceManager_1 Fraction;
  internal PointSourceManager.SwigDelegatePointSourceManager_2 Overview;

  internal IntPtr CreatePointSource(uint idx) {
    return Create != null ? Create(idx) : IntPtr.Zero;
  }
}

}
