// Stand-in for the Managed DirectX Direct3D device: a plain stand-in, not a renderer. Each frame
// shows on the device's control as the clear colour with the outline of every triangle drawn, its
// corners taken through World x View x Projection; no lighting, depth test or texturing.
namespace Microsoft.DirectX.Direct3D
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Numerics = System.Numerics;

    /// <summary>
    /// How the device presents its frames.
    /// </summary>
    public class PresentParameters
    {
        public bool Windowed;
        public SwapEffect SwapEffect;
        public bool EnableAutoDepthStencil;
        public DepthFormat AutoDepthStencilFormat;
    }

    /// <summary>
    /// The world, view and projection matrices a draw call uses.
    /// </summary>
    public class Transforms
    {
        public Matrix World = Matrix.Identity;
        public Matrix View = Matrix.Identity;
        public Matrix Projection = Matrix.Identity;
    }

    /// <summary>
    /// The device's render states.
    /// </summary>
    public class RenderStates
    {
        public Cull CullMode;
        public bool Lighting;
        public bool ZBufferEnable;
    }

    /// <summary>
    /// Draws into the control it is given.
    /// </summary>
    public class Device : IDisposable
    {
        private Control m_oRenderWindow = null;
        private Transforms m_oTransform = new Transforms();
        private RenderStates m_oRenderState = new RenderStates();
        private VertexBuffer m_vbStream = null;
        /// <summary>
        /// The frame being drawn, sized to the control's client area; only the render thread uses it.
        /// </summary>
        private Bitmap m_oBackBuffer = null;
        private Graphics m_oGraphics = null;
        /// <summary>
        /// The last frame presented and not yet shown; the control's UI thread takes it.
        /// </summary>
        private Bitmap m_oPresented = null;
        private object m_oPresentLock = new object();

#pragma warning disable 67
        // Raised by a device that is lost and rebuilt, which this stand-in never is.
        public event EventHandler DeviceCreated;
        public event EventHandler DeviceReset;
#pragma warning restore 67

        /// <summary>
        /// Creates a device that draws into renderWindow.
        /// </summary>
        public Device( int adapter, DeviceType deviceType, Control renderWindow,
            CreateFlags behaviorFlags, PresentParameters presentationParameters )
        {
            this.m_oRenderWindow = renderWindow;
            Size size = renderWindow.ClientSize;
            this.m_oBackBuffer = new Bitmap( size.Width, size.Height );
            this.m_oGraphics = Graphics.FromImage( this.m_oBackBuffer );
        }

        public Transforms Transform
        {
            get
            {
                return this.m_oTransform;
            }
        }

        public RenderStates RenderState
        {
            get
            {
                return this.m_oRenderState;
            }
        }

        public VertexFormats VertexFormat = 0;

        public void Clear( ClearFlags flags, Color color, float zdepth, int stencil )
        {
            if( ( flags & ClearFlags.Target ) != 0 ) { this.m_oGraphics.Clear( color ); }
        }

        public void BeginScene()
        {
        }

        public void EndScene()
        {
        }

        public void SetTexture( int stage, Texture texture )
        {
        }

        public void SetStreamSource( int streamNumber, VertexBuffer streamData, int offsetInBytes )
        {
            this.m_vbStream = streamData;
        }

        /// <summary>
        /// Draws the outline of primitiveCount triangles of the stream, from startVertex on.
        /// </summary>
        public void DrawPrimitives( PrimitiveType primitiveType, int startVertex, int primitiveCount )
        {
            CustomVertex.PositionNormalTextured[] vs =
                ( CustomVertex.PositionNormalTextured[] )this.m_vbStream.Lock( 0, LockFlags.None );
            Numerics.Matrix4x4 m = this.m_oTransform.World.m_mValue *
                this.m_oTransform.View.m_mValue * this.m_oTransform.Projection.m_mValue;
            PointF[] corners = new PointF[ 3 ];

            for( int i = 0; i < primitiveCount; i++ )
            {
                bool visible = true;
                for( int c = 0; c < 3; c++ )
                {
                    CustomVertex.PositionNormalTextured v = vs[ startVertex + i * 3 + c ];
                    Numerics.Vector4 p = Numerics.Vector4.Transform(
                        new Numerics.Vector4( v.X, v.Y, v.Z, 1.0f ), m );
                    // A corner behind the camera has no place on the screen.
                    visible = visible && p.W > 0.0f;
                    corners[ c ] = new PointF(
                        ( p.X / p.W + 1.0f ) * 0.5f * this.m_oBackBuffer.Width,
                        ( 1.0f - p.Y / p.W ) * 0.5f * this.m_oBackBuffer.Height );
                }
                if( visible ) { this.m_oGraphics.DrawPolygon( Pens.Black, corners ); }
            }
        }

        /// <summary>
        /// Hands the frame to the control's UI thread without waiting for it.
        /// </summary>
        public void Present()
        {
            Bitmap frame = ( Bitmap )this.m_oBackBuffer.Clone();
            bool posted;
            lock( this.m_oPresentLock )
            {
                // A frame the UI thread has not taken yet is replaced; the call it was posted with
                // shows this one instead.
                posted = this.m_oPresented != null;
                if( posted ) { this.m_oPresented.Dispose(); }
                this.m_oPresented = frame;
            }
            if( posted ) { return; }

            try
            {
                this.m_oRenderWindow.BeginInvoke( new MethodInvoker( ShowPresented ) );
            }
            catch( InvalidOperationException )
            {
                // The control's window is gone, so the frame has nowhere to show.
                lock( this.m_oPresentLock )
                {
                    this.m_oPresented.Dispose();
                    this.m_oPresented = null;
                }
            }
        }

        private void ShowPresented()
        {
            Bitmap frame;
            lock( this.m_oPresentLock )
            {
                frame = this.m_oPresented;
                this.m_oPresented = null;
            }

            Image shown = this.m_oRenderWindow.BackgroundImage;
            this.m_oRenderWindow.BackgroundImage = frame;
            if( shown != null ) { shown.Dispose(); }
        }

        public void Dispose()
        {
            this.m_oGraphics.Dispose();
            this.m_oBackBuffer.Dispose();
        }
    }
}
