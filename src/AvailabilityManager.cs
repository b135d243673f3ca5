/*
 * Tracks which content templates (quests, news, promotions, shop articles, planets and shops) are
 * switched on by time-windowed availability templates, and derives for each template id an
 * ActivationInformation holding a start and an end time. Once the versioning and marketing-event
 * managers report Initialized, PrepareTemplates builds id-keyed object dictionaries and one
 * AvailabilityState per availability. It also collects the target keys of available availabilities
 * and registers any event templates among them with MarketingEventManager.
 * SetAllTemplatesAvailability then sorts every template into active, in-event or upcoming, merges
 * the per-id infos through AddInfos, and rebuilds the current lists. Update watches the earliest
 * pending state change and triggers a full recompute, which depends on m_AvailabilityStates
 * staying sorted by CompareDateChange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

using frima.common.patterns;
using com.garrarel.snowstorm.template;
using com.garrarel.mobs;
using com.garrarel.mobs.module.availability;
using com.garrarel.mobs.module.availability.template;
using com.garrarel.mobs.module.shop.template;
using com.garrarel.mobs.module.news.template;
using com.garrarel.mobs.module.quest.template;
using com.garrarel.mobs.module.eventmobs.template;
using FrimaEngine;
using com.garrarel.mobs.module.planet;

/// <summary>
/// Singleton whose collections stay null until PrepareTemplates has run, so anything reading them
/// before both other managers are initialized sees null.
/// </summary>
[FrimaManager]
public class AvailabilityManager : MonoSingleton<AvailabilityManager> 
{
	/// <summary>
	/// Union of the non-empty target keys of every availability whose state is currently available;
	/// IsActive, EndDate and the active branch of SetAllTemplatesAvailability read it.
	/// </summary>
	private HashSet<string> m_IdsActiveFromAvailability = null;

	// TemplateId; Template
	public Dictionary<string, Quest> m_AllQuests = null;
	public Dictionary<string, News> m_AllNews = null;
	public Dictionary<string, Promo> m_AllPromo = null;
	public Dictionary<string, ShopArticleTemplate> m_AllShopArticles;
	/// <summary>
	/// These lists are cleared and refilled rather than replaced once created, so a reference held
	/// by a caller shows the latest content.
	/// </summary>
	public List<Quest> m_CurrentQuests = null;
	public List<News> m_CurrentNews = null;
	public List<Promo> m_CurrentPromo = null;
	public List<ShopArticleTemplate> m_CurrentShopArticle = null;
	/// <summary>
	/// Quests targeted by an event-overlapping availability that starts later, minus any quest
	/// already active through another availability.
	/// </summary>
	public List<Quest> m_QuestToCome = null;

	// TemplateElement for what to set the Availability
	private Dictionary<AvailabilityTemplate, AvailabilityState<Template>> m_StateByAvailability = null;
	
	/// <summary>
	/// Keyed by availability Id; a later template with the same Id overwrites the earlier one here,
	/// while both keep their own state.
	/// </summary>
	public Dictionary<string, AvailabilityTemplate> m_AllAvailabilities;
	// Gestion des dates
	private List<AvailabilityTemplate> m_ActiveAvailability = null;
	/// <summary>
	/// Kept sorted by CompareDateChange so that Update only needs to inspect the first entry.
	/// </summary>
	private List<AvailabilityState<Template>> m_AvailabilityStates = null;
	
	/// <summary>
	/// Merged activation info per template id; cleared at the start of each
	/// SetAllTemplatesAvailability, and GetInfos inserts a default entry for an unknown id.
	/// </summary>
	private Dictionary<string, ActivationInformation> m_ActivationInfosPerId;
	
	public MobsEvent m_OnAvailabilitiesChanged;
	
	protected override void Init()
	{
		// PrepareTemplates registers event templates with MarketingEventManager, so it is deferred
		// until that manager and VersioningManager are ready.
		StartCoroutine("WaitForVersioningManagerReady");
	}
	
	IEnumerator WaitForVersioningManagerReady()
	{
		while(!VersioningManager.Instance.Initialized || !MarketingEventManager.Instance.Initialized)
		{
			// Yielding null resumes the coroutine on the next frame, so the readiness check is
			// repeated until both flags are set.
			yield return null;
		}
		PrepareTemplates();
	}
	
	void PrepareTemplates()
	{
		// Object dictionaries must exist before SetAllTemplatesAvailability, which indexes
		// m_AllNews, m_AllQuests, m_AllPromo and m_AllShopArticles by target id.
		CreateObjectsFromTempaltes();
		m_CurrentQuests = new List<Quest>();
		m_QuestToCome = new List<Quest>();
		m_CurrentNews = new List<News>();
		m_CurrentPromo = new List<Promo>();
		m_CurrentShopArticle = new List<ShopArticleTemplate>();
		
		m_StateByAvailability = new Dictionary<AvailabilityTemplate, AvailabilityState<Template>>();
		
		m_ActivationInfosPerId = new Dictionary<string, ActivationInformation>();
		
		m_ActiveAvailability = new List<AvailabilityTemplate>();
		m_AvailabilityStates = new List<AvailabilityState<Template>>();
		m_IdsActiveFromAvailability = new HashSet<string>();
		
		m_AllAvailabilities = new Dictionary<string, AvailabilityTemplate>();
		List<AvailabilityTemplate> availabilitiesT = TemplateManager.Instance.TemplateCache.GetByType<AvailabilityTemplate>();
		foreach(AvailabilityTemplate avail in availabilitiesT)
		{
			m_AllAvailabilities[avail.Id] = avail;
			// Dictionary.Add throws if the same template instance comes twice from the cache;
			// mAvailable is read right after the state is constructed.
			m_StateByAvailability.Add(avail, new AvailabilityState<Template>(avail, null, null));
			m_AvailabilityStates.Add(m_StateByAvailability[avail]);
			if (m_StateByAvailability[avail].mAvailable)
			{
				m_ActiveAvailability.Add(avail);		
				// On regarde à quoi l'availaibility donne accès
				avail.targetKeys.ForEach(toAdd =>
				                         {
					// Empty keys are skipped and each key is added only once, so an event template
					// targeted by two available availabilities is registered only with the first
					// one met.
					if (!m_IdsActiveFromAvailability.Contains(toAdd) && !string.IsNullOrEmpty(toAdd))
					{
						m_IdsActiveFromAvailability.Add(toAdd);
						EventTemplate eventT = TemplateManager.Instance.GetTemplate(toAdd) as EventTemplate;
						if(eventT !=null)
						{
							MarketingEventManager.Instance.AddEvent(eventT, avail);
						}
					}
				}
				);
			}
		}
		// Sorting puts the state with the nearest change first, which is what Update relies on.
		m_AvailabilityStates.Sort(AvailabilityController<Template>.CompareDateChange);
		SetAllTemplatesAvailability();
	}
	
	/// <summary>
	/// Re-evaluates every state with FindState, then rebuilds the active sets and event
	/// registrations from scratch; MarketingEventManager is cleared first so that events of ended
	/// availabilities do not stay registered.
	/// </summary>
	public void RecomputeAvailabilities()
	{
		m_ActiveAvailability.Clear();
		m_IdsActiveFromAvailability.Clear();
		
		MarketingEventManager.Instance.Clear();
		foreach(AvailabilityState<Template> availS in m_AvailabilityStates)
		{
			availS.FindState();
			if (availS.mAvailable)
			{
				m_ActiveAvailability.Add(availS.mTemplate);
				availS.mTemplate.targetKeys.ForEach(toAdd =>
				{
					if (!m_IdsActiveFromAvailability.Contains(toAdd) && !string.IsNullOrEmpty(toAdd))
					{
						m_IdsActiveFromAvailability.Add(toAdd);
						EventTemplate eventT = TemplateManager.Instance.GetTemplate(toAdd) as EventTemplate;
						if(eventT!=null)
						{
							MarketingEventManager.Instance.AddEvent(eventT, availS.mTemplate);
						}
					}
				}
				);
			}
		}
		m_AvailabilityStates.Sort(AvailabilityController<Template>.CompareDateChange);
		SetAllTemplatesAvailability();
		// Listeners are invoked only after infos and lists are rebuilt, so handlers see the new
		// state.
		m_OnAvailabilitiesChanged.Invoke();
	}
	
	private void CreateObjectsFromTempaltes()
	{
		// Each dictionary is built only when null or empty, so a later call keeps the existing
		// Quest, News and Promo objects; the first template with a given Id wins.
		if (m_AllQuests == null || m_AllQuests.Count <= 0) 
		{
			List<QuestTemplate> allQuestT = TemplateManager.Instance.TemplateCache.GetByType<QuestTemplate>();
			
			m_AllQuests = new Dictionary<string, Quest>();
			foreach(QuestTemplate t in allQuestT) 
			{
				if (!m_AllQuests.ContainsKey(t.Id)) 
				{
					m_AllQuests.Add(t.Id, new Quest(t));
				}
			}
		}
		
		if (m_AllNews == null || m_AllNews.Count <= 0) 
		{
			List<NewsTemplate> allNewsT = TemplateManager.Instance.TemplateCache.GetByType<NewsTemplate>();
			m_AllNews = new Dictionary<string, News>();
			foreach(NewsTemplate t in allNewsT) 
			{
				if (!m_AllNews.ContainsKey(t.Id)) 
				{
					m_AllNews.Add(t.Id, new News(t));
				}
			}
		}
		
		if (m_AllShopArticles == null || m_AllShopArticles.Count <= 0) 
		{
			List<ShopArticleTemplate> shopArticles = TemplateManager.Instance.TemplateCache.GetByType<ShopArticleTemplate>();
			m_AllShopArticles = new Dictionary<string, ShopArticleTemplate>();
			foreach(ShopArticleTemplate t in shopArticles)
			{
				if (!m_AllShopArticles.ContainsKey(t.Id))
				{
					// Shop articles are stored as the templates themselves rather than being
					// wrapped in an object.
					m_AllShopArticles.Add(t.Id, t);
				}
			}
		}
		
		if (m_AllPromo == null || m_AllPromo.Count <= 0) 
		{
			List<QuantityPromotionTemplate> promoQty = TemplateManager.Instance.TemplateCache.GetByType<QuantityPromotionTemplate>();
			List<PricePromotionTemplate> promoPrices = TemplateManager.Instance.TemplateCache.GetByType<PricePromotionTemplate>();
			
			// Quantity and price promotions share one dictionary; when both kinds use the same Id,
			// the quantity promotion is kept because it is added first.
			m_AllPromo = new Dictionary<string, Promo>();
			foreach(QuantityPromotionTemplate t in promoQty) 
			{
				if (!m_AllPromo.ContainsKey(t.Id)) 
				{
					m_AllPromo.Add(t.Id, new Promo(t));
				}
			}
			foreach(PricePromotionTemplate t in promoPrices) 
			{
				if (!m_AllPromo.ContainsKey(t.Id)) 
				{
					m_AllPromo.Add(t.Id, new Promo(t));
				}
			}
		}
	}
	
	private void SetAllTemplatesAvailability()
	{
		// Every template kind that an availability can target; NewsTemplate appears twice in the
		// chain, so each news id goes through AddInfos twice and is merged with its own earlier
		// entry.
		List<Template> allTemplate = new List<Template>().Concat(
		                                             TemplateManager.Instance.TemplateCache.GetByType<QuestTemplate>().ConvertAll<Template>(tempT => tempT))
		                                             .Concat(TemplateManager.Instance.TemplateCache.GetByType<NewsTemplate>().ConvertAll<Template>(tempT => tempT))
		                                             .Concat(TemplateManager.Instance.TemplateCache.GetByType<ShopArticleTemplate>().ConvertAll<Template>(tempT => tempT))
		                                             .Concat(TemplateManager.Instance.TemplateCache.GetByType<QuantityPromotionTemplate>().ConvertAll<Template>(tempT => tempT))
		                                             .Concat(TemplateManager.Instance.TemplateCache.GetByType<PricePromotionTemplate>().ConvertAll<Template>(tempT => tempT))
		                                             .Concat(TemplateManager.Instance.TemplateCache.GetByType<NewsTemplate>().ConvertAll<Template>(tempT => tempT))
		                                             .Concat(TemplateManager.Instance.TemplateCache.GetByType<PlanetTemplate>().ConvertAll<Template>(tempT => tempT))
		                                             .Concat(TemplateManager.Instance.TemplateCache.GetByType<ShopTemplate>().ConvertAll<Template>(tempT => tempT))
		                                             .ToList();
		List<AvailabilityState<Template>> lstAvailStateActive = m_AvailabilityStates.Where(availS => availS.mAvailable).ToList();
		// States whose window overlaps any availability in
		// MarketingEventManager.ActiveAvailabilities; the list is empty whenever no event is
		// active.
		List<AvailabilityState<Template>> lstAvailsInEvent = m_AvailabilityStates.Where(availS => 
		                                                                                	MarketingEventManager.Instance.ActiveEvents.Count > 0
		                                                                                    && MarketingEventManager.Instance.ActiveAvailabilities.Any(parentAvail => 
		                                                                                                                                                AvailabilityInAvailability(availS.mTemplate, parentAvail)
		                                                                                                                                                )
		                                                                                ).ToList();
		// for each quest, the condition is that the availStat is not active 
		// AND there is no parent Availability that is not active yet 
		// AND the active parent availability overlaps these quests
		
		List<AvailabilityState<Template>> lstAvailStateInEventNotActive = lstAvailsInEvent.Where(availS => 
		                                                                                         !availS.mAvailable).ToList();
		// Event-overlapping states that are not available now and start strictly after now.
		List<AvailabilityState<Template>> lstAvailStateInEventWillActivate = lstAvailStateInEventNotActive.Where(
			availS => availS.mStartDate > DateTime.UtcNow
		).ToList();
		
		// Any state starting in the future, whether or not it overlaps an event.
		List<AvailabilityState<Template>> lstAvailStateToCome = m_AvailabilityStates.Where(
			availS => availS.mStartDate > DateTime.UtcNow
		).ToList();
		
		m_ActivationInfosPerId.Clear();
		bool inEvent = false;
		bool isActive = false;
		List<AvailabilityState<Template>> lstContainingId;
		
		allTemplate.ForEach(
			 aTemplate =>
			 {
				// isActive takes priority over inEvent; each template falls into exactly one of
				// three branches, which differ in the state list and the date functions used.
				inEvent = MarketingEventManager.Instance.InEvent(aTemplate.Id);
				isActive = m_IdsActiveFromAvailability.Contains(aTemplate.Id);
				
				if (isActive)
				{
					// All the activation times of templates which are associated with an availability that is currently active
					lstContainingId = ContainingId(lstAvailStateActive, aTemplate.Id);
					// Example with now at day 30: active availabilities starting on days 10 and 20
					// and stopping on days 50 and 40 give start day 20 and end day 40.
					AddInfos(aTemplate.Id, 
						new ActivationInformation(isActive, false, inEvent, 
						                          LastStartTimeBeforeNow(lstContainingId),
						                          FirstEndTimeAfterNow(lstContainingId)));
				}
				else if(inEvent)
				{
					// All the activation times which are associated with an availability of the event that will activate
					lstContainingId = ContainingId(lstAvailStateInEventWillActivate, aTemplate.Id);
					// This is the only branch that sets the will-activate flag to true.
					if (lstContainingId.Count > 0)
					{
						AddInfos(aTemplate.Id, 
							new ActivationInformation(isActive, true, inEvent, 
							                          FirstStartTimeAfterNow(lstContainingId),
							                          FirstEndTimeAfterNow(lstContainingId)));
					}
					else
					{
						// In an event but not upcoming: the start is the latest start before now,
						// and the end is the latest stop among states that already started.
						lstContainingId = ContainingId(lstAvailStateInEventNotActive, aTemplate.Id);
						if (lstContainingId.Count > 0)
						{
							AddInfos(aTemplate.Id,
							         new ActivationInformation(isActive, false, inEvent,
							                                   LastStartTimeBeforeNow(lstContainingId),
							                                   LastEndTimeBeforeNow(lstContainingId)));
						}
						else
						{
							// A default-constructed info is still stored, so GetInfos finds an
							// entry for this id.
							AddInfos(aTemplate.Id, new ActivationInformation());
						}
					}
				}
				else
				{
					// All the remaining templates which are currently not active but will comes in the future
					lstContainingId = ContainingId(lstAvailStateToCome, aTemplate.Id);
					// Neither active nor in an event: uses the nearest future start and the
					// earliest stop not yet passed among upcoming states.
					if (lstContainingId.Count > 0)
					{
						AddInfos(aTemplate.Id, 
							new ActivationInformation(isActive, false, inEvent, 
							                          FirstStartTimeAfterNow(lstContainingId),
							                          FirstEndTimeAfterNow(lstContainingId)));
					}
					else
					{
						AddInfos(aTemplate.Id, new ActivationInformation());
					}
				}
			}
			);
		
		if (m_CurrentQuests == null) 
		{
			m_CurrentQuests = new List<Quest>();
		}
		else
		{
			m_CurrentQuests.Clear();
		}
		
		if (m_QuestToCome == null)
		{
			m_QuestToCome = new List<Quest>();
		}
		else
		{
			m_QuestToCome.Clear();
		}
		
		if (m_CurrentNews == null) 
		{
			m_CurrentNews = new List<News>();
		}
		else
		{
			m_CurrentNews.Clear();
		}
		
		if (m_CurrentPromo == null)
		{
			m_CurrentPromo = new List<Promo>();
		}
		else
		{
			m_CurrentPromo.Clear();
		}
		
		if (m_CurrentShopArticle == null) 
		{
			m_CurrentShopArticle = new List<ShopArticleTemplate>();
		}
		else
		{
			m_CurrentShopArticle.Clear();
		}
		
		// An id reaches the action only when its template is a NewsTemplate, so it is looked up in
		// m_AllNews, which was built from the same cache; Contains removes repeats from several
		// availabilities.
		DoActionOnType<NewsTemplate>(lstAvailStateActive, 
		                             aId => { 
												if (!m_CurrentNews.Contains(m_AllNews[aId]))
												{
													m_CurrentNews.Add(m_AllNews[aId]);
												}
											}
										);
		DoActionOnType<ShopArticleTemplate>(lstAvailStateActive, 
		                                    aId => {
												if(!m_CurrentShopArticle.Contains(m_AllShopArticles[aId]))
												{
													m_CurrentShopArticle.Add(m_AllShopArticles[aId]);
												}
											}
											);
		
		DoActionOnType<QuestTemplate>(lstAvailStateActive, 
		                              aId => {
												if (!m_CurrentQuests.Contains(m_AllQuests[aId])) 
												{
													// Each newly listed active quest also appends a News
													// wrapping its template to m_CurrentNews.
													m_CurrentNews.Add(new News(m_AllQuests[aId].m_Template));
													m_CurrentQuests.Add(m_AllQuests[aId]);
												}
											}
											);
		// The sort reads merged m_Start values from m_ActivationInfosPerId, which is why infos are
		// built before these lists.
		m_CurrentQuests.Sort(CompareByStartDate);
		
		DoActionOnType<QuestTemplate>(lstAvailStateInEventWillActivate,
		                              aId => {
												if (!m_QuestToCome.Contains(m_AllQuests[aId])) 
												{
													m_QuestToCome.Add(m_AllQuests[aId]);
												}
											}
											);
		// Drops upcoming quests that some other availability already makes active.
		m_QuestToCome.RemoveAll(qst => m_IdsActiveFromAvailability.Contains(qst.m_Template.Id));
		m_QuestToCome.Sort(CompareByStartDate);
		
		// Both promotion kinds land in m_CurrentPromo; Contains keeps a promo targeted by several
		// active availabilities listed once.
		DoActionOnType<QuantityPromotionTemplate>(lstAvailStateActive, 
		                                          aId => {
															if(!m_CurrentPromo.Contains(m_AllPromo[aId]))
															{
																m_CurrentPromo.Add(m_AllPromo[aId]);
															}
														}
														);
		DoActionOnType<PricePromotionTemplate>(lstAvailStateActive, 
		                                       aId => { 
															if(!m_CurrentPromo.Contains(m_AllPromo[aId]))
															{
																m_CurrentPromo.Add(m_AllPromo[aId]);
															}
														}
														);
	}
	
	// Add an information, if it exists, process mixing
	private void AddInfos(string aId, ActivationInformation aInfos)
	{
		// The first info for an id is stored as given. Later ones either replace a dead entry or
		// merge with it: flags are OR-ed, and dates follow the priority active, then
		// will-activate, then neither.
		if (!m_ActivationInfosPerId.ContainsKey(aId))
		{
			m_ActivationInfosPerId.Add(aId, aInfos);
		}
		else
		{
			ActivationInformation old = m_ActivationInfosPerId[aId];
			ActivationInformation thisTemplateInfo = new ActivationInformation();
			
			// When the stored info reports IsDead, the new info replaces it outright and no
			// merging happens.
			if (!old.IsDead)
			{
				// active=NO/WILL/NO inevent=YES/YES/NO : @MainMenu news would be President Speech during Promo
				// active=YES/NO/NO inevent=YES/YES/NO : @ShopMenu PricePromo would be normal time during PricePromo
				// active = YES/YES/NO inevent=YES/NO/NO : @MainMenu quest would be one is normal time one is PriceEvent
				thisTemplateInfo.m_Active = old.m_Active || aInfos.m_Active;
				thisTemplateInfo.m_InEvent = old.m_InEvent || aInfos.m_InEvent;
				thisTemplateInfo.m_WillActivate = old.m_WillActivate || aInfos.m_WillActivate;
				
				// active=YES/YES/NO/NO @ShopMenu PricePromo are normal time both side by side
				if (old.m_Active)
				{
					if (aInfos.m_Active)
					{
						// Both active: the later start and the later end. Example: starts on days
						// 10 and 20 with ends on days 40 and 50 give start day 20, end day 50.
						thisTemplateInfo.m_Start = MaxDate(old.m_Start, aInfos.m_Start);
						thisTemplateInfo.m_End = MaxDate(old.m_End, aInfos.m_End);
					}
					else
					{
						thisTemplateInfo.m_Start = old.m_Start;
						thisTemplateInfo.m_End = old.m_End;
					}
				}
				else
				{
					if (aInfos.m_Active)
					{
						thisTemplateInfo.m_Start = aInfos.m_Start;
						thisTemplateInfo.m_End = aInfos.m_End;
					}
					else
					{
						// active=NO/NO/WILL inevent=YES/YES/YES : @MainMenu news would be Promo during Promo
						// active=NO/NO/NO inevent=YES/YES/NO : does not exist
						if (old.m_WillActivate)
						{
							if (aInfos.m_WillActivate)
							{
								// Both about to activate: the earliest start and the latest end.
								// Example: starts on days 60 and 70 with ends on days 80 and 90
								// give day 60 to day 90.
								thisTemplateInfo.m_Start = MinDate(old.m_Start, aInfos.m_Start);
								thisTemplateInfo.m_End = MaxDate(old.m_End, aInfos.m_End);
							}
							else
							{
								// active=NO/NO/WILL inevent=YES/YES/NO : @MainMenu quest would be en route during PriceEvent
								thisTemplateInfo.m_Start = old.m_Start;
								thisTemplateInfo.m_End = old.m_End;
							}
						}
						else
						{
							if (aInfos.m_WillActivate)
							{
								// active=NO/NO/NO inevent=YES/YES/WILL : @MainMenu quest PriceEvent yet to come
								thisTemplateInfo.m_Start = aInfos.m_Start;
								thisTemplateInfo.m_End = aInfos.m_End;
							}
							else
							{
								// ShopArticle no first ever year activated @ ShopMenu
								thisTemplateInfo.m_Start = DateTime.MaxValue;
								// Neither side active nor about to activate: both dates are set to
								// MaxValue, discarding whatever either side carried.
								thisTemplateInfo.m_End = DateTime.MaxValue;
							}
						}
					}
				}
				m_ActivationInfosPerId[aId] = thisTemplateInfo;
			}
			else
			{
				m_ActivationInfosPerId[aId] = aInfos;
			}
		}
	}
	
	private DateTime MaxDate(DateTime a, DateTime b)
	{
		// On equal dates the second argument is returned, which holds the same value.
		if (a > b)
		{
			return a;
		}
		return b;
	}
	
	private DateTime MinDate(DateTime a, DateTime b)
	{
		if (a < b)
		{
			return a;
		}
		return b;
	}
	
	private void DoActionOnType<T>(List<AvailabilityState<Template>> aActives, Action<string> aId)
	{
		// A key appearing in several states runs the action once per state, so callers guard with
		// Contains.
		foreach(AvailabilityState<Template> availS in aActives) 
		{
			DoActionOnType<T>(availS.mTemplate.targetKeys, aId);
		}
	}
	
	private void DoActionOnType<T>(List<string> aIds, Action<string> aAction) 
	{
		foreach(string id in aIds) 
		{
			Template template = TemplateManager.Instance.GetTemplate(id);
			// The is-check is false for a null template, so keys without a template never reach
			// the action.
			if (template is T && aAction!=null) 
			{
				aAction(id);
			}
		}	
	}
	
	public ActivationInformation GetInfos(string aId)
	{
		// Inserting a default means repeated calls for an unknown id return the same stored entry
		// until the next rebuild clears the dictionary.
		if (!m_ActivationInfosPerId.ContainsKey(aId))
		{
			m_ActivationInfosPerId.Add(aId, new ActivationInformation());
		}
		
		return m_ActivationInfosPerId[aId];
	}
	
	public ActivationInformation GetInfos(Template aId)
	{
		if (aId == null)
		{
			// A null template maps to the empty-string key, since a null dictionary key would
			// throw ArgumentNullException.
			return GetInfos(string.Empty);
		}
		
		return GetInfos(aId.Id);
	}
	
	public List<AvailabilityState<Template>> ContainingId(List<AvailabilityState<Template>> aLstAvail, string aId)
	{
		// Matches target keys by exact string equality.
		return aLstAvail.Where(avail => avail.mTemplate.targetKeys.Contains(aId)).ToList();
	}
	
	// Avant aujourdhui, trop large
	public DateTime LastStartTimeBeforeNow(List<AvailabilityState<Template>> aLstAvail)
	{
		// Only starts strictly before now count; with none, MaxValue stands for no date.
		List<AvailabilityState<Template>> filteredAvailStates = aLstAvail.Where(availS => availS.mStartDate < DateTime.UtcNow).ToList();
		if (filteredAvailStates.Count <= 0)
		{
			return DateTime.MaxValue;
		}
		return filteredAvailStates.Max(availS => availS.mStartDate);
	}
	
	
	public DateTime LastEndTimeBeforeNow(List<AvailabilityState<Template>> aLstAvail)
	{
		// Filters on start before now, then returns the latest stop among those states, which can
		// lie in the future.
		List<AvailabilityState<Template>> filteredAvailStates = aLstAvail.Where(availS => availS.mStartDate < DateTime.UtcNow).ToList();
		if (filteredAvailStates.Count <= 0)
		{
			return DateTime.MaxValue;
		}
		return filteredAvailStates.Max(availS => availS.mStopDate);
	}
	
	
	public DateTime FirstStartTimeAfterNow(List<AvailabilityState<Template>> aLstAvail)
	{
		// Starts at or after now; returns the earliest, or MaxValue when there are none.
		List<AvailabilityState<Template>> filteredAvailStates = aLstAvail.Where(availS => availS.mStartDate >= DateTime.UtcNow).ToList();
		if (filteredAvailStates.Count <= 0)
		{
			return DateTime.MaxValue;
		}		
		return filteredAvailStates.Min(availS => availS.mStartDate);
	}
	
	
	public DateTime FirstEndTimeAfterNow(List<AvailabilityState<Template>> aLstAvail)
	{
		// Stops at or after now; returns the earliest, or MaxValue when there are none.
		List<AvailabilityState<Template>> filteredAvailStates = aLstAvail.Where(availS => availS.mStopDate >= DateTime.UtcNow).ToList();
		if (filteredAvailStates.Count <= 0)
		{
			return DateTime.MaxValue;
		}
		return filteredAvailStates.Min(availS => availS.mStopDate);
	}
	
	
	public bool AvailabilityInAvailability(AvailabilityTemplate aChildAvail, AvailabilityTemplate aParentAvail)
	{
		// True when the child start lies in [parent.start, parent.end) or the child end lies in
		// (parent.start, parent.end]. For a parent 100–200: child 150–300 is true, child 50–150 is
		// true, and child 50–250 is false.
		return aChildAvail != null && aParentAvail != null 
			&& (aChildAvail.start >= aParentAvail.start && aChildAvail.start < aParentAvail.end
			  || aChildAvail.end > aParentAvail.start && !(aChildAvail.end > aParentAvail.end)
                );
	}
	
	public void Update() 
	{
		// Only the first state is checked because the list is sorted by change date; the recompute
		// re-sorts it, so the next change comes first.
		if (m_AvailabilityStates!=null && m_AvailabilityStates.Count > 0) 
		{
			AvailabilityState<Template> first = m_AvailabilityStates.First();
			if (first!=null && first.mStateChange < DateTime.UtcNow) 
			{
				// If we need to recheck, process it
				RecomputeAvailabilities();
			}
		}
	}
	
	public bool IsActive(string aId)
	{
		return m_IdsActiveFromAvailability.Contains(aId);
	}
	
	private DateTime CurrentStart(AvailabilityTemplate aAvail) 
	{
		return m_StateByAvailability[aAvail].mStartDate;
	}
	
	private DateTime NextStop(AvailabilityTemplate aAvail) 
	{
		return m_StateByAvailability[aAvail].mStopDate;
	}
	
	private DateTime NextChange(AvailabilityTemplate aAvail) 
	{
		return m_StateByAvailability[aAvail].mStateChange;
	}
	
	public DateTime EndDate(Template aTemplateToCheck)
	{
		// The default is one second in the past, so a template that is not active reports an end
		// that has already passed.
		DateTime toReturn = DateTime.UtcNow.AddSeconds(-1);
		if (aTemplateToCheck!=null && m_IdsActiveFromAvailability.Contains(aTemplateToCheck.Id)) 
		{
			foreach(AvailabilityState<Template> availS in m_AvailabilityStates) 
			{
				if (availS.mAvailable && availS.mTemplate.targetKeys.Contains(aTemplateToCheck.Id)) 
				{
					// Each matching available state overwrites the result, so the end of the last
					// match in sorted order wins.
					toReturn = DateTimeUtil.MillisecToDate(availS.mTemplate.end, false);
				}
			}
		}
		return toReturn;
	}

	/// <summary>
	/// Rebuilds the active sets and event registrations from the current states without calling
	/// FindState, rebuilding infos or lists, or invoking m_OnAvailabilitiesChanged; it uses Reset
	/// rather than Clear on MarketingEventManager.
	/// </summary>
	public void AvailabilityChanged()
	{
		MarketingEventManager.Instance.Reset();
		
		m_ActiveAvailability.Clear();
		m_IdsActiveFromAvailability.Clear();
		
		foreach(AvailabilityTemplate avail in m_StateByAvailability.Keys)
		{
			if (m_StateByAvailability[avail].mAvailable)
			{
				m_ActiveAvailability.Add(avail);		
				// On regarde à quoi l'availaibility donne accès
				avail.targetKeys.ForEach(toAdd =>
				{
					if (!m_IdsActiveFromAvailability.Contains(toAdd) && !string.IsNullOrEmpty(toAdd))
					{
						m_IdsActiveFromAvailability.Add(toAdd);
						EventTemplate eventT = TemplateManager.Instance.GetTemplate(toAdd) as EventTemplate;
						if(eventT!=null)
						{
							MarketingEventManager.Instance.AddEvent(eventT, avail);
						}
					}
				}
				);
			}
		}
		m_AvailabilityStates.Sort(AvailabilityController<Template>.CompareDateChange);
	}
	
	public static int CompareByStopDate(string aId, string bId)
	{
		// Returns the end difference in seconds; Convert.ToInt32 rounds to the nearest integer, so
		// ends less than half a second apart compare as equal.
		return Convert.ToInt32((AvailabilityManager.Instance.GetInfos(aId).m_End - AvailabilityManager.Instance.GetInfos(bId).m_End).TotalSeconds);
	}
	
	public static int CompareByStopDate(Quest aId, Quest bId)
	{
		return Convert.ToInt32((AvailabilityManager.Instance.GetInfos(aId.m_Template.Id).m_End - AvailabilityManager.Instance.GetInfos(bId.m_Template.Id).m_End).TotalSeconds);
	}
	
	public static int CompareByStartDate(string aId, string bId)
	{
		// Same rounding as the stop comparers, applied to the merged start times.
		return Convert.ToInt32((AvailabilityManager.Instance.GetInfos(aId).m_Start - AvailabilityManager.Instance.GetInfos(bId).m_Start).TotalSeconds);
	}
	
	public static int CompareByStartDate(Quest aId, Quest bId)
	{
		return Convert.ToInt32((AvailabilityManager.Instance.GetInfos(aId.m_Template.Id).m_Start - AvailabilityManager.Instance.GetInfos(bId.m_Template.Id).m_Start).TotalSeconds);
	}
	
	public Promo GetActivePromoByTargetTemplateId(string a_Id) 
	{
		Promo promo =null;
		// Linear scan of the current promotions; the first whose mTarget compares equal to the id
		// is returned, or null when none does.
		for(int i=0,count=m_CurrentPromo.Count; i<count; ++i)
		{
			promo = m_CurrentPromo[i];
			if(string.Compare(promo.mTarget,a_Id)==0)
			{
				return promo;
			}
		}
		return null;
	}
	
	public List<AvailabilityTemplate> GetActiveParentAvailability(string aChildId)
	{
		// Reads m_ActiveAvailability, which is rebuilt only by PrepareTemplates,
		// RecomputeAvailabilities and AvailabilityChanged.
		return m_ActiveAvailability.Where(avail => avail.targetKeys.Contains(aChildId)).ToList();
	}
}
