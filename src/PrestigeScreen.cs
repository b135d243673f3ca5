/*
 * Plays the full-screen prestige sequence. It pauses the game, fades in a machine and shoots
 * pooled planet icons into it at a rising rate, then shows a currency reward and plays an exit
 * animation before invoking the caller's callback. DoPrestige starts the AnimationRoutine
 * coroutine, whose steps are timed by waits, while each icon travels on its own DOTween sequence
 * and returns to the pool when it arrives. A later scene load triggers AlphaOut, which fades out,
 * lifts the pause and hides the screen. The panel and the machine material share one alpha value,
 * cached in m_OverallAlpha for the fade tweens.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using FrimaEngine;
using FrimaTools;
using System.Collections.Generic;
using DG.Tweening;
using System;

public class PrestigeScreen : UIScreen
{
    public UISprite m_TemplateSprite;

    public UIPanel m_Panel;

    public Animator m_MachineAnimator;

    public Animator m_MatchAnimator;

    public MultiSpriteBehavior m_MachineMultiSpriteBehaviour;

    private MultiSprite m_MachineMultiSprite;
        
    public Transform m_SpriteTarget;

    public Transform m_LeftSpawnSide;

    public Transform m_RightSpawnSide;

    public Transform m_CurrencySpawnLocation;

    public float m_HeightMatchDelay = 0.15f;

    private PoolGroup m_PoolGroup;

    private const string POOL_GROUP_NAME = "PrestigeScreenPoolGroup";
    private static object m_SpritePoolId = new object();
    private static object m_FxPoolId = new object();
    /// <summary>
    /// Last value passed to SetOverallAlpha; the fade tweens read it back as their starting value.
    /// </summary>
    private float m_OverallAlpha;
    private static readonly string m_PauseId = "PrestigeScreen";

    /// <summary>
    /// The spawn rate ramps from m_IconsPerSecondStart to m_IconsPerSecondEnd over
    /// m_TotalShootIconTime seconds, with m_IconsPerSecondExp shaping the curve; see
    /// AnimationRoutine.
    /// </summary>
    public float m_IconsPerSecondStart = 20;

    public float m_IconsPerSecondEnd = 200;

    public float m_IconsPerSecondExp = 4;

    public float m_TotalShootIconTime = 15;

    public float m_IconFloatTime = 2;

    /// <summary>
    /// Exponent on an icon's travel progress; values above 1 keep the icon near its spawn point at
    /// first and speed it toward the target at the end.
    /// </summary>
    public float m_IconFloatTimeExp = 5;

    public float m_WaitForActiveTime = 2;

    public float m_MachineOpeningWaitTime = 2;
        
    /// <summary>
    /// Seconds elapsed in the shooting phase, clamped to m_TotalShootIconTime.
    /// </summary>
    float m_CurrentIconsTime = 0f;

    /// <summary>
    /// Accumulated seconds not yet spent on spawns; each spawned icon uses up 1/rate of it.
    /// </summary>
    float m_IconDeltaTime = 0f;

    public List<string> m_SpriteNames= new List<string>();

    public float m_TargetOffsetX;

    public float m_MinScale;

    public float m_MaxScale;

    public int m_IconsToSpawn;

    int m_IconsSpawned = 0;

    public ParticleSystem m_GrindFxTemplate;

    System.Action m_OnAnimationDone;






    void Start()
    {
        if( MonoSingleton<GameManager>.IsInstantiated )
        {
            MonoSingleton<GameManager>.Instance.Paused(true, m_PauseId);
        }

        if (MonoSingleton<BackButtonManager>.IsInstantiated) BackButtonManager.AddBackButtonBlocker(this);

        // Both pools are keyed by the static objects above and sized 60. The template is hidden
        // because it stays in the scene, and SpawnSprite only uses its parent.
        m_PoolGroup = MonoSingleton<PoolManager>.Instance.GetPoolGroup(POOL_GROUP_NAME);
        m_TemplateSprite.gameObject.SetActive(false);
        m_PoolGroup.AddPool(m_TemplateSprite.gameObject, m_SpritePoolId , 60);
        m_PoolGroup.AddPool(m_GrindFxTemplate.gameObject, m_FxPoolId, 60);

        // Reads the non-public m_MultiSprite field of the behaviour by reflection; if no such
        // field exists, GetField returns null and this statement throws.
        m_MachineMultiSprite =
            m_MachineMultiSpriteBehaviour.GetType().GetField("m_MultiSprite",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .GetValue(m_MachineMultiSpriteBehaviour) as MultiSprite;


        Material sharedMaterial = m_MachineMultiSprite.GetMaterial();
        // 4000 is Unity's Overlay queue, so the machine draws after everything in the Transparent
        // queue.
        sharedMaterial.renderQueue = 4000;

        // The screen starts invisible until AlphaIn runs.
        SetOverallAlpha(0);
    }

    void OnEnable()
    {
        // Any scene load ends the screen through WaitLevelWasLoaded and AlphaOut.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += this.OnLevelFinishedLoading;
    }

    void OnDisable()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= this.OnLevelFinishedLoading;
    }


    /// <summary>
    /// Editor context-menu entry that runs the sequence with no completion callback.
    /// </summary>
    [ContextMenu("Do prestige")]
    void DoPrestigeMenu()
    {
        DoPrestige(null);
    }

    public void DoPrestige(Action aOnAnimationDone)
    {
        m_OnAnimationDone = aOnAnimationDone;
        StartCoroutine(AnimationRoutine());
    }

    protected void OnDestroy()
    {
        if (MonoSingleton<PoolManager>.IsInstantiated)
        {
            // Destroying the group by name removes both pools created in Start.
            MonoSingleton<PoolManager>.Instance.DestroyPoolGroup(POOL_GROUP_NAME);
        }
    }


    IEnumerator AnimationRoutine()
    {
        yield return null;

        AlphaIn();

        // 0.31 s lets the 0.3 s fade-in finish before the machine enters.
        yield return new WaitForSeconds(0.31f);

        AudioController.Play(ESFXs.SFX_Prestige_Appear.ToString());

        m_MachineAnimator.SetTrigger("In");

        var matchSequence = DOTween.Sequence();
        // The match animator enters m_HeightMatchDelay seconds after the machine, timed by DOTween
        // rather than by this coroutine.
        matchSequence.AppendInterval(m_HeightMatchDelay);
        matchSequence.OnComplete(()=> {
            m_MatchAnimator.SetTrigger("In");
        });

        yield return new WaitForSeconds(0.31f);

        AudioController.Play(ESFXs.SFX_Prestige_Loop_Saw.ToString());

        // With the default start rate of 20 this is 0.051 s, and 0.051 × 20 = 1.02 floors to one
        // spawn on the first frame, leaving 0.001 s.
        m_IconDeltaTime = 1 / m_IconsPerSecondStart + 0.001f; //so that it spawns 1 at the beginning

        int iconSpawned = 0;


        while (true)
        {
            // The rate follows a power curve of the elapsed fraction. With defaults 20, 200,
            // exponent 4 and 15 s, it is 20 + 180 × 0.5^4 = 31.25 icons/s at 7.5 s and 200 at 15
            // s.
            float iconsToSpawnPerSec = Mathf.Lerp(m_IconsPerSecondStart,
                m_IconsPerSecondEnd,
                Mathf.Pow(m_CurrentIconsTime / m_TotalShootIconTime, m_IconsPerSecondExp));


            // Several icons can spawn in one frame when the accumulator covers them, so high rates
            // are not held to one icon per frame.
            int iconsToSpawn = Mathf.FloorToInt(m_IconDeltaTime * iconsToSpawnPerSec);

            if (iconsToSpawn > 0)
            {
                // Only the time actually spent is subtracted, so the fractional remainder carries
                // into the next frame.
                m_IconDeltaTime -= 1 / iconsToSpawnPerSec * iconsToSpawn;

                for (int i = 0; i < iconsToSpawn; i++)
                {
                    // Only the second icon (count 1 before the increment) carries the flag that
                    // switches on the machine's Juice state when it arrives.
                    var startJuice = iconSpawned == 1;

                    iconSpawned++;
                    
                    SpawnSprite(startJuice);
                }
            }

            // The break comes after spawning, so the frame that reaches full time still spawns its
            // share.
            if (m_CurrentIconsTime >= m_TotalShootIconTime) break;

            m_CurrentIconsTime += Time.deltaTime;
            // The clamp keeps the Pow argument at or below 1, so the rate never passes
            // m_IconsPerSecondEnd.
            m_CurrentIconsTime = Mathf.Clamp(m_CurrentIconsTime, 0, m_TotalShootIconTime);

            m_IconDeltaTime += Time.deltaTime;

            yield return null;
        }


        yield return new WaitForSeconds(m_WaitForActiveTime);

        AudioController.Stop(ESFXs.SFX_Prestige_Loop_Saw.ToString());

        AudioController.Play(ESFXs.SFX_Prestige_Reward.ToString());

        m_MachineAnimator.SetTrigger("Active");

        m_MachineAnimator.SetBool("Juice", false); //just in case

        yield return new WaitForSeconds(m_MachineOpeningWaitTime);

        CurrencyFxParams fxParams = new CurrencyFxParams();
        fxParams.m_Callback = () =>
        {
            StartCoroutine(FinishPrestige());
        };
        fxParams.m_UseSlidingWallet = true;
        // Projects the currency spawn point through the first screen camera to give the fx its
        // screen start.
        fxParams.m_OverrideScreenStart = (Vector2)m_ScreenCameras[0].WorldToScreenPoint(m_CurrencySpawnLocation.position);
        fxParams.m_ForceTopDepth = true;

        // The reward is based on the stars left after subtracting the star cost of the planet
        // count the user chose.
        var gain = MonoSingleton<PrestigeManager>.Instance.CalculatePrestigePointRewardByStar(MonoSingleton<StarManager>.Instance.CurrentStars - MonoSingleton<PrestigeManager>.Instance.GetPlanetCostInStar(MonoSingleton<PrestigeManager>.Instance.PlanetBuyCountUserChoice), true);
        // FinishPrestige runs only through this fx's callback.
        MonoSingleton<GameFeedbackManager>.Instance.ShowCurrencyFx(gain, fxParams);
    }

    void SpawnSprite(bool aStartJuice)
    {
        m_IconsSpawned++;

        GameObject spriteGo = m_PoolGroup.GetInstance(m_SpritePoolId, null);
        UISprite sprite = spriteGo.GetComponent<UISprite>();
        // m_SpriteNames must not be empty; the int overload of Random.Range excludes the upper
        // bound, so every index it returns is valid.
        sprite.spriteName = m_SpriteNames[UnityEngine.Random.Range(0, m_SpriteNames.Count)];

        spriteGo.gameObject.SetActive(true);
        spriteGo.transform.parent = m_TemplateSprite.transform.parent;
        // Picks a random point on the segment between the two spawn sides.
        spriteGo.transform.localPosition = Vector3.Lerp(m_LeftSpawnSide.transform.localPosition, 
            m_RightSpawnSide.transform.localPosition, UnityEngine.Random.Range(0f, 1f));

        // Picks a uniform scale between m_MinScale and m_MaxScale.
        spriteGo.transform.localScale = Vector3.Lerp(new Vector3(m_MinScale, m_MinScale, m_MinScale), 
            new Vector3(m_MaxScale, m_MaxScale, m_MaxScale), 
            UnityEngine.Random.Range(0f, 1f));


        float currentLerp = 0f;

        Vector3 startPosition = spriteGo.transform.localPosition;
        Vector3 endPositionOffset = new Vector3(UnityEngine.Random.Range(-m_TargetOffsetX, m_TargetOffsetX), 0, 0);

        var sequence = DOTween.Sequence();
        // The icon is moved on each update by its own timer. The target is re-read every update,
        // so a moving m_SpriteTarget is followed. With the default exponent 5, the icon has
        // covered 0.5^5 ≈ 3% of the path at half time.
        sequence.OnUpdate(() =>
        {
            currentLerp += Time.deltaTime;
            currentLerp = Mathf.Clamp(currentLerp, 0, m_IconFloatTime);

            Vector3 target = m_SpriteTarget.localPosition + 
                endPositionOffset;

            Vector3 newPos = Vector3.Lerp(startPosition, 
                target, 
                Mathf.Pow(currentLerp / m_IconFloatTime, m_IconFloatTimeExp));

            spriteGo.transform.localPosition = newPos;
        });

        // The sequence contains nothing but this interval, so its length alone decides when
        // OnComplete releases the icon.
        sequence.AppendInterval(m_IconFloatTime + 0.01f);
        sequence.OnComplete(() =>
        {
            m_PoolGroup.ReleaseInstance(m_SpritePoolId, spriteGo);


            AudioController.Play(ESFXs.SFX_Prestige_Planet_Shredded.ToString());



            if (aStartJuice)
            {
                m_MachineAnimator.SetBool("Juice", true);
            }
        });

    }



    IEnumerator FinishPrestige()
    {
        m_MachineAnimator.SetTrigger("Out");

        AudioController.Play(ESFXs.SFX_Prestige_Disappear.ToString());

        // Waits 1.75 s for the Out animation before notifying the caller.
        yield return new WaitForSeconds(1.75f);

        FunctionUtil.SafeInvoke(m_OnAnimationDone);

    }

    void OnLevelFinishedLoading(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        StartCoroutine(WaitLevelWasLoaded());
    }


    IEnumerator WaitLevelWasLoaded()
    {
        // Holds the fade-out until the inter-planet transition has ended.
        while (MonoSingleton<ScreenManagerMobs>.Instance.IsInterPlanetTransitionActive())
        {
            yield return null;
        }
        AlphaOut();
    }


    void AlphaIn()
    {
        // Resetting to 0 makes the fade always start from invisible.
        SetOverallAlpha(0);

        Sequence sequence = DOTween.Sequence();
        sequence.Append(
        DOTween.To(() =>
        {
            return GetOverallAlpha;
        }, SetOverallAlpha, 1, 0.3f)
        );
    }


    public void AlphaOut()
    {
        // The tween's start value comes from m_OverallAlpha, not from this panel value.
        m_Panel.alpha = 1;

        Sequence sequence = DOTween.Sequence();
        sequence.Append(
        DOTween.To(() =>
        {
            return GetOverallAlpha;
        }, SetOverallAlpha, 0, 0.5f)
        );

        // Once the fade ends, the back-button blocker is removed, the pause keyed by m_PauseId is
        // lifted and the screen is hidden.
        sequence.OnComplete(() =>
        {
            BackButtonManager.RemoveBackButtonBlocker(this);

            if (MonoSingleton<GameManager>.IsInstantiated)
            {
                MonoSingleton<GameManager>.Instance.Paused(false, m_PauseId);
            }

            MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(this);
        });
    }


    float GetOverallAlpha
    {
        get { return m_OverallAlpha; }
    }

    /// <summary>
    /// Writes one alpha to the machine material's _Alpha property and to the panel, then caches it
    /// for the getter the fades start from.
    /// </summary>
    void SetOverallAlpha(float aAlpha)
    {
        m_MachineMultiSprite.GetMaterial().SetFloat("_Alpha", aAlpha);
        m_Panel.alpha = aAlpha;
        m_OverallAlpha = aAlpha;
    }

}
