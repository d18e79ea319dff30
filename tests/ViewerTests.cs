/*
 * Drives DisplayCanvas and Entry.Main on the test thread's message loop. WinForms timers tick
 * inside that loop to read, close or click forms, and Pump spins DoEvents until a condition holds.
 * Private fields and link handlers are reached by reflection. Tests run one at a time because the
 * timers pick forms out of Application.OpenForms, which tests running together would share.
 */
[assembly: Xunit.CollectionBehavior( DisableTestParallelization = true )]

namespace MD5Viewer.Tests
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;
    using Microsoft.DirectX.Direct3D;
    using Xunit;

    /// <summary>
    /// The viewer's jobs, run on this thread's message loop as the program runs them.
    /// </summary>
    public class ViewerTests
    {
        /// <summary>
        /// The label text the viewer shows whenever no model is loaded: at start, after UnloadModel
        /// and after a failed load.
        /// </summary>
        private const string NoFile = "[no file loaded]";

        /// <summary>
        /// A path in the data folder that must not exist; LoadModel gives false for it.
        /// </summary>
        private static readonly string Missing = Path.Combine( Sample.BasePath, "missing" );

        /// <summary>
        /// Runs this thread's message loop until done holds or milliseconds pass.
        /// </summary>
        private static void Pump( int milliseconds, Func<bool> done )
        {
            // On timeout Pump returns without failing and leaves the assertions after it to report
            // the failure.
            DateTime end = DateTime.Now.AddMilliseconds( milliseconds );
            while( !done() && DateTime.Now < end )
            {
                // DoEvents runs the calls that the stub Device's Present posts with BeginInvoke,
                // and those calls set the panel's BackgroundImage.
                Application.DoEvents();
                Thread.Sleep( 10 );
            }
        }

        /// <summary>
        /// Clicks the link's handler, and the button named accept of the dialog it opens.
        /// </summary>
        private static void ClickLinkAndAccept( DisplayCanvas form, string link, string accept )
        {
            // The click comes from a WinForms timer because its Tick runs on this thread's message
            // loop, including any loop the invoked handler runs while its dialog is open. It
            // retries every 50 ms until a button with that text appears.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                Form dialog = Application.OpenForms[ Application.OpenForms.Count - 1 ];
                foreach( Control c in dialog.Controls )
                {
                    if( c is Button && c.Text == accept )
                    {
                        // Disposing before the click stops further ticks, so the dialog is clicked
                        // only once.
                        timer.Dispose();
                        ( ( Button )c ).PerformClick();
                        return;
                    }
                }
            };
            timer.Start();
            // Handlers are private and named after the link with _LinkClicked appended; sender and
            // event args are both passed as null.
            typeof( DisplayCanvas ).GetMethod( link + "_LinkClicked", BindingFlags.Instance | BindingFlags.NonPublic )
                .Invoke( form, new object[] { null, null } );
        }

        private static Mesh MeshOf( DisplayCanvas form, int mesh )
        {
            return ( Mesh )Sample.Field<Model>( form, "m_oModel" ).Meshes[ mesh ];
        }

        private static string LabelOf( DisplayCanvas form )
        {
            return Sample.Field<Label>( form, "labelFile" ).Text;
        }

        [Fact]
        public void Main_OpensTheEmptyViewer_WhenTheArgumentsDoNotCheckOut()
        {
            // No arguments, a file that does not exist, and the sample followed by a path that
            // does not exist.
            string[][] argSets = { new string[ 0 ], new string[] { Missing },
                new string[] { Sample.File, Missing } };
            foreach( string[] args in argSets )
            {
                DisplayCanvas shown = null;
                string label = null;
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                timer.Interval = 50;
                // The tick runs inside Main's message loop: it records the form and its label,
                // then closes the form so that Main returns to the assertions.
                timer.Tick += delegate
                {
                    timer.Dispose();
                    shown = ( DisplayCanvas )Application.OpenForms[ 0 ];
                    label = LabelOf( shown );
                    shown.Close();
                };
                timer.Start();

                Entry.Main( args );

                Assert.Equal( NoFile, label );
                Assert.Null( Sample.Field<Model>( shown, "m_oModel" ) );
            }
        }

        [Fact]
        public void CommandLineModel_LoadsOnShow_WithTheConfiguredBase_AndIsDrawnTurning()
        {
            DisplayCanvas form = new DisplayCanvas( Sample.File );
            form.Show();
            Panel panel = Sample.Field<Panel>( form, "panelDisplay" );
            // Waits up to five seconds for the first presented frame.
            Pump( 5000, delegate { return panel.BackgroundImage != null; } );

            Assert.Equal( "sample.md5mesh", LabelOf( form ) );
            // The basePath of App.config, which the test host reads too.
            Assert.Equal( "./base/textures/sample.bmp", MeshOf( form, 0 ).Shader );
            Assert.NotNull( MeshOf( form, 1 ).VertexBuffer );
            Bitmap frame = ( Bitmap )panel.BackgroundImage;
            int outline = 0;
            // The stub Device draws black outlines on the clear colour, so every pixel that is not
            // Tomato belongs to an outline. At least 50 shows that triangles were drawn; at most a
            // tenth of the frame rules out a filled one.
            for( int x = 0; x < frame.Width; x++ )
            {
                for( int y = 0; y < frame.Height; y++ )
                {
                    if( frame.GetPixel( x, y ).ToArgb() != Color.Tomato.ToArgb() ) { outline++; }
                }
            }
            Assert.InRange( outline, 50, frame.Width * frame.Height / 10 );

            // Closing while it renders stops the render thread before the model is released.
            Thread worker = Sample.Field<Thread>( form, "m_tWorker" );
            form.Close();
            // The thread is already dead when Close returns, with no pumping in between.
            Assert.False( worker.IsAlive );
        }

        [Fact]
        public void BaseFolder_ReplacesTheShaderPrefix_AndTheTextureFoundThereLoads()
        {
            using( DisplayCanvas form = new DisplayCanvas( Sample.File, Sample.BasePath ) )
            {
                form.Show();

                // No pumping is done here: the shader path and the texture are already in place
                // when Show returns.
                Assert.Equal( Sample.BasePath + "/base/textures/sample.bmp", MeshOf( form, 0 ).Shader );
                Assert.NotNull( MeshOf( form, 0 ).Texture );
                // The second mesh's texture is not in the base folder.
                Assert.Null( MeshOf( form, 1 ).Texture );
                form.UnloadModel();
            }
        }

        [Fact]
        public void UndecodableTexture_LeavesTheMeshUntextured()
        {
            // A fresh random folder holds a file at the texture path whose bytes are not an image.
            string basePath = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );
            Directory.CreateDirectory( Path.Combine( basePath, "base/textures" ) );
            File.WriteAllText( Path.Combine( basePath, "base/textures/sample.bmp" ), "not an image" );
            try
            {
                Model model = new Model( Sample.File, basePath );
                using( Panel panel = new Panel() )
                {
                    model.LoadTextures( new Device( 0, DeviceType.Hardware, panel,
                        CreateFlags.HardwareVertexProcessing, new PresentParameters() ) );
                }

                // The file exists, so the null texture comes from decoding: the stub loader turns
                // the ArgumentException from Image.FromStream into InvalidDataException.
                Assert.True( File.Exists( ( ( Mesh )model.Meshes[ 0 ] ).Shader ) );
                Assert.Null( ( ( Mesh )model.Meshes[ 0 ] ).Texture );
            }
            finally
            {
                Directory.Delete( basePath, true );
            }
        }

        [Fact]
        public void Browse_StopsAndReleasesTheShownModel_ThenLoadsTheChosenFile()
        {
            using( DisplayCanvas form = new DisplayCanvas( Sample.File ) )
            {
                form.Show();
                // The first model's thread and buffer are kept so the test can check, after the
                // new load, that they were stopped and released.
                Model first = Sample.Field<Model>( form, "m_oModel" );
                Thread firstWorker = Sample.Field<Thread>( form, "m_tWorker" );
                VertexBuffer firstBuffer = MeshOf( form, 0 ).VertexBuffer;
                // FileName is set before the click so that Open accepts the sample file.
                Sample.Field<OpenFileDialog>( form, "openFileDialog" ).FileName = Sample.File;

                ClickLinkAndAccept( form, "linkBrowse", "Open" );

                Assert.False( firstWorker.IsAlive );
                // The stub VertexBuffer's Dispose nulls its array, so a null from Lock shows that
                // the first model's buffers were released.
                Assert.Null( firstBuffer.Lock( 0, LockFlags.None ) );
                Assert.NotSame( first, Sample.Field<Model>( form, "m_oModel" ) );
                Assert.True( Sample.Field<Thread>( form, "m_tWorker" ).IsAlive );
                Assert.Equal( "sample.md5mesh", LabelOf( form ) );

                form.UnloadModel();
                Assert.Null( Sample.Field<Model>( form, "m_oModel" ) );
                Assert.Null( Sample.Field<Thread>( form, "m_tWorker" ) );
                Assert.Equal( NoFile, LabelOf( form ) );

                // A failed load leaves the viewer empty and does not bring back anything it held
                // before.
                Assert.False( form.LoadModel( Missing ) );
                Assert.Null( Sample.Field<Model>( form, "m_oModel" ) );
                Assert.Equal( NoFile, LabelOf( form ) );
            }
        }

        [Fact]
        public void SetBase_TakesEffectOnTheNextLoad_NotOnTheShownModel()
        {
            using( DisplayCanvas form = new DisplayCanvas( Sample.File ) )
            {
                form.Show();
                // SelectedPath is set before the click so that OK accepts the data folder.
                Sample.Field<FolderBrowserDialog>( form, "folderBrowserDialog" ).SelectedPath = Sample.BasePath;

                ClickLinkAndAccept( form, "linkSetBase", "OK" );

                // The shown model keeps the textureless meshes it loaded with the configured base.
                Assert.Null( MeshOf( form, 0 ).Texture );
                form.UnloadModel();
                Assert.True( form.LoadModel( Sample.File ) );
                // Reloaded with the new base, the first mesh finds its texture.
                Assert.NotNull( MeshOf( form, 0 ).Texture );
                form.UnloadModel();
            }
        }
    }
}
