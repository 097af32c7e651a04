using System;

namespace TelveLix.GeoViewer.Types
{
	/// <summary>
	/// Settings text of a pen style: the bare member name, e.g. "Solid2".
	/// </summary>
	public static class VectorPenStyleHelper
	{
		public static string ToString(VectorPenStyle style)
		{
			return Enum.GetName(typeof(VectorPenStyle), style);
		}

		/// <summary>
		/// Takes the bare name or a qualified one such as "VectorPenStyle.Solid2"; an unknown name
		/// throws.
		/// </summary>
		public static VectorPenStyle Parse(string text)
		{
			return (VectorPenStyle)Enum.Parse(typeof(VectorPenStyle), text.Substring(text.LastIndexOf('.') + 1).Trim());
		}
	}
}
