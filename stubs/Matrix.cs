// Stand-in for the Managed DirectX matrix: only the members the viewer calls, with real maths in
// DirectX's conventions (left-handed, row vectors: a point p becomes p * M).
namespace Microsoft.DirectX
{
    using System;
    using Numerics = System.Numerics;

    /// <summary>
    /// A 4x4 transform matrix.
    /// </summary>
    public struct Matrix
    {
        /// <summary>
        /// The matrix's values, read by the device when it transforms vertices.
        /// </summary>
        internal Numerics.Matrix4x4 m_mValue;

        private Matrix( Numerics.Matrix4x4 value )
        {
            this.m_mValue = value;
        }

        /// <summary>
        /// Gets the identity matrix.
        /// </summary>
        public static Matrix Identity
        {
            get
            {
                return new Matrix( Numerics.Matrix4x4.Identity );
            }
        }

        public static bool operator ==( Matrix left, Matrix right )
        {
            return left.m_mValue == right.m_mValue;
        }

        public static bool operator !=( Matrix left, Matrix right )
        {
            return left.m_mValue != right.m_mValue;
        }

        public override bool Equals( object obj )
        {
            return obj is Matrix && ( Matrix )obj == this;
        }

        public override int GetHashCode()
        {
            return this.m_mValue.GetHashCode();
        }

        /// <summary>
        /// Builds a left-handed perspective projection from a vertical field of view in radians.
        /// </summary>
        public static Matrix PerspectiveFovLH( float fieldOfViewY, float aspectRatio,
            float znearPlane, float zfarPlane )
        {
            float yScale = ( float )( 1.0 / Math.Tan( fieldOfViewY / 2.0 ) );
            float depth = zfarPlane / ( zfarPlane - znearPlane );

            Numerics.Matrix4x4 m = new Numerics.Matrix4x4();
            m.M11 = yScale / aspectRatio;
            m.M22 = yScale;
            m.M33 = depth;
            m.M34 = 1.0f;
            m.M43 = -znearPlane * depth;
            return new Matrix( m );
        }

        /// <summary>
        /// Builds a rotation, in radians: roll about Z first, then pitch about X, then yaw about Y.
        /// </summary>
        public static Matrix RotationYawPitchRoll( float yaw, float pitch, float roll )
        {
            return new Matrix( Numerics.Matrix4x4.CreateRotationZ( roll ) *
                Numerics.Matrix4x4.CreateRotationX( pitch ) *
                Numerics.Matrix4x4.CreateRotationY( yaw ) );
        }

        /// <summary>
        /// Builds a left-handed view matrix for a camera at cameraPosition looking at cameraTarget.
        /// </summary>
        public static Matrix LookAtLH( Vector3 cameraPosition, Vector3 cameraTarget,
            Vector3 cameraUpVector )
        {
            Numerics.Vector3 eye = new Numerics.Vector3( cameraPosition.X, cameraPosition.Y, cameraPosition.Z );
            Numerics.Vector3 at = new Numerics.Vector3( cameraTarget.X, cameraTarget.Y, cameraTarget.Z );
            Numerics.Vector3 up = new Numerics.Vector3( cameraUpVector.X, cameraUpVector.Y, cameraUpVector.Z );

            Numerics.Vector3 zAxis = Numerics.Vector3.Normalize( at - eye );
            Numerics.Vector3 xAxis = Numerics.Vector3.Normalize( Numerics.Vector3.Cross( up, zAxis ) );
            Numerics.Vector3 yAxis = Numerics.Vector3.Cross( zAxis, xAxis );

            return new Matrix( new Numerics.Matrix4x4(
                xAxis.X, yAxis.X, zAxis.X, 0.0f,
                xAxis.Y, yAxis.Y, zAxis.Y, 0.0f,
                xAxis.Z, yAxis.Z, zAxis.Z, 0.0f,
                -Numerics.Vector3.Dot( xAxis, eye ), -Numerics.Vector3.Dot( yAxis, eye ),
                -Numerics.Vector3.Dot( zAxis, eye ), 1.0f ) );
        }
    }
}
