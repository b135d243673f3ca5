using System;
using System.Collections.Generic;

namespace FrimaEngine
{
	/// <summary>
	/// States named by enum values, each with optional enter, update and exit actions. SetState
	/// leaves the current state (its exit action) and enters the new one (its enter action); asked
	/// for the state it is in, it stays there. SMUpdate runs the current state's update action.
	/// </summary>
	public class StateMachine
	{
		public enum TypeActionState
		{
			OnEnter,
			Update,
			OnExit
		}

		public const int NO_STATE = -1;

		private readonly Dictionary<int, Action[]> m_States = new Dictionary<int, Action[]>();

		public int CurrentState { get; private set; } = NO_STATE;
		public int PreviousState { get; private set; } = NO_STATE;

		public void AddState(Enum aState, TypeActionState aType, Action aAction)
		{
			int state = Convert.ToInt32(aState);
			Action[] actions;
			if (!m_States.TryGetValue(state, out actions))
			{
				actions = new Action[3];
				m_States[state] = actions;
			}
			actions[(int)aType] = aAction;
		}

		public void SetState(Enum aState)
		{
			SetState(Convert.ToInt32(aState));
		}

		public void SetState(int aState)
		{
			if (aState == CurrentState)
			{
				return;
			}
			Run(CurrentState, TypeActionState.OnExit);
			PreviousState = CurrentState;
			CurrentState = aState;
			Run(aState, TypeActionState.OnEnter);
		}

		public bool CompareState(Enum aState)
		{
			return CurrentState == Convert.ToInt32(aState);
		}

		public void SMUpdate()
		{
			Run(CurrentState, TypeActionState.Update);
		}

		private void Run(int aState, TypeActionState aType)
		{
			Action[] actions;
			if (m_States.TryGetValue(aState, out actions) && actions[(int)aType] != null)
			{
				actions[(int)aType]();
			}
		}
	}
}
