/*
 * Hosts the viewer window: a toolbar panel with file and base-path links sits above a display
 * panel that a Direct3D device renders into. LoadModel builds a Model from the chosen file and
 * base path. SetupRender then creates the device, lets the model build vertex buffers and
 * textures, and starts a background thread that redraws the spinning model until StopRender clears
 * m_bRendering. The device, worker thread and model are shared between the UI thread and that
 * render thread, so teardown runs StopRender first and disposes the model after it.
 */
namespace MD5Viewer
{
    using System;
    using System.IO;
    using System.Drawing;
    using System.ComponentModel;
    using System.Threading;
    using System.Configuration;
    using System.Windows.Forms;
    using Microsoft.DirectX;
    using Microsoft.DirectX.Direct3D;

    /// <summary>
    /// Displays and manages the main form for loading and viewing model files.
    /// </summary>
    public class DisplayCanvas : Form
    {
        private Label label1;
        private Label labelFile;
        private LinkLabel linkBrowse;
        private OpenFileDialog openFileDialog;
        private Panel panelTools;
        private Panel panelDisplay;
        private LinkLabel linkSetBase;
        private FolderBrowserDialog folderBrowserDialog;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Directory handed to each new Model; it stays null when the config key is absent and no
        /// path is chosen.
        /// </summary>
        private string m_szBasePath = null;

        /// <summary>
        /// Constructs the form.
        /// </summary>
        public DisplayCanvas()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // The AppSettings indexer yields null when no basePath key exists.
            m_szBasePath = ConfigurationSettings.AppSettings[ "basePath" ];
        }

        /// <summary>
        /// Constructs the form, loading the specified model.
        /// </summary>
        public DisplayCanvas( string file ) : this()
        {
            // Loading waits for the Load event, so the display panel already exists as a window
            // when a device is created on it.
            m_szFile = file;
            this.Load += new EventHandler( DisplayCanvas_Load );
        }
        /// <summary>
        /// Constructs the form, loading the specified model and using the specified base path.
        /// </summary>
        public DisplayCanvas( string file, string basePath ) : this( file )
        {
            // Runs after the chained constructors, so a command-line base path replaces the
            // configured one.
            m_szBasePath = basePath;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if( components != null ) { components.Dispose(); }
                // the render thread reads m_oModel every frame
                StopRender();
            }

            // dispose loaded model data
            if( m_oModel != null ) { m_oModel.Dispose(); }

            base.Dispose( disposing );
        }

        private void linkBrowse_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
        {
            // UnloadModel stops the render thread and releases the device and model before
            // LoadModel creates new ones, since LoadModel does not release them itself.
            if( this.openFileDialog.ShowDialog( this ) == DialogResult.OK )
            {
                // reset and load model
                UnloadModel();
                LoadModel( this.openFileDialog.FileName );
            }
        }

        private void linkSetBase_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
        {
            if( this.folderBrowserDialog.ShowDialog( this ) == DialogResult.OK )
            {
                // Only models loaded afterwards see the new path, because it is read when the
                // Model is constructed.
                m_szBasePath = this.folderBrowserDialog.SelectedPath;
            }
        }

        /// <summary>
        /// Loads a model into the viewer and sets up the display.
        /// </summary>
        /// <param name="file">The full path to the model file.</param>
        /// <returns>True if the file specified was successfully loaded, otherwise false.</returns>
        internal bool LoadModel( string file )
        {
            // A missing or null file leaves the label and any current model untouched and returns
            // false.
            if( file == null || !File.Exists( file ) )
            {
                m_szFile = null;
                return false;
            }

            m_szFile = file;
            this.labelFile.Text = Path.GetFileName( m_szFile );
            m_oModel = new Model( m_szFile, m_szBasePath );

            // setup render
            return SetupRender();
        }
        /// <summary>
        /// Clears the current model and resets the viewer.
        /// </summary>
        internal void UnloadModel()
        {
            // Stopping comes first so no frame is drawn from a model that is being disposed.
            StopRender();
            if( m_oModel != null )
            {
                m_oModel.Dispose();
                m_oModel = null;
            }

            this.labelFile.Text = "[no file loaded]";
        }

        // specified in constructor to auto-load
        private string m_szFile = null;
        private Model m_oModel = null;
        private Thread m_tWorker = null;

        private void DisplayCanvas_Load( object sender, EventArgs e )
        {
            LoadModel( m_szFile );
        }

        private bool SetupRender()
        {
            try
            {
                // Windowed presentation with an automatic 16-bit depth buffer, which backs the
                // ZBufferEnable state set in Device_ResetDevice.
                m_oPresentParams.Windowed = true;
                m_oPresentParams.SwapEffect = SwapEffect.Discard;
                m_oPresentParams.EnableAutoDepthStencil = true;
                m_oPresentParams.AutoDepthStencilFormat = DepthFormat.D16;

                m_oDevice = new Microsoft.DirectX.Direct3D.Device( 0,
                    DeviceType.Hardware, this.panelDisplay, CreateFlags.HardwareVertexProcessing,
                    m_oPresentParams );
                m_oDevice.DeviceCreated += new EventHandler( Device_CreateDevice );
                m_oDevice.DeviceReset += new EventHandler( Device_ResetDevice );

                // The events were subscribed after the device already existed, so both handlers
                // are called once by hand to build vertex buffers, set render states and load
                // textures; m_oModel must already be assigned.
                Device_CreateDevice( m_oDevice, null );
                Device_ResetDevice( m_oDevice, null );

                // A background thread does not keep the process alive; m_bRendering is set before
                // Start so the loop's first test passes.
                m_tWorker = new Thread( new ThreadStart( t_Worker ) );
                m_tWorker.IsBackground = true;
                m_tWorker.Priority = ThreadPriority.BelowNormal;
                m_bRendering = true;
                m_tWorker.Start();

                return true;
            }
            catch( DirectXException )
            {
                // Only DirectXException becomes false; other exceptions propagate to the caller.
                return false;
            }
        }
        private void StopRender()
        {
            // With no device there is nothing to stop, so a second call returns at once.
            if( m_oDevice == null ) { return; }

            m_bRendering = false;
            // Waits at most one second; if the thread has not exited the device is still disposed
            // under it.
            // No worker runs when SetupRender failed after creating the device.
            if( m_tWorker != null ) { m_tWorker.Join( 1000 ); }
            m_tWorker = null;

            m_oDevice.Dispose();
            m_oDevice = null;
        }

        private Microsoft.DirectX.Direct3D.Device m_oDevice = null;
        private PresentParameters m_oPresentParams = new PresentParameters();
        private bool m_bRendering = false;

        private void Device_CreateDevice( object sender, EventArgs e )
        {
            Device dev = sender as Device;
            if( dev == null ) { return; }

            m_oModel.CreateVertexBuffers( dev );
        }
        private void Device_ResetDevice( object sender, EventArgs e )
        {
            Device dev = sender as Device;
            if( dev == null ) { return; }

            // Culling off draws both faces of each triangle; with lighting off the computed
            // normals do not affect shading.
            dev.RenderState.CullMode = Cull.None;
            dev.RenderState.Lighting = false;
            dev.RenderState.ZBufferEnable = true;

            m_oModel.LoadTextures( dev );
        }

        #region Render Thread
        private Matrix m_mProjection = Matrix.Identity;
        private void t_Worker()
        {
            while( m_bRendering )
            {
                // Color and depth are cleared each frame, depth to 1.0, the far end of its range.
                m_oDevice.Clear( ClearFlags.Target | ClearFlags.ZBuffer, Color.Tomato, 1.0f, 0 );
                m_oDevice.BeginScene();

                // Identity marks the projection as not yet built, so it is computed on the first
                // frame only: a 45-degree field of view, aspect 1.0, near plane 1 and far plane
                // 500.
                if( m_mProjection == Matrix.Identity )
                {
                    // generate perspective matrix
                    m_mProjection = Matrix.PerspectiveFovLH(
                        ( float )Math.PI / 4, 1.0f, 1.0f, 500
                    );
                }

                // set model rotation
                m_oDevice.Transform.World = Matrix.RotationYawPitchRoll(
                    0.0f, ( float )Math.PI, Environment.TickCount / 1000.0f
                );
                // Camera sits 80 units up and 230 back from the origin, looking at it with Y up.
                m_oDevice.Transform.View = Matrix.LookAtLH(
                    new Vector3( 0.0f, 80.0f, -230.0f ),
                    new Vector3( 0.0f, 0.0f, 0.0f ),
                    new Vector3( 0.0f, 1.0f, 0.0f )
                );

                m_oDevice.Transform.Projection = m_mProjection;

                // Drawn under a world transform that pitches by pi and rolls by TickCount/1000
                // radians, so the model turns one radian per second, a full turn in about 6.3
                // seconds.
                m_oModel.DrawMeshes( m_oDevice );

                m_oDevice.EndScene();
                m_oDevice.Present();
                // Sleeps 10 ms per frame, capping the loop near 100 frames per second before
                // render time is counted.
                Thread.Sleep( 10 );
            }
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelTools = new System.Windows.Forms.Panel();
            this.linkBrowse = new System.Windows.Forms.LinkLabel();
            this.labelFile = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.panelDisplay = new System.Windows.Forms.Panel();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.linkSetBase = new System.Windows.Forms.LinkLabel();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.panelTools.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelTools
            // 
            this.panelTools.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                      this.linkSetBase,
                                                                                      this.linkBrowse,
                                                                                      this.labelFile,
                                                                                      this.label1});
            this.panelTools.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTools.Location = new System.Drawing.Point(0, 0);
            this.panelTools.Name = "panelTools";
            this.panelTools.Size = new System.Drawing.Size(640, 32);
            this.panelTools.TabIndex = 0;
            // 
            // linkBrowse
            // 
            this.linkBrowse.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.linkBrowse.Location = new System.Drawing.Point(504, 8);
            this.linkBrowse.Name = "linkBrowse";
            this.linkBrowse.Size = new System.Drawing.Size(64, 16);
            this.linkBrowse.TabIndex = 2;
            this.linkBrowse.TabStop = true;
            this.linkBrowse.Text = "Browse";
            this.linkBrowse.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.linkBrowse.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkBrowse_LinkClicked);
            // 
            // labelFile
            // 
            this.labelFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.labelFile.Location = new System.Drawing.Point(64, 8);
            this.labelFile.Name = "labelFile";
            this.labelFile.Size = new System.Drawing.Size(456, 16);
            this.labelFile.TabIndex = 1;
            this.labelFile.Text = "[no file loaded]";
            this.labelFile.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(56, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "File:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // panelDisplay
            // 
            this.panelDisplay.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelDisplay.Location = new System.Drawing.Point(0, 32);
            this.panelDisplay.Name = "panelDisplay";
            this.panelDisplay.Size = new System.Drawing.Size(640, 480);
            this.panelDisplay.TabIndex = 1;
            // 
            // openFileDialog
            // 
            this.openFileDialog.Title = "Open model";
            // 
            // linkSetBase
            // 
            this.linkSetBase.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.linkSetBase.Location = new System.Drawing.Point(568, 8);
            this.linkSetBase.Name = "linkSetBase";
            this.linkSetBase.Size = new System.Drawing.Size(64, 16);
            this.linkSetBase.TabIndex = 3;
            this.linkSetBase.TabStop = true;
            this.linkSetBase.Text = "Set base";
            this.linkSetBase.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.linkSetBase.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkSetBase_LinkClicked);
            // 
            // folderBrowserDialog
            // 
            this.folderBrowserDialog.Description = "Select the directory that contains the /base/ folder";
            this.folderBrowserDialog.ShowNewFolderButton = false;
            // 
            // DisplayCanvas
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            this.ClientSize = new System.Drawing.Size(640, 512);
            this.Controls.Add(this.panelDisplay);
            this.Controls.Add(this.panelTools);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "DisplayCanvas";
            this.Text = "MD5 Viewer (raldalor.example)";
            this.panelTools.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
