namespace MD5Viewer.Tests
{
    using System.IO;
    using System.Windows.Forms;
    using Microsoft.DirectX;
    using Microsoft.DirectX.Direct3D;
    using Xunit;

    public class ModelTests
    {
        private static void AssertVector( float x, float y, float z, Vector3 actual )
        {
            Assert.Equal( x, actual.X, 4 );
            Assert.Equal( y, actual.Y, 4 );
            Assert.Equal( z, actual.Z, 4 );
        }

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
            Assert.Same( hand, root.FindBone( "hand" ) );
            Assert.Same( hand, root.FindBone( 2 ) );
            Assert.Null( root[ "hand" ] );
            Assert.Null( root[ 2 ] );
            Assert.Null( root.FindBone( "foot" ) );
            Assert.Equal( 2, model.Meshes.Count );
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
            AssertVector( 0, 0, 1, VertexOf( model, 0, 2 ).Normal );
            // vertex 4 is on no triangle
            AssertVector( 0, 0, 0, VertexOf( model, 0, 4 ).Normal );
        }
    }
}
