// Stand-in for Unity's UnityEngine.Transform: parent, children, and local and world position,
// rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> m_Children = new List<Transform>();
		private Transform m_Parent;

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;
		public bool hasChanged { get; set; }

		#region Hierarchy

		public Transform parent
		{
			get { return m_Parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform aParent)
		{
			SetParent(aParent, true);
		}

		public void SetParent(Transform aParent, bool aWorldPositionStays)
		{
			if (aParent == m_Parent)
			{
				return;
			}
			Reparent(aParent, aWorldPositionStays);
			if (aParent != null && gameObject.m_IsAsset && !aParent.gameObject.m_IsAsset)
			{
				gameObject.EnterScene();
			}
			gameObject.RefreshActiveState();
		}

		// Moves this transform under aParent without sending any message.
		internal void Reparent(Transform aParent, bool aWorldPositionStays)
		{
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			if (m_Parent != null)
			{
				m_Parent.m_Children.Remove(this);
			}
			m_Parent = aParent;
			if (aParent != null)
			{
				aParent.m_Children.Add(this);
			}
			if (aWorldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
				Vector3 parentScale = aParent != null ? aParent.lossyScale : Vector3.one;
				localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
			}
		}

		private static float Divide(float aValue, float aBy)
		{
			return aBy == 0f ? aValue : aValue / aBy;
		}

		public Transform root
		{
			get { return m_Parent == null ? this : m_Parent.root; }
		}

		public int childCount
		{
			get { return m_Children.Count; }
		}

		public Transform GetChild(int aIndex)
		{
			return m_Children[aIndex];
		}

		public Transform Find(string aPath)
		{
			Transform current = this;
			foreach (string part in aPath.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in current.m_Children)
				{
					if (child.name == part)
					{
						next = child;
						break;
					}
				}
				if (next == null)
				{
					return null;
				}
				current = next;
			}
			return current;
		}

		public Transform FindChild(string aPath)
		{
			return Find(aPath);
		}

		public bool IsChildOf(Transform aParent)
		{
			for (Transform current = this; current != null; current = current.m_Parent)
			{
				if (current == aParent)
				{
					return true;
				}
			}
			return false;
		}

		public int GetSiblingIndex()
		{
			return m_Parent == null ? 0 : m_Parent.m_Children.IndexOf(this);
		}

		public void SetSiblingIndex(int aIndex)
		{
			if (m_Parent != null)
			{
				m_Parent.m_Children.Remove(this);
				m_Parent.m_Children.Insert(Mathf.Clamp(aIndex, 0, m_Parent.m_Children.Count), this);
			}
		}

		public void SetAsFirstSibling()
		{
			SetSiblingIndex(0);
		}

		public void SetAsLastSibling()
		{
			SetSiblingIndex(int.MaxValue);
		}

		public void DetachChildren()
		{
			foreach (Transform child in m_Children.ToArray())
			{
				child.SetParent(null, true);
			}
		}

		public IEnumerator GetEnumerator()
		{
			return m_Children.ToArray().GetEnumerator();
		}

		#endregion

		#region World space

		public Vector3 position
		{
			get { return m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition); }
			set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_Parent == null ? localRotation : m_Parent.rotation * localRotation; }
			set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}

		public Vector3 lossyScale
		{
			get { return m_Parent == null ? localScale : Vector3.Scale(m_Parent.lossyScale, localScale); }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 localEulerAngles
		{
			get { return localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
		}

		public Vector3 TransformPoint(Vector3 aPoint)
		{
			return position + rotation * Vector3.Scale(lossyScale, aPoint);
		}

		public Vector3 TransformPoint(float aX, float aY, float aZ)
		{
			return TransformPoint(new Vector3(aX, aY, aZ));
		}

		public Vector3 InverseTransformPoint(Vector3 aPoint)
		{
			Vector3 local = Quaternion.Inverse(rotation) * (aPoint - position);
			Vector3 scale = lossyScale;
			return new Vector3(Divide(local.x, scale.x), Divide(local.y, scale.y), Divide(local.z, scale.z));
		}

		public Vector3 TransformDirection(Vector3 aDirection)
		{
			return rotation * aDirection;
		}

		public Vector3 InverseTransformDirection(Vector3 aDirection)
		{
			return Quaternion.Inverse(rotation) * aDirection;
		}

		public Vector3 TransformVector(Vector3 aVector)
		{
			return rotation * Vector3.Scale(lossyScale, aVector);
		}

		public void Translate(Vector3 aTranslation)
		{
			Translate(aTranslation, Space.Self);
		}

		public void Translate(Vector3 aTranslation, Space aRelativeTo)
		{
			position += aRelativeTo == Space.Self ? TransformDirection(aTranslation) : aTranslation;
		}

		public void Translate(float aX, float aY, float aZ)
		{
			Translate(new Vector3(aX, aY, aZ));
		}

		public void Rotate(Vector3 aEulerAngles)
		{
			Rotate(aEulerAngles, Space.Self);
		}

		public void Rotate(Vector3 aEulerAngles, Space aRelativeTo)
		{
			Quaternion delta = Quaternion.Euler(aEulerAngles);
			if (aRelativeTo == Space.Self)
			{
				localRotation = localRotation * delta;
			}
			else
			{
				rotation = delta * rotation;
			}
		}

		public void Rotate(float aX, float aY, float aZ)
		{
			Rotate(new Vector3(aX, aY, aZ));
		}

		public void Rotate(Vector3 aAxis, float aAngle)
		{
			localRotation = localRotation * Quaternion.AngleAxis(aAngle, aAxis);
		}

		public void RotateAround(Vector3 aPoint, Vector3 aAxis, float aAngle)
		{
			Quaternion delta = Quaternion.AngleAxis(aAngle, aAxis);
			position = aPoint + delta * (position - aPoint);
			rotation = delta * rotation;
		}

		public void LookAt(Transform aTarget)
		{
			LookAt(aTarget.position, Vector3.up);
		}

		public void LookAt(Vector3 aPoint)
		{
			LookAt(aPoint, Vector3.up);
		}

		public void LookAt(Vector3 aPoint, Vector3 aUp)
		{
			Vector3 direction = aPoint - position;
			if (direction.sqrMagnitude > 0f)
			{
				rotation = Quaternion.LookRotation(direction, aUp);
			}
		}

		public void SetPositionAndRotation(Vector3 aPosition, Quaternion aRotation)
		{
			position = aPosition;
			rotation = aRotation;
		}

		#endregion
	}

	public enum Space
	{
		World,
		Self
	}
}
