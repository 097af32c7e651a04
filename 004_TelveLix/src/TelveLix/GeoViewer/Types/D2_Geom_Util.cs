/*
 * Integer and double 2-D points; the integer one can be built from a WPF point, whose coordinates
 * the int cast truncates toward zero.
 */
namespace TelveLix.GeoViewer.Types
{
  public struct LTIGeomIntPoint
  {
    public LTIGeomIntPoint(System.Windows.Point pt)
    {
      x = (int)pt.X;
      y = (int)pt.Y;
    }

    public LTIGeomIntPoint(int xx, int yy)
    {
      x = xx; y = yy;
    }

    public int x;
    public int y;
  }

  public struct LTIGeomDblPoint
  {
    public LTIGeomDblPoint(double xx, double yy)
    {
      x = xx; y = yy;
    }

    public double x;
    public double y;
  }
}
