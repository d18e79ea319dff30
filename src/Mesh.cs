namespace MD5Viewer
{
    using System;
    using System.IO;
    using System.Collections;
    using Microsoft.DirectX;
    using Microsoft.DirectX.Direct3D;

    /// <summary>
    /// Describes a mesh within an MD5 model.
    /// This is a read-only class.
    /// </summary>
    public class Mesh : IDisposable
    {
        /// <summary>
        /// Vertices, weights and triangles are allocated and filled by the loader before Calculate
        /// or CreateVertexBuffer runs; until then these arrays are null.
        /// </summary>
        private int     m_nOrdinal = 0;
        private string  m_szShader = null;
        private Vertex[]   m_aVertices = null;
        private Triangle[] m_aTriangles = null;
        private Weight[]   m_aWeights = null;
        private VertexBuffer m_vbMesh = null;
        private Texture m_oTexture = null;

        /// <summary>
        /// [internal] Creates a new mesh object.
        /// </summary>
        /// <param name="ordinal">The zero-based ordinal number of the mesh.</param>
        internal Mesh( int ordinal )
        {
            this.m_nOrdinal = ordinal;
        }
        ~Mesh()
        {
            Dispose( false );
        }
        public virtual void Dispose()
        {
            Dispose( true );
        }
        /// <summary>
        /// Releases the vertex buffer and texture when called by Dispose().
        /// </summary>
        protected virtual void Dispose( bool disposing )
        {
            if( disposing )
            {
                if( m_vbMesh != null ) { m_vbMesh.Dispose(); }
                if( m_oTexture != null ) { m_oTexture.Dispose(); }
                // prevent double finalization
                GC.SuppressFinalize( this );
            }
        }

        /// <summary>
        /// Gets the ordinal number of the mesh in its array.
        /// </summary>
        public int Ordinal
        {
            get
            {
                return this.m_nOrdinal;
            }
        }
        /// <summary>
        /// Gets or sets this mesh's shader image.
        /// </summary>
        public string Shader
        {
            get
            {
                return this.m_szShader;
            }
            set
            {
                this.m_szShader = value;
            }
        }
        /// <summary>
        /// Gets a read-only copy of this mesh's vertex list.
        /// </summary>
        public ArrayList Vertices
        {
            get
            {
                // Copies the array, so the read-only wrapper is a snapshot of the slots; the
                // Vertex objects themselves stay shared and mutable.
                ArrayList lstVert = new ArrayList( this.m_aVertices );
                return ArrayList.ReadOnly( lstVert );
            }
        }
        /// <summary>
        /// Gets a read-only copy of this mesh's triangle list.
        /// </summary>
        public ArrayList Triangles
        {
            get
            {
                ArrayList lstTri = new ArrayList( this.m_aTriangles );
                return ArrayList.ReadOnly( lstTri );
            }
        }
        /// <summary>
        /// Gets a read-only copy of this mesh's weight list.
        /// </summary>
        public ArrayList Weights
        {
            get
            {
                ArrayList lstWei = new ArrayList( this.m_aWeights );
                return ArrayList.ReadOnly( lstWei );
            }
        }
        /// <summary>
        /// Gets the <see cref="Microsoft.DirectX.Direct3D.VertexBuffer">vertex buffer</see> for this mesh.
        /// </summary>
        public VertexBuffer VertexBuffer
        {
            get
            {
                return this.m_vbMesh;
            }
        }
        /// <summary>
        /// Gets the <see cref="Microsoft.DirectX.Direct3D.Texture">texture</see> for this mesh.
        /// </summary>
        public Texture Texture
        {
            get
            {
                return this.m_oTexture;
            }
        }

        /// <summary>
        /// Gets a vertex at the specified index.
        /// </summary>
        public Vertex GetVertex( int ordinal )
        {
            return this.m_aVertices[ ordinal ];
        }

        /// <summary>
        /// [internal] Allocates a vertex array.
        /// </summary>
        internal void AllocateVertices( int count )
        {
            this.m_aVertices = new Vertex[ count ];
        }
        /// <summary>
        /// [internal] Sets a vertex array member.
        /// </summary>
        internal void SetVertex( int ordinal, Vertex vertex )
        {
            this.m_aVertices[ ordinal ] = vertex;
        }
        /// <summary>
        /// [internal] Allocates a triangle array.
        /// </summary>
        internal void AllocateTriangles( int count )
        {
            this.m_aTriangles = new Triangle[ count ];
        }
        /// <summary>
        /// [internal] Sets a triangle array member.
        /// </summary>
        internal void SetTriangle( int ordinal, Triangle triangle )
        {
            this.m_aTriangles[ ordinal ] = triangle;
        }
        /// <summary>
        /// [internal] Allocates a weight array.
        /// </summary>
        internal void AllocateWeights( int count )
        {
            this.m_aWeights = new Weight[ count ];
        }
        /// <summary>
        /// [internal] Sets a weight array member.
        /// </summary>
        internal void SetWeight( int ordinal, Weight weight )
        {
            this.m_aWeights[ ordinal ] = weight;
        }

        /// <summary>
        /// [internal] Transforms mesh data based on associated bones.
        /// </summary>
        internal void Calculate()
        {
            //
            // calculate vertices
            //
            for( int i = 0; i < this.m_aVertices.Length; i++ )
            {
                // Position is the sum, over this vertex's weights, of each weight's offset rotated
                // by its bone's matrix plus the bone position, scaled by the weight's T factor.
                Vertex v = this.m_aVertices[ i ];
                Vector3 pos = Vector3.Empty;

                // process weights
                for( int w = 0; w < v.WeightCount; w++ )
                {
                    // get weight for this vert
                    Weight wt = this.m_aWeights[ v.WeightIndex + w ];
                    Bone   bn = wt.Bone;

                    // process bone, if we have one
                    if( bn != null )
                    {
                        // The bone's matrix is converted to an array once per weight; it needs at
                        // least nine entries or indexing throws.
                        float[] m = ( float[] )bn.Matrix.ToArray( typeof( float ) );
                        // Column-major use: m[0], m[3], m[6] form the X row. For an identity
                        // matrix, bone at (1,0,0), offset (2,0,0) and T 0.5, X gains 1.5.
                        pos.X += ( ( m[ 0 ] * wt.Value.X +
                            m[ 3 ] * wt.Value.Y +
                            m[ 6 ] * wt.Value.Z
                            + bn.Position.X ) * wt.T );
                        pos.Y += ( ( m[ 1 ] * wt.Value.X +
                            m[ 4 ] * wt.Value.Y +
                            m[ 7 ] * wt.Value.Z
                            + bn.Position.Y ) * wt.T );
                        pos.Z += ( ( m[ 2 ] * wt.Value.X +
                            m[ 5 ] * wt.Value.Y +
                            m[ 8 ] * wt.Value.Z
                            + bn.Position.Z ) * wt.T );
                    }
                }

                // save vertex
                v.Position = pos;
            }


            //
            // calculate triangles
            //
            for( int i = 0; i < this.m_aTriangles.Length; i++ )
            {
                Triangle t = this.m_aTriangles[ i ];
                Vertex v1 = t.A;
                Vertex v2 = t.B;
                Vertex v3 = t.C;

                // Normals accumulate onto whatever each vertex already held; running Calculate
                // twice adds the face normals again.
                Vector3 j = v1.Normal;
                Vector3 k = v2.Normal;
                Vector3 l = v3.Normal;

                float x1 = v2.Position.X - v1.Position.X;
                float x2 = v2.Position.Y - v1.Position.Y;
                float x3 = v2.Position.Z - v1.Position.Z;

                float y1 = v3.Position.X - v1.Position.X;
                float y2 = v3.Position.Y - v1.Position.Y;
                float y3 = v3.Position.Z - v1.Position.Z;

                // Cross product of edges (v2-v1) and (v3-v1). Edges (1,0,0) and (0,1,0) give
                // (0,0,1). Its length is twice the triangle's area, so larger faces weigh more.
                float z1 = ( x2 * y3 - y2 * x3 );
                float z2 = -( x1 * y3 - y1 * x3 );
                float z3 = ( x1 * y2 - y1 * x2 );

                j.X += z1; j.Y += z2; j.Z += z3;
                k.X += z1; k.Y += z2; k.Z += z3;
                l.X += z1; l.Y += z2; l.Z += z3;

                // Vertex is assumed to be a reference type so a shared vertex collects every
                // adjacent face's normal.
                t.A.Normal = j;
                t.B.Normal = k;
                t.C.Normal = l;
            }


            //
            // calculate normals
            //
            for( int i = 0; i < this.m_aVertices.Length; i++ )
            {
                Vertex v = this.m_aVertices[ i ];
                Vector3 normal = v.Normal;
                float dist = ( float )( Math.Sqrt(
                    ( normal.X * normal.X ) +
                    ( normal.Y * normal.Y ) +
                    ( normal.Z * normal.Z ) ) );
                // A zero-length normal, from an unused vertex or degenerate faces, is left as zero
                // rather than dividing by zero.
                if( dist > 0.0f )
                {
                    normal.X /= dist;
                    normal.Y /= dist;
                    normal.Z /= dist;
                }
                v.Normal = normal;
            }
        }

        /// <summary>
        /// [internal] Creates a directX vertex buffer
        /// </summary>
        internal void CreateVertexBuffer( Device device )
        {
            // Three unshared vertices per triangle, so a buffer of N triangles holds 3N entries
            // and no index buffer is used.
            this.m_vbMesh = new VertexBuffer (
                typeof( CustomVertex.PositionNormalTextured ),
                this.m_aTriangles.Length * 3, device,
                Usage.WriteOnly, CustomVertex.PositionNormalTextured.Format,
                Pool.Default );
            // Pool.Default buffers are lost on device reset; Created refills them when they are
            // recreated.
            this.m_vbMesh.Created += new EventHandler( Mesh_Created );

            Mesh_Created( m_vbMesh, null );
        }
        private void Mesh_Created( object sender, EventArgs e )
        {
            VertexBuffer vb = sender as VertexBuffer;
            if( vb == null ) { return; }

            // Locking at offset 0 with size 0 maps the whole buffer.
            CustomVertex.PositionNormalTextured[] vs =
                ( CustomVertex.PositionNormalTextured[] )
                vb.Lock( 0, LockFlags.None );

            int k = 0;

            for( int j = 0; j < this.m_aTriangles.Length; j++ )
            {
                Triangle t = this.m_aTriangles[ j ];
                Vertex v1 = t.A;
                Vertex v2 = t.B;
                Vertex v3 = t.C;

                vs[ k ].SetPosition( v1.Position );
                vs[ k ].SetNormal( v1.Normal );
                vs[ k ].Tu = v1.Texture.X;
                vs[ k ].Tv = v1.Texture.Y;
                k++;

                vs[ k ].SetPosition( v2.Position );
                vs[ k ].SetNormal( v2.Normal );
                vs[ k ].Tu = v2.Texture.X;
                vs[ k ].Tv = v2.Texture.Y;
                k++;

                vs[ k ].SetPosition( v3.Position );
                vs[ k ].SetNormal( v3.Normal );
                vs[ k ].Tu = v3.Texture.X;
                vs[ k ].Tv = v3.Texture.Y;
                k++;
            }

            vb.Unlock();
        }

        /// <summary>
        /// [internal] Loads the texture, if any.
        /// </summary>
        internal void LoadTexture( Device device )
        {
            // Missing or null shader paths leave the mesh untextured rather than failing.
            if( !File.Exists( this.m_szShader ) ) { return; }

            // Load failures are swallowed so the mesh still draws without a texture.
            try
            {
                m_oTexture = TextureLoader.FromFile(
                    device, this.m_szShader );
            }
            catch( InvalidCallException )
            {
            }
            catch( Microsoft.DirectX.Direct3D.InvalidDataException )
            {
            }
            catch( NotAvailableException )
            {
            }
            catch( OutOfVideoMemoryException )
            {
            }
            catch( System.OutOfMemoryException )
            {
            }
        }

        /// <summary>
        /// [internal] Draws this mesh.
        /// </summary>
        internal void Draw( Device device )
        {
            // With no texture of its own, the mesh clears stage 0 and draws untextured.
            device.SetTexture( 0, this.m_oTexture );

            device.SetStreamSource( 0, this.m_vbMesh ,0);
            device.VertexFormat = CustomVertex.PositionNormalTextured.Format;
            // The primitive count is the triangle count, matching the 3N vertices written in
            // Mesh_Created.
            device.DrawPrimitives( PrimitiveType.TriangleList, 0,
                this.m_aTriangles.Length );
        }
    }
}
