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

		/// <summary>
		/// The point is scaled by lossyScale, rotated, then moved, which leaves out the shear a
		/// rotated child gets under a non-uniformly scaled parent; Unity's TransformPoint uses the
		/// full localToWorldMatrix, so results differ in such hierarchies.
		/// </summary>
		public Vector3 TransformPoint(Vector3 aPoint)
		{
			return position + rotation * Vector3.Scale(lossyScale, aPoint);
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

		public void Rotate(Vector3 aAxis, float aAngle)
		{
			localRotation = localRotation * Quaternion.AngleAxis(aAngle, aAxis);
		}

		#endregion
	}
}
