/*
 * Starts the viewer and picks a constructor from the command line. One existing file opens that
 * file at startup. An existing file plus an existing directory also sets the base path. Any other
 * arguments, or none, open an empty viewer.
 */
namespace MD5Viewer
{
    using System;
    using System.IO;
    using System.Windows.Forms;
    using Microsoft.DirectX;

    /// <summary>
    /// Application main entry class
    /// </summary>
    public sealed class Entry
    {
        private Entry()
        {
        }

        /// <summary>
        /// Application main entry.
        /// </summary>
        [STAThread]
        public static void Main( string[] args )
        {
            if( args.Length > 0 )
            {
                if( args.Length == 1 && File.Exists( args[ 0 ] ) )
                {
                    // main launcher arguments
                    Application.Run( new DisplayCanvas( args[ 0 ] ) );
                }
                else if( args.Length == 2 && File.Exists( args[ 0 ] ) &&
                    Directory.Exists( args[ 1 ] ) )
                {
                    // model filename and a baepath
                    Application.Run( new DisplayCanvas( args[ 0 ], args[ 1 ] ) );
                }
                else
                {
                    // Arguments that fail the checks are dropped without a message.
                    Application.Run( new DisplayCanvas() );
                }
            }
            else
            {
                Application.Run( new DisplayCanvas() );
            }
        }
    }
}
