/*
 * Holds one weight line: the bone found by its number, the float read into T, and three floats
 * stored in Value.
 */
using Microsoft.DirectX;

namespace MD5Viewer
{
	public class Weight
	{
		private Bone	m_oBone			= null;
		private float	m_fT			= 0;
		private Vector3	m_vWeight		= Vector3.Empty;
		
		#region Constructor/Finalizer
		internal Weight()
		{
		}
		#endregion

		#region Properties
		public Bone Bone
		{
			get { return m_oBone; }
			set { m_oBone = value; }
		}

		public float T
		{
			get { return m_fT; }
			set { m_fT = value; }
		}

		public Vector3 Value
		{
			get { return m_vWeight; }
			set { m_vWeight = value; }
		}
		#endregion

	}
}
