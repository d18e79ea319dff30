/*
 * Builds Model from the sample mesh file and checks the bone tree it links, the meshes it keeps,
 * the positions and normals it skins and the triangle buffers it fills. Each test constructs its
 * own Model, and the comments beside the expected numbers trace them from that file.
 */
namespace MD5Viewer.Tests
{
    using System.IO;
    using System.Windows.Forms;
    using Microsoft.DirectX;
    using Microsoft.DirectX.Direct3D;
    using Xunit;

    public class ModelTests
    {
        /// <summary>
        /// Compares to four decimal places, so results such as 0.70711 from the normal maths pass
        /// without exact float equality.
        /// </summary>
        private static void AssertVector( float x, float y, float z, Vector3 actual )
        {
            Assert.Equal( x, actual.X, 4 );
            Assert.Equal( y, actual.Y, 4 );
            Assert.Equal( z, actual.Z, 4 );
        }

        /// <summary>
        /// The index is a position in Meshes, which the parser fills by each mesh's declared
        /// ordinal rather than by file order.
        /// </summary>
        private static Vertex VertexOf( Model model, int mesh, int vertex )
        {
            return ( ( Mesh )model.Meshes[ mesh ] ).GetVertex( vertex );
        }

        [Fact]
        public void PublicCalls_GiveTheSkeletonAndMeshes_FindBoneSearchesTheTree_IndexersOnlyChildren()
        {
            Model model = new Model( Sample.File, Sample.BasePath );
            Bone root = model.RootBone;
            Bone arm = root[ "arm" ];
            Bone hand = arm[ 2 ];

            Assert.Equal( "origin", root.Name );
            Assert.Same( arm, root[ 1 ] );
            Assert.Equal( "hand", hand.Name );
            // From the root, FindBone reaches hand both by name and by 2, yet the root's indexers
            // give null for both, since they look only at direct children.
            Assert.Same( hand, root.FindBone( "hand" ) );
            Assert.Same( hand, root.FindBone( 2 ) );
            Assert.Null( root[ "hand" ] );
            Assert.Null( root[ 2 ] );
            Assert.Null( root.FindBone( "foot" ) );
            Assert.Equal( 2, model.Meshes.Count );
        }

        [Fact]
        public void Parser_LinksBonesByName_StoresMeshesByOrdinal_FlipsV_FindsWeightBonesByOrdinal()
        {
            // A base folder that does not exist still loads, because the constructor only builds
            // shader paths from it; LoadTextures reads textures separately.
            Model model = new Model( Sample.File, "/models" );
            Mesh first = ( Mesh )model.Meshes[ 0 ];

            Assert.Equal( "arm", model.RootBone.FindBone( "hand" ).Parent.Name );
            Assert.Same( model.RootBone, model.RootBone.FindBone( "arm" ).Parent );
            // "mesh 1" comes first in the file.
            Assert.Equal( 5, first.Vertices.Count );
            Assert.Equal( 1, ( ( Mesh )model.Meshes[ 1 ] ).Ordinal );
            Assert.Equal( "/models/base/textures/sample.bmp", first.Shader );
            Assert.Equal( 0.5f, first.GetVertex( 2 ).Texture.X );
            Assert.Equal( 0.75f, first.GetVertex( 2 ).Texture.Y );
            // Vertex 3 starts at weight 3 and uses two weights, 3 and 4, the pair the Calculate
            // test averages.
            Assert.Equal( 3, first.GetVertex( 3 ).WeightIndex );
            Assert.Equal( 2, first.GetVertex( 3 ).WeightCount );
            // Weight 2 names its bone by number, and the parser resolves it to the same Bone
            // object that FindBone returns for that name.
            Assert.Same( model.RootBone.FindBone( "arm" ), ( ( Weight )first.Weights[ 2 ] ).Bone );
            Assert.Equal( 0.5f, ( ( Weight )first.Weights[ 3 ] ).T );
        }

        [Fact]
        public void Parser_StopsBeforeTheSkeleton_WhenTheHeaderIsNotExactlyMD5Version6_AndKeepsTheMeshesReadBeforeTheEnd()
        {
            // GetTempFileName creates an empty file that each WriteAllText overwrites; finally
            // deletes it even when an assertion fails.
            string file = Path.GetTempFileName();
            string text = File.ReadAllText( Sample.File );
            File.WriteAllText( file, text.Replace( "MD5Version 6", "MD5Version 6 " ) );
            try
            {
                Model model = new Model( file, Sample.BasePath );

                Assert.Null( model.RootBone );
                Assert.Empty( model.Meshes );

                // The file ends inside "mesh 0", the second of the two meshes it declares.
                File.WriteAllText( file, text.Substring( 0, text.IndexOf( "numverts 5" ) ) );
                model = new Model( file, Sample.BasePath );

                // Mesh 1, complete before the cut, is kept, and the half-read mesh 0 is dropped;
                // Single also proves no other mesh was stored.
                Assert.Equal( 1, ( ( Mesh )Assert.Single( model.Meshes ) ).Ordinal );
            }
            finally
            {
                File.Delete( file );
            }
        }

        [Fact]
        public void Calculate_SkinsThroughBindMatrices_AndNormalisesTheSumOfFaceNormals()
        {
            Model model = new Model( Sample.File, Sample.BasePath );

            // weight 2: arm's bind matrix turns (30 10 -20) into (-10 30 -20), plus bindpos (0 0 20)
            AssertVector( -10, 30, 0, VertexOf( model, 0, 2 ).Position );
            // weights 3 and 4 at bias 0.5: ((0 0 -10) + (0 0 40)) / 2 + ((0 0 10) + (0 0 20)) / 2
            AssertVector( 0, 0, 30, VertexOf( model, 0, 3 ).Position );
            AssertVector( -10, 0, 40, VertexOf( model, 1, 0 ).Position );
            // vertex 0 lies on triangle 0 (normal +Z) and triangle 1 (normal +Y)
            AssertVector( 0, 0.70711f, 0.70711f, VertexOf( model, 0, 0 ).Normal );
            // Vertex 2 is not in triangle 1, "0 3 1", so its normal is triangle 0's +Z alone.
            AssertVector( 0, 0, 1, VertexOf( model, 0, 2 ).Normal );
            // vertex 4 is on no triangle
            AssertVector( 0, 0, 0, VertexOf( model, 0, 4 ).Normal );
        }

        [Fact]
        public void CreateVertexBuffers_WritesThreeVerticesATriangle_InTriangleOrder()
        {
            Model model = new Model( Sample.File, Sample.BasePath );
            using( Panel panel = new Panel() )
            {
                model.CreateVertexBuffers( new Device( 0, DeviceType.Hardware, panel,
                    CreateFlags.HardwareVertexProcessing, new PresentParameters() ) );
            }
            Mesh mesh = ( Mesh )model.Meshes[ 0 ];
            CustomVertex.PositionNormalTextured[] vs =
                ( CustomVertex.PositionNormalTextured[] )mesh.VertexBuffer.Lock( 0, LockFlags.None );

            // triangle 1 is "0 3 1"
            Assert.Equal( 6, vs.Length );
            // Slots 3 to 5 hold triangle 1's corners in order: vertex 0, vertex 3 at the skinned
            // (0, 0, 30), then vertex 1, so a vertex shared by two triangles is written twice.
            AssertVector( -30, 0, 0, new Vector3( vs[ 3 ].X, vs[ 3 ].Y, vs[ 3 ].Z ) );
            AssertVector( 0, 0, 30, new Vector3( vs[ 4 ].X, vs[ 4 ].Y, vs[ 4 ].Z ) );
            // Vertex 3 lies only on triangle 1, so its normal is that face's +Y unchanged.
            AssertVector( 0, 1, 0, new Vector3( vs[ 4 ].Nx, vs[ 4 ].Ny, vs[ 4 ].Nz ) );
            Assert.Equal( 0.5f, vs[ 4 ].Tu );
            Assert.Equal( 0.0f, vs[ 4 ].Tv );
            AssertVector( 30, 0, 0, new Vector3( vs[ 5 ].X, vs[ 5 ].Y, vs[ 5 ].Z ) );
        }
    }
}
