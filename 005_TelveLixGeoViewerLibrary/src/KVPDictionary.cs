/*
 * Stores named settings of mixed types and converts them to and from a StringCollection of
 * "key|type|value" strings. SeralizeToStringCollection writes each entry with its runtime type's
 * full name and ValueToTkvpString. The StringCollection constructor splits each string on '|' and
 * passes the type name and value text to TkvpStringToValue. Both conversion methods must therefore
 * support the same types with matching text formats.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Windows.Media;
using TelveLix.GeoViewer.Base;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.Library
{
	[System.Serializable]
	public class KVPDictionary : Dictionary<string, object>
	{
		/// <summary>
		/// Separator inside multi-part values: the four colour channels and the ten grid fields.
		/// </summary>
		private static char[] colorSeparator = new char[] {','};
		private const Char keyValueDelimiter = '|';

		public KVPDictionary()
		{
		}

		/// <summary>
		/// Each string needs at least three '|'-separated parts. A repeated key makes Add throw,
		/// and a null collection gives an empty dictionary.
		/// </summary>
		public KVPDictionary(System.Collections.Specialized.StringCollection tkvp)
		{
			if (tkvp != null)
			{
				foreach (string s in tkvp)
				{
					var parts = s.Split(new Char[] {keyValueDelimiter});
					this.Add(parts[0], TkvpStringToValue(parts[1], parts[2]));
				}
			}
		}

		/// <summary>
		/// Removing first lets this replace an existing key, where a plain Add would throw on a
		/// duplicate.
		/// </summary>
		public void AddOrReplace(string key, object value)
		{
			if (this.ContainsKey(key)) this.Remove(key);
			this.Add(key, value);
		}

		/// <summary>
		/// Wraps TryGetValue: returns false and sets value to null when the key is absent.
		/// </summary>
		public bool Get(string key, out object value)
		{
			return this.TryGetValue(key, out value);
		}

		/// <summary>
		/// Type names come from GetType().ToString(), the same full names TkvpStringToValue
		/// compares against, so a value read back has the type it was written with.
		/// </summary>
		public StringCollection SeralizeToStringCollection()
		{
			var sc = new StringCollection();

			foreach (string s in this.Keys)
			{
				object obj;
				if (this.TryGetValue(s, out obj))
				{
					string kvp = String.Format("{0}{1}{2}{3}{4}", s,
						                               keyValueDelimiter,
						                               obj.GetType().ToString(),
						                               keyValueDelimiter,
						                               ValueToTkvpString(obj));
					sc.Add(kvp);
				}
			}
			return sc;
		}

		public static KVPDictionary CreateKVPList(StringCollection typedKvp) 
		{
			return new KVPDictionary(typedKvp);
		}

		/// <summary>
		/// Dispatches on the exact runtime type, so a type with no branch here yields an empty
		/// string.
		/// </summary>
		public static string ValueToTkvpString(object value)
		{
			var valueAsString = string.Empty;
			// Values of CRSReconciliation, LTIPixelFillMethod, PrintUnit and DynamicRangeMode are
			// written by enum name, which Enum.Parse turns back into the value.
			if (value.GetType() == typeof (ProjectSettings.CRSReconciliation)) 
				valueAsString = String.Format("{0}", Enum.Format(typeof (ProjectSettings.CRSReconciliation), value, "G"));

			else if (value.GetType() == typeof (System.Windows.Media.Color))
			{
				var color = (System.Windows.Media.Color) value;
				// Writes the floating-point ScRGB channels in alpha, red, green, blue order, e.g.
				// "1,0.5,0,0.25", which is the argument order Color.FromScRgb takes when reading
				// back.
				valueAsString = String.Format("{0}{1}{2}{3}{4}{5}{6}", color.ScA.ToString(CultureInfo.InvariantCulture),
					colorSeparator[0],
					color.ScR.ToString(CultureInfo.InvariantCulture),
					colorSeparator[0],
					color.ScG.ToString(CultureInfo.InvariantCulture),
					colorSeparator[0],
					color.ScB.ToString(CultureInfo.InvariantCulture)
					);
			}
			else if (value.GetType() == typeof (String))
			{
				valueAsString = value.ToString();
			}
			else if (value.GetType() == typeof (bool))
			{
				// Writes lowercase "true" or "false"; bool.Parse accepts either case when reading.
				valueAsString = String.Format("{0}", value.ToString().ToLower());
			}
			else if (value.GetType() == typeof (UInt32))
			{
				valueAsString = ((UInt32) value).ToString(CultureInfo.InvariantCulture);
			}
			else if (value.GetType() == typeof (Int32))
			{
				valueAsString = ((Int32) value).ToString(CultureInfo.InvariantCulture);
			}
			else if (value.GetType() == typeof (VectorPenStyle))
			{
				var vps = (VectorPenStyle) value;
				// VectorPenStyleHelper.ToString and VectorPenStyleHelper.Parse form the round trip
				// for pen styles.
				valueAsString = VectorPenStyleHelper.ToString(vps);
			}
			else if (value.GetType() == typeof (double))
			{
				// The invariant culture keeps '.' as the decimal mark, so the matching
				// Double.Parse reads it back under any locale.
				valueAsString = ((Double) value).ToString(CultureInfo.InvariantCulture);
			}
			else if (value.GetType() == typeof (LTIPixelFillMethod))
			{
				valueAsString = Enum.GetName(typeof (LTIPixelFillMethod), value);
			}
			else if (value.GetType() == typeof (GridDefinition))
			{
                var grid = (GridDefinition)value;
                // Argument {0} is the comma separator, so fields {1} to {10} come out
                // comma-separated in the order the reader expects; numbers use the invariant culture,
                // so a comma decimal mark cannot break the split.
                valueAsString = String.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}{0}{8}{0}{9}{0}{10}", colorSeparator[0].ToString(), grid.intervalUnitGrid.ToString(),
                 grid.isEnabledGrid.ToString(), grid.xNumTilesGrid.ToString(CultureInfo.InvariantCulture),grid.yNumTilesGrid.ToString(CultureInfo.InvariantCulture),
                                         grid.xIntervalGrid.ToString(CultureInfo.InvariantCulture), grid.yIntervalGrid.ToString(CultureInfo.InvariantCulture),
                                        grid.xMinGrid.ToString(CultureInfo.InvariantCulture), grid.xMaxGrid.ToString(CultureInfo.InvariantCulture), grid.yMinGrid.ToString(CultureInfo.InvariantCulture), grid.yMaxGrid.ToString(CultureInfo.InvariantCulture));
            }
			else if (value.GetType() == typeof (UnitConversion.PrintUnit))
			{
				valueAsString = Enum.GetName(value.GetType(), value);
			}
			else if (value.GetType() == typeof(DataModel.DynamicRangeMode))
			{
				valueAsString = Enum.GetName(value.GetType(), value);
			}
			else if (value.GetType() == typeof(WKT))
			{
				valueAsString = value.ToString();
			}
			return valueAsString;
		}

		/// <summary>
		/// Returns null when the type name matches no branch. Malformed value text makes the Parse
		/// calls throw, except for the four grid extent fields.
		/// </summary>
		public static object TkvpStringToValue(string type, string valueAsString)
		{
			switch (type)
			{
				// Maps this type name to the current VectorPenStyle name so that entries stored
				// under it still parse.
				case ("TelveLix.GeoViewerLib.VectorPenStyle"):
					type = "TelveLix.GeoViewer.Types.VectorPenStyle";
					break; 
				default:
					break;
			}

			object value = null;
			if (type == typeof (ProjectSettings.CRSReconciliation).ToString())
				value = Enum.Parse(typeof (ProjectSettings.CRSReconciliation), valueAsString);

			else if (type == typeof (System.Windows.Media.Color).ToString())
			{
				// Expects four comma-separated invariant-culture floats in alpha, red, green, blue
				// order; fewer than four throws IndexOutOfRangeException.
				var colorArray = valueAsString.Split(colorSeparator);
				value = System.Windows.Media.Color.FromScRgb(
					float.Parse(colorArray[0], CultureInfo.InvariantCulture),
					float.Parse(colorArray[1], CultureInfo.InvariantCulture),
					float.Parse(colorArray[2], CultureInfo.InvariantCulture),
					float.Parse(colorArray[3], CultureInfo.InvariantCulture));
			}

			else if (type == typeof (String).ToString())
			{

				value = valueAsString;
			}
			else if (type == typeof (bool).ToString())
			{
				value = bool.Parse(valueAsString);
			}
			else if (type == typeof (UInt32).ToString())
			{
				value = UInt32.Parse(valueAsString, CultureInfo.InvariantCulture);
			}
			else if (type == typeof (Int32).ToString())
			{
				value = Int32.Parse(valueAsString, CultureInfo.InvariantCulture);
			}
			else if (type == typeof (ProjectSettings.CRSReconciliation).ToString())
			{
				value = Enum.Parse(typeof (ProjectSettings.CRSReconciliation),
					valueAsString);
			}
			else if (type == typeof (VectorPenStyle).ToString())
			{
				value = VectorPenStyleHelper.Parse(valueAsString);
			}
			else if (type == typeof (double).ToString())
			{
				value = Double.Parse(valueAsString, CultureInfo.InvariantCulture);
			}
			else if (type == typeof (LTIPixelFillMethod).ToString())
			{
				value = Enum.Parse(typeof (LTIPixelFillMethod), valueAsString);
			}
			else if (type == typeof (GridDefinition).ToString())
			{
                // Fields follow the order ValueToTkvpString writes them: interval unit, enabled
                // flag, tile counts, intervals, then the x and y extents.
                var fields = valueAsString.Split(colorSeparator);
                var intervalUnit = (UnitConversion.Unit)Enum.Parse(typeof(UnitConversion.Unit), fields[0]);
                var isEnabled = bool.Parse(fields[1]);
                var xNumTiles = UInt32.Parse(fields[2], CultureInfo.InvariantCulture);
                var yNumTiles = UInt32.Parse(fields[3], CultureInfo.InvariantCulture);
                var xInterval = Double.Parse(fields[4], CultureInfo.InvariantCulture);
                var yInterval = Double.Parse(fields[5], CultureInfo.InvariantCulture);
                Double xMin, xMax, yMin, yMax;

                // The extents fall back to 0 when they cannot be parsed, while the six fields
                // above throw on bad input.
                var success = Double.TryParse(fields[6], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out xMin);
                if (!success) xMin = 0;
                success = Double.TryParse(fields[7], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out xMax);
                if (!success) xMax = 0;
                success = Double.TryParse(fields[8], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out yMin);
                if (!success) yMin = 0;
                success = Double.TryParse(fields[9], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out yMax);
                if (!success) yMax = 0;

                // The ten values go to GridDefinition's constructor in the order they were read.
                value = new GridDefinition(intervalUnit, isEnabled, xNumTiles, yNumTiles, xInterval, yInterval, xMin, xMax, yMin, yMax);

            }
			else if (type == typeof (UnitConversion.PrintUnit).ToString())
			{
				value = Enum.Parse(typeof (UnitConversion.PrintUnit), valueAsString);
			}
			else if (type == typeof(DataModel.DynamicRangeMode).ToString())
			{
				value = Enum.Parse(typeof(DataModel.DynamicRangeMode), valueAsString);
			}
			else if (type == typeof(WKT).ToString())
			{
				value = new WKT(valueAsString);
			}

			return value;
		}
	}
}
