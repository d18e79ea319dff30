/*
 * Reads a text model file in the constructor and builds a bone tree and a set of meshes from it.
 * Parsing runs in a fixed order: the header line, the bone count, the bone blocks, the mesh count,
 * then the mesh blocks. Weights look up bones through the root bone, so the skeleton must be fully
 * parsed before any mesh lines. CreateVertexBuffers, LoadTextures and DrawMeshes each forward to
 * every loaded mesh, and Dispose releases them.
 */
using System;
using System.IO;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace MD5Viewer
{
	/// <summary>
	/// Loads the whole file in the constructor. If the header is not "MD5Version 6", parsing stops
	/// early and the model has no meshes.
	/// </summary>
	public class Model : IDisposable
	{
		#region Private Members
		/// <summary>
		/// Compared exactly, with no trimming, so a header with trailing spaces or tabs is
		/// rejected.
		/// </summary>
		private const String C_MD5Version = "MD5Version 6";
		private String m_szFile				= null;
		private Bone	  m_oRootBone			= null;
		/// <summary>
		/// Starts as an empty array so the mesh loops and Dispose do nothing when parsing stops
		/// early.
		/// </summary>
		private Mesh[] m_aMeshes		= new Mesh[0];
		#endregion

		#region Constructor/Finalizer
		/// <summary>
		/// basePath is carried through to the shader paths of the meshes.
		/// </summary>
		public Model(String file, String basePath)
		{
			if(!File.Exists(file))
				throw new ArgumentException("File not found or file error","file");
			m_szFile = file;
			ParseModelFile(basePath);
		}

		/// <summary>
		/// Passes false, so the finalizer itself releases nothing; only an explicit Dispose()
		/// disposes the meshes.
		/// </summary>
		~Model()
		{
			Dispose(false);
		}
		#endregion

		#region IDisposable
		/// <summary>
		/// This function MUST be called, else you may leave unmanaged resources in memory.
		/// </summary>
		public virtual void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Called by both the finalizer and Dispose().  Releases resources.
		/// </summary>
		/// <param name="disposing">True if called by Dispose().</param>
		protected virtual void Dispose(bool disposing)
		{
			if(disposing)
			{
				for(int i=0; i<m_aMeshes.Length; i++)
					m_aMeshes[i].Dispose();
				// Finalization is skipped only after explicit disposal, once every mesh has been
				// disposed.
				GC.SuppressFinalize(this);
			}
		}
		#endregion

		#region Properties
		public String Filename
		{
			get { return m_szFile; }
		}

		public ArrayList Meshes
		{
			// Each call wraps a new list, so callers cannot replace entries, though the Mesh
			// objects themselves are shared.
			get { return ArrayList.ReadOnly(new ArrayList(m_aMeshes)); }
		}

		public Bone RootBone
		{
			// Null until a bone block closes with no parent set.
			get { return m_oRootBone; }
		}
		#endregion

		#region Public Functions
		public void CreateVertexBuffers(Device device)
		{
			for(int i=0; i<m_aMeshes.Length; i++)
				m_aMeshes[i].CreateVertexBuffer(device);
		}

		public void DrawMeshes(Device device)
		{
			for(int i=0; i<m_aMeshes.Length; i++)
				m_aMeshes[i].Draw(device);
		}

		public void LoadTextures(Device device)
		{
			for(int i=0; i<m_aMeshes.Length; i++)
				m_aMeshes[i].LoadTexture(device);
		}
		#endregion

		#region Private Functions
		private void ParseModelFile(string basePath)
		{
			string		szLine		= null;
			int			bones		= 0;
			int			numMeshes	= 0;

			StreamReader reader = File.OpenText(m_szFile);

			szLine = reader.ReadLine();
			
			if(szLine == null || szLine != C_MD5Version)
			{
				reader.Close();
				return;
			}

			szLine = reader.ReadLine();		// The next line is just empty
			
			if(szLine == null)
			{
				reader.Close();
				return;
			}

			// The third line carries the bone count after its first space.
			szLine = reader.ReadLine();

			if(szLine == null)
			{
				reader.Close();
				return;
			}

			// For "numbones 3", the text after the first space is "3", giving 3; with no space,
			// IndexOf gives -1, so the whole line is parsed.
			bones = int.Parse(szLine.Substring(szLine.IndexOf(" ")+1),System.Globalization.CultureInfo.InvariantCulture);

			// Parse the skeleton
			int	   iBonesParsed = 0;

			Bone oBone = null;

			// Only a closing "}" counts a bone; the loop also ends early at end of file.
			while(iBonesParsed < bones)
			{
				if((szLine = ReadLineTrimWhitespace(reader))==null)
					break;

				// Splits on single spaces, so two spaces in a row give an empty entry and shift
				// every later index.
				string[] vars = szLine.Split(' ');
				
				// Lines whose first word is not listed here are ignored.
				switch(vars[0])
				{
					case "bone":
						// Starts a new bone; the name, bindpos, bindmat and parent lines that
						// follow apply to it until "}".
						oBone = new Bone(int.Parse(vars[1],System.Globalization.CultureInfo.InvariantCulture));
						break;
					case "name":
						oBone.Name = vars[1].Replace("\"","");
						break;
					case "bindpos": {
						float x,y,z;
						x = float.Parse(vars[1],System.Globalization.CultureInfo.InvariantCulture);
						y = float.Parse(vars[2],System.Globalization.CultureInfo.InvariantCulture);
						z = float.Parse(vars[3],System.Globalization.CultureInfo.InvariantCulture);
						oBone.Position = new Vector3( x,y,z);
						break;
					}
					case "bindmat":
						// Nine values are stored at indices 0 to 8 in the order they appear on the
						// line.
						oBone.SetBindMatrix(0, float.Parse(vars[1], System.Globalization.CultureInfo.InvariantCulture));
						oBone.SetBindMatrix(1, float.Parse(vars[2], System.Globalization.CultureInfo.InvariantCulture));
						oBone.SetBindMatrix(2, float.Parse(vars[3], System.Globalization.CultureInfo.InvariantCulture));

						oBone.SetBindMatrix(3, float.Parse(vars[4], System.Globalization.CultureInfo.InvariantCulture));
						oBone.SetBindMatrix(4, float.Parse(vars[5], System.Globalization.CultureInfo.InvariantCulture));
						oBone.SetBindMatrix(5, float.Parse(vars[6], System.Globalization.CultureInfo.InvariantCulture));

						oBone.SetBindMatrix(6, float.Parse(vars[7], System.Globalization.CultureInfo.InvariantCulture));
						oBone.SetBindMatrix(7, float.Parse(vars[8], System.Globalization.CultureInfo.InvariantCulture));
						oBone.SetBindMatrix(8, float.Parse(vars[9], System.Globalization.CultureInfo.InvariantCulture));
						break;
					case "parent": {
						String szParentBone = vars[1].Replace("\"","");

						// The parent is found by name from the current root, so it must already be
						// parsed and reachable from it. If it is not found, the bone keeps no
						// parent.
						Bone oParentBone	= m_oRootBone.FindBone(szParentBone);

						if(oParentBone != null)
						{
							oParentBone.AddChild(oBone);
							oBone.Parent = oParentBone;
						}
						break;
					}
					case "}":
						// A bone that ends with no parent becomes the root; if several do, the
						// last one closed wins.
						if(oBone.Parent == null)
							m_oRootBone = oBone;
						oBone = null;
						iBonesParsed++;
						break;
				}
			}

			// Parse the mesh section
			while((szLine = ReadLineTrimWhitespace(reader))!=null)
			{
				// Skips every line until one starts with "nummeshes"; if none is found, numMeshes
				// stays 0 and no meshes are read.
				if(szLine.StartsWith("nummeshes"))
				{
					numMeshes = int.Parse(szLine.Substring(szLine.IndexOf(" ")+1),
						System.Globalization.CultureInfo.InvariantCulture);
					break;
				}
			}

			// Allocate the mesh buffer
			m_aMeshes = new Mesh[numMeshes];

			// Read each mesh
			int iMeshesRead = 0;

			Mesh	   oMesh		  = null;

			// Stops after numMeshes closing "}" lines or at end of file.
			while(iMeshesRead < numMeshes && (szLine = ReadLineTrimWhitespace(reader))!=null)
			{
				string[] vars = szLine.Split(' ');

				switch(vars[0])
				{
					case "mesh":
						oMesh = new Mesh(int.Parse(vars[1], System.Globalization.CultureInfo.InvariantCulture));
						break;
					case "shader":
						// Quotes are stripped and "P:/Doom" is replaced by basePath, so
						// "\"P:/Doom/a/b\"" with basePath "C:/x" becomes "C:/x/a/b".
						oMesh.Shader = vars[1].Replace("\"","").Replace("P:/Doom",basePath);
						break;
					case "numverts":
						// This must come before the vert lines, since SetVertex stores into the
						// space allocated here.
						oMesh.AllocateVertices(int.Parse(vars[1], System.Globalization.CultureInfo.InvariantCulture));
						break;
					case "vert":
					{
						Vertex oVert = new Vertex();
						// The second coordinate is flipped, so 0.25 in the file becomes 0.75.
						oVert.Texture  = new Vector2( float.Parse(vars[2],System.Globalization.CultureInfo.InvariantCulture),
													  1-float.Parse(vars[3],System.Globalization.CultureInfo.InvariantCulture) );
						oVert.WeightIndex  = int.Parse(vars[4],System.Globalization.CultureInfo.InvariantCulture);
						oVert.WeightCount  = int.Parse(vars[5],System.Globalization.CultureInfo.InvariantCulture);
						// The vertex is stored at the index written in the line, not in read
						// order; Position and Normal stay empty here.
						oMesh.SetVertex( int.Parse(vars[1], System.Globalization.CultureInfo.InvariantCulture), oVert);
						break;
					}
					case "numtris":
						oMesh.AllocateTriangles(int.Parse(vars[1], System.Globalization.CultureInfo.InvariantCulture));
						break;
					case "tri":
					{
						Triangle oTriangle = new Triangle();
						// The tri lines must follow the vert lines they refer to, since GetVertex
						// returns whatever is stored at that index.
						oTriangle.A = oMesh.GetVertex(int.Parse(vars[2], System.Globalization.CultureInfo.InvariantCulture));
						oTriangle.B = oMesh.GetVertex(int.Parse(vars[3], System.Globalization.CultureInfo.InvariantCulture));
						oTriangle.C = oMesh.GetVertex(int.Parse(vars[4], System.Globalization.CultureInfo.InvariantCulture));
						oMesh.SetTriangle( int.Parse(vars[1], System.Globalization.CultureInfo.InvariantCulture), oTriangle);
						break;
					}
					case "numweights":
						oMesh.AllocateWeights(int.Parse(vars[1], System.Globalization.CultureInfo.InvariantCulture));
						break;
					case "weight":
					{
						Weight oWeight		= new Weight();
						// The bone is found by the number in the file, again searched from the
						// root bone.
						oWeight.Bone		= m_oRootBone.FindBone(int.Parse(vars[2],System.Globalization.CultureInfo.InvariantCulture));
						oWeight.T			= float.Parse(vars[3],System.Globalization.CultureInfo.InvariantCulture);
						oWeight.Value		= new Vector3( float.Parse(vars[4],System.Globalization.CultureInfo.InvariantCulture),
														   float.Parse(vars[5],System.Globalization.CultureInfo.InvariantCulture),
														   float.Parse(vars[6],System.Globalization.CultureInfo.InvariantCulture) );
						// Stored at its own index within the mesh, like vertices and triangles.
						oMesh.SetWeight( int.Parse(vars[1], System.Globalization.CultureInfo.InvariantCulture), oWeight);
						break;
					}
					case "}":
						// The mesh is stored by its own ordinal, not by read order. Ordinals must
						// be unique and below numMeshes; slots left empty are dropped below.
						m_aMeshes[oMesh.Ordinal] = oMesh;
						oMesh = null;
						iMeshesRead++;
						break;
				}
			}
			
			// The file is closed before the meshes are calculated, since nothing more is read.
			reader.Close();
			// A file that ends before all its meshes are closed keeps only the meshes read.
			m_aMeshes = Array.FindAll(m_aMeshes, delegate(Mesh m) { return m != null; });
			// Calculate the mesh normals
			for(int i=0; i<m_aMeshes.Length; i++)
			{
				m_aMeshes[i].Calculate();
			}
		}

		/// <summary>
		/// Reads the next non-empty line, with all tabs removed.
		/// </summary>
		private string ReadLineTrimWhitespace(StreamReader reader)
		{
			string szLine = null;
			// Only tabs are removed, so a line holding just spaces still counts as non-empty.
			while( (szLine = reader.ReadLine()) !=null)
			{
				szLine = szLine.Replace("\t","");

				if(szLine.Length > 0)
					return szLine;
			}
			return null;
		}
		#endregion
	}
}
