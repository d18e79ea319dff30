namespace MD5Viewer.Tests
{
    using System;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// The sample model and its base folder in the test data, and a way to read the viewer's
    /// private state.
    /// </summary>
    internal sealed class Sample
    {
        private Sample()
        {
        }

        /// <summary>
        /// The base folder: it holds base/textures/sample.bmp, which the sample's first mesh names.
        /// </summary>
        public static readonly string BasePath = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "data" );

        public static readonly string File = Path.Combine( BasePath, "sample.md5mesh" );

        /// <summary>
        /// Reads the private field name of target.
        /// </summary>
        public static T Field<T>( object target, string name )
        {
            return ( T )target.GetType().GetField( name,
                BindingFlags.Instance | BindingFlags.NonPublic ).GetValue( target );
        }
    }
}
