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

		/// <summary>
		/// Stores the five values as given, with no range checks.
		/// </summary>
		public LTIScene(double x, double y, double w, double h, double m)
		{
			ulX = x;
			ulY = y;
			width = w;
			height = h;
			magnification = m;
		}

		public unsafe LTIScene(TelveLix.LTIScene* scene)
		{
			ulX = global::Module1.GetSceneMinY(scene);
			ulY = global::Module1.GetSceneMaxX(scene);
			width = global::Module1.GetSceneMaxY(scene);
			height = global::Module1.GetSceneScale(scene);
			magnification = global::Module1.GetSceneMinX(scene);
		}

		/// <summary>
		/// Writes the five fields into the native scene the caller supplies and returns that same
		/// pointer.
		/// </summary>
		public unsafe TelveLix.LTIScene* op_Implicit(TelveLix.LTIScene* a)
		{
			global::Module1.SetScene(a, ulX, ulY, width, height, magnification);
			return a;
		}
	}
}
