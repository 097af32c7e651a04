using System;

namespace TelveLix.LidarSDK {

/// <summary>
/// A point source that reads its points from files or from other sources.
/// </summary>
public class PointReader : PointSource {
  public PointReader(IntPtr cPtr, bool cMemoryOwn) : base(LidarDSDKPINVOKE.PointReader_SWIGUpcast(cPtr), cMemoryOwn) {
  }
}

}
