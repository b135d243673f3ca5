// Stand-in for Unity's colliders and UnityEngine.Physics: raycasts against the colliders' world
// bounds (axis-aligned boxes), filtered by layer mask.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		protected virtual Bounds LocalBounds
		{
			get { return new Bounds(Vector3.zero, Vector3.one); }
		}

		public Bounds bounds
		{
			get
			{
				// The world box that holds the collider's box turned with its transform
				Bounds local = LocalBounds;
				Bounds world = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
				for (int corner = 0; corner < 8; ++corner)
				{
					Vector3 offset = new Vector3((corner & 1) == 0 ? -local.extents.x : local.extents.x, (corner & 2) == 0 ? -local.extents.y : local.extents.y, (corner & 4) == 0 ? -local.extents.z : local.extents.z);
					world.Encapsulate(transform.TransformPoint(local.center + offset));
				}
				return world;
			}
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		protected override Bounds LocalBounds
		{
			get { return new Bounds(center, size); }
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		protected override Bounds LocalBounds
		{
			get { return new Bounds(center, Vector3.one * radius * 2f); }
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;

		protected override Bounds LocalBounds
		{
			get { return new Bounds(center, new Vector3(radius * 2f, height, radius * 2f)); }
		}
	}

	public struct RaycastHit
	{
		public Collider collider { get; set; }
		public Vector3 point { get; set; }
		public float distance { get; set; }

		public Transform transform
		{
			get { return collider != null ? collider.transform : null; }
		}
	}

	public struct LayerMask
	{
		private static readonly string[] s_Names = new string[32];

		static LayerMask()
		{
			s_Names[0] = "Default";
			s_Names[1] = "TransparentFX";
			s_Names[2] = "Ignore Raycast";
			s_Names[4] = "Water";
			s_Names[5] = "UI";
		}

		public int value { get; set; }

		public static implicit operator int(LayerMask aMask)
		{
			return aMask.value;
		}

		// A name the project's layers do not hold yet gets the next free user layer.
		public static int NameToLayer(string aName)
		{
			int index = System.Array.IndexOf(s_Names, aName);
			if (index >= 0)
			{
				return index;
			}
			// Unity never adds a layer at run time and answers -1 for any name the project does
			// not define; here -1 comes only once layers 8 to 31 are all named.
			for (int i = 8; i < 32; ++i)
			{
				if (s_Names[i] == null)
				{
					s_Names[i] = aName;
					return i;
				}
			}
			return -1;
		}

		public static string LayerToName(int aLayer)
		{
			return aLayer >= 0 && aLayer < 32 ? s_Names[aLayer] ?? string.Empty : string.Empty;
		}
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		public static RaycastHit[] RaycastAll(Ray aRay, float aMaxDistance = Mathf.Infinity, int aLayerMask = DefaultRaycastLayers)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider collider in Object.FindObjectsOfType<Collider>())
			{
				if (!collider.enabled || (aLayerMask & (1 << collider.gameObject.layer)) == 0)
				{
					continue;
				}
				float distance;
				if (collider.bounds.IntersectRay(aRay, out distance) && distance <= aMaxDistance)
				{
					hits.Add(new RaycastHit { collider = collider, distance = distance, point = aRay.GetPoint(distance) });
				}
			}
			// Hits come nearest first here; Unity's RaycastAll gives them in no set order.
			return hits.OrderBy(h => h.distance).ToArray();
		}

		public static bool Raycast(Ray aRay, out RaycastHit aHit, float aMaxDistance = Mathf.Infinity, int aLayerMask = DefaultRaycastLayers)
		{
			RaycastHit[] hits = RaycastAll(aRay, aMaxDistance, aLayerMask);
			aHit = hits.FirstOrDefault();
			return hits.Length > 0;
		}
	}
}
