namespace MD5Viewer
{
    using System.Collections;
    using Microsoft.DirectX;

    /// <summary>
    /// Describes a bone in an MD5 model.
    /// This is a read-only class.
    /// </summary>
    public class Bone
    {
        private int m_nOrdinal = 0;
        private string m_szName = null;
        private Bone m_oParent = null;
        private Vector3 m_vBindPosition = Vector3.Empty;
        /// <summary>
        /// Holds nine floats, read back in Mesh.Calculate as a 3x3 matrix stored column by column
        /// (indices 0-2 are the first column).
        /// </summary>
        private ArrayList m_aBindMatrix = new ArrayList(9);
        /// <summary>
        /// Keyed by bone name, so two children with the same name cannot both be added; AddChild
        /// throws on the second.
        /// </summary>
        private Hashtable m_aChildren = new Hashtable();
        /// <summary>
        /// Keyed by ordinal; kept beside the name table so the integer indexer is a direct lookup
        /// rather than a search.
        /// </summary>
        private Hashtable m_aChildrenIndex = new Hashtable();

        /// <summary>
        /// [internal] Describes a bone object.
        /// </summary>
        /// <param name="ordinal">The zero-based ordinal number of the bone.</param>
        internal Bone( int ordinal )
        {
            this.m_nOrdinal = ordinal;
        }

        /// <summary>
        /// Gets the ordinal number of the bone in its array.
        /// </summary>
        public int Ordinal
        {
            get
            {
                return this.m_nOrdinal;
            }
        }
        /// <summary>
        /// Gets or sets the name of this bone.
        /// </summary>
        public string Name
        {
            get
            {
                return this.m_szName;
            }
            set
            {
                this.m_szName = value;
            }
        }
        /// <summary>
        /// Gets or sets this bone's parent.
        /// </summary>
        public Bone Parent
        {
            get
            {
                return this.m_oParent;
            }
            set
            {
                this.m_oParent = value;
            }
        }
        /// <summary>
        /// Gets or sets the position of this bone.
        /// </summary>
        public Vector3 Position
        {
            get
            {
                return this.m_vBindPosition;
            }
            set
            {
                this.m_vBindPosition = value;
            }
        }
        /// <summary>
        /// Gets a read-only copy of the transform matrix array for this bone.
        /// </summary>
        public ArrayList Matrix
        {
            get
            {
                // Wraps the live list, so later SetBindMatrix calls show through this view; only
                // the caller's writes are blocked.
                return ArrayList.ReadOnly( this.m_aBindMatrix );
            }
        }
        /// <summary>
        /// Gets a read-only copy of this bone's children.
        /// </summary>
        public ArrayList Children
        {
            get
            {
                // Copies the values so the returned list does not track later AddChild calls;
                // Hashtable order is not insertion order.
                ArrayList lstChildren = new ArrayList( this.m_aChildren.Values );

                return ArrayList.ReadOnly( lstChildren );
            }
        }
        /// <summary>
        /// Gets the child bone at the specified ordinal position.
        /// </summary>
        public Bone this[ int index ]
        {
            get
            {
                // Looks up by the child's ordinal, not by position among children; returns null
                // when no direct child has that ordinal.
                return ( Bone )( this.m_aChildrenIndex[ index ] );
            }
        }
        /// <summary>
        /// Gets the child bone by the specified name.
        /// </summary>
        public Bone this[ string name ]
        {
            get
            {
                // Only direct children are searched here; use FindBone for the whole subtree.
                return ( Bone )( this.m_aChildren[ name ] );
            }
        }

        /// <summary>
        /// Finds a bone by name.
        /// </summary>
        /// <param name="name">The name of the bone to find.</param>
        /// <returns>If successful, the bone object, otherwise null.</returns>
        public Bone FindBone( string name )
        {
            // Depth-first search that checks this bone before its descendants; which match wins
            // among duplicate names depends on Hashtable order.
            if( this.Name == name ) { return this; }

            foreach( Bone b in this.m_aChildren.Values )
            {
                Bone f = b.FindBone( name );
                if( f != null ) { return f; }
            }

            return null;
        }
        /// <summary>
        /// Find a bone by ordinal number.
        /// </summary>
        /// <param name="index">The ordinal number of the bone to find.</param>
        /// <returns>If successful, the bone object, otherwise null.</returns>
        public Bone FindBone( int index )
        {
            // Same depth-first walk as the name overload, matching the ordinal given at
            // construction.
            if( this.Ordinal == index ) { return this; }

            foreach( Bone b in this.m_aChildren.Values )
            {
                Bone f = b.FindBone( index );
                if( f != null ) { return f; }
            }

            return null;
        }

        /// <summary>
        /// [internal] Adds a child bone to the list of this bone.
        /// </summary>
        internal void AddChild( Bone bone )
        {
            // The name must be set before the bone is added, since it becomes the key; a null name
            // makes Hashtable.Add throw.
            this.m_aChildren.Add( bone.Name, bone );
            this.m_aChildrenIndex.Add( bone.Ordinal, bone );
        }
        /// <summary>
        /// [internal] Sets a transform-matrix key.
        /// </summary>
        internal void SetBindMatrix( int index, float value )
        {
            // Insert shifts later entries rather than overwriting, so keys must be set in
            // ascending index order (0 through 8) to land where Calculate expects them.
            this.m_aBindMatrix.Insert( index, value );
        }
    }
}
