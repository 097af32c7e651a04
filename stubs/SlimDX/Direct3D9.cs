// Stands in for the DirectX 9 device of the managed DirectX wrapper: a plain device that accepts
// vertex buffers, declarations, effects, states and draw calls and draws nothing. Vertex buffers
// keep only their size: a write past it throws, as the real buffer's does.
using System;
using System.Runtime.InteropServices;

namespace SlimDX
{
    /// <summary>Writes into the locked range of a vertex buffer.</summary>
    public class DataStream
    {
        private readonly int m_capacity;
        private int m_position;

        internal DataStream(int capacity, int offset)
        {
            m_capacity = capacity;
            m_position = offset;
        }

        /// <summary>Advances past the structs' bytes; past the end throws.</summary>
        public void WriteRange<T>(T[] data) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T)) * data.Length;
            if (m_position + size > m_capacity)
            {
                throw new ArgumentOutOfRangeException("data");
            }
            m_position += size;
        }
    }
}

namespace SlimDX.Direct3D9
{
    public class Direct3D9Exception : Exception
    {
        public Direct3D9Exception(string message) : base(message) { }
    }

    public class Device : IDisposable
    {
        public object Indices { get; set; }
        public VertexDeclaration VertexDeclaration { get; set; }

        public void SetRenderState(RenderState state, float value) { }
        public void SetRenderState(RenderState state, bool value) { }
        public void SetRenderState<T>(RenderState state, T value) { }
        public void SetTextureStageState(int stage, TextureStage type, TextureOperation value) { }
        public void SetTextureStageState(int stage, TextureStage type, TextureArgument value) { }
        public void SetStreamSource(int stream, VertexBuffer buffer, int offset, int stride) { }
        public void Clear(ClearFlags flags, Color4 color, float z, int stencil) { }
        public void BeginScene() { }
        public void DrawPrimitives(PrimitiveType type, int startVertex, int primitiveCount) { }
        public void EndScene() { }
        public void Present() { }
        public void Dispose() { }
    }

    public class VertexBuffer : IDisposable
    {
        private readonly int m_size;

        public VertexBuffer(Device device, int sizeInBytes, Usage usage, VertexFormat format, Pool pool)
        {
            m_size = sizeInBytes;
        }

        /// <summary>
        /// Size and flags are ignored: the stream runs from offset to the buffer's end. The
        /// library's Lock gives a stream over just the locked bytes, or over the whole buffer when
        /// size is 0.
        /// </summary>
        public DataStream Lock(int offset, int size, LockFlags flags) { return new DataStream(m_size, offset); }
        public void Unlock() { }
        public void Dispose() { }
    }

    public struct VertexElement
    {
        public static readonly VertexElement VertexDeclarationEnd = new VertexElement();

        public VertexElement(short stream, short offset, DeclarationType type, DeclarationMethod method, DeclarationUsage usage, byte usageIndex) { }
    }

    public class VertexDeclaration : IDisposable
    {
        public VertexDeclaration(Device device, VertexElement[] elements) { }
        public void Dispose() { }
    }

    public class Effect : IDisposable
    {
        /// <summary>
        /// The source text is never compiled here, so text the library would reject still yields an
        /// effect.
        /// </summary>
        public static Effect FromString(Device device, string source, ShaderFlags flags) { return new Effect(); }

        public string Technique { get; set; }

        /// <summary>
        /// This always reports one pass, whereas the library returns the number of passes in the
        /// current technique.
        /// </summary>
        public int Begin() { return 1; }
        public void BeginPass(int pass) { }
        public void EndPass() { }
        public void End() { }
        public void SetValue(string name, Matrix value) { }
        public void Dispose() { }
    }

    public enum RenderState { ZEnable, AlphaBlendEnable, SourceBlend, DestinationBlend, BlendOperation, PointSize }
    public enum ZBufferType { UseWBuffer }
    public enum Blend { SourceAlpha, InverseSourceAlpha }
    public enum BlendOperation { Add }
    public enum TextureStage { ColorOperation, ColorArg1, ColorArg2, AlphaOperation, AlphaArg1, AlphaArg2 }
    public enum TextureOperation { SelectArg1 }
    public enum TextureArgument { Diffuse, Texture }
    [Flags] public enum ClearFlags { Target = 1, ZBuffer = 2 }
    public enum PrimitiveType { PointList, LineList, LineStrip }
    [Flags] public enum VertexFormat { Position = 2, Diffuse = 0x40, PointSize = 0x20 }
    public enum Usage { None }
    public enum Pool { Default }
    public enum LockFlags { None }
    public enum ShaderFlags { PartialPrecision }
    public enum DeclarationType { Float3, Color }
    public enum DeclarationMethod { Default }
    public enum DeclarationUsage { Position, Color }
}
