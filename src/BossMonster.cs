/*
 * Runs a timed boss fight on top of the base interactive object. When the base object initializes,
 * it builds an inner state machine and reads HP and fight length from the formula curves for the
 * spawn manager's boss level. The boss then goes from SPAWN to IDLE. Touches, armageddon and
 * battle fairy damage lower HP, grow the boss and switch it to HIT, which returns to IDLE when its
 * animation ends. While IDLE or HIT, the timer counts down; at zero time the boss plays OUT, and
 * at zero HP it plays DEATH, and both endings later set the removal flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FrimaEngine;

using DG.Tweening;

/// <summary>
/// Two state machines work together: m_BaseSM from the base class allows damage only in
/// ObjectState.ACTIVE, and m_SM holds the fight phases and is ticked only from OnUpdateActive.
/// </summary>
public class BossMonster : InterractiveObject {

	//=============================================================================================

	private enum State
	{
		IDLE,
		SPAWN,
		HIT,
		OUT,
		DEATH
	}

	//---------------------------------------------------------------------------------------------

	private enum Emotion
	{
		UNUSED_0 = 0,
		UNUSED_1 = 1,
		UNUSED_2 = 2,
		/// <summary>
		/// These values are cast to int and passed to m_EmotionChanger, so the numbers count, not
		/// the declaration order; NORMAL is 9 even though it is listed before EYE_CLOSED at 7.
		/// </summary>
		HIT_1 = 4,
		HIT_2 = 5,
		HIT_3 = 6,
		NORMAL = 9,
		EYE_CLOSED = 7,
		HIT_4 = 8
	}

	//=============================================================================================

	public Transform 	m_RootBone;
	public ParticleSystem m_PS;

	//=============================================================================================

	protected MobUnit	m_TotalHP 		= (MobUnit)30;
	protected MobUnit	m_HP 			= (MobUnit)30;
	/// <summary>
	/// Public default, replaced by the DURATION curve value in SetBossLevel.
	/// </summary>
	public float		m_FightDuration = 8;
	/// <summary>
	/// Zero as a MobUnit, compared against in IsDead.
	/// </summary>
	private MobUnit 	m_ZeroHP 		= (MobUnit)0;

	//---------------------------------------------------------------------------------------------

	private StateMachine m_SM;
	private LegacyAnimation 	m_AllalorAnim;
	private List<Emotion> m_HitEmotion;
	private List<string> m_HitAnim;

	//---------------------------------------------------------------------------------------------

	private float m_Time;
	/// <summary>
	/// Set only when the OUT animation ends, or one second after the DEATH animation; read through
	/// CanBeRemoved.
	/// </summary>
	private bool m_CanBeRemove;

	/// <summary>
	/// Battle fairy damage actually absorbed, capped per hit at the HP remaining, so it never
	/// exceeds the HP lost.
	/// </summary>
	private MobUnit m_CumulDamageFugly = (MobUnit)0;

	/// <summary>
	/// Fraction of the gap to m_TargetScale closed per second in UpdateScale.
	/// </summary>
	public float m_ScaleTweenSpeed = 0.8f;
	private float m_CurrentScale;
	public float m_MinScale = 3;
	public float m_MaxScale = 5;
	/// <summary>
	/// Derived from HP lost, so during a fight it only grows.
	/// </summary>
	private float m_TargetScale;

	//---------------------------------------------------------------------------------------------

	public string ANIM_IDLE 	= "Boss1_Idle";
	public string ANIM_SPAWN 	= "Boss1_Spawn";
	public string ANIM_HIT1 	= "Boss1_Hit1";
	public string ANIM_HIT2 	= "Boss1_Hit2";
	public string ANIM_HIT3 	= "Boss1_Hit3";
	public string ANIM_HIT4 	= "Boss1_Hit4";
	public string ANIM_OUT 		= "Boss1_Out";
	public string ANIM_DEATH 	= "Boss1_Death";

	/// <summary>
	/// Limits ReportBossFight to one event per fight; cleared by SetBossLevel and ResetHP.
	/// </summary>
	private bool eventSent = false;

	//---------------------------------------------------------------------------------------------

	public RData m_CrackRData;
	/// <summary>
	/// Quad taken from the crack prefab spawned on OUT; faded by FadeOutCrack and destroyed in
	/// Clean.
	/// </summary>
	private MeshRenderer m_CrackRenderer;

	public GameObject	m_Shadow;

	/// <summary>
	/// Share of lost HP that came from battle fairy damage, as a rounded percentage, or 0 when
	/// nothing was lost. Example: total 30, HP 10 and fairy damage 5 give 5 / 20 * 100 = 25.
	/// </summary>
	public int PercentDamageFugly {
		get {
			if(m_CumulDamageFugly <= 0 || m_TotalHP <= 0 || (m_TotalHP - m_HP) <= 0) {
				return 0;
			}
			else {
				return (int)System.Math.Round(((m_CumulDamageFugly / (m_TotalHP - m_HP)) * 100d));
			}
		}
	}

	/// <summary>
	/// HP lost minus fairy damage; armageddon damage is not tallied separately, so it is counted
	/// here too.
	/// </summary>
	private MobUnit LifeLostFromFinger {
		get {
			return (m_TotalHP - m_HP) - m_CumulDamageFugly;
		}
	}

	/// <summary>
	/// Estimates touches by dividing that loss by the current touch damage; returns 0 when touch
	/// damage is not positive instead of dividing by it.
	/// </summary>
	private float ClicksDoneToBoss {
		get {
			if(MonoSingleton<MobManager>.Instance.m_TouchDamage > 0) {
				return (float)(LifeLostFromFinger / MonoSingleton<MobManager>.Instance.m_TouchDamage);
			}
			else {
				return 0;
			}
		}
	}

	/// <summary>
	/// Divides the click estimate by elapsed time, which is duration minus time left. Example:
	/// duration 8, 3 s left and 20 clicks give 20 / 5 = 4; returns 0 before any time has elapsed.
	/// </summary>
	public float ClicksPerSecondDoneOnBoss {
		get {
			if((m_FightDuration - m_Time) > 0) {
				return ClicksDoneToBoss / (m_FightDuration - m_Time);
			}
			else {
				return 0;
			}
		}
	}

	//=============================================================================================

	public override void OnExitPool ()
	{
		LevelDefinition tDefinition = MonoSingleton<LevelManager>.Instance.GetCurrentLevelDefinition;
		// The boss texture is swapped only when the level sets one and it resolves to a Texture;
		// otherwise the material keeps the texture from the previous use.
		if(tDefinition.m_BossTexture != null)
		{
			Texture tTexture = tDefinition.m_BossTexture.target as Texture;
			if(tTexture != null)
			{
				m_EmotionChangerTarget.material.mainTexture = tTexture;
			}
		}
		base.OnExitPool ();
	}

	protected override void Clean ()
	{
		// With m_SM null, OnUpdateActive and OnExitActive skip the fight logic until
		// OnEnterInitializing builds a new machine.
		m_SM = null;	
		m_CumulDamageFugly = (MobUnit)0;
		if(m_CrackRenderer != null)
		{
			// Removes the crack quad from OnEnterOut; in Unity, a destroyed renderer compares
			// equal to null, so later calls skip this.
			Destroy(m_CrackRenderer.gameObject);
		}
		base.Clean ();
	}

	/// <summary>
	/// Reads HP and duration from the curves at the spawn manager's boss level, then resets HP, the
	/// timer and the fairy tally to match.
	/// </summary>
	private void SetBossLevel() {
		eventSent = false;
		m_TotalHP = MonoSingleton<FormulaManager>.Instance.GetMobUnitValue(ECurveId.BOSS_MONSTER, ECurveProperty.HP, MonoSingleton<SpawnManager>.Instance.BossLevel);
		m_FightDuration = MonoSingleton<FormulaManager>.Instance.GetFloatValue(ECurveId.BOSS_MONSTER, ECurveProperty.DURATION, MonoSingleton<SpawnManager>.Instance.BossLevel);
		m_HP = m_TotalHP;
		m_Time = m_FightDuration;
		m_CumulDamageFugly = (MobUnit)0;
	}

	protected override void OnButtonDown (TouchInfo aInfo)
	{
		base.OnButtonDown (aInfo);
		
		// ProcessClick does its own state and timer checks, so the base handler always runs first.
		ProcessClick(aInfo);
	}

	private void ProcessClick(TouchInfo aInfo) {
		// Damage counts only while the base object is ACTIVE.
		if(m_BaseSM.CurrentState != (int)ObjectState.ACTIVE) 
		{
			return;
		}
		
		// m_Time stays equal to m_FightDuration until the first countdown tick, which happens only
		// in IDLE or HIT, so touches during SPAWN do no damage.
		if(m_Time >= m_FightDuration) {
			return;
		}
		
		// Touch damage is not added to m_CumulDamageFugly, so it counts toward LifeLostFromFinger.
		m_HP -= MonoSingleton<MobManager>.Instance.m_TouchDamage;
		
		// The finger power-up adds only an effect and a sound at the touch point snapped by the
		// grid manager; the damage stays the same.
		bool powerFinger = MonoSingleton<PowerUpsManager>.Instance.IsPowerUpActive(EPowerUp.FINGER);
		if(powerFinger) {
			Vector3 fingerPos = MonoSingleton<GridManager>.Instance.GetValidTouchPosition(aInfo.m_GroundHit.point);
			
			MonoSingleton<FXManager>.Instance.SpawnFX(EFX.FINGER_POWERUP_ATTACK, fingerPos);
			MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound(ESFXs.SFX_Map_MobsHole_Appear.ToString(), 1.0f, 0.0f, 0.0f);	
		}
		
		// Clamped so HP never goes negative.
		if(m_HP <= 0) {
			m_HP = (MobUnit)0;
			m_SM.SetState((int)State.DEATH);
		}
		else {
			// scaleRatio is the fraction of HP lost. Example: with min 3 and max 5, half HP gives
			// a target scale of 4, and the camera shake uses the same 0.5.
			float scaleRatio = 1 - GetNormalizedHP();
			MonoSingleton<FXManager>.Instance.SpawnFX(EFX.BOSS_HURT, this.transform.position);
			m_TargetScale = Mathf.Lerp(m_MinScale, m_MaxScale, scaleRatio);
			MonoSingleton<ShakeManager>.Instance.Shake(this.gameObject, new Vector3(1,1,1), 0.3f, 0, -1);
			MonoSingleton<ShakeManager>.Instance.Shake(MonoSingleton<CameraManager>.Instance.ActiveCamera, new Vector3(scaleRatio, scaleRatio, scaleRatio), 0.25f, 0, -1);
			AudioController.Play(ESFXs.SFX_PunchBoss_Hit.ToString());
		}
		
		// A killing blow has already set DEATH, so it skips both branches. A first hit enters HIT,
		// and further hits while in HIT play a new random reaction.
		if(m_SM.CurrentState == (int)State.IDLE) {
			m_SM.SetState(State.HIT);
		}
		else if(m_SM.CurrentState == (int)State.HIT) {
			RefreshHitVisual();
		}
	}
	
	/// <summary>
	/// Same path as a click, but the damage comes from the caller, there is no power-up effect, and
	/// the damage is not counted as fairy damage.
	/// </summary>
	public void ProcessArmageddon(MobUnit aDamage) {
		if(m_BaseSM.CurrentState != (int)ObjectState.ACTIVE) 
		{
			return;
		}
		
		
		if(m_Time >= m_FightDuration) {
			return;
		}
		
		m_HP -= aDamage;
		
		if(m_HP <= 0) {
			m_HP = (MobUnit)0;
			m_SM.SetState((int)State.DEATH);
		}
		else {
			float scaleRatio = 1 - GetNormalizedHP();
			MonoSingleton<FXManager>.Instance.SpawnFX(EFX.BOSS_HURT, this.transform.position);
			m_TargetScale = Mathf.Lerp(m_MinScale, m_MaxScale, scaleRatio);
			MonoSingleton<ShakeManager>.Instance.Shake(this.gameObject, new Vector3(1,1,1), 0.3f, 0, -1);
			MonoSingleton<ShakeManager>.Instance.Shake(MonoSingleton<CameraManager>.Instance.ActiveCamera, new Vector3(scaleRatio, scaleRatio, scaleRatio), 0.25f, 0, -1);
			AudioController.Play(ESFXs.SFX_PunchBoss_Hit.ToString());
		}
		
		if(m_SM.CurrentState == (int)State.IDLE) {
			m_SM.SetState(State.HIT);
		}
		else if(m_SM.CurrentState == (int)State.HIT) {
			RefreshHitVisual();
		}
	}

	/// <summary>
	/// Like ProcessArmageddon, but the damage is recorded for PercentDamageFugly and no hit sound
	/// plays.
	/// </summary>
	public void ProcessBattleFairyDamage(MobUnit aDamage) {
		if(m_BaseSM.CurrentState != (int)ObjectState.ACTIVE) 
		{
			return;
		}

		if(m_Time >= m_FightDuration) {
			return;
		}

		// Only the HP actually removed is tallied: with 3 HP left, 10 damage adds 3.
		m_CumulDamageFugly += MobUnit.Min(m_HP, aDamage);

		m_HP -= aDamage;

		if(m_HP <= 0) {
			m_HP = (MobUnit)0;
			m_SM.SetState((int)State.DEATH);
		}
		else {
			float scaleRatio = 1 - GetNormalizedHP();
			MonoSingleton<FXManager>.Instance.SpawnFX(EFX.BOSS_HURT, this.transform.position);
			m_TargetScale = Mathf.Lerp(m_MinScale, m_MaxScale, scaleRatio);
			MonoSingleton<ShakeManager>.Instance.Shake(this.gameObject, new Vector3(1,1,1), 0.3f, 0, -1);
			MonoSingleton<ShakeManager>.Instance.Shake(MonoSingleton<CameraManager>.Instance.ActiveCamera, new Vector3(scaleRatio, scaleRatio, scaleRatio), 0.25f, 0, -1);
		}

		if(m_SM.CurrentState == (int)State.IDLE) {
			m_SM.SetState(State.HIT);
		}
		else if(m_SM.CurrentState == (int)State.HIT) {
			RefreshHitVisual();
		}
	}

	protected override void OnEnterSpawning() {
		base.OnEnterSpawning ();

		MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound(ESFXs.Sfx_Map_BigMonster_Appear.ToString(), 1.0f, 0.0f, 0.0f);	
	}

	protected override void OnEnterInitializing()
	{
		base.OnEnterInitializing ();
		
		// Renderers are re-enabled on each initialization because OnOutAnimDone and
		// OnDeathAnimDone hide them.
		m_AllalorAnim = GetComponentInChildren<LegacyAnimation>();
		
		m_EmotionChangerTarget.GetComponent<Renderer>().enabled = true;
		m_Shadow.GetComponent<Renderer>().enabled = true;

		m_CanBeRemove = false;
		
		// RefreshHitVisual picks from each list independently, so the emotion and the animation do
		// not have to match.
		m_HitEmotion = new List<Emotion>{Emotion.HIT_1, Emotion.HIT_2, Emotion.HIT_3, Emotion.HIT_4};
		m_HitAnim = new List<string>{ANIM_HIT1, ANIM_HIT2, ANIM_HIT3, ANIM_HIT4};
		
		// A new machine is built on each initialization, and each state registers an enter
		// callback and an update callback.
		m_SM = new StateMachine();
		m_SM.AddState(State.SPAWN, StateMachine.TypeActionState.OnEnter, OnEnterSpawn);
		m_SM.AddState(State.SPAWN, StateMachine.TypeActionState.Update, OnUpdateSpawn);
		
		m_SM.AddState(State.IDLE, StateMachine.TypeActionState.OnEnter, OnEnterIdle);
		m_SM.AddState(State.IDLE, StateMachine.TypeActionState.Update, OnUpdateIdle);
		
		m_SM.AddState(State.HIT, StateMachine.TypeActionState.OnEnter, OnEnterHit);
		m_SM.AddState(State.HIT, StateMachine.TypeActionState.Update, OnUpdateHit);
		
		m_SM.AddState(State.OUT, StateMachine.TypeActionState.OnEnter, OnEnterOut);
		m_SM.AddState(State.OUT, StateMachine.TypeActionState.Update, OnUpdateOut);
		
		m_SM.AddState(State.DEATH, StateMachine.TypeActionState.OnEnter, OnEnterDeath);
		m_SM.AddState(State.DEATH, StateMachine.TypeActionState.Update, OnUpdateDeath);
		
		m_EmotionChanger.SetCustomEyeState((int)Emotion.NORMAL, (int)Emotion.EYE_CLOSED);
		
		// Runs before ReportBossEncountered, so the fight statistics in that event read as 0.
		SetBossLevel();
		
		m_CurrentScale = m_MinScale;
		m_TargetScale = m_MinScale;
		
		transform.localScale = new Vector3(m_MinScale, m_MinScale, m_MinScale);
		
		ReportBossEncountered();


		// SPAWN is set last so its enter callback finds the animation, lists and scale already
		// prepared.
		m_SM.SetState(State.SPAWN);
	}
	
	protected override void OnEnterActive()
	{
		base.OnEnterActive ();
	}
	
	protected override void OnUpdateActive()
	{
		base.OnUpdateActive ();
		
		if(m_SM != null)
			{
			m_SM.SMUpdate();
			
			// The timer runs only in IDLE or HIT, so SPAWN uses no fight time, and OUT or DEATH
			// stop the countdown.
			if(m_Time > 0) {
				if(m_SM.CurrentState == (int)State.IDLE || m_SM.CurrentState == (int)State.HIT) {
					m_Time -= Time.deltaTime;
					
					if(m_Time <= 0.0f) {
						// Clamped so IsTimeOver and GetNormalizedTimeLeft read exactly 0 before
						// the timeout exit plays.
						m_Time = 0;
						m_SM.SetState((int)State.OUT);
					}
				}
			}
		
		}

		// Runs every active frame, whatever the fight state.
		UpdateScale();
	}
	
	private void UpdateScale() {
		// Scale only grows: each frame it closes m_ScaleTweenSpeed * deltaTime of the gap, 0.8 *
		// 0.02 = 1.6% at 50 fps, and the clamp stops it from overshooting the target or dropping
		// below m_MinScale.
		if(m_CurrentScale < m_TargetScale) {
			m_CurrentScale += (m_TargetScale - m_CurrentScale) * (m_ScaleTweenSpeed * Time.deltaTime);
			m_CurrentScale = Mathf.Clamp(m_CurrentScale, m_MinScale, m_TargetScale);
			
			transform.localScale = new Vector3(m_CurrentScale, m_CurrentScale, m_CurrentScale);
		}
	}
	
	protected override void OnExitActive ()
	{
		base.OnExitActive ();
		
		// Leaving ACTIVE sends the inner machine to IDLE, which runs OnEnterIdle.
		if(m_SM != null)
			m_SM.SetState(State.IDLE);
		
	}

	//=============================================================================================
	// Spawn
	
	private void OnEnterSpawn()
	{
		m_EmotionChanger.SetIdle();

		// The spawn animation's callback moves the boss to IDLE.
		m_AllalorAnim.PlayAnim(ANIM_SPAWN, OnSpawnAnimDone);
		MonoSingleton<FXManager>.Instance.SpawnFX(EFX.BOSS_SPAWN, this.transform.position);
	}

	private void OnSpawnAnimDone() {
		m_SM.SetState(State.IDLE);
	}
	
	private void OnUpdateSpawn()
	{
		
	}
	
	//=============================================================================================
	// Idle
	
	private void OnEnterIdle()
	{
		m_EmotionChanger.SetIdle();
		m_AllalorAnim.PlayAnim(ANIM_IDLE);
	}
	
	private void OnUpdateIdle()
	{
		
	}
	
	//=============================================================================================
	// Hit
	private void OnEnterHit() {
		// HIT is left through OnHitAnimDone.
		RefreshHitVisual();
	}
	
	private void RefreshHitVisual() {
		// Random.Range with int arguments excludes the upper bound, so the indices stay within
		// each list.
		int index = Random.Range(0, m_HitEmotion.Count);
		m_EmotionChanger.ChangeEmotion((int)m_HitEmotion[index]);
		
		index = Random.Range(0, m_HitAnim.Count);
		m_AllalorAnim.PlayAnim(m_HitAnim[index], OnHitAnimDone);
	}
	
	private void OnHitAnimDone() {
		m_SM.SetState(State.IDLE);
	}
	
	private void OnUpdateHit()
	{
		
	}
	
	//=============================================================================================
	// Out
	
	private void OnEnterOut()
	{
		// Touch events are unregistered so a timed-out boss takes no more clicks.
		UnregisterTouchEvent();

		m_EmotionChanger.SetIdle();
		m_AllalorAnim.PlayAnim(ANIM_OUT, OnOutAnimDone);

		// The exit effect appears at 0.3 s, and the crack starts its 0.3 s DOTween fade at 1.0 s.
		Invoke("SpawnOutFX", 0.3f);

		GameObject sprite = (GameObject) Instantiate(m_CrackRData.target);
		m_CrackRenderer = sprite.transform.FindChild("SpawnPoint_Quad").GetComponent<MeshRenderer>();
		// The crack starts opaque black, one unit along the boss's up axis.
		m_CrackRenderer.material.color = new Color(0.0f, 0.0f, 0.0f, 1.0f);
		m_CrackRenderer.transform.position = this.transform.position + this.transform.up;

		Invoke("FadeOutCrack", 1.0f);
	}

	private void SpawnOutFX() {
		MonoSingleton<FXManager>.Instance.SpawnFX(EFX.BOSS_SPAWN_OUT, this.transform.position);
	}

	private void FadeOutCrack() {
		m_CrackRenderer.material.DOColor(new Color(0.0f, 0.0f, 0.0f, 0.0f), 0.3f);
	}
	
	private void OnOutAnimDone() {
		m_Shadow.GetComponent<Renderer>().enabled = false;
		
		// After OUT, removal is allowed immediately.
		m_CanBeRemove = true;
	}
	
	private void OnUpdateOut()
	{
		// Shrinks from m_MaxScale to m_MinScale as the OUT animation's normalized time goes from 0
		// to 1; with defaults 3 and 5, halfway gives 4.
		float ratio = m_AllalorAnim.GetNormalizedAnimTime( ANIM_OUT );
		float currentScale = Mathf.Lerp(m_MaxScale, m_MinScale, ratio);
		this.transform.localScale = new Vector3(currentScale, currentScale, currentScale);
	}
	
	//=============================================================================================
	// Death
	
	private void OnEnterDeath() {
		// Flags the UI, stops touches, plays the win sound and sends the planet-completed event.
		MonoSingleton<GameManager>.Instance.m_GameUI.m_BossDying = true; 
		
		UnregisterTouchEvent();
		
		m_EmotionChanger.ChangeEmotion((int)Emotion.HIT_1);
		m_AllalorAnim.PlayAnim(ANIM_DEATH, OnDeathAnimDone);

		AudioController.Play(ESFXs.SFX_GUI_Feedback_Bosswin.ToString());

		ReportPlanetCompleted();
	}
	
	private void OnDeathAnimDone()
	{
		m_Shadow.GetComponent<Renderer>().enabled = false;
		m_EmotionChangerTarget.GetComponent<Renderer>().enabled = false;
		
		MonoSingleton<FXManager>.Instance.SpawnFX(EFX.BOSS_DEATH, this.transform.position);

		// WaitBeforeRemove allows removal one second after the death effect.
		StartCoroutine("WaitBeforeRemove");
	}
	
	private System.Collections.IEnumerator WaitBeforeRemove() {
		yield return new WaitForSeconds(1.0f);
		m_CanBeRemove = true;
	}
	
	private void OnUpdateDeath()
	{

	}

	/// <summary>
	/// The funnel name's prefix depends on whether the player has any prestige.
	/// </summary>
	private void ReportBossEncountered() {
		
		Dictionary<string, object> eventParams = new Dictionary<string, object>();
		
		eventParams.Add(AnalyticsManager.Instance.PlayerPersonaID, 		AnalyticsManager.Instance.PlayerPersona);
		eventParams.Add(AnalyticsManager.Instance.SpenderPersonaID, 	AnalyticsManager.Instance.SpenderPersona);
		eventParams.Add(AnalyticsManager.Instance.GameAgeID, 			AnalyticsManager.Instance.GameAge);
		eventParams.Add(AnalyticsManager.Instance.SessionPlayedID,		AnalyticsManager.Instance.SessionPlayed);
		eventParams.Add(AnalyticsManager.Instance.GameTimeID,			AnalyticsManager.Instance.UnpreciseGameTimeStr);
		eventParams.Add(AnalyticsManager.Instance.AmountSpentID,		AnalyticsManager.Instance.AmountSpent);
		eventParams.Add(AnalyticsManager.Instance.SessionDurationID, 	AnalyticsManager.Instance.SessionDurationFormated);
		eventParams.Add(AnalyticsManager.Instance.DaysSinceLastSessionID,	AnalyticsManager.Instance.DaysSinceLastSession);
		eventParams.Add(AnalyticsManager.Instance.DailyPlaytimeID,			AnalyticsManager.Instance.DailyPlaytimeFormated);


		// Groups six levels per planet: level 7 gives (6 / 6) + 1 = 2.
		eventParams.Add("Planet", ((LevelManager.Instance.FaceLevel - 1) / 6) + 1);
		eventParams.Add("Percent_Damage_Fugly", PercentDamageFugly);
		eventParams.Add("Clicks_Per_Second", ClicksPerSecondDoneOnBoss);

		System.Text.StringBuilder tFunnelName = new System.Text.StringBuilder();
		tFunnelName.Append("Funnel_").Append(AnalyticsManager.Instance.NumberOfPrestige > 0 ? "Prestige_" : "No_Prestige_").Append("Boss_Encountered");

		ReportingUtil.SendEvent(tFunnelName.ToString(), eventParams, true); 
		
		
	}
	
	public void ReportBossFight() {

		// Sends at most one Boss_Fight event per fight, only when the player's planet is beyond
		// the last boss beaten and the boss has taken damage.
		if(LevelManager.Instance.PlayerProgression.m_PlanetNumber > StarManager.Instance.LastBossBeaten){
			if (!eventSent){
				if(m_HP < m_TotalHP) {
				
					Dictionary<string, object> eventParams = new Dictionary<string, object>();
					
					eventParams = new Dictionary<string, object>();

					eventParams.Add("Planet", LevelManager.Instance.PlanetNumber);
					eventParams.Add("Percent_Damage_Fugly", PercentDamageFugly);
					eventParams.Add("Clicks_Per_Second", ClicksPerSecondDoneOnBoss);
					// Remaining HP over total HP, where 1 means untouched.
					eventParams.Add("Life_Remaining", m_HP / m_TotalHP);
					eventParams.Add(AnalyticsManager.Instance.SessionDurationID, 	AnalyticsManager.Instance.SessionDurationFormated);
					ReportingUtil.SendEvent("Boss_Fight", eventParams, true); 
					
					eventSent = true;
				}
			}
			
		}
		
		
		
	}

	/// <summary>
	/// Sent on entering DEATH, with the same persona fields and planet formula as the encounter
	/// event.
	/// </summary>
	private void ReportPlanetCompleted() {
		
		Dictionary<string, object> eventParams = new Dictionary<string, object>();
		
		eventParams.Add(AnalyticsManager.Instance.PlayerPersonaID, 		AnalyticsManager.Instance.PlayerPersona);
		eventParams.Add(AnalyticsManager.Instance.SpenderPersonaID, 	AnalyticsManager.Instance.SpenderPersona);
		eventParams.Add(AnalyticsManager.Instance.GameAgeID, 			AnalyticsManager.Instance.GameAge);
		eventParams.Add(AnalyticsManager.Instance.SessionPlayedID,		AnalyticsManager.Instance.SessionPlayed);
		eventParams.Add(AnalyticsManager.Instance.GameTimeID,			AnalyticsManager.Instance.UnpreciseGameTimeStr);
		eventParams.Add(AnalyticsManager.Instance.AmountSpentID,		AnalyticsManager.Instance.AmountSpent);
		eventParams.Add(AnalyticsManager.Instance.SessionDurationID, 	AnalyticsManager.Instance.SessionDurationFormated);
		eventParams.Add(AnalyticsManager.Instance.DaysSinceLastSessionID,	AnalyticsManager.Instance.DaysSinceLastSession);
		eventParams.Add(AnalyticsManager.Instance.DailyPlaytimeID,			AnalyticsManager.Instance.DailyPlaytimeFormated);


		eventParams.Add("Planet", ((LevelManager.Instance.FaceLevel - 1) / 6) + 1);

		System.Text.StringBuilder tFunnelName = new System.Text.StringBuilder();
		tFunnelName.Append("Funnel_").Append(AnalyticsManager.Instance.NumberOfPrestige > 0 ? "Prestige_" : "No_Prestige_").Append("Planet_Completed");

		ReportingUtil.SendEvent(tFunnelName.ToString(), eventParams, true); 
		
		
	}



	//=============================================================================================

	public bool IsBossActive {
		get {
			// Return whether the boss is active in the scene.
			return !CanBeRemoved && !IsDead && !IsTimeOver;
		}
	}

	/// <summary>
	/// Same result as IsBossActive.
	/// </summary>
	public bool IsDoomable {
		get {
			return IsBossActive;
		}
	}

	public bool IsTimeOver {
		get {
			return m_Time <= 0;
		}
	}

	public bool IsDead {
		get {
			return m_HP <= m_ZeroHP;
		}
	}

	public bool CanBeRemoved {
		get {
			return m_CanBeRemove;
		}
	}

	//=============================================================================================

	public float GetNormalizedTimeLeft()
	{
		// 1 at the start of the fight, falling to 0 at timeout.
		return m_Time / m_FightDuration;
	}
	
	public float GetNormalizedHP()
	{
		// Returns 0 at or below zero HP; otherwise returns HP over total, clamped to 0..1.
		if(m_HP <= 0) {
			return 0;
		}

		double retVal = m_HP / m_TotalHP;
		return Mathf.Clamp01((float)retVal);
	}

	public float TimeLeft {
		get {
			return m_Time;
		}
	}

	public string BossName {
		get {
			LevelDefinition tDefinition = MonoSingleton<LevelManager>.Instance.GetCurrentLevelDefinition;
			return MonoSingleton<LocManager>.Instance.GetString(tDefinition.m_BossNameLocSection.ToString(), tDefinition.m_BossNameLocId);
		}
	}

	public MobUnit HP {
		get {
			return m_HP;
		}
	}
	
	public MobUnit MaxHP {
		get {
			return m_TotalHP;
		}
	}

	/// <summary>
	/// Restores full HP and allows another Boss_Fight event, but leaves the timer and the fairy
	/// tally unchanged.
	/// </summary>
	public void ResetHP() {
		eventSent = false;
		m_HP = m_TotalHP;
	}

	public void Kill() {
		// Skips the ACTIVE and timer checks and the hit effects.
		m_HP = 0;
		m_SM.SetState((int)State.DEATH);
	}
}
