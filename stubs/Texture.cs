// Stand-in for the Managed DirectX texture and its loader: only the members the viewer calls.
namespace Microsoft.DirectX.Direct3D
{
    using System;
    using System.Drawing;
    using System.IO;

    /// <summary>
    /// An image a mesh is drawn with.
    /// </summary>
    public class Texture
    {
        private Bitmap m_oImage = null;

        internal Texture( Bitmap image )
        {
            this.m_oImage = image;
        }

        public void Dispose()
        {
            this.m_oImage.Dispose();
        }
    }

    /// <summary>
    /// Loads textures from image files.
    /// </summary>
    public sealed class TextureLoader
    {
        private TextureLoader()
        {
        }

        /// <summary>
        /// Reads and decodes the image file srcFile.
        /// </summary>
        /// <exception cref="InvalidDataException">The file is not an image that can be decoded.</exception>
        public static Texture FromFile( Device device, string srcFile )
        {
            using( Stream stream = File.OpenRead( srcFile ) )
            {
                try
                {
                    using( Image image = Image.FromStream( stream ) )
                    {
                        return new Texture( new Bitmap( image ) );
                    }
                }
                catch( ArgumentException )
                {
                    throw new InvalidDataException();
                }
            }
        }
    }
}
