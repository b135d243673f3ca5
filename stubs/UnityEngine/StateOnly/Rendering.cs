// Stand-in for Unity's rendering types: renderers, meshes, materials, shaders, textures and the
// render settings hold what the game sets on them so that it can read it back; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material m_Material;

		public bool enabled { get; set; } = true;
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public Material sharedMaterial { get; set; }
		public Material[] sharedMaterials { get; set; } = new Material[0];

		// The renderer's own copy of its shared material, made on first use as in Unity.
		public Material material
		{
			get
			{
				if (m_Material == null)
				{
					m_Material = sharedMaterial != null ? new Material(sharedMaterial) : new Material((Shader)null);
				}
				return m_Material;
			}
			set { m_Material = value; }
		}

		public Material[] materials
		{
			get { return new[] { material }; }
			set { m_Material = value != null && value.Length > 0 ? value[0] : null; }
		}

		public Bounds bounds
		{
			get { return new Bounds(transform.position, transform.lossyScale); }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		public bool flipY { get; set; }
	}

	public class LineRenderer : Renderer
	{
		private Vector3[] m_Positions = new Vector3[0];

		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;
		public bool useWorldSpace { get; set; } = true;

		public int positionCount
		{
			get { return m_Positions.Length; }
			set { System.Array.Resize(ref m_Positions, value); }
		}

		public int numPositions
		{
			get { return positionCount; }
			set { positionCount = value; }
		}

		public void SetVertexCount(int aCount)
		{
			positionCount = aCount;
		}

		public void SetPosition(int aIndex, Vector3 aPosition)
		{
			m_Positions[aIndex] = aPosition;
		}

		public Vector3 GetPosition(int aIndex)
		{
			return m_Positions[aIndex];
		}

		public void SetPositions(Vector3[] aPositions)
		{
			m_Positions = (Vector3[])aPositions.Clone();
		}

		public void SetWidth(float aStart, float aEnd)
		{
			startWidth = aStart;
			endWidth = aEnd;
		}

		public void SetColors(Color aStart, Color aEnd)
		{
			startColor = aStart;
			endColor = aEnd;
		}
	}

	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;

		public void Clear()
		{
		}
	}

	public class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
		public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public int[] triangles { get; set; } = new int[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Bounds bounds { get; set; }

		public int vertexCount
		{
			get { return vertices.Length; }
		}

		public void RecalculateBounds()
		{
			if (vertices.Length == 0)
			{
				bounds = new Bounds();
				return;
			}
			Bounds result = new Bounds(vertices[0], Vector3.zero);
			foreach (Vector3 vertex in vertices)
			{
				result.Encapsulate(vertex);
			}
			bounds = result;
		}

		public void RecalculateNormals()
		{
		}

		public void Clear()
		{
			vertices = new Vector3[0];
			triangles = new int[0];
		}
	}

	public class Shader : Object
	{
		public static Shader Find(string aName)
		{
			return new Shader { name = aName };
		}

		public static int PropertyToID(string aName)
		{
			return aName.GetHashCode();
		}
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

		public Vector2 mainTextureOffset { get; set; }
		public Vector2 mainTextureScale { get; set; } = Vector2.one;

		private T Get<T>(string aName, T aDefault)
		{
			object value;
			return m_Properties.TryGetValue(aName, out value) && value is T ? (T)value : aDefault;
		}

		public bool HasProperty(string aName)
		{
			return m_Properties.ContainsKey(aName);
		}

		public void SetColor(string aName, Color aValue) { m_Properties[aName] = aValue; }
		public Color GetColor(string aName) { return Get(aName, Color.white); }
		public void SetFloat(string aName, float aValue) { m_Properties[aName] = aValue; }
		public float GetFloat(string aName) { return Get(aName, 0f); }
		public void SetInt(string aName, int aValue) { m_Properties[aName] = aValue; }
		public int GetInt(string aName) { return Get(aName, 0); }
		public void SetVector(string aName, Vector4 aValue) { m_Properties[aName] = aValue; }
		public Vector4 GetVector(string aName) { return Get(aName, default(Vector4)); }
		public void SetTexture(string aName, Texture aValue) { m_Properties[aName] = aValue; }
		public Texture GetTexture(string aName) { return Get<Texture>(aName, null); }
		public void EnableKeyword(string aKeyword) { m_Properties["keyword:" + aKeyword] = true; }
		public void DisableKeyword(string aKeyword) { m_Properties.Remove("keyword:" + aKeyword); }
		public bool IsKeywordEnabled(string aKeyword) { return m_Properties.ContainsKey("keyword:" + aKeyword); }
	}

	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}

	public enum FilterMode
	{
		Point,
		Bilinear,
		Trilinear
	}

	public enum TextureWrapMode
	{
		Repeat,
		Clamp
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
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
			format = aFormat;
			m_Pixels = new Color[aWidth * aHeight];
		}

		public TextureFormat format { get; private set; }
		public int ApplyCount { get; private set; }

		public Color GetPixel(int aX, int aY)
		{
			return m_Pixels[Mathf.Clamp(aY, 0, height - 1) * width + Mathf.Clamp(aX, 0, width - 1)];
		}

		public void SetPixel(int aX, int aY, Color aColor)
		{
			m_Pixels[aY * width + aX] = aColor;
		}

		public Color[] GetPixels()
		{
			return (Color[])m_Pixels.Clone();
		}

		public void SetPixels(Color[] aColors)
		{
			m_Pixels = (Color[])aColors.Clone();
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
			++ApplyCount;
		}

		public void Apply(bool aUpdateMipmaps, bool aMakeNoLongerReadable = false)
		{
			Apply();
		}

		public bool LoadImage(byte[] aData)
		{
			return aData != null && aData.Length > 0;
		}

		public byte[] EncodeToPNG()
		{
			return new byte[0];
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

		public bool Create()
		{
			return true;
		}

		public void Release()
		{
		}

		public static RenderTexture GetTemporary(int aWidth, int aHeight, int aDepth = 0)
		{
			return new RenderTexture(aWidth, aHeight, aDepth);
		}

		public static void ReleaseTemporary(RenderTexture aTexture)
		{
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; set; }
		public Rect rect { get; set; }
	}

	public enum FogMode
	{
		Linear = 1,
		Exponential,
		ExponentialSquared
	}

	public static class RenderSettings
	{
		public static bool fog { get; set; }
		public static Color fogColor { get; set; }
		public static float fogDensity { get; set; }
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; } = 300f;
		public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
		// A scene starts with Unity's default skybox material.
		public static Material skybox { get; set; } = new Material((Shader)null) { name = "Default-Skybox" };
		public static Color ambientLight { get; set; }
	}
}
