using System;
using System.Globalization;
using System.IO;

namespace TelveLix.GeoViewer.Types
{
	/// <summary>
	/// Elevation range of the lidar colour gradient: static bounds grown from the loaded data, and
	/// optional user bounds that override them.
	/// </summary>
	public class GradientData : IComparable
	{
		private bool m_hasStaticBounds;

		public GradientData()
		{
		}

		public GradientData(GradientData copy)
		{
			m_hasStaticBounds = copy.m_hasStaticBounds;
			StaticMin = copy.StaticMin;
			StaticMax = copy.StaticMax;
			HasUserBounds = copy.HasUserBounds;
			UserMin = copy.UserMin;
			UserMax = copy.UserMax;
		}

		public double StaticMin { get; private set; }

		public double StaticMax { get; private set; }

		public bool HasUserBounds { get; private set; }

		public double UserMin { get; private set; }

		public double UserMax { get; private set; }

		public double Min
		{
			get { return HasUserBounds ? UserMin : StaticMin; }
		}

		public double Max
		{
			get { return HasUserBounds ? UserMax : StaticMax; }
		}

		/// <summary>
		/// Widens the static bounds to take in min..max; the first call sets them.
		/// </summary>
		public void GrowStaticBounds(double min, double max)
		{
			StaticMin = m_hasStaticBounds ? Math.Min(StaticMin, min) : min;
			StaticMax = m_hasStaticBounds ? Math.Max(StaticMax, max) : max;
			m_hasStaticBounds = true;
		}

		public void EnableUserBounds(double min, double max)
		{
			UserMin = min;
			UserMax = max;
			HasUserBounds = true;
		}

		public void DisableUserBounds()
		{
			HasUserBounds = false;
		}

		/// <summary>
		/// 0 only when every bound and the user-bounds switch are the same.
		/// </summary>
		public int CompareTo(object obj)
		{
			GradientData other = obj as GradientData;
			if (other == null)
				return 1;
			int result = HasUserBounds.CompareTo(other.HasUserBounds);
			if (result == 0)
				result = StaticMin.CompareTo(other.StaticMin);
			if (result == 0)
				result = StaticMax.CompareTo(other.StaticMax);
			if (result == 0)
				result = UserMin.CompareTo(other.UserMin);
			if (result == 0)
				result = UserMax.CompareTo(other.UserMax);
			return result;
		}

		/// <summary>
		/// Writes the project script line that restores the user bounds.
		/// </summary>
		public void Save(TextWriter writer)
		{
			writer.WriteLine("         cd.CMD_SetGradientUserMinMax({0}, {1}, {2});",
				HasUserBounds ? "true" : "false",
				UserMin.ToString("R", CultureInfo.InvariantCulture),
				UserMax.ToString("R", CultureInfo.InvariantCulture));
		}
	}
}
