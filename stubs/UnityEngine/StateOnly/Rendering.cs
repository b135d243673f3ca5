// Stand-in for Unity's rendering types: renderers, meshes, materials, shaders, textures and the
// render settings hold what the game sets on them so that it can read it back; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material m_Material;

		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get; set; }

		// The renderer's own copy of its shared material, made on first use as in Unity.
		public Material material
		{
			get
			{
				// Once made, this copy stays even if sharedMaterial is set again, and
				// sharedMaterial still gives the original; in Unity both then refer to the one
				// material in use.
				if (m_Material == null)
				{
					m_Material = sharedMaterial != null ? new Material(sharedMaterial) : new Material((Shader)null);
				}
				return m_Material;
			}
			set { m_Material = value; }
		}

		public Bounds bounds
		{
			// A unit box scaled by the transform, whatever the mesh and rotation; Unity's bounds
			// enclose the actual mesh in world space.
			get { return new Bounds(transform.position, transform.lossyScale); }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	// The line's points are not kept: nothing reads them back.
	public class LineRenderer : Renderer
	{
		public void SetVertexCount(int aCount)
		{
		}

		public void SetPosition(int aIndex, Vector3 aPosition)
		{
		}
	}

	public class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
	}

	public class Mesh : Object
	{
		public Vector2[] uv { get; set; } = new Vector2[0];
	}

	public class Shader : Object
	{
	}

	public class Material : Object
	{
		private readonly Dictionary<string, object> m_Properties = new Dictionary<string, object>();

		internal Material() : this((Shader)null)
		{
		}

		public Material(Shader aShader)
		{
			shader = aShader;
		}

		public Material(Material aSource)
		{
			shader = aSource.shader;
			name = aSource.name;
			renderQueue = aSource.renderQueue;
			m_Properties = new Dictionary<string, object>(aSource.m_Properties);
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		/// <summary>
		/// Kept apart from the named properties, so the copy constructor leaves a copy at offset
		/// 0,0 and scale 1,1, where Unity's copy keeps the source's.
		/// </summary>
		public Vector2 mainTextureOffset { get; set; }
		public Vector2 mainTextureScale { get; set; } = Vector2.one;

		private T Get<T>(string aName, T aDefault)
		{
			object value;
			return m_Properties.TryGetValue(aName, out value) && value is T ? (T)value : aDefault;
		}

		public void SetColor(string aName, Color aValue) { m_Properties[aName] = aValue; }
		public Color GetColor(string aName) { return Get(aName, Color.white); }
		public void SetFloat(string aName, float aValue) { m_Properties[aName] = aValue; }
		public void SetInt(string aName, int aValue) { m_Properties[aName] = aValue; }
		public int GetInt(string aName) { return Get(aName, 0); }
		public void SetTexture(string aName, Texture aValue) { m_Properties[aName] = aValue; }
		public Texture GetTexture(string aName) { return Get<Texture>(aName, null); }
	}

	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		private Color[] m_Pixels;

		internal Texture2D() : this(1, 1)
		{
		}

		public Texture2D(int aWidth, int aHeight) : this(aWidth, aHeight, TextureFormat.RGBA32, false)
		{
		}

		public Texture2D(int aWidth, int aHeight, TextureFormat aFormat, bool aMipmap)
		{
			width = aWidth;
			height = aHeight;
			m_Pixels = new Color[aWidth * aHeight];
		}

		// Reads from the active render texture, which holds no picture: the pixels read are blank.
		public void ReadPixels(Rect aSource, int aDestX, int aDestY, bool aRecalculateMipMaps = true)
		{
			for (int y = 0; y < (int)aSource.height && aDestY + y < height; ++y)
			{
				for (int x = 0; x < (int)aSource.width && aDestX + x < width; ++x)
				{
					m_Pixels[(aDestY + y) * width + aDestX + x] = Color.clear;
				}
			}
		}

		public void Apply()
		{
		}
	}

	public class RenderTexture : Texture
	{
		internal RenderTexture() : this(1, 1, 0)
		{
		}

		public RenderTexture(int aWidth, int aHeight, int aDepth)
		{
			width = aWidth;
			height = aHeight;
			depth = aDepth;
		}

		public int depth { get; set; }

		public static RenderTexture active { get; set; }
	}

	public static class RenderSettings
	{
		public static Color fogColor { get; set; }
		public static float fogDensity { get; set; }
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; } = 300f;
		// A scene starts with Unity's default skybox material.
		public static Material skybox { get; set; } = new Material((Shader)null) { name = "Default-Skybox" };
	}
}
