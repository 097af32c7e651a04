using System.Collections.Generic;

namespace TelveLix.GeoViewer.Library
{
    /// <summary>
    /// One named block of a layer's metadata, with the blocks below it.
    /// </summary>
    public abstract class LayerMetadata
    {
        protected LayerMetadata(string name)
        {
            Name = name;
            Children = new List<LayerMetadata>();
        }

        public string Name { get; private set; }

        public string Text { get; protected set; }

        public List<LayerMetadata> Children { get; private set; }

        public void Add(LayerMetadata child)
        {
            Children.Add(child);
        }
    }
}
