using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;

/// <summary>
/// The planet: a cube whose six WorldFaces are the faces the player plays. It turns the cube to show a
/// face (raising OnRotationStarted, then OnRotationCompleted), lets the level selector drag it and snaps
/// it to the face nearest the camera, and tells the selector where the faces are on screen.
/// </summary>
[FrimaManager]
public class WorldManager : MonoSingleton<WorldManager>, IManager
{
	public delegate void OnRotationStarted(int aPreviousWorldFaceId, int aCurrentWorldFaceId);
	public delegate void OnRotationCompleted(int aCurrentWorldFaceId);

	public event OnRotationStarted OnRotationStartedEvent;
	public event OnRotationCompleted OnRotationCompletedEvent;

	/// <summary>Face labels' screen positions with their face numbers, the selected face, the planet's x on screen (0 to 1), and whether the planet rests.</summary>
	public MobsEvent<SortedList<Vector2, int>, int, float, bool> m_OnPlanetMoved;

	public GameObject m_WorldCube;
	public float m_RotationDuration = 1.5f;
	public float m_DragDegreesPerScreen = 180.0f;
	public float m_ShakeDuration = 0.4f;
	public float m_ShakeAngle = 5.0f;

	private Dictionary<int, WorldFace> m_Faces;
	private int m_CurrentWorldFaceId = 1;
	private int m_PreviousWorldFaceId = 1;

	private bool m_IsRotating;
	private float m_RotationTime;
	private Quaternion m_FromRotation;
	private Quaternion m_Rotation = Quaternion.identity;
	private float m_ShakeTime = -1.0f;
	private bool m_Initialized;

	#region IManager

	public bool Initialized
	{
		get { return m_Initialized; }
	}

	/// <summary>
	/// Rebuilds the face cache and puts the cube on the progression's face at once, raising neither
	/// rotation event.
	/// </summary>
	public void InitManager()
	{
		// Dropping the cache makes Faces read the cube's children again and recompute each face's
		// m_Rotation from m_PlayAngle.
		m_Faces = null;
		// Without a LevelManager the cube keeps its current face, which is 1 before any turn.
		int faceId = MonoSingleton<LevelManager>.IsInstantiated ? MonoSingleton<LevelManager>.Instance.PlayerProgression.m_FaceNumber : m_CurrentWorldFaceId;
		SetActiveWorldFaceInstant(faceId);
		m_Initialized = true;
	}

	/// <summary>
	/// Order matters: the turn sets m_Rotation first, the shake is then layered on it, and the
	/// selector hears the result.
	/// </summary>
	public void UpdateManager(float aDeltaTime)
	{
		if (m_IsRotating)
		{
			m_RotationTime += aDeltaTime;
			float ratio = GetRotationRatio();
			// Interpolates from the rotation held when the turn began, so SmoothStep eases in and
			// out over m_RotationDuration.
			m_Rotation = Quaternion.Slerp(m_FromRotation, GetWorldFaceRotation(m_CurrentWorldFaceId), Mathf.SmoothStep(0.0f, 1.0f, ratio));
			// Raised once, on the frame the ratio reaches 1. A drag or a scene cleanup clears
			// m_IsRotating first, so an interrupted turn never raises it.
			if (ratio >= 1.0f)
			{
				m_IsRotating = false;
				if (OnRotationCompletedEvent != null)
				{
					OnRotationCompletedEvent(m_CurrentWorldFaceId);
				}
			}
		}

		// The shake only touches the transform and is never stored in m_Rotation, so the cube ends
		// exactly on m_Rotation.
		Quaternion shake = Quaternion.identity;
		if (m_ShakeTime >= 0.0f)
		{
			m_ShakeTime += aDeltaTime;
			float fade = 1.0f - Mathf.Clamp01(m_ShakeTime / m_ShakeDuration);
			// sin(40 t) swings every 2π/40 ≈ 0.157 s. With 0.4 s and 5°, the cube wobbles about
			// 2.5 times while the amplitude falls linearly to 0 (2.5° at 0.2 s).
			shake = Quaternion.AngleAxis(Mathf.Sin(m_ShakeTime * 40.0f) * m_ShakeAngle * fade, Vector3.up);
			if (m_ShakeTime >= m_ShakeDuration)
			{
				// A negative time means no shake; ShakeIt restarts it at 0.
				m_ShakeTime = -1.0f;
			}
		}

		if (m_WorldCube != null)
		{
			m_WorldCube.transform.rotation = shake * m_Rotation;
		}

		// Sent every frame, whether the cube rests or not.
		NotifyPlanetMoved();
	}

	public void CleanupBeforeSceneClosure()
	{
		m_IsRotating = false;
		m_ShakeTime = -1.0f;
	}

	#endregion

	#region Faces

	public int CurrentWorldFaceId
	{
		get { return m_CurrentWorldFaceId; }
	}

	public int PreviousWorldFaceId
	{
		get { return m_PreviousWorldFaceId; }
	}

	public bool IsRotating
	{
		get { return m_IsRotating; }
	}

	private Dictionary<int, WorldFace> Faces
	{
		get
		{
			// Built once from the cube's children, inactive ones included; the last face found
			// wins for a duplicate m_Id. While there is no cube, nothing is cached and each call
			// returns a new empty dictionary.
			if (m_Faces == null && m_WorldCube != null)
			{
				m_Faces = new Dictionary<int, WorldFace>();
				foreach (WorldFace face in m_WorldCube.GetComponentsInChildren<WorldFace>(true))
				{
					face.m_Rotation = Quaternion.Euler(face.m_PlayAngle);
					m_Faces[face.m_Id] = face;
				}
			}
			return m_Faces ?? new Dictionary<int, WorldFace>();
		}
	}

	public WorldFace GetWorldFaceById(int aWorldFaceId)
	{
		WorldFace face;
		// An unknown id gives null.
		Faces.TryGetValue(aWorldFaceId, out face);
		return face;
	}

	public WorldFace GetCurrentWorldFace()
	{
		return GetWorldFaceById(m_CurrentWorldFaceId);
	}

	private Quaternion GetWorldFaceRotation(int aWorldFaceId)
	{
		WorldFace face = GetWorldFaceById(aWorldFaceId);
		// An unknown face keeps the cube where it is.
		return face != null ? face.m_Rotation : m_Rotation;
	}

	/// <summary>How far the running rotation is, from 0 to 1 (1 when the cube rests).</summary>
	public float GetRotationRatio()
	{
		// A zero or negative duration ends the turn on its first update.
		if (!m_IsRotating || m_RotationDuration <= 0.0f)
		{
			return 1.0f;
		}
		return Mathf.Clamp01(m_RotationTime / m_RotationDuration);
	}

	/// <summary>Shows only the current face, or all of them (from space).</summary>
	public void ShowAllFaces(bool aShow)
	{
		foreach (WorldFace face in Faces.Values)
		{
			if (face.m_Visual != null)
			{
				// Faces without a visual are left as they are.
				face.m_Visual.enabled = aShow || face.m_Id == m_CurrentWorldFaceId;
			}
		}
	}

	#endregion

	#region Rotation

	/// <summary>
	/// Raises neither event; the previous face becomes the current one.
	/// </summary>
	public void SetActiveWorldFaceInstant(int aWorldFaceId)
	{
		m_PreviousWorldFaceId = m_CurrentWorldFaceId = aWorldFaceId;
		m_IsRotating = false;
		m_Rotation = GetWorldFaceRotation(aWorldFaceId);
		if (m_WorldCube != null)
		{
			m_WorldCube.transform.rotation = m_Rotation;
		}
	}

	/// <summary>Turns the cube to the face of the player's progression.</summary>
	public void Next()
	{
		int faceId = MonoSingleton<LevelManager>.IsInstantiated ? MonoSingleton<LevelManager>.Instance.PlayerProgression.m_FaceNumber : m_CurrentWorldFaceId;
		StartRotateFromHereToFace(faceId);
	}

	public void StartRotateFromHereToFace(int aWorldFaceId)
	{
		m_PreviousWorldFaceId = m_CurrentWorldFaceId;
		m_CurrentWorldFaceId = aWorldFaceId;
		// Starts from m_Rotation, which never holds the shake, so a turn begun mid-turn or after a
		// drag goes on from where the cube is. Asking for the same face again still raises the
		// started event and runs a full turn.
		m_FromRotation = m_Rotation;
		m_RotationTime = 0.0f;
		m_IsRotating = true;

		if (OnRotationStartedEvent != null)
		{
			OnRotationStartedEvent(m_PreviousWorldFaceId, m_CurrentWorldFaceId);
		}
	}

	/// <summary>The level selector's tap on a face: a face the player may play becomes the one to play and the cube turns to it; another one shakes the cube.</summary>
	public void OnClickFace(int aWorldFaceId)
	{
		PlayerProgression face = new PlayerProgression(aWorldFaceId, MonoSingleton<LevelManager>.Instance.PlanetNumber, false);
		if (!MonoSingleton<LevelManager>.Instance.IsFaceAvailable(face))
		{
			ShakeIt();
			return;
		}
		// The progression is stored before the turn, so OnRotationStartedEvent handlers already
		// find the new face in it.
		MonoSingleton<LevelManager>.Instance.SetPlayerProgression(face);
		StartRotateFromHereToFace(aWorldFaceId);
	}

	/// <summary>The level selector's drag: turns the cube with the finger (aDelta in screen ratios).</summary>
	public void DirectWorldRotation(Vector2 aDelta)
	{
		// Cancels a running turn without its completed event.
		m_IsRotating = false;
		Vector3 right = Camera.main != null ? Camera.main.transform.right : Vector3.right;
		// Both turns are in world space and applied before m_Rotation, so a drag turns the cube
		// the same way whichever face is shown. At 180 degrees per screen, a quarter-screen drag
		// turns 45°.
		m_Rotation = Quaternion.AngleAxis(-aDelta.x * m_DragDegreesPerScreen, Vector3.up) *
			Quaternion.AngleAxis(aDelta.y * m_DragDegreesPerScreen, right) * m_Rotation;
	}

	/// <summary>The drag ended: the cube settles on the face nearest the camera.</summary>
	public void StoppedDrag(System.TimeSpan aDragDuration, Vector2 aMaxDistance, Vector2 aDownPos, Vector2 aUpPos)
	{
		// With no camera, cube or face, the cube stays where the drag left it.
		int nearest = GetFaceNearestCamera();
		if (nearest >= 0)
		{
			StartRotateFromHereToFace(nearest);
		}
	}

	/// <summary>Wobbles the cube: the chosen face can't be played.</summary>
	public void ShakeIt()
	{
		m_ShakeTime = 0.0f;
	}

	/// <summary>Tells the level selector where the planet and its faces are now (it hears it each frame too).</summary>
	public void AnimateUI()
	{
		NotifyPlanetMoved();
	}

	private int GetFaceNearestCamera()
	{
		if (Camera.main == null || m_WorldCube == null)
		{
			return -1;
		}

		Vector3 toCamera = (Camera.main.transform.position - m_WorldCube.transform.position).normalized;
		int nearest = -1;
		float bestDot = float.MinValue;
		foreach (WorldFace face in Faces.Values)
		{
			// The largest dot marks the face pointing most toward the camera; on a tie, the first
			// one found stays.
			float dot = Vector3.Dot((face.transform.position - m_WorldCube.transform.position).normalized, toCamera);
			if (dot > bestDot)
			{
				bestDot = dot;
				nearest = face.m_Id;
			}
		}
		return nearest;
	}

	private void NotifyPlanetMoved()
	{
		Camera camera = Camera.main;
		if (camera == null || m_WorldCube == null)
		{
			return;
		}

		Vector3 center = m_WorldCube.transform.position;
		Vector3 toCamera = (camera.transform.position - center).normalized;
		SortedList<Vector2, int> positions = new SortedList<Vector2, int>(new ScreenPositionComparer());
		foreach (WorldFace face in Faces.Values)
		{
			// Only faces on the camera's half are reported; one exactly side-on (dot 0) is left
			// out.
			if (Vector3.Dot((face.transform.position - center).normalized, toCamera) > 0.0f)
			{
				Vector3 screen = camera.WorldToScreenPoint(face.transform.position);
				// Two faces at the same screen point share one key, and the later one overwrites
				// the earlier.
				positions[new Vector2(screen.x, screen.y)] = face.m_Id;
			}
		}

		// For example, a centre at x 540 on a 1080-pixel screen gives 0.5; a zero width also gives
		// 0.5.
		float xRatio = Screen.width > 0 ? camera.WorldToScreenPoint(center).x / Screen.width : 0.5f;
		m_OnPlanetMoved.Invoke(positions, m_CurrentWorldFaceId, xRatio, !m_IsRotating);
	}

	/// <summary>Orders screen positions left to right, then bottom to top.</summary>
	private class ScreenPositionComparer : IComparer<Vector2>
	{
		public int Compare(Vector2 aA, Vector2 aB)
		{
			int byX = aA.x.CompareTo(aB.x);
			return byX != 0 ? byX : aA.y.CompareTo(aB.y);
		}
	}

	#endregion
}
