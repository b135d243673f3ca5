/*
 * Keeps the active marketing events, each paired with an availability, the union of template IDs
 * those events include, and a seasonal theme derived from them. AddEvent, RemoveEvent and Clear
 * each rebuild the ID set and then the theme, in that order, because the theme test looks up
 * planet IDs in that set. Init creates the collections and marks the manager ready only once
 * VersioningManager reports initialized; Reset clears everything without recomputing.
 */
using System;
using frima.localization.driver.messaging;
using frima.common.patterns;
using com.garrarel.mobs.module.availability.template;
using com.garrarel.mobs.module.eventmobs.template;
using com.garrarel.mobs.module.planet;
using com.garrarel.snowstorm.template;

using System.Collections.Generic;
using System.Collections;

// Tracks the active marketing events and the game theme they set.
[FrimaManager]
public class MarketingEventManager : FrimaEngine.MonoSingleton<MarketingEventManager>
{
	/// <summary>
	/// m_ActiveEvents and m_ActiveAvailability are parallel lists: index i of one belongs to index
	/// i of the other, which RemoveEvent relies on.
	/// </summary>
	List<EventTemplate> m_ActiveEvents;
	List<AvailabilityTemplate> m_ActiveAvailability;
	/// <summary>
	/// Union of includedTemplates over all active events, rebuilt from scratch by
	/// UpdateTargetsActivated.
	/// </summary>
	HashSet<string> m_IdsInActiveEvent;	
	
	List<Quest> m_CurrentQuests;
	List<News> m_CurrentNews;
	List<Promo> m_CurrentPromo;
	List<com.garrarel.mobs.module.shop.template.ShopArticleTemplate> m_CurrentShopArticle;
	List<com.garrarel.mobs.module.planet.PlanetTemplate> m_CurrentPlanet;
	private EGameTheme m_ActiveTheme;
	
	/// <summary>
	/// Is the manager init.
	/// </summary>
	private bool m_Initialized = false;

	#region Properties
	public List<EventTemplate> ActiveEvents { get { return m_ActiveEvents; } }
	public List<AvailabilityTemplate> ActiveAvailabilities { get { return m_ActiveAvailability; } }
	public bool Initialized { get { return m_Initialized; } }

	public string ActiveEventName
	{
		get
		{
			// Falls back to the literal "event" when no event is active; with several, the first
			// one added names the event.
			string eventName = "event";
			if(m_ActiveEvents != null && m_ActiveEvents.Count > 0)
			{
				LocalizationId loc = m_ActiveEvents[0].nameLocId;
				eventName = LocManager.Instance.GetString(loc.sectionName,loc.stringGuid);
			}
			return eventName;
		}
	}
	#endregion
	
	//==================================================
	//	MANAGER FUNCTIONS
	//==================================================
	/// <summary>
	/// Init the manager.
	/// </summary>
	protected override void Init()
	{
		// The collections are created here, so AddEvent, RemoveEvent or Clear before Init would
		// throw NullReferenceException.
		m_IdsInActiveEvent = new HashSet<string>();
		m_ActiveEvents = new List<EventTemplate>();
		m_ActiveAvailability = new List<AvailabilityTemplate>();
		// m_Initialized stays false until VersioningManager is ready, checked once per frame.
		StartCoroutine("WaitForVersioningManagerReady");
	}
	
	private IEnumerator WaitForVersioningManagerReady()
	{
		while(!VersioningManager.Instance.Initialized){yield return null;}
		m_Initialized = true;
	}

	protected void OnDestroy()
	{
		base.OnDestroy();
	}

	
	void UpdateTheme()
	{
		// Planets are matched by name ignoring case; a missing planet simply drops out of the
		// checks below.
		List<PlanetTemplate> allPlanet = TemplateManager.Instance.TemplateCache.GetByType<PlanetTemplate>();
		
		PlanetTemplate xmas = allPlanet.Find(pl => pl.planetName.Equals("Christmas", StringComparison.InvariantCultureIgnoreCase));
		PlanetTemplate summer = allPlanet.Find(pl => pl.planetName.Equals("Summer", StringComparison.InvariantCultureIgnoreCase));
		PlanetTemplate autumn = allPlanet.Find(pl => pl.planetName.Equals("Autumn", StringComparison.InvariantCultureIgnoreCase));
		PlanetTemplate valentine = allPlanet.Find(pl => pl.planetName.Equals("Valentine", StringComparison.InvariantCultureIgnoreCase));
		
		// The order sets priority: if both the Christmas and Summer planets are in active events,
		// the theme is CHRISTMAS.
		if(xmas != null && InEvent(xmas.Id))
			m_ActiveTheme = EGameTheme.CHRISTMAS;
		else if(summer!= null && InEvent(summer.Id))
			m_ActiveTheme = EGameTheme.SUMMER;
		else if(autumn!= null && InEvent(autumn.Id))
			m_ActiveTheme = EGameTheme.AUTUMN;
		else if(valentine != null && InEvent(valentine.Id))
			m_ActiveTheme = EGameTheme.VALENTIN;
		else
			m_ActiveTheme = EGameTheme.DEFAULT;
	}
	
	void CheckAllItemsInEvent()
	{
		
	}
	
	#region Public Function
	public void AddEvent(EventTemplate aEvent, AvailabilityTemplate aAvail)
	{
		// A repeated event is ignored together with its availability, so the first pairing is
		// kept; the ID set and theme are still rebuilt.
		if(!m_ActiveEvents.Contains(aEvent))
		{
			m_ActiveEvents.Add(aEvent);
			m_ActiveAvailability.Add(aAvail);
		}
		UpdateTargetsActivated();
		
		UpdateTheme();
	}
	
	public void Clear()
	{
		m_ActiveEvents.Clear();
		m_ActiveAvailability.Clear();
		UpdateTargetsActivated();
		UpdateTheme();

	}
	
	public void RemoveEvent(EventTemplate aEvent)
	{
		// The same index removes the paired availability; an unknown event changes nothing but
		// still triggers a rebuild.
		int index = m_ActiveEvents.IndexOf(aEvent);
		if(index >= 0)
		{
			m_ActiveEvents.RemoveAt(index);
			m_ActiveAvailability.RemoveAt(index);
		}
		UpdateTargetsActivated();
		
		UpdateTheme();
	}
	
	public void UpdateTargetsActivated()
	{
		// Clearing first drops IDs of removed events; an ID shared by several events is stored
		// once.
		m_IdsInActiveEvent.Clear();
		foreach(EventTemplate eventTemplate in m_ActiveEvents)
		{
			eventTemplate.includedTemplates.ForEach(delegate(string toAdd)
	        {
				if(!m_IdsInActiveEvent.Contains(toAdd))
					m_IdsInActiveEvent.Add(toAdd);
	        });
		}
	}
	public EGameTheme ActiveTheme { get { return m_ActiveTheme; } }
	public bool IsChristmas { get { return m_ActiveTheme == EGameTheme.CHRISTMAS; } }
	public bool IsSummer { get { return m_ActiveTheme == EGameTheme.SUMMER; } }
	public bool IsValentine { get { return m_ActiveTheme == EGameTheme.VALENTIN; } }
	public bool IsAutumn { get { return m_ActiveTheme == EGameTheme.AUTUMN; } }
	
	public bool InEvent(string aId)
	{
		return m_IdsInActiveEvent.Contains(aId);
	}

	/// <summary>
	/// Unlike Clear, this does not call UpdateTheme or UpdateTargetsActivated but sets the same end
	/// state directly: empty ID set and DEFAULT theme.
	/// </summary>
	public void Reset()
	{
		m_IdsInActiveEvent.Clear();
		m_ActiveTheme = EGameTheme.DEFAULT;

		m_ActiveEvents.Clear();
		m_ActiveAvailability.Clear();
		
	}
	#endregion
}
