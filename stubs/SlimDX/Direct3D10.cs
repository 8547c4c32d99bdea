// Stand-in for SlimDX's Direct3D10 and DXGI types (a renderer, not rebuilt): a device that accepts the
// project's buffers and draw calls and draws nothing.
using System;

namespace SlimDX.DXGI
{
    public enum Format { Unknown, R32_UInt }
}

namespace SlimDX.Direct3D10
{
    public enum BindFlags { None, VertexBuffer, IndexBuffer }
    public enum CpuAccessFlags { None }
    public enum ResourceOptionFlags { None }
    public enum ResourceUsage { Default }
    public enum PrimitiveTopology { TriangleList, LineStrip }

    public class Device
    {
        public Device()
        {
            InputAssembler = new InputAssemblerWrapper();
        }

        public InputAssemblerWrapper InputAssembler { get; private set; }

        /// <summary>
        /// Draws nothing, unlike SlimDX, where this issues an indexed draw call on the GPU.
        /// </summary>
        public void DrawIndexed(int indexCount, int startIndex, int baseVertex)
        {
        }

        public void Draw(int vertexCount, int startVertex)
        {
        }
    }

    public class InputAssemblerWrapper
    {
        public void SetInputLayout(InputLayout layout)
        {
        }

        public void SetPrimitiveTopology(PrimitiveTopology topology)
        {
        }

        public void SetVertexBuffers(int firstSlot, params VertexBufferBinding[] bindings)
        {
        }

        public void SetIndexBuffer(Buffer buffer, DXGI.Format format, int offset)
        {
        }
    }

    public class BufferDescription
    {
        public BindFlags BindFlags { get; set; }
        public CpuAccessFlags CpuAccessFlags { get; set; }
        public ResourceOptionFlags OptionFlags { get; set; }
        public int SizeInBytes { get; set; }
        public ResourceUsage Usage { get; set; }
    }

    public class Buffer : IDisposable
    {
        /// <summary>
        /// Ignores the stream and description, unlike SlimDX, which creates a GPU buffer filled
        /// from the stream.
        /// </summary>
        public Buffer(Device device, DataStream data, BufferDescription description)
        {
        }

        public void Dispose()
        {
        }
    }

    public struct VertexBufferBinding
    {
        public VertexBufferBinding(Buffer buffer, int stride, int offset)
        {
        }
    }

    public class InputLayout
    {
    }

    public class EffectPass
    {
        public void Apply()
        {
        }
    }
}
