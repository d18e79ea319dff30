// Stand-in for the Managed DirectX vertex buffer and vertex layout: only the members the viewer calls.
namespace Microsoft.DirectX.Direct3D
{
    using System;

    /// <summary>
    /// Holds the vertices a draw call reads.
    /// </summary>
    public class VertexBuffer
    {
        private Array m_aVertices = null;

#pragma warning disable 67
        // Raised when a lost buffer is rebuilt, which never happens to this stand-in's buffers.
        public event EventHandler Created;
#pragma warning restore 67

        /// <summary>
        /// Creates a buffer of numVerts vertices of the type typeVertexType.
        /// </summary>
        public VertexBuffer( Type typeVertexType, int numVerts, Device device, Usage usage,
            VertexFormats vertexFormat, Pool pool )
        {
            this.m_aVertices = Array.CreateInstance( typeVertexType, numVerts );
        }

        /// <summary>
        /// Gives the buffer's own vertex array, so that writes into it stay in the buffer.
        /// </summary>
        public Array Lock( int offsetToLock, LockFlags flags )
        {
            return this.m_aVertices;
        }

        public void Unlock()
        {
        }

        /// <summary>
        /// Releases the vertices; Lock gives null after this.
        /// </summary>
        public void Dispose()
        {
            this.m_aVertices = null;
        }
    }

    /// <summary>
    /// The vertex layouts.
    /// </summary>
    public sealed class CustomVertex
    {
        private CustomVertex()
        {
        }

        /// <summary>
        /// A vertex with a position, a normal and one texture coordinate.
        /// </summary>
        public struct PositionNormalTextured
        {
            public const VertexFormats Format =
                VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture1;

            public float X;
            public float Y;
            public float Z;
            public float Nx;
            public float Ny;
            public float Nz;
            public float Tu;
            public float Tv;

            public void SetPosition( Vector3 value )
            {
                this.X = value.X;
                this.Y = value.Y;
                this.Z = value.Z;
            }

            public void SetNormal( Vector3 value )
            {
                this.Nx = value.X;
                this.Ny = value.Y;
                this.Nz = value.Z;
            }
        }
    }
}
