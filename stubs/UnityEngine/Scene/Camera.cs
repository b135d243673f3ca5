// Stand-in for Unity's UnityEngine.Camera: a perspective or orthographic camera whose conversions
// between screen, viewport and world follow its transform, its viewport covering the part of the
// screen that its rect gives; Render draws nothing.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public RenderTexture targetTexture { get; set; }
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		public int pixelWidth
		{
			get { return targetTexture != null ? targetTexture.width : (int)(Screen.width * rect.width); }
		}

		public int pixelHeight
		{
			get { return targetTexture != null ? targetTexture.height : (int)(Screen.height * rect.height); }
		}

		/// <summary>
		/// Read-only here, worked out from pixelWidth and pixelHeight; Unity also lets aspect be
		/// set.
		/// </summary>
		public float aspect
		{
			get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; }
		}

		public static Camera main
		{
			get
			{
				return allCameras.FirstOrDefault(c => c.CompareTag("MainCamera"));
			}
		}

		public static Camera[] allCameras
		{
			get { return FindObjectsOfType<Camera>().Where(c => c.enabled).OrderBy(c => c.depth).ToArray(); }
		}

		public void Render()
		{
		}

		// Half the size of the view at one unit of distance.
		private Vector2 HalfExtents(float aDistance)
		{
			float halfHeight = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * aDistance;
			return new Vector2(halfHeight * aspect, halfHeight);
		}

		public Vector3 ViewportToWorldPoint(Vector3 aPosition)
		{
			Vector2 half = HalfExtents(aPosition.z);
			Vector3 local = new Vector3((aPosition.x * 2f - 1f) * half.x, (aPosition.y * 2f - 1f) * half.y, aPosition.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToViewportPoint(Vector3 aPosition)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (aPosition - transform.position);
			Vector2 half = HalfExtents(local.z);
			float x = half.x == 0f ? 0.5f : (local.x / half.x + 1f) * 0.5f;
			float y = half.y == 0f ? 0.5f : (local.y / half.y + 1f) * 0.5f;
			return new Vector3(x, y, local.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 aPosition)
		{
			Vector2 origin = ViewportOrigin;
			return new Vector3((aPosition.x - origin.x) / pixelWidth, (aPosition.y - origin.y) / pixelHeight, aPosition.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 aPosition)
		{
			Vector2 origin = ViewportOrigin;
			return new Vector3(origin.x + aPosition.x * pixelWidth, origin.y + aPosition.y * pixelHeight, aPosition.z);
		}

		// A camera drawing to a part of the screen (rect) has its viewport over that part: the screen
		// point of its viewport's bottom left corner
		private Vector2 ViewportOrigin
		{
			get { return targetTexture != null ? Vector2.zero : new Vector2(Screen.width * rect.x, Screen.height * rect.y); }
		}

		public Vector3 ScreenToWorldPoint(Vector3 aPosition)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(aPosition));
		}

		public Vector3 WorldToScreenPoint(Vector3 aPosition)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(aPosition));
		}

		public Ray ViewportPointToRay(Vector3 aPosition)
		{
			if (orthographic)
			{
				Vector3 origin = ViewportToWorldPoint(new Vector3(aPosition.x, aPosition.y, nearClipPlane));
				return new Ray(origin, transform.forward);
			}
			// A perspective ray here starts at the camera's position; Unity starts it on the near
			// clip plane, so hit distances here are longer by the stretch between camera and near
			// plane.
			Vector3 far = ViewportToWorldPoint(new Vector3(aPosition.x, aPosition.y, 1f));
			return new Ray(transform.position, far - transform.position);
		}

		public Ray ScreenPointToRay(Vector3 aPosition)
		{
			return ViewportPointToRay(ScreenToViewportPoint(aPosition));
		}
	}
}
