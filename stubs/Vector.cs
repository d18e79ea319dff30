// Stand-in for the Managed DirectX vector types: only the members the viewer calls.
namespace Microsoft.DirectX
{
    /// <summary>
    /// A point or direction in three dimensions.
    /// </summary>
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        /// <summary>
        /// Constructs a vector from its three components.
        /// </summary>
        public Vector3( float valueX, float valueY, float valueZ )
        {
            this.X = valueX;
            this.Y = valueY;
            this.Z = valueZ;
        }

        /// <summary>
        /// Gets the zero vector.
        /// </summary>
        public static Vector3 Empty
        {
            get
            {
                return new Vector3( 0.0f, 0.0f, 0.0f );
            }
        }
    }

    /// <summary>
    /// A point in two dimensions, such as a texture coordinate.
    /// </summary>
    public struct Vector2
    {
        public float X;
        public float Y;

        /// <summary>
        /// Constructs a vector from its two components.
        /// </summary>
        public Vector2( float valueX, float valueY )
        {
            this.X = valueX;
            this.Y = valueY;
        }

        /// <summary>
        /// Gets the zero vector.
        /// </summary>
        public static Vector2 Empty
        {
            get
            {
                return new Vector2( 0.0f, 0.0f );
            }
        }
    }
}
