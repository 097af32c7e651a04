/*
 * Managed copy of a scene rectangle and its magnification. It converts to and from the native
 * scene, which stores min and max corners rather than a width and height.
 */
using TelveLix;

namespace TelveLix.GeoViewer.Types
{
	public class LTIScene
	{
		public double ulX;

		public double ulY;

		public double width;

		public double height;

		public double magnification;

		public LTIScene(double x, double y, double w, double h, double m)
		{
			ulX = x;
			ulY = y;
			width = w;
			height = h;
			magnification = m;
		}

		internal unsafe LTIScene(TelveLix.LTIScene* scene)
		{
			ulX = global::Module1.GetSceneMinX(scene);
			ulY = global::Module1.GetSceneMinY(scene);
			// For example, min 10 and max 110 give a width of 100.
			width = global::Module1.GetSceneMaxX(scene) - ulX;
			height = global::Module1.GetSceneMaxY(scene) - ulY;
			magnification = global::Module1.GetSceneScale(scene);
		}

		/// <summary>
		/// Writes these fields into a and returns the same pointer.
		/// </summary>
		internal unsafe TelveLix.LTIScene* op_Implicit(TelveLix.LTIScene* a)
		{
			global::Module1.SetScene(a, ulX, ulY, width, height, magnification);
			return a;
		}
	}
}
