// Upgrades, power-ups, the frenzy, artefacts, new buffs, perks and prestige, in the game run from its start: the player
// plays the first face and buys through the upgrade screen's entries.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FrimaEngine;
using UnityEngine;
using Xunit;

public class UpgradesTests : EngineTest
{
	/// <summary>
	/// Not readonly because the restart test disposes this scene and builds a new one after the
	/// game restarts.
	/// </summary>
	private GameplayScene m_Scene;

	/// <summary>
	/// xUnit creates a new instance for each test, so every test starts from its own freshly built
	/// scene.
	/// </summary>
	public UpgradesTests()
	{
		m_Scene = new GameplayScene();
	}

	/// <summary>
	/// The scene is disposed before the base class tears down the engine, so the scene's own
	/// cleanup still runs against a live engine.
	/// </summary>
	public override void Dispose()
	{
		m_Scene.Dispose();
		base.Dispose();
	}

	// Plays the first face until the game's upgrade screen has started.
	private UpgradeScreen Play()
	{
		// Each test plays the first face from the start before it touches any upgrade.
		m_Scene.Play();
		// The upgrade screen is created only once play has begun; the assertion fails the test if
		// it is still missing after 600 frames.
		Assert.True(PlayerLoop.RunUntil(() => GameManager.Instance.m_UpgradeScreen != null, 600));
		// Two more frames pass before the screen is handed back to the test.
		PlayerLoop.RunFrames(2);
		return GameManager.Instance.m_UpgradeScreen;
	}

	// Opens the upgrade screen (its open button) on a section (the section's button) and gives the entry of that type that aMatch picks, once the list is dragged to it.
	private static T OpenEntry<T>(UpgradeScreen aScreen, UIButtonMob aSectionButton, Func<T, bool> aMatch) where T : ScrollableRenderer
	{
		// The open button toggles the panel, so tapping it on an already open panel would close
		// it; it is tapped only when the panel is closed.
		if (!aScreen.IsPanelOpen)
		{
			GameplayScene.TapButton(aScreen.m_OpenButtonIcon);
		}
		// The section button is tapped every time, even when that section already shows, so the
		// entry is always looked up in the chosen section.
		Click(aSectionButton);
		// Read after the section's tap, so this is the list of the section that was just chosen.
		UIScrollListMob list = aScreen.CurrentScrollList;
		T entry = null;
		// The section opens its list at the top: the player drags it up until the entry shows
		Assert.True(GameplayScene.DragListUntil(list, 300f, () => (entry = list.Children.Select(x => x.m_Model).OfType<T>().FirstOrDefault(x => aMatch(x) && GameplayScene.Shows(x.transform))) != null));
		return entry;
	}

	// Taps the button where its camera shows it.
	private static void Click(UIButtonMob aButton)
	{
		GameplayScene.TapButton(aButton.transform);
	}

	// Presses the prestige choice's slider knob, drags it to the end of its track on that side (-1 the left end, 1 the right end) and lifts the finger.
	private static void DragSlider(PrestigeChoiceScreen aChoice, float aSide)
	{
		// The knob is pressed where the screen's first camera shows it.
		UISliderController slider = aChoice.m_Slider;
		Camera camera = aChoice.m_ScreenCameras[0];
		Vector3 knob = camera.WorldToScreenPoint(slider.m_SliderBtn.transform.position);
		// The target is the collider's centre moved along x by aSide times its half-width. For
		// example, with a centre at x 0 and extents.x of 2, aSide 1 gives x 2 (the right end) and
		// aSide -1 gives x -2 (the left end).
		Vector3 end = slider.m_InputCollider.bounds.center + Vector3.right * (aSide * slider.m_InputCollider.bounds.extents.x);
		// The drag vector is the target's screen point minus the knob's screen point, so the
		// finger ends exactly on the chosen end.
		GameplayScene.DragScreen(knob, camera.WorldToScreenPoint(end) - knob);
	}

	private static void GiveJuice(MobUnit aJuice)
	{
		// Juice is added with the cheat source, straight to the balance, without playing for it.
		CurrencyManager.Instance.AddJuice(aJuice, CurrencyManager.JuiceSource.CHEAT);
	}

	[Fact]
	public void AMonsterUpgradeIsRefusedWithTooLittleJuiceAndWithEnoughLevelsTheMonsterAndRaisesItsDamage()
	{
		UpgradeScreen screen = Play();
		UpgradeManager upgrades = UpgradeManager.Instance;
		// Unlocking puts the flame thrower at level 1, so its next upgrade is to level 2.
		upgrades.UnlockUpgrade(ECurveId.FLAME_THROWER, true);
		MobUnit price = upgrades.GetObjectUpgradePrice(ECurveId.FLAME_THROWER);
		MobUnit damage = FormulaManager.Instance.GetMobUnitValue(ECurveId.FLAME_THROWER, ECurveProperty.DPS, 1);
		// This leaves one unit less than the price, so the purchase has to fail.
		GiveJuice(price - (MobUnit)1.0);
		UpgradeScreenMonsterContent flameThrower = OpenEntry<UpgradeScreenMonsterContent>(screen, screen.m_MonsterButton, x => x.m_Title.text == "Flame Thrower");

		// With too little juice the entry's button is disabled, so the tap on the next line does
		// nothing.
		Assert.False(flameThrower.m_Button.isEnabled);
		Click(flameThrower.m_Button);
		// The manager is also called directly. The level and the juice stay as they were, which
		// shows the manager itself refuses the purchase, not just the button.
		upgrades.UpgradeObject(ECurveId.FLAME_THROWER);
		Assert.Equal(1, upgrades.GetObjectLevel(ECurveId.FLAME_THROWER));
		Assert.Equal(price - (MobUnit)1.0, CurrencyManager.Instance.JuiceQuantity);

		GiveJuice((MobUnit)1.0);
		// Juice added outside the screen does not re-enable the button by itself; the refresh
		// makes the button reflect the new balance.
		screen.RefreshUpgradeScreen();
		Click(flameThrower.m_Button);

		Assert.Equal(2, upgrades.GetObjectLevel(ECurveId.FLAME_THROWER));
		// The price was given exactly, so the purchase leaves zero juice.
		Assert.Equal(MobUnit.ZERO, CurrencyManager.Instance.JuiceQuantity);
		Assert.Equal("Lvl 2", flameThrower.m_LevelLabel.text);
		Assert.True(FormulaManager.Instance.GetMobUnitValue(ECurveId.FLAME_THROWER, ECurveProperty.DPS, 2) > damage);

		// The list drags up to its last monster
		Assert.Same(OpenEntry<UpgradeScreenMonsterContent>(screen, screen.m_MonsterButton, x => x.m_Title.text == "Teleport Monster"), screen.CurrentScrollList.LastRenderer.m_Model);
	}

	[Fact]
	public void AFingerUpgradeRaisesTheTapDamage()
	{
		UpgradeScreen screen = Play();
		UpgradeManager upgrades = UpgradeManager.Instance;
		MobUnit damage = MobManager.Instance.m_TouchDamage;
		// A new player's finger starts at its first level: its first upgrade costs that level's price
		Assert.Equal(1, upgrades.GetObjectLevel(ECurveId.FINGER));
		Assert.True(upgrades.GetObjectUpgradePrice(ECurveId.FINGER) > MobUnit.ZERO);
		// Exactly the price is given, so the purchase should leave zero juice.
		GiveJuice(upgrades.GetObjectUpgradePrice(ECurveId.FINGER));
		UpgradeScreenPowerupContent finger = OpenEntry<UpgradeScreenPowerupContent>(screen, screen.m_PowerupButton, x => x.m_Title.text == "Finger");

		Click(finger.m_Button);

		Assert.Equal(2, upgrades.GetObjectLevel(ECurveId.FINGER));
		Assert.Equal(MobUnit.ZERO, CurrencyManager.Instance.JuiceQuantity);
		// The tap damage is recomputed from the finger's curve at its new level, not scaled from
		// the old value.
		Assert.Equal(FormulaManager.Instance.GetMobUnitValue(ECurveId.FINGER, ECurveProperty.DAMAGE, 2), MobManager.Instance.m_TouchDamage);
		Assert.True(MobManager.Instance.m_TouchDamage > damage);
	}

	[Fact]
	public void ATapOnTheOpenUpgradePanelReachesNoControlBehindItAndATapBesideItClosesIt()
	{
		UpgradeScreen screen = Play();
		GameUI gameUI = GameManager.Instance.m_GameUI;
		// This opens the panel over the game's HUD.
		GameplayScene.TapButton(screen.m_OpenButtonIcon);

		// The stage's button, which leaves the face for its objectives, lies under the panel
		GameplayScene.TapButton(gameUI.m_StageSprite.transform);
		// Sixty frames give the objective screen time to appear if the tap had got through; the
		// test then checks that it did not.
		PlayerLoop.RunFrames(60);
		Assert.True(screen.IsPanelOpen);
		Assert.Null(UnityEngine.Object.FindObjectOfType<NewObjectiveScreen>());

		// The power-ups lie below it: the tap closes the panel and reaches no power-up
		GameplayScene.TapButton(gameUI.GetComponent<PowerupHUD>().m_PowerupWidgets[0].m_Button.transform);
		Assert.False(screen.IsPanelOpen);
		Assert.Empty(m_Scene.Errors);
	}

	[Fact]
	public void ANewBuffOfferedOnTheNewBuffScreenIsBoughtWithRelicsAndApplies()
	{
		UpgradeScreen screen = Play();
		BuffManager buffs = BuffManager.Instance;
		// Exactly the unlock price is given in relics, so after the purchase the balance must be
		// zero.
		CurrencyManager.Instance.AddPrestigePoint(buffs.GetUnlockBuffPrice(), CurrencyManager.PrestigeSource.PRESTIGE);
		// The first shown new-buff entry is taken, whichever it is.
		UpgradeScreenNewBuffContent newBuff = OpenEntry<UpgradeScreenNewBuffContent>(screen, screen.m_BuffButton, x => true);

		Click(newBuff.m_Button);
		NewBuffScreen newBuffScreen = null;
		Assert.True(PlayerLoop.RunUntil(() => (newBuffScreen = UnityEngine.Object.FindObjectOfType<NewBuffScreen>()) != null, 60));
		// One more frame lets the screen fill its buttons before they are compared.
		PlayerLoop.Frame();
		// The test reads the three offered buffs from the manager and expects them to match the
		// screen's icons in the same order.
		List<BuffConfig> offered = buffs.GetRandomBuffsToUnlock().ToList();
		Assert.Equal(3, offered.Count);
		Assert.Equal(offered.Select(x => x.m_UIIconName), newBuffScreen.m_Buffs.Select(x => x.m_BuffButtonIcon.spriteName));
		// Ten frames pass before the taps, so the screen is ready to take them.
		PlayerLoop.RunFrames(10);
		// The second button, Buff2, selects offered[1], which is the buff checked below.
		m_Scene.TapButton(newBuffScreen, "Buff2");
		m_Scene.TapButton(newBuffScreen, "BuyButton");

		Assert.True(buffs.IsBuffUnlocked(offered[1]));
		Assert.Equal(0, CurrencyManager.Instance.PrestigePoint);
		// A multiplier other than 1 on the buff's curve shows that the bought buff now applies.
		Assert.NotEqual(1f, buffs.GetCurveMultiplier(offered[1].m_Buff.m_AffectedCurveId, offered[1].m_Buff.m_AffectedCurveProperty, 1f));
	}

	[Fact]
	public void PrestigeAsksForConfirmationThenTheChoiceScreenBuysAPlanetWithTheStarsAndResetsTheRun()
	{
		UpgradeScreen screen = Play();
		UpgradeManager upgrades = UpgradeManager.Instance;
		// Exactly the star requirement is given, so prestige becomes available and the stars reset
		// to zero afterwards.
		StarManager.Instance.GiveStars(PrestigeManager.Instance.PrestigeStarRequirement);
		// Juice worth ten first-level finger prices pays for the two direct upgrades, leaving the
		// finger above level 1 for the reset to undo.
		GiveJuice(upgrades.GetObjectUpgradePrice(ECurveId.FINGER) * 10.0);
		upgrades.UpgradeObject(ECurveId.FINGER);
		upgrades.UpgradeObject(ECurveId.FINGER);
		// The reward is computed before the confirmation, so it can be compared with the popup's
		// label.
		int relics = PrestigeManager.Instance.CalculatePrestigePointRewardByStar();
		UpgradeScreenPrestigeContent prestige = OpenEntry<UpgradeScreenPrestigeContent>(screen, screen.m_BuffButton, x => true);

		Click(prestige.m_Button);
		PrestigeConfirmPopup popup = null;
		// The popup fills its label after it appears, so the wait lasts until the label shows the
		// expected reward.
		Assert.True(PlayerLoop.RunUntil(() => (popup = UnityEngine.Object.FindObjectOfType<PrestigeConfirmPopup>()) != null && popup.m_PrestigeLabel.text == relics.ToString(), 60));
		Assert.True(relics > 0);
		Assert.False(PrestigeManager.Instance.isDoingPrestige);
		m_Scene.TapButton(popup, "YesButton");

		PrestigeChoiceScreen choice = null;
		Assert.True(PlayerLoop.RunUntil(() => (choice = UnityEngine.Object.FindObjectOfType<PrestigeChoiceScreen>()) != null, 60));
		PlayerLoop.Frame();
		// Dragging the slider to the right end puts all of the result on the planet side; the
		// juice label then reads 0.
		DragSlider(choice, 1f);
		Assert.Equal("0", choice.m_JuiceLabel.text);
		m_Scene.TapButton(choice, "BuyButton");
		// The prestige sequence runs over many frames, so up to 1200 frames are allowed for it to
		// finish.
		Assert.True(PlayerLoop.RunUntil(() => !PrestigeManager.Instance.isDoingPrestige, 1200));

		Assert.Equal(1, StarManager.Instance.PlanetsBought);
		Assert.Equal(0, StarManager.Instance.CurrentStars);
		Assert.Equal(MobUnit.ZERO, CurrencyManager.Instance.JuiceQuantity);
		// The reset takes the finger back to level 1, even though it was upgraded twice before the
		// prestige.
		Assert.Equal(1, upgrades.GetObjectLevel(ECurveId.FINGER));
	}

	[Fact]
	public void APrestigeThatBuysNoPlanetPaysTheStarsAsRelicsAndResetsTheRun()
	{
		UpgradeScreen screen = Play();
		StarManager.Instance.GiveStars(PrestigeManager.Instance.PrestigeStarRequirement);
		GiveJuice(UpgradeManager.Instance.GetObjectUpgradePrice(ECurveId.FINGER) * 10.0);
		UpgradeManager.Instance.UpgradeObject(ECurveId.FINGER);
		int relics = PrestigeManager.Instance.CalculatePrestigePointRewardByStar();
		UpgradeScreenPrestigeContent prestige = OpenEntry<UpgradeScreenPrestigeContent>(screen, screen.m_BuffButton, x => true);
		Click(prestige.m_Button);
		PrestigeConfirmPopup popup = null;
		Assert.True(PlayerLoop.RunUntil(() => (popup = UnityEngine.Object.FindObjectOfType<PrestigeConfirmPopup>()) != null && popup.m_PrestigeLabel.text == relics.ToString(), 60));
		m_Scene.TapButton(popup, "YesButton");
		PrestigeChoiceScreen choice = null;
		Assert.True(PlayerLoop.RunUntil(() => (choice = UnityEngine.Object.FindObjectOfType<PrestigeChoiceScreen>()) != null, 60));
		PlayerLoop.Frame();

		// Dragging the slider to the left end buys no planet, so the stars are paid out as relics
		// instead.
		DragSlider(choice, -1f);
		m_Scene.TapButton(choice, "BuyButton");
		// The prestige screen has to appear first; the long wait on the next line covers its whole
		// sequence.
		Assert.True(PlayerLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<PrestigeScreen>() != null, 60));
		Assert.True(PlayerLoop.RunUntil(() => !PrestigeManager.Instance.isDoingPrestige, 3000));

		Assert.True(relics > 0);
		// The relics paid equal the reward computed before the prestige, and none are spent on a
		// planet.
		Assert.Equal(relics, CurrencyManager.Instance.PrestigePoint);
		Assert.Equal(0, StarManager.Instance.PlanetsBought);
		Assert.Equal(0, StarManager.Instance.CurrentStars);
		Assert.Equal(MobUnit.ZERO, CurrencyManager.Instance.JuiceQuantity);
		Assert.Equal(1, UpgradeManager.Instance.GetObjectLevel(ECurveId.FINGER));
		Assert.Empty(m_Scene.Errors);
	}

	[Fact]
	public void APerkAndAnArtefactAreBoughtThroughTheirEntriesAndAct()
	{
		UpgradeScreen screen = Play();
		BuffManager buffs = BuffManager.Instance;
		PowerUpsManager powerUps = PowerUpsManager.Instance;
		BuffConfig frenzyFill = buffs.GetBuff(ECurveId.BUFF_FRENZY_FILL_MULT);
		// The frenzy-fill buff is unlocked at level 1, so its entry offers the upgrade to level 2.
		buffs.UnlockBuff(frenzyFill, true);
		float maxRage = FrenzyManager.Instance.MaxRage;
		// Exactly the upgrade price is given in relics, so the purchase leaves zero.
		CurrencyManager.Instance.AddPrestigePoint(buffs.GetUpgradeBuffPrice(frenzyFill), CurrencyManager.PrestigeSource.PRESTIGE);
		UpgradeScreenBuffContent artefact = OpenEntry<UpgradeScreenBuffContent>(screen, screen.m_BuffButton, x => true);

		Click(artefact.m_Button);

		Assert.Equal(2, buffs.GetBuffLevel(frenzyFill));
		Assert.Equal(0, CurrencyManager.Instance.PrestigePoint);
		// The upgraded buff lowers the rage the frenzy needs, so the maximum falls below its
		// earlier value.
		Assert.True(FrenzyManager.Instance.MaxRage < maxRage);

		UpgradeManager.Instance.UnlockUpgrade(ECurveId.ARMAGEDDON_POWERUP, true);
		// Activating armageddon puts it on cooldown, which the cooldown-reset perk bought below
		// must clear.
		powerUps.ActivatePowerUP(EPowerUp.ARMAGEDDON);
		Assert.True(powerUps.IsPowerUpOnCooldown(EPowerUp.ARMAGEDDON));
		CurrencyManager.Instance.AddHardCurrency(100, false);
		UpgradeScreenPerkContent cooldownReset = OpenEntry<UpgradeScreenPerkContent>(screen, screen.m_ShopButton, x => x.m_Title.text == LocManager.Instance.GetString(LocData.SECTION_SHOP, "SHOP_COOLDOWN_NAME"));

		Click(cooldownReset.m_Button);

		// The perk is paid in crystals, so the balance falls below the 100 given.
		Assert.True(CurrencyManager.Instance.HardCurrency < 100);
		Assert.False(powerUps.IsPowerUpOnCooldown(EPowerUp.ARMAGEDDON));
		// The frenzy bar is refilled (the frenzy tutorial, waiting for the game to resume, holds it one short of full).
		Assert.True(FrenzyManager.Instance.CurrentRage >= FrenzyManager.Instance.MaxRage - 1);
	}

	// Buys each power-up's entry in the power-up section, which unlocks it
	private void UnlockThroughTheirEntries(UpgradeScreen aScreen, params EPowerUp[] aPowerUps)
	{
		// Each power-up's entry title comes from the localized name of its curve's config. That is
		// the same text the entry shows, and it is what the entry is matched on.
		PowerUpsManager powerUps = PowerUpsManager.Instance;
		foreach (EPowerUp powerUp in aPowerUps)
		{
			UpgradableConfig config = UpgradeManager.Instance.GetUpgradeConfig(powerUps.GetCurve(powerUp));
			string title = LocManager.Instance.GetString(config.m_LocSection.ToString(), config.m_NameId);
			UpgradeScreenPowerupContent entry = OpenEntry<UpgradeScreenPowerupContent>(aScreen, aScreen.m_PowerupButton, x => x.m_Title.text == title);
			// Each power-up must still be locked before its tap, so the unlock comes from this
			// entry's purchase.
			Assert.False(powerUps.IsPowerUpUnlocked(powerUp));
			Click(entry.m_Button);
			Assert.True(powerUps.IsPowerUpUnlocked(powerUp));
		}
	}

	[Fact]
	public void EachPowerUpUnlocksThroughItsEntryActivatesFromTheHudActsOnTheMobsAndCoolsDown()
	{
		UpgradeScreen screen = Play();
		PowerUpsManager powerUps = PowerUpsManager.Instance;
		// The player has played the faces that the power-ups ask for.
		StarManager.Instance.SetStars(new PlayerProgression(18), 1);
		GiveJuice(new MobUnit(1, 3));
		UnlockThroughTheirEntries(screen, EPowerUp.FINGER, EPowerUp.MONSTER, EPowerUp.ARMAGEDDON);
		// The panel is still open after the purchases, so this tap closes it and leaves the HUD
		// free.
		GameplayScene.TapButton(screen.m_OpenButtonIcon);
		Assert.False(screen.IsPanelOpen);
		PlayerLoop.RunFrames(2);
		int armageddonKills = 0;
		// Counts only the kills caused by armageddon, to tell its meteors apart from any other
		// damage. The screen is passed as the registration's owner.
		MobManager.Instance.MobKilled.Register((aSource, aWhat) => armageddonKills += aWhat == ECurveId.ARMAGEDDON_POWERUP ? 1 : 0, screen);
		// The damage for 100 points under the current buff multipliers, taken before any power-up
		// runs as the baseline.
		MobUnit monsterDamage = (MobUnit)100.0 * BuffManager.Instance.GetCurveMultiplier(ECurveId.FLAME_THROWER, ECurveProperty.DAMAGE);
		MobUnit fingerDamage = (MobUnit)100.0 * BuffManager.Instance.GetCurveMultiplier(ECurveId.FINGER, ECurveProperty.DAMAGE);

		List<PowerupWidget> widgets = GameManager.Instance.m_GameUI.GetComponent<PowerupHUD>().m_PowerupWidgets;
		PowerupWidget finger = widgets.Single(x => x.m_PowerUpType == EPowerUp.FINGER);
		PowerupWidget monster = widgets.Single(x => x.m_PowerUpType == EPowerUp.MONSTER);
		PowerupWidget armageddon = widgets.Single(x => x.m_PowerUpType == EPowerUp.ARMAGEDDON);

		// The finger and monster power-ups multiply the damage of the taps and the monsters while they last, then cool down.
		Click(finger.m_Button);
		Click(monster.m_Button);
		Assert.True(powerUps.IsPowerUpActive(EPowerUp.FINGER) && powerUps.IsPowerUpActive(EPowerUp.MONSTER));
		Assert.True((MobUnit)100.0 * BuffManager.Instance.GetCurveMultiplier(ECurveId.FLAME_THROWER, ECurveProperty.DAMAGE) > monsterDamage);
		Assert.True((MobUnit)100.0 * BuffManager.Instance.GetCurveMultiplier(ECurveId.FINGER, ECurveProperty.DAMAGE) > fingerDamage);
		// Both power-ups end by themselves within 900 frames. Afterwards the multipliers must
		// return exactly to the baseline.
		Assert.True(PlayerLoop.RunUntil(() => !powerUps.IsAnyPowerUpActive(), 900));
		Assert.Equal(monsterDamage, (MobUnit)100.0 * BuffManager.Instance.GetCurveMultiplier(ECurveId.FLAME_THROWER, ECurveProperty.DAMAGE));
		Assert.Equal(fingerDamage, (MobUnit)100.0 * BuffManager.Instance.GetCurveMultiplier(ECurveId.FINGER, ECurveProperty.DAMAGE));
		float fingerCooldown = powerUps.GetPowerUp(EPowerUp.FINGER).Cooldown;
		// A tap during the cooldown neither activates the finger nor restarts its cooldown, so the
		// time remaining only goes down.
		Click(finger.m_Button);
		Assert.False(powerUps.IsPowerUpActive(EPowerUp.FINGER));
		Assert.True(powerUps.GetPowerUp(EPowerUp.FINGER).Cooldown < fingerCooldown);
		Assert.True(powerUps.IsPowerUpOnCooldown(EPowerUp.MONSTER));

		// Armageddon's meteors kill the mobs, and it cools down from its use.
		Click(armageddon.m_Button);
		Assert.True(powerUps.IsPowerUpActive(EPowerUp.ARMAGEDDON));
		// The meteors have up to 150 frames to kill at least one mob.
		Assert.True(PlayerLoop.RunUntil(() => armageddonKills > 0, 150));
		Assert.True(powerUps.IsPowerUpOnCooldown(EPowerUp.ARMAGEDDON));
		// Armageddon cannot be activated again while it is on cooldown.
		Assert.False(powerUps.CanActivatePowerUp(EPowerUp.ARMAGEDDON));
	}

	[Fact]
	public void TheJuicyFlyAndFrenzyPowerUpsUnlockThroughTheirEntriesActivateAndCoolDownAndTheFliesPullTheMobs()
	{
		UpgradeScreen screen = Play();
		PowerUpsManager powerUps = PowerUpsManager.Instance;
		// The player has played the faces that the power-ups ask for.
		StarManager.Instance.SetStars(new PlayerProgression(36), 1);
		GiveJuice(new MobUnit(1, 3));
		UnlockThroughTheirEntries(screen, EPowerUp.JUICY, EPowerUp.FLY, EPowerUp.FRENZY);
		GameplayScene.TapButton(screen.m_OpenButtonIcon);
		PlayerLoop.RunFrames(2);

		List<PowerupWidget> widgets = GameManager.Instance.m_GameUI.GetComponent<PowerupHUD>().m_PowerupWidgets;

		// The juicy power-up's multiplier is its curve's at its level.
		Click(widgets.Single(x => x.m_PowerUpType == EPowerUp.JUICY).m_Button);
		Assert.True(powerUps.IsPowerUpActive(EPowerUp.JUICY));
		// At its current level the juicy power-up's curve gives a multiplier of 2.
		Assert.Equal(2f, ((JuicyPowerUp)powerUps.GetPowerUp(EPowerUp.JUICY)).GetMultiplier());

		// The flies fly over the face while the power-up lasts and pull the mobs near them.
		Click(widgets.Single(x => x.m_PowerUpType == EPowerUp.FLY).m_Button);
		List<InterractiveObject> flies = InterractiveObjectManager.Instance.GetInterractiveObjectByType(EInterractiveObject.POWERUP_FLIES);
		// Activating the fly power-up places two fly objects on the face.
		Assert.Equal(2, flies.Count);
		// A mob that walks by a fly.
		Assert.True(PlayerLoop.RunUntil(() => MobManager.Instance.GetAllMobs().Count > 0, 300));
		// The first mob is moved along x by half the fly's magnet range, which puts it well inside
		// the pull of the first fly.
		MobManager.Instance.GetAllMobs()[0].m_Position = flies[0].transform.position + new Vector3(flies[0].GetComponent<StaticMagnet>().m_EffectRange / 2f, 0f, 0f);
		Assert.True(PlayerLoop.RunUntil(() => MobManager.Instance.GetAllMobs().Exists(aMob => flies.Exists(aFly =>
		{
			Vector3 toFly = aFly.transform.position - aMob.m_Position;
			toFly.y = 0;
			// Height is ignored. A mob counts as pulled when it is within a fly's range and its
			// movement points toward that fly, which is a positive dot product.
			return toFly.magnitude < aFly.GetComponent<StaticMagnet>().m_EffectRange && Vector3.Dot(aMob.m_MovementModifier, toFly) > 0;
		})), 300));

		Click(widgets.Single(x => x.m_PowerUpType == EPowerUp.FRENZY).m_Button);
		Assert.True(powerUps.IsPowerUpActive(EPowerUp.FRENZY));

		// Each one ends after its duration, the flies leave, and each cools down.
		Assert.True(PlayerLoop.RunUntil(() => !powerUps.IsAnyPowerUpActive(), 900));
		// The flies leave when their power-up ends.
		Assert.Empty(InterractiveObjectManager.Instance.GetInterractiveObjectByType(EInterractiveObject.POWERUP_FLIES));
		foreach (EPowerUp powerUp in new[] { EPowerUp.JUICY, EPowerUp.FLY, EPowerUp.FRENZY })
		{
			Assert.True(powerUps.IsPowerUpOnCooldown(powerUp));
			// During the cooldown a tap does not reactivate the power-up.
			Click(widgets.Single(x => x.m_PowerUpType == powerUp).m_Button);
			Assert.False(powerUps.IsPowerUpActive(powerUp));
		}
		Assert.Empty(m_Scene.Errors);
	}

	[Fact]
	public void APowerUpKeepsItsCooldownAfterARestartWhoseSaveHoldsAPowerUpThatThisBuildLacks()
	{
		Play();
		UpgradeManager.Instance.UnlockUpgrade(ECurveId.ARMAGEDDON_POWERUP, true);
		PowerUpsManager.Instance.ActivatePowerUP(EPowerUp.ARMAGEDDON);
		// The game is quit first; the save file that is read next is then rewritten.
		Application.Quit();
		// The save, as a build with a seventh power-up wrote it: that power-up's entry comes first.
		string file = Path.Combine(ProfileManager.ProfileFolder, ApplicationConfig.ManagerId.PowerupsManager + ".sav");
		byte[] saved = File.ReadAllBytes(file);
		using (BinaryWriter writer = new BinaryWriter(File.Create(file)))
		{
			// The first four bytes are copied unchanged. The count that follows is raised by one
			// to make room for the extra entry.
			writer.Write(saved, 0, 4);
			writer.Write(BitConverter.ToInt32(saved, 4) + 1);
			// The extra entry, with id 6, a flag and three floats, is written before all the saved
			// entries, so the loader meets the unknown power-up first.
			writer.Write(6);
			writer.Write(true);
			writer.Write(30f);
			writer.Write(60f);
			writer.Write(5f);
			// The original entries follow from byte 8 onward, unchanged.
			writer.Write(saved, 8, saved.Length - 8);
		}
		m_Scene.Dispose();
		// The engine restarts and loads the rewritten save. The old scene was disposed first, and
		// a new one is built after the restart.
		Restart();
		m_Scene = new GameplayScene();

		Play();

		// Armageddon's cooldown survives loading a save that has an entry before it which this
		// build does not know.
		Assert.True(PowerUpsManager.Instance.IsPowerUpOnCooldown(EPowerUp.ARMAGEDDON));
	}

	[Fact]
	public void AfterAPauseInTheTapsTheKillsAtTheLowestFrenzyLevelBringTheNextLevelCloser()
	{
		Play();
		// The player stops tapping for a while, then taps the face's mobs.
		PlayerLoop.RunFrames(300);
		int kills = 0;
		// Counts every kill. The game manager is the registration's owner.
		MobManager.Instance.MobKilled.Register((aSource, aWhat) => ++kills, GameManager.Instance);
		m_Scene.TapMobsUntil(() => kills >= 8);

		// After eight kills, more than half of the progress to the next frenzy level must be
		// filled.
		Assert.True(FrenzyManager.Instance.GetCurrentLevelProgression() > 0.5f);
	}

	[Fact]
	public void TheQuestTabShowsTheQuestEntriesWithTheirTimeLeftAndTheClaimButtonOnlyForADoneQuest()
	{
		UpgradeScreen screen = Play();

		GameplayScene.TapButton(screen.m_OpenButtonIcon);
		// The achievement button opens the quest section.
		Click(screen.m_AchievementButton);
		PlayerLoop.RunFrames(2);

		Assert.Equal(UpgradeScreen.UpgradeSection.Quest, screen.CurrentUpgradeSectionEnum);
		// Only the rows whose model is a timed-quest entry are checked.
		List<UIScrollList.ChildData> entries = screen.GetSectionFor(UpgradeScreen.UpgradeSection.Quest).m_Scroll.Children.FindAll(x => x.m_Model is UpgradeScreenTimedQuest);
		Assert.NotEmpty(entries);
		foreach (UIScrollList.ChildData entry in entries)
		{
			UpgradeScreenTimedQuest content = (UpgradeScreenTimedQuest)entry.m_Model;
			Quest quest = ((UpgradeScreen.QuestScrollData)entry.m_Data.m_InfoModel).m_Quest;
			Assert.True(content.gameObject.activeInHierarchy);
			Assert.NotEqual(string.Empty, content.m_RemainingTime.text);
			// The claim button shows exactly when the quest's progress has reached its objective,
			// and is hidden otherwise.
			Assert.Equal(quest.m_CurrentProgression >= quest.m_Objective, content.m_Button.gameObject.activeInHierarchy);
		}
		// The timed quest that an availability opens shows with the time left until it closes
		Assert.Contains(entries, entry => ((UpgradeScreen.QuestScrollData)entry.m_Data.m_InfoModel).m_Quest.m_Template.timeLimited
			&& ((UpgradeScreenTimedQuest)entry.m_Model).m_RemainingTime.text.StartsWith("Time left: "));
		Assert.Empty(m_Scene.Errors);
	}
}
