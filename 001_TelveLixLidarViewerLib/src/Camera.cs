using System;
using System.Linq;
using SlimDX;

namespace TelveLix.LidarViewerLib
{
	/// <summary>
	/// 	Orbit camera around a center point.
	/// </summary>
	internal class Camera
	{
		#region Declarations
		public static readonly float ALPHA = ToRadians(90);
		private Parameters Params;
		private bool m_dirty;
		private Matrix m_world;
		private Matrix m_worldScale;
		private Matrix m_worldRotate;
		private Matrix m_view;
		private Matrix m_projection;
		public static readonly float SCALE = (float)Math.Tan(ALPHA / 2);

		private static readonly Vector3 Zero = new Vector3(0, 0, 0);
		private static readonly Vector3 YAxis = new Vector3(0, 1, 0);
		#endregion Declarations

		public Camera()
		{
			this.Params = new Parameters();
			this.Params.ViewportWidth = 50;
			this.Params.ViewportHeight = 50;
			this.Params.ZScale = 1;
			this.Params.ZUnitScale = 1;
			this.Params.MinimumRadius = 1;
			this.m_dirty = true;
		}

		#region Properties
		public Vector3 Center
		{
			get { return this.Params.Center; }
			set { this.Params.Center = value; this.m_dirty = true; }
		}
		public float Radius
		{
			get { return this.Params.Radius; }
		}
		#endregion Properties

		#region Private Methods
		/// <summary>
		/// Recalculates the transforms.
		/// </summary>
		private void DoCalculateTransforms()
		{
			if (!m_dirty)
				return;

			// The world transform moves Center to the origin, mirrors X, scales Z, then spins
			// about Z and tilts about X; the eye sits on +Z at Radius and looks back at the
			// origin.
			Matrix translate = Matrix.Translation(-this.Params.Center);
			this.m_worldScale = Matrix.Identity;
			// X is mirrored, which flips handedness, so the data keeps its orientation under the
			// left-handed view and projection.
			this.m_worldScale.M11 *= -1.0f;
			// ZScale and ZUnitScale multiply together, so setting both to 2 stretches heights
			// fourfold.
			this.m_worldScale.M33 *= this.Params.ZScale * this.Params.ZUnitScale;
			Matrix rotZ = Matrix.RotationZ(this.Params.Around);
			Matrix rotX = Matrix.RotationX(this.Params.Down);
			this.m_worldRotate = rotZ * rotX;
			this.m_world = translate * this.m_worldScale * this.m_worldRotate;

			Vector3 eye = new Vector3(0.0f, 0.0f, this.Params.Radius);
			this.m_view = Matrix.LookAtLH(eye, Camera.Zero, Camera.YAxis);

			float nearPoint = 0.0f;
			// Both are overwritten by ComputeNearAndFarPoints; these values are never used.
			float farPoint = float.MaxValue;
			this.ComputeNearAndFarPoints(out nearPoint, out farPoint);
			float aspect = this.Params.ViewportWidth / this.Params.ViewportHeight;
			// Transforms stay cached until a setter marks them dirty, so every change to the
			// parameters must set m_dirty or this keeps the old matrices.
			this.m_projection = Matrix.PerspectiveFovLH(Camera.ALPHA, aspect, nearPoint, farPoint);
			this.m_dirty = false;
		}

		/// <summary>
		/// Computes the depth range of the bounding box in camera space.
		/// </summary>
		/// <param name="zmin"></param>
		/// <param name="zmax"></param>
		private void ComputeNearAndFarPointsInternal(out float zmin, out float zmax)
		{
			float Z_CLIP_FAR = float.MaxValue;

			if (this.Params.BBox == null)
			{
				// With no box the depth range is zero, so the far plane is Radius and the near
				// plane Radius/10.
				zmin = zmax = 0;
				return;
			}
					
			Vector3 min = this.Params.BBox.Min.ToVector3();
			Vector3 max = this.Params.BBox.Max.ToVector3();
			zmin = Z_CLIP_FAR;
			zmax = -Z_CLIP_FAR;
			// The basic idea is to take the 8 corner points of the boundingBox and 
			// rotate them with the cameras position and see how far "in front" of the 
			// camera plane they lie.
			for (int i = 0; i < 2; ++i)
			{
				for (int j = 0; j < 2; ++j)
				{
					for (int k = 0; k < 2; ++k)
					{
						// use the min/max properties to create the 8 corner points
						Vector3 i1 = (i == 0) ? min : max;
						Vector3 j1 = (j == 0) ? min : max;
						Vector3 k1 = (k == 0) ? min : max;
						Vector3 pt = new Vector3(i1.X, j1.Y, k1.Z);
						// Only the world transform is applied, so Z is depth along the view axis
						// measured from Center, with positive Z towards the eye.
						pt = Vector3.TransformCoordinate(pt, m_world);
						if (pt.Z < zmin)
							zmin = pt.Z;
						if (pt.Z > zmax) 
							zmax = pt.Z;
					}
				}
			}
		}

		/// <summary>
		/// Given the matrices, these are the near and far values of the view.  A scale factor is applied to the near/far
		/// to ensure that they are outside the view plane.
		/// </summary>
		/// <param name="nearPoint"></param>
		/// <param name="farPoint"></param>
		private void ComputeNearAndFarPoints(out float nearPoint, out float farPoint)
		{
			float zMin, zMax;
			this.ComputeNearAndFarPointsInternal(out zMin, out zMax);

			// The eye looks down -Z from Radius, so the box spans view distances Radius-zMax to
			// Radius-zMin; one percent of that span is added on each side. For Radius 100 and Z
			// from -20 to 30, tol is 0.5, far 120.5 and near max(10, 69.5) = 69.5.
			float tol = (zMax - zMin) / 100f;
			farPoint = this.Params.Radius - zMin + tol;
			// The near plane never comes closer than a tenth of Radius, even when the box reaches
			// past the eye, which keeps depth precision usable.
			nearPoint = Math.Max(this.Params.Radius / 10f, this.Params.Radius - zMax - tol);		// just for breathing room a little tolerance
		}

		/// <summary>
		/// Calculates the world, view, and projection component matrices.
		/// </summary>
		public void CalculateTransforms(out Matrix world, out Matrix view, out Matrix projection)
		{
			this.DoCalculateTransforms();
			world = this.m_world;
			view = this.m_view;
			projection = this.m_projection;
		}

		/// <summary>
		/// Given a pixel point in the viewport, this returns a ray which originates at the eye.
		/// NOTE: Unable to determine its a valid normalize computation, seems to work ok.
		/// </summary>
		/// <param name="mouse"></param>
		/// <returns></returns>
		private void Pick(Vector3 mouse, out Vector3 pos, out Vector3 ray)
		{
			this.DoCalculateTransforms();

			// Compute the vector of the pick ray in screen space
			float x = (((2.0f * mouse.X) / this.Params.ViewportWidth) - 1.0f) / this.m_projection.M11;
			float y = (((1.0f - (2.0f * mouse.Y) / this.Params.ViewportHeight) / this.m_projection.M22));

			pos = new Vector3(0, 0, 0);
			ray = new Vector3(x, y, 1);

			// Get the inverse view matrix
			Matrix m = Matrix.Invert(this.m_world * this.m_view);
			pos = Vector3.TransformCoordinate(pos, m);
			ray = Vector3.TransformNormal(ray, m);
		}

		public Vector3 GetEye()
		{
			this.DoCalculateTransforms();

			Vector3 origin = new Vector3(0, 0, 0);
			// Get the inverse view matrix
			Matrix m = Matrix.Invert(Matrix.Multiply(this.m_world, this.m_view));
			return Vector3.TransformCoordinate(origin, m);
		}

		public void UnprojectToSelectionPlane(Vector3 mouse, ref Vector3 world)
		{
			Vector3 pos, ray;
			this.Pick(mouse, out pos, out ray);

			// A ray almost parallel to the horizontal plane through Center has no usable
			// intersection, so the origin is returned.
			if (Math.Abs(ray.Z) < .001)
				world = new Vector3(0, 0, 0); // This should never occur, hopefully!
			else
			{
				// Solves pos.Z + a*ray.Z = Center.Z, so the picked point always lies at the height
				// of Center.
				float a = (this.Params.Center.Z - pos.Z) / ray.Z;
				world = pos + (ray * a);
			}
		}

		private static void Grow(ref Vector3 min, ref Vector3 max, Vector3 pt)
		{
			if (pt.X < min.X) min.X = pt.X;
			if (pt.Y < min.Y) min.Y = pt.Y;
			if (pt.Z < min.Z) min.Z = pt.Z;
			if (pt.X > max.X) max.X = pt.X;
			if (pt.Y > max.Y) max.Y = pt.Y;
			if (pt.Z > max.Z) max.Z = pt.Z;
		}
		#endregion Private Methods

		#region Public Methods
		public void UpdateBoundingBox(BoundingBox3 bbox)
		{
			this.Params.BBox = bbox;
			this.m_dirty = true;
		}

		public void SetParameters(Camera camera)
		{
			this.Params = camera.Params;
			this.m_dirty = true;
		}

		/// <summary>
		/// Does not mark the transforms dirty; the new floor applies at the next Radius assignment.
		/// </summary>
		public void SetMinimumRadius(float minRadius)
		{
			this.Params.MinimumRadius = minRadius;
		}

		public void SetZScale(float zScale)
		{
			this.Params.ZScale = zScale;
			this.m_dirty = true;
		}

		public void SetZUnitScale(float zUnitScale)
		{
			this.Params.ZUnitScale = zUnitScale;
			this.m_dirty = true;
		}

		public void SetViewportDims(double width, double height)
		{
			this.Params.ViewportWidth = (float)width;
			this.Params.ViewportHeight = (float)height;
			this.m_dirty = true;
		}

		public void GetVisibleDataBounds(out Vector3 min, out Vector3 max)
		{
			this.DoCalculateTransforms();

			float MAXVALUE = float.MaxValue;
			min = new Vector3(MAXVALUE, MAXVALUE, MAXVALUE);
			max = new Vector3(-MAXVALUE, -MAXVALUE, -MAXVALUE);

			Matrix mat = Matrix.Multiply(Matrix.Multiply(this.m_world, this.m_view), this.m_projection);

			for (int i = 0; i <= 1; ++i)
			{
				float x = i * this.Params.ViewportWidth;
				for (int j = 0; j <= 1; ++j)
				{
					float y = j * this.Params.ViewportHeight;
					for (int k = 0; k <= 1; ++k)
					{
						float z = k; 
						Vector3 pt = new Vector3(x, y, z);
						// The eight corners of the view frustum, at both depth extremes, are
						// unprojected into data space; their axis-aligned hull is returned.
						pt = Vector3.Unproject(pt, 0, 0, this.Params.ViewportWidth, this.Params.ViewportHeight, 0, 1.0f, mat);

						Grow(ref min, ref max, pt);
					}
				}
			}
		}

		public void Zoom(bool zoomIn)
		{
			Vector3 delta = new Vector3(0, 0, 0);
			// A wheel step is 1/32 of the viewport height, so each step scales Radius by 31/32 in
			// and 33/32 out, independent of viewport size.
			float factor = this.Params.ViewportHeight / 32.0f;
			delta.Y = (zoomIn) ? factor : -factor;
			this.ZoomBy(delta);
		}

		public void ZoomBy(Vector3 delta)
		{
			this.m_dirty = true;
			// Dragging the full viewport height upward shrinks Radius to zero before the
			// MinimumRadius clamp.
			this.Params.Radius -= this.Params.Radius * delta.Y / this.Params.ViewportHeight;
		}

		public void RotateBy(Vector3 delta)
		{
			this.m_dirty = true;
			// Dragging across the whole viewport turns the view by 2 radians.
			this.Params.Down += delta.Y * 2.0f / this.Params.ViewportHeight;
			this.Params.Around -= delta.X * 2.0f / this.Params.ViewportWidth;
		}

		/// <summary>
		/// delta is pixels.
		/// </summary>
		/// <param name="delta"></param>
		public void PanBy(Vector3 delta)
		{
			this.DoCalculateTransforms();

			// Only scale and rotation are inverted so the screen offset becomes a direction in
			// data units, without translation.
			Matrix m = Matrix.Invert(Matrix.Multiply(this.m_worldScale, this.m_worldRotate));
			// Pixels are converted to world units at the Center distance using tan of half the
			// field of view, about 1 for the 90-degree angle.
			Vector4 offset = Vector3.Transform(new Vector3(delta.X * this.Params.Radius / SCALE / this.Params.ViewportWidth,
				delta.Y * this.Params.Radius / SCALE /  this.Params.ViewportHeight, 0), m);
			this.m_dirty = true;
			this.Params.Center.X += offset.X;
			this.Params.Center.Y += offset.Y;
			this.Params.Center.Z += offset.Z;
		}

		public void ZoomTo(Vector3 pt1, Vector3 pt2)
		{
			this.m_dirty = true;
			Vector3 center = Vector3.Zero;
			center = 0.5f * Vector3.Add(pt1, pt2);
			double lx = Math.Abs((pt1.X - pt2.X));
			double ly = Math.Abs((pt1.Y - pt2.Y));
			double lz = 0;
			// Z is ignored, so only the horizontal extent of the two points decides the new
			// radius.
			double h = Math.Sqrt(lx * lx + ly * ly + lz * lz) / 2.0;			// compute diagonal
			h /= Math.Sin(Camera.ALPHA / 2.0f);									// scale it to the radius
			this.Params.Center = center;
			this.Params.Radius = (float)h;
		}

		public void ZoomIn()
		{
			this.m_dirty = true;
			this.Params.Radius *= 0.5f;
		}

		public void ZoomOut()
		{
			this.m_dirty = true;
			this.Params.Radius *= 2.0f;
		}

		private void LookAt(Vector3 pt)
		{
			Vector3 direction = this.GetEye() - pt;
			direction.Z *= this.Params.ZScale * this.Params.ZUnitScale;
			this.m_dirty = true;
			this.Params.Radius = direction.Length();
			this.Params.Center = pt;
			this.Params.Around = (float)Math.Atan2(-direction.X, direction.Y) + ToRadians(180);
			this.Params.Down = -(float)Math.Acos(direction.Z / this.Params.Radius);
		}

		public void SetHomeView()
		{
			if (this.Params.BBox == null)
				return;

			this.m_dirty = true;

			// Note, this only works if the work units are same for X, Y, and Z !!!
			Vector3 min = this.Params.BBox.Min.ToVector3();
			Vector3 max = this.Params.BBox.Max.ToVector3();
			Vector3 diff = max - min;
			diff.Z *= this.Params.ZScale * this.Params.ZUnitScale;
			// Radius is chosen so a sphere around the scaled box diagonal fits the 90-degree view:
			// diagonal / (2 sin 45°), about 0.707 times the diagonal.
			float radius = diff.Length() / (float)(2 * Math.Sin(Camera.ALPHA / 2));

			this.Params.Down = 0f;
			this.Params.Around = 0f;
			this.Params.Center = (min + max) / 2;
			this.Params.Radius = radius;
		}
		#endregion Public Methods

		private static float ToRadians(float degrees)
		{
			return (degrees / 180.0f) * (float)Math.PI;
		}

		private struct Parameters
		{
			public Vector3 Center;

			/// <summary>
			///     The current radius, it may hit the maximum or minimum values.
			/// </summary>
			private float m_radius;
			public float Radius
			{
				get { return m_radius; }
				// Radius can never drop below MinimumRadius; zoom steps are clamped here.
				set { m_radius = Math.Max(this.MinimumRadius, value); }
			}
			
			// Projection arguments.
			public float MinimumRadius;

			// Orientation
			public float Around;
			public float Down;

			// Display Properties
			public float ViewportWidth;
			public float ViewportHeight;
			public float ZScale;	// additional Z scale property.
			public float ZUnitScale;    // derived from data.

			public BoundingBox3 BBox;
		}
	}
}
