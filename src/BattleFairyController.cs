using FrimaEngine;

/// <summary>
/// The battle fairy fights beside the player in boss fights: each second of a fight it deals the boss the
/// finger's damage times FactoryFormula.BOSS_BOOST_FOR_BATTLE_FAIRY. GameManager updates it with the game.
/// </summary>
public class BattleFairyController
{
	public const float ATTACK_PERIOD = 1.0f;

	private static BattleFairyController s_Instance;

	private float m_AttackTime;

	public static BattleFairyController Instance
	{
		get { return s_Instance ?? (s_Instance = new BattleFairyController()); }
	}

	public void GameUpdate(float aDeltaTime)
	{
		BossMonster boss = MonoSingleton<InterractiveObjectManager>.IsInstantiated ? MonoSingleton<InterractiveObjectManager>.Instance.GetActiveBossMonster() : null;
		if (boss == null || !MonoSingleton<MobManager>.IsInstantiated)
		{
			// Resetting when no boss is out makes a new fight wait a full period before the first
			// hit.
			m_AttackTime = 0.0f;
			return;
		}

		m_AttackTime += aDeltaTime;
		if (m_AttackTime >= ATTACK_PERIOD)
		{
			// Subtracting keeps the leftover, so hits stay one period apart on average; at most
			// one hit lands per update.
			m_AttackTime -= ATTACK_PERIOD;
			boss.ProcessBattleFairyDamage(MonoSingleton<MobManager>.Instance.m_TouchDamage * FactoryFormula.BOSS_BOOST_FOR_BATTLE_FAIRY);
		}
	}

	public void Clean()
	{
		m_AttackTime = 0.0f;
		// Dropping the instance makes the next Instance call build a fresh controller.
		s_Instance = null;
	}
}
