/*
 * Holds three Vertex references that the loader sets from a tri line; only code in the same
 * assembly can create one.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace MD5Viewer
{
	public class Triangle
	{
		private Vertex m_oA = null;
		private Vertex m_oB = null;
		private Vertex m_oC = null;

		#region Constructor/Finalizer
		internal Triangle()
		{
		}
		#endregion

		#region Properties
		public Vertex A
		{
			get { return m_oA; }
			set { m_oA = value; }
		}

		public Vertex B
		{
			get { return m_oB; }
			set { m_oB = value; }
		}

		public Vertex C
		{
			get { return m_oC; }
			set { m_oC = value; }
		}
		#endregion
	}
}
