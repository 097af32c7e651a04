/*
 * Turns one stored text string into a coordinate pair in one of three ways: latitude/longitude
 * text with optional signs and hemisphere letters, an MGRS string handed to
 * LTIReprojectPointToMGRS.reprojectBack, or a plain signed X/Y pair. The string is supplied
 * through the constructor or setStringToParse, and each parse method reads it without changing it,
 * so the same string can be tried against several formats in turn. Every parse method returns null
 * when the text does not match or the conversion fails. Both regexes are built once by the
 * parameterless constructor, which the string constructor chains to.
 */
using TelveLix.GeoViewer.Base;
using TelveLix.GeoViewer.Types;
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace TelveLix.GeoViewer.UI
{
	public class CoordinateParser
	{
		/// <summary>
		/// Result of parseLatLon and parseMGRS, holding the signed latitude and longitude.
		/// </summary>
		public class latLonParseRes : System.IComparable
		{
			public double latitude;

			public double longitude;

			public latLonParseRes(double lat, double lon)
			{
				this.latitude = lat;
				this.longitude = lon;
			}

			/// <summary>
			/// Equality requires both values to match exactly under ==; any object of another type
			/// falls back to object.Equals.
			/// </summary>
			public override bool Equals(object obj)
			{
				TelveLix.GeoViewer.UI.CoordinateParser.latLonParseRes latLonParseRes = obj as TelveLix.GeoViewer.UI.CoordinateParser.latLonParseRes;
				bool result;
				if (latLonParseRes != null)
				{
					result = (latLonParseRes.latitude == this.latitude && latLonParseRes.longitude == this.longitude);
				}
				else
				{
					result = base.Equals(obj);
				}
				return result;
			}

			/// <summary>
			/// Ordering looks at latitude only, so (10, 5) and (10, 90) compare as 0, as does a
			/// null or foreign argument.
			/// </summary>
			public int CompareTo(object o)
			{
				TelveLix.GeoViewer.UI.CoordinateParser.latLonParseRes latLonParseRes = o as TelveLix.GeoViewer.UI.CoordinateParser.latLonParseRes;
				int result;
				if (latLonParseRes == null)
				{
					result = 0;
				}
				else
				{
					result = this.latitude.CompareTo(latLonParseRes.latitude);
				}
				return result;
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}
		}

		/// <summary>
		/// Result of parseNative, with the same equality rules as latLonParseRes and ordering by X
		/// alone.
		/// </summary>
		public class nativeParseRes : System.IComparable
		{
			public double X;

			public double Y;

			public nativeParseRes(double x, double y)
			{
				this.X = x;
				this.Y = y;
			}

			public override bool Equals(object obj)
			{
				TelveLix.GeoViewer.UI.CoordinateParser.nativeParseRes nativeParseRes = obj as TelveLix.GeoViewer.UI.CoordinateParser.nativeParseRes;
				bool result;
				if (nativeParseRes != null)
				{
					result = (nativeParseRes.X == this.X && nativeParseRes.Y == this.Y);
				}
				else
				{
					result = base.Equals(obj);
				}
				return result;
			}

			public int CompareTo(object o)
			{
				TelveLix.GeoViewer.UI.CoordinateParser.nativeParseRes nativeParseRes = o as TelveLix.GeoViewer.UI.CoordinateParser.nativeParseRes;
				int result;
				if (nativeParseRes == null)
				{
					result = 0;
				}
				else
				{
					result = this.X.CompareTo(nativeParseRes.X);
				}
				return result;
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}
		}

		/// <summary>
		/// Input shared by all three parse methods; a null value makes Regex.Match throw in the two
		/// regex-based methods.
		/// </summary>
		private string m_parseStr;

		/// <summary>
		/// Groups: 1 sign, 2 first number (one to three whole digits), 4 first letter, 5 second
		/// sign, 6 second number, 8 second letter; whitespace or a comma separates the two values,
		/// so "45.5N, 122.6W" matches.
		/// </summary>
		private string m_llRegexStr = "^([+-])?\\s*(\\d{1,3}(\\.\\d+)?)\\s*([NSEWnsew])?\\s*[\\s,]\\s*([+-])?\\s*(\\d{1,3}(\\.\\d*)?)\\s*([NSEWnsew])?$";

		private System.Text.RegularExpressions.Regex m_llRegex;

		/// <summary>
		/// Groups: 1 and 3 optional signs, 2 and 4 numbers that may start with a bare dot such as
		/// ".5"; commas or spaces separate them, with no digit limit and no letters.
		/// </summary>
		private string m_nativeRegexStr = "^([+-])?\\s*((?:\\d+(?:\\.\\d+)?)|(?:\\.(?:\\d+)))[, ]+?([+-])?\\s*((?:\\d+(?:\\.\\d+)?)|(?:\\.(?:\\d+)))$";

		private System.Text.RegularExpressions.Regex m_nativeRegex;

		public CoordinateParser()
		{
			this.m_llRegex = new System.Text.RegularExpressions.Regex(this.m_llRegexStr);
			this.m_nativeRegex = new System.Text.RegularExpressions.Regex(this.m_nativeRegexStr);
		}

		public CoordinateParser(string toParse) : this()
		{
			this.m_parseStr = toParse;
		}

		public void setStringToParse(string toParse)
		{
			this.m_parseStr = toParse;
		}

		/// <summary>
		/// Values are not range-checked, so "200 0" returns latitude 200.
		/// </summary>
		public TelveLix.GeoViewer.UI.CoordinateParser.latLonParseRes parseLatLon()
		{
			System.Text.RegularExpressions.Match match = this.m_llRegex.Match(this.m_parseStr);
			TelveLix.GeoViewer.UI.CoordinateParser.latLonParseRes result;
			if (match.Success)
			{
				bool lonFirst = (match.Groups[4].Value.ToLower() == "e" || match.Groups[4].Value.ToLower() == "w") && (match.Groups[8].Value.ToLower() == "n" || match.Groups[8].Value.ToLower() == "s");
				// The first number is latitude unless the first letter is E or W and the second is
				// N or S; then the two numbers swap. For "10E 20S": lat = 20, lon = 10, and the S
				// check below gives (-20, 10).
				double lat = lonFirst ? double.Parse(match.Groups[6].Value, CultureInfo.InvariantCulture) : double.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
				double lon = lonFirst ? double.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture) : double.Parse(match.Groups[6].Value, CultureInfo.InvariantCulture);
				// The minus sign and the S letter are ORed, so "-10S 20E" negates once and gives
				// latitude -10, not +10.
				if (match.Groups[lonFirst ? 5 : 1].Value == "-" || match.Groups[4].Value.ToLower() == "s")
				{
					lat *= -1.0;
				}
				if (match.Groups[lonFirst ? 1 : 5].Value == "-" || match.Groups[8].Value.ToLower() == "w")
				{
					lon *= -1.0;
				}
				// In swapped order, group 8 is the latitude's letter, so S is applied here rather
				// than above.
				if (lonFirst && match.Groups[8].Value.ToLower() == "s")
				{
					lat *= -1.0;
				}
				// In swapped order, group 4 is the longitude's letter, so W is applied here rather
				// than above.
				if (lonFirst && match.Groups[4].Value.ToLower() == "w")
				{
					lon *= -1.0;
				}
				result = new TelveLix.GeoViewer.UI.CoordinateParser.latLonParseRes(lat, lon);
			}
			else
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Any status other than Success from reprojectBack gives null, so the zero starting values
		/// are never returned.
		/// </summary>
		public TelveLix.GeoViewer.UI.CoordinateParser.latLonParseRes parseMGRS()
		{
			TelveLix.GeoViewer.Base.LTIReprojectPointToMGRS reprojector = new TelveLix.GeoViewer.Base.LTIReprojectPointToMGRS();
			double lat = 0.0;
			double lon = 0.0;
			TelveLix.GeoViewer.UI.CoordinateParser.latLonParseRes result;
			if (reprojector.reprojectBack(this.m_parseStr, ref lat, ref lon) == LT_STATUS.Success)
			{
				result = new TelveLix.GeoViewer.UI.CoordinateParser.latLonParseRes(lat, lon);
			}
			else
			{
				result = null;
			}
			return result;
		}

		public TelveLix.GeoViewer.UI.CoordinateParser.nativeParseRes parseNative()
		{
			System.Text.RegularExpressions.Match match = this.m_nativeRegex.Match(this.m_parseStr);
			TelveLix.GeoViewer.UI.CoordinateParser.nativeParseRes result;
			if (match.Success)
			{
				double y;
				double x;
				// Parsing uses the invariant culture so a dot is always the decimal separator
				// regardless of the user's locale.
				if (!double.TryParse(match.Groups[2].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out x) || !double.TryParse(match.Groups[4].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out y))
				{
					result = null;
				}
				else
				{
					// Signs are taken from their own groups because the number groups hold digits
					// only; "-.5, 3" gives X = -0.5, Y = 3.
					if (match.Groups[1].Value == "-")
					{
						x *= -1.0;
					}
					if (match.Groups[3].Value == "-")
					{
						y *= -1.0;
					}
					result = new TelveLix.GeoViewer.UI.CoordinateParser.nativeParseRes(x, y);
				}
			}
			else
			{
				result = null;
			}
			return result;
		}
	}
}
