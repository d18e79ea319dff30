/*
 * Per-vertex data filled by the loader: texture coordinates and a weight range come from the file,
 * while the parser sets neither Position nor Normal.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace MD5Viewer
{
	public class Vertex
	{
		private Vector3	m_vPosition		= Vector3.Empty;
		private Vector3	m_vNormal		= Vector3.Empty;
		private Vector2	m_vTexture		= Vector2.Empty;
		/// <summary>
		/// WeightIndex and WeightCount are the two integers that follow the texture coordinates on
		/// a vert line.
		/// </summary>
		private int		m_nWeightIndex	= 0;
		private int		m_nWeightCount	= 0;

		#region Constructor/Finalizer
		internal Vertex()
		{

		}
		#endregion

		#region Properties
		public Vector3	Position
		{
			get { return m_vPosition; }
			set	{ m_vPosition = value; }
		}

		public Vector3	Normal
		{
			get { return m_vNormal; }
			set	{ m_vNormal = value; }
		}

		public Vector2	Texture
		{
			get { return m_vTexture; }
			set	{ m_vTexture = value; }
		}

		public int		WeightIndex
		{
			get { return m_nWeightIndex; }
			set	{ m_nWeightIndex = value; }
		}

		public int		WeightCount
		{
			get { return m_nWeightCount; }
			set	{ m_nWeightCount = value; }
		}
		#endregion
	}
}
