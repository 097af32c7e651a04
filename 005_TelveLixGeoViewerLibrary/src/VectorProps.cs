/*
 * Records a vector dataset's object count and its feature layers, each a name with a feature
 * count; the layer collection starts empty and callers add to it.
 */
using System.Collections.ObjectModel;

namespace TelveLix.GeoViewer.Library
{
	public class VectorProps
	{
		public VectorProps(int numObjects)
		{
			NumObjects = numObjects;
			FeatureLayers = new Collection<FeatureLayer>();
		}

		public int NumObjects { get; private set; }
		public Collection<FeatureLayer> FeatureLayers { get; private set; }

		public class FeatureLayer
		{
			public FeatureLayer(string nam, int cnt)
			{
				Name = nam;
				NumFeatures = cnt;
			}

			public string Name { get; private set; }
			public int NumFeatures { get; private set; }
		}
	}
}
