using System;
using SlimDX;

namespace TelveLix.LidarViewerLib
{
    /// <summary>
    /// A corner of a BoundingBox3, in data coordinates.
    /// </summary>
    public struct Point3
    {
        public double X;
        public double Y;
        public double Z;

        public Point3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// The component-wise maximum of this point and p; this point is left as it is.
        /// </summary>
        public Point3 GrowMax(Point3 p)
        {
            return new Point3(Math.Max(X, p.X), Math.Max(Y, p.Y), Math.Max(Z, p.Z));
        }

        /// <summary>
        /// The component-wise minimum of this point and p; this point is left as it is.
        /// </summary>
        public Point3 GrowMin(Point3 p)
        {
            return new Point3(Math.Min(X, p.X), Math.Min(Y, p.Y), Math.Min(Z, p.Z));
        }

        public Vector3 ToVector3()
        {
            return new Vector3((float)X, (float)Y, (float)Z);
        }
    }

    /// <summary>
    /// An axis-aligned box in data coordinates. An open bound is infinite: the empty constructor
    /// gives all of space, and the 2D one leaves Z open.
    /// </summary>
    public class BoundingBox3 : IComparable
    {
        public Point3 Min;
        public Point3 Max;

        public BoundingBox3()
            : this(double.NegativeInfinity, double.NegativeInfinity, double.PositiveInfinity, double.PositiveInfinity)
        {
        }

        public BoundingBox3(double xMin, double yMin, double xMax, double yMax)
            : this(new Point3(xMin, yMin, double.NegativeInfinity), new Point3(xMax, yMax, double.PositiveInfinity))
        {
        }

        public BoundingBox3(Point3 min, Point3 max)
        {
            Min = min;
            Max = max;
        }

        internal bool Contains(Point3 p)
        {
            return p.X >= Min.X && p.X <= Max.X && p.Y >= Min.Y && p.Y <= Max.Y && p.Z >= Min.Z && p.Z <= Max.Z;
        }

        /// <summary>
        /// Orders by Min X, Y, Z, then Max X, Y, Z, so only equal bounds compare as 0.
        /// </summary>
        public int CompareTo(object obj)
        {
            BoundingBox3 other = obj as BoundingBox3;
            if (other == null)
                return 1;

            double[] a = { Min.X, Min.Y, Min.Z, Max.X, Max.Y, Max.Z };
            double[] b = { other.Min.X, other.Min.Y, other.Min.Z, other.Max.X, other.Max.Y, other.Max.Z };
            for (int i = 0; i < a.Length; ++i)
            {
                int c = a[i].CompareTo(b[i]);
                if (c != 0)
                    return c;
            }
            return 0;
        }
    }
}
