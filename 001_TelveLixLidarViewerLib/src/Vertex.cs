using System.Runtime.InteropServices;
using SlimDX;

namespace TelveLix.LidarViewerLib
{
    /// <summary>
    /// One vertex as the vertex buffers hold it: position at byte 0, colour 0xAARRGGBB at byte 12.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct Vertex
    {
        public Vector3 xyz;
        public uint Color;

        public static readonly int Sizeof = Marshal.SizeOf(typeof(Vertex));

        public void Set(float x, float y, float z, uint color)
        {
            xyz = new Vector3(x, y, z);
            Color = color;
        }

        public void Set(Vector3 position, uint color)
        {
            xyz = position;
            Color = color;
        }

        /// <summary>
        /// Replaces red, green and blue and keeps alpha.
        /// </summary>
        public void SetRGB(uint rgb)
        {
            Color = (Color & 0xFF000000) | (rgb & 0x00FFFFFF);
        }
    }
}
