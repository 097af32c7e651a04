/*
 * Holds an upper-left origin, per-axis resolution, two rotation terms and a wkt string. It is
 * filled either from a native coordinate or from values the caller passes.
 */
using TelveLix;

namespace TelveLix.GeoViewer.Types
{
	public class LTIGeoCoord
	{
		public double m_xUL;

		public double m_yUL;

		public double m_xRes;

		public double m_yRes;

		public double m_xRot;

		public double m_yRot;

		public string m_wkt;

		/// <summary>
		/// Copies the six numbers from the native coordinate one getter per field, in the order
		/// shown.
		/// </summary>
		internal unsafe LTIGeoCoord(TelveLix.LTIGeoCoord* geo)
		{
			m_xUL = global::Module1.GetGeoCoordLatitude(geo);
			m_yUL = global::Module1.GetGeoCoordLongitude(geo);
			m_xRes = global::Module1.GetGeoCoordAltitude(geo);
			m_yRes = global::Module1.GetGeoCoordX(geo);
			m_xRot = global::Module1.GetGeoCoordY(geo);
			m_yRot = global::Module1.GetGeoCoordZ(geo);
			string wkt;
			// A null native name pointer gives a null m_wkt rather than a string.
			if (global::Module1.GetGeoCoordName(geo) != null)
			{
				wkt = new string(global::Module1.GetGeoCoordName(geo));
			}
			else
			{
				wkt = null;
			}
			m_wkt = wkt;
		}

		public LTIGeoCoord(double xUL, double yUL, double xRes, double yRes, double xRot, double yRot, string wkt)
		{
			m_xUL = xUL;
			m_yUL = yUL;
			m_xRes = xRes;
			m_yRes = yRes;
			m_xRot = xRot;
			m_yRot = yRot;
			m_wkt = wkt;
		}
	}
}
