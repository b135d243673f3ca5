/*
 * Sends the Escape key to registered components, newest first, unless a live blocker component is
 * registered. Each component holds at most one callback. When Escape is pressed, callbacks run
 * from the last registered back to the first. The first callback that returns true has its
 * registration removed, and the remaining callbacks do not run. Registrations and blockers whose
 * components were destroyed are pruned in Update.
 */
using FrimaEngine;
using System;
using System.Collections.Generic;
using UnityEngine;

[FrimaManager]
public class BackButtonManager : MonoSingleton<BackButtonManager> {
	/// <summary>
	/// Counter that only grows and gives each registration a unique number, so the handled entry
	/// can be found after its callback has run.
	/// </summary>
	private int m_RegistrationNb = 0;

	private List<Registration> m_Registrations = new List<Registration>();

	private List<Component> m_BackButtonBlocker = new List<Component>();

	public struct Registration {
		public Component m_Component;
		public Func<bool> m_Action;
		public int m_Nb;

	}


	protected override void Init() {
		DontDestroyOnLoad(gameObject);
	}

	public static void Add(Component aComponent, Func<bool> aAction) {
		// A component that is already registered keeps its first callback, and the new one is
		// ignored.
		if (!Instance.m_Registrations.Exists(x => x.m_Component == aComponent)) {
			Instance.m_Registrations.Add(new Registration() {
				m_Component = aComponent,
				m_Action = aAction,
				m_Nb = Instance.m_RegistrationNb++
			});
		}
	}

	public static void Remove(Component aComponent) {
		if (IsInstantiated) {
			Instance.m_Registrations.RemoveAll(x => x.m_Component == aComponent);
		}
	}

	public static void AddBackButtonBlocker(Component aComponent) {
		if (IsInstantiated) {
			if (Instance.m_BackButtonBlocker.Contains(aComponent))
				return;
			Instance.m_BackButtonBlocker.Add(aComponent);
		}
	}

	public static void RemoveBackButtonBlocker(Component aComponent) {
		if (IsInstantiated) {
			Instance.m_BackButtonBlocker.Remove(aComponent);
		}
	}

	void Update() {
		// Unity treats a destroyed component as false, so destroyed blockers stop blocking without
		// an explicit remove.
		m_BackButtonBlocker.RemoveAll(x => !x);
		if (m_BackButtonBlocker.Count > 0)
			return;

		if (Input.GetKeyDown(KeyCode.Escape)) {
			// Erase registrations which have been removed
			m_Registrations.RemoveAll(x => !x.m_Component);

			// Reset selected button in UI
			UICamera.selectedObject = null;

			// First in last out
			for (int i = m_Registrations.Count - 1; i >= 0; --i) {
				var registration = m_Registrations[i];
				bool ret = m_Registrations[i].m_Action();
				//second rule, if the action return true, stop propagation
				if (ret) {
					// The entry is matched by m_Nb rather than by index i, so it is still found if
					// the callback added or removed registrations.
					m_Registrations.RemoveAll(x => x.m_Nb == registration.m_Nb);
					break;
				}
			}
		}
	}
}
