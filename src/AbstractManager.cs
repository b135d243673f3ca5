using UnityEngine;
using FrimaEngine;

/// <summary>
/// Base for singleton managers; T must be the deriving class itself so the singleton instance is
/// typed as that manager.
/// </summary>
public abstract class AbstractManager<T> : MonoSingleton<T>, IManager where T : AbstractManager<T>
{
	public delegate void OnManagerReady();
	public event OnManagerReady OnManagerReadyEvent;
	
	private bool m_Initialized = false;
	public bool Initialized { get { return m_Initialized; } protected set{ m_Initialized = value; } }
	
	// override this function instead of awake/start if you need the manager to init work after all the managers has been intanciated.
	public abstract void InitManager();
	
	// if we implement the ready event  the init will be done on manager priority
	public abstract void CleanupBeforeSceneClosure();
	public abstract void UpdateManager(float aDeltaTime);
	
	protected override void Init(){} // useless it's inverted
	
	// Called when the manager is ready to work
	protected void DispatchManagerReady()
	{
		// An event with no subscribers is null, and invoking it then would throw.
		if(OnManagerReadyEvent != null)	
		{ 
			OnManagerReadyEvent();
		}
	}
	
	//needed if there is a member factory that rely on a class T that is non mono since they won't be DestroyOnLoad and be marked as not Instantiated automatically 
	protected void OnDestroy()
	{
		m_Initialized = false;
		base.OnDestroy();
	}
}
