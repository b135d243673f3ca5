/*
 * Holds a called flag and a remaining close time, with no behaviour of its own.
 */
using UnityEngine;

public class QuickUpgradeBlocker : MonoBehaviour
{
    public bool m_Called = false;

    public float m_TimeLeftToClose;
}
