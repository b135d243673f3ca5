/*
 * Plays a reward effect: pooled currency icons burst out from a screen point and fly into a wallet
 * display, whose number steps up as each icon lands. Each ShowCurrencyFX overload first finishes
 * any running effect. It then picks an icon count from the gain, takes that many sprites from the
 * pool and builds the list of wallet texts. Animate runs WaitCanPlay, which chooses a wallet,
 * waits out recent pauses and calls DoAnimation to build one DOTween sequence. IsBusy reads the
 * state these steps share: m_OverallSequence, m_IsPlaying and m_RefreshCoroutine.
 */
using UnityEngine;
using DG.Tweening;
using FrimaEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class CurrencyFX : UIScreen
{
  private const string POOL_NAME = "CurrencyFX pool";

  public Animator m_Animator;
  public UISprite m_PrestigeSpritePoolItem;
  public UISprite m_HardCurrencySpritePoolItem;
  public UISprite m_JuiceSpritePoolItem;
  public UISprite m_StarSpritePoolItem;

  public Transform m_AnimationParent;

  public float m_InitialRotationMin = -10f;
  public float m_InitialRotationMax = 10f;
  public float m_ScreenExpandRatio = 0.2f;
  public float m_MinExpandSizeRatio = 0.75f;
  public float m_MaxExpandSizeRatio = 1.25f;

  public float m_ExpandTime = 0.55f;
  public float m_PerSpriteMoveToWalletDelay = 0.05f;
  public float m_PerSpriteMoveToWalletPow = 4f;
  public float m_SpriteToWalletTime = 1.25f;

  public float m_InitialExpandDelay = 0.2f;

  public float m_FinalScaleRatio = 0.75f;

  public float m_SlidingInDelay = 1.50f;
  public float m_SlidingOutDelay = 2.00f;

  public float m_InDelay = 0.50f;
  public float m_OutDelay = 0.50f;

  public float m_MinScale = 0.5f;
  public float m_MaxScale = 1.5f;

  public int m_MinIconCount = 8;
  public int m_MaxIconCount = 24;

  bool m_IsPlaying;
  Sequence m_OverallSequence;
  /// <summary>
  /// These plain objects serve only as pool keys, compared by reference. Each icon type is added to
  /// the pool under its key in Start and released back under the same key.
  /// </summary>
  public static object m_PrestigeSpritePoolItemId = new object();
  public static object m_HardCurrencySpritePoolItemId = new object();
  public static object m_JuiceSpritePoolItemId = new object();
  public static object m_StarSpritePoolItemId = new object();

  private PoolGroup m_Pool;
  private Coroutine<object> m_RefreshCoroutine;
  public SlidingWalletUI m_SlidingWalletUi;
  private int m_startCulling;

  public override void InitInfos(object aInfos)
  {
  }

  void Start()
  {
    m_startCulling = 0;

    // All four icon pools are registered up front with m_MaxIconCount, and OnDestroy removes them
    // under the same keys.
    m_Pool = FrimaEngine.MonoSingleton<PoolManager>.Instance.GetPoolGroup(POOL_NAME);
    m_Pool.AddPool(m_PrestigeSpritePoolItem.gameObject, m_PrestigeSpritePoolItemId, m_MaxIconCount, null);
    m_Pool.AddPool(m_HardCurrencySpritePoolItem.gameObject, m_HardCurrencySpritePoolItemId, m_MaxIconCount, null);
    m_Pool.AddPool(m_JuiceSpritePoolItem.gameObject, m_JuiceSpritePoolItemId, m_MaxIconCount, null);
    m_Pool.AddPool(m_StarSpritePoolItem.gameObject, m_StarSpritePoolItemId, m_MaxIconCount, null);

    MonoSingleton<GameManager>.Instance.mOnApplicationFocus.Register(GameManagerOnFocus, this);

    // The object is active so that Start can run; it then hides itself after the first frame until
    // a ShowCurrencyFX call reactivates it.
    StartCoroutine(HideEndOfFrame());
  }

  private void GameManagerOnFocus(bool aIsFocussed)
  {
    // Acts only while an effect is queued or playing; a focus change then jumps the sequence to
    // its end through CleanStarFX.
    if (IsBusy == false  )
      return;

    CleanStarFX();
  }

  static string m_ReceiveHardCurrencySound = ESFXs.SFX_GUI_Feedback_ReceiveGem.ToString();
  static string m_ReceivePrestigeCurrencySound = ESFXs.SFX_GUI_Feedback_ReceivePrestige.ToString(); 
  private string ReceiveCurrencyToSoundString(ECurrencyUI aCurrencyType)
  {
    if (aCurrencyType == ECurrencyUI.HARD_CURRENCY)
      return m_ReceiveHardCurrencySound;

    if (aCurrencyType == ECurrencyUI.RELIC)
      return  m_ReceivePrestigeCurrencySound;

    // Other currency types have no landing sound, and DoAnimation skips empty names.
    return string.Empty;
  }
  public bool IsBusy
  {
    // Also true while WaitCanPlay is still waiting, so a queued effect that has not started yet
    // counts as busy.
    get { return m_IsPlaying || (m_RefreshCoroutine != null && !m_RefreshCoroutine.isDone); }
  }

  private IEnumerator HideEndOfFrame()
  {
    yield return new WaitForEndOfFrame();
    this.gameObject.SetActive(false);
  }

  protected override void OnDestroy()
  {
    base.OnDestroy();

    if (FrimaEngine.MonoSingleton<PoolManager>.IsInstantiated)
    {
      m_Pool.RemovePool(m_PrestigeSpritePoolItemId);
      m_Pool.RemovePool(m_HardCurrencySpritePoolItemId);
      m_Pool.RemovePool(m_JuiceSpritePoolItemId);
      m_Pool.RemovePool(m_StarSpritePoolItemId);
    }

    if (FrimaEngine.MonoSingleton<GameManager>.IsInstantiated) // nécessaire à cause de l'ordre de destruction des singletons
      MonoSingleton<GameManager>.Instance.mOnApplicationFocus.Unregister(GameManagerOnFocus);
  }

  void ClearLastAnimation()
  {
    // Completing with callbacks runs every pending icon callback and the OnComplete handler, which
    // returns sprites, stops the wallet and deactivates this object. Reactivation must come
    // afterwards, because Unity cannot start Animate's coroutine on an inactive object.
    DG.Tweening.TweenExtensions.Complete(m_OverallSequence, true);
    this.gameObject.SetActive(true);
  }

  public void ShowCurrencyFX(JuiceGain aJuiceGain, CurrencyFxParams fxParams, bool aForceVisual = false)
  {
    ClearLastAnimation();

    int currentIconCount = 0;

    // This is the fraction of the previous amount that was gained; it stays at 0.5 unless the
    // starting amount exceeds MobUnit(10, 1).
    double proportionalGain = 0.5;
    if (aJuiceGain.m_AmountBefore > new MobUnit(10, 1))
      proportionalGain = aJuiceGain.AmountGained / aJuiceGain.m_AmountBefore;

    // Small gains get one icon per unit, rounded up (2.3 gives 3), unless aForceVisual asks for
    // the maximum. Larger gains interpolate between the minimum and maximum by the gained
    // fraction, which Mathf.Lerp clamps to 0..1. With the defaults, a 25% gain gives 12 icons, and
    // gaining at least the previous amount gives 24.
    if (aJuiceGain.AmountGained <= m_MinIconCount) // clamping
    {
      if (aForceVisual)
        currentIconCount = m_MaxIconCount;
      else
      {
        var lAmountGained = aJuiceGain.AmountGained;
        currentIconCount = Mathf.CeilToInt(lAmountGained.ToFloat());
      }
    }
    else
    {
      currentIconCount = Mathf.CeilToInt(Mathf.Lerp(m_MinIconCount, m_MaxIconCount, (float)proportionalGain));        
    }
    
    List<UISprite> sprites = new List<UISprite>();
    for (int i = 0; i < currentIconCount; i++)
    {
      // Instances are parked far off-screen until DoAnimation places and shows them.
      var lInstance = m_Pool.GetInstance(m_JuiceSpritePoolItemId, Vector3.one * 99999f, Quaternion.identity, m_AnimationParent);
      UISprite lSprite = lInstance.GetComponent<UISprite>();
      sprites.Add(lSprite);
    }

    List<string> walletValues = new List<string>();
    // The list holds the start amount, then currentIconCount - 1 evenly spaced steps (the i = 0
    // step equals the start), then the final amount. That makes currentIconCount + 1 entries, and
    // the wallet advances one entry per landing icon.
    walletValues.Add(aJuiceGain.m_AmountBefore.ToString());
    for (int i = 0; i < currentIconCount - 1; i++)
    {
      MobUnit lMobUnit = aJuiceGain.AmountGained / (float)currentIconCount;
      MobUnit lAmount = aJuiceGain.m_AmountBefore + lMobUnit * i;

      string lCurrent = lAmount.ToString();
      walletValues.Add(lCurrent);
    }
    walletValues.Add(aJuiceGain.m_AmountAfter.ToString());

    AnimationValues animationValues = new AnimationValues
    {
      m_WalletValues = walletValues,
      m_aIconPoolId = m_JuiceSpritePoolItemId,
      m_CurrencyFxParams = fxParams,
      m_CurrencyType = ECurrencyUI.JUICE,
      m_Sprites = sprites
    };


    Animate(animationValues);
  }

  public void ShowCurrencyFX(HardCurrencyGain aHardCurrencyGain, CurrencyFxParams fxParams)
  {
    ClearLastAnimation();

    int currentIconCount = 0;
    // Up to m_MinIconCount, each unit of gain gets one icon. Above that, the count grows with log2
    // of the excess, rounded up and clamped. With the defaults, 40 gives 8 + log2(32) = 13 icons,
    // 9 gives 8, and any gain from 65544 up gives 24.
    if (aHardCurrencyGain.AmountGained <= m_MinIconCount) // clamping
    {
      currentIconCount = aHardCurrencyGain.AmountGained;
    }
    else
    {
      float lfIconAmount = m_MinIconCount + Mathf.Log(aHardCurrencyGain.AmountGained - m_MinIconCount, 2);
      currentIconCount = Mathf.CeilToInt(lfIconAmount);
      currentIconCount = Mathf.Clamp(currentIconCount, m_MinIconCount, m_MaxIconCount);
    }
    
    List<UISprite> sprites = new List<UISprite>();
    for (int i = 0; i < currentIconCount; i++)
    {
      var lInstance = m_Pool.GetInstance(m_HardCurrencySpritePoolItemId, Vector3.one * 99999f, Quaternion.identity, m_AnimationParent);
      UISprite lSprite = lInstance.GetComponent<UISprite>();
      sprites.Add(lSprite);
    }

    List<string> walletValues = CalculateNumericalWalletValues(aHardCurrencyGain.m_AmountBefore, aHardCurrencyGain.AmountGained, aHardCurrencyGain.m_AmountAfter, currentIconCount);

    AnimationValues animationValues;
    animationValues = new AnimationValues
    {
      m_WalletValues = walletValues,
      m_aIconPoolId = m_HardCurrencySpritePoolItemId,
      m_CurrencyFxParams = fxParams,
      m_CurrencyType = ECurrencyUI.HARD_CURRENCY,
      m_Sprites = sprites
    };

    Animate(animationValues);
  }

  //******************************************************
  // function: ShowCurrencyFX  
  public void ShowCurrencyFX(PrestigeGain aPrestigeGain, CurrencyFxParams fxParams)
  {
    ClearLastAnimation();

    int currentIconCount = 0;
    if (aPrestigeGain.AmountGained <= m_MinIconCount) // clamping
    {
      currentIconCount = aPrestigeGain.AmountGained;
    }
    else
    {
      float lfIconAmount = m_MinIconCount + Mathf.Log(aPrestigeGain.AmountGained - m_MinIconCount, 2);
      currentIconCount = Mathf.CeilToInt(lfIconAmount);
      currentIconCount = Mathf.Clamp(currentIconCount, m_MinIconCount, m_MaxIconCount);
    }

    List<UISprite> sprites = new List<UISprite>();
    for (int i = 0; i < currentIconCount; i++)
    {
      var lInstance = m_Pool.GetInstance(m_PrestigeSpritePoolItemId, Vector3.one * 99999f, Quaternion.identity, m_AnimationParent);
      UISprite lSprite = lInstance.GetComponent<UISprite>();
      sprites.Add(lSprite);
    }

    List<string> walletValues = CalculateNumericalWalletValues(aPrestigeGain.m_AmountBefore, aPrestigeGain.AmountGained, aPrestigeGain.m_AmountAfter, currentIconCount);

    AnimationValues animationValues;
    animationValues = new AnimationValues
    {
      m_WalletValues = walletValues,
      m_aIconPoolId = m_PrestigeSpritePoolItemId,
      m_CurrencyFxParams = fxParams,
      m_CurrencyType = ECurrencyUI.RELIC,
      m_Sprites = sprites
    };

    Animate(animationValues);
  }

  //******************************************************
  // function: ShowCurrencyFX  
  public void ShowCurrencyFX(StarGain aStarGain, CurrencyFxParams fxParams)
  {
    ClearLastAnimation();

    int currentIconCount = 0;
    // Uses the same log-scaled icon count as the hard-currency and prestige overloads.
    if (aStarGain.StarsGained <= m_MinIconCount) // clamping
    {
      currentIconCount = aStarGain.StarsGained;
    }
    else
    {
      float lfIconAmount = m_MinIconCount + Mathf.Log(aStarGain.StarsGained - m_MinIconCount, 2);
      currentIconCount = Mathf.CeilToInt(lfIconAmount);
      currentIconCount = Mathf.Clamp(currentIconCount, m_MinIconCount, m_MaxIconCount);
    }

    List<UISprite> sprites = new List<UISprite>();
    for (int i = 0; i < currentIconCount; i++)
    {
      var lInstance = m_Pool.GetInstance(m_StarSpritePoolItemId,
          UnityEngine.Vector3.one * 99999f, 
          UnityEngine.Quaternion.identity, 
          m_AnimationParent);
      UISprite lSprite = lInstance.GetComponent<UISprite>();
      sprites.Add(lSprite);
    }

    var walletValues = CalculateNumericalWalletValues(aStarGain.StarsBefore, aStarGain.StarsGained, aStarGain.StarsAfter, currentIconCount);

    AnimationValues animationValues;
    animationValues = new AnimationValues
    {
      m_WalletValues = walletValues,
      m_aIconPoolId = m_StarSpritePoolItemId,
      m_CurrencyFxParams = fxParams,
      m_CurrencyType = ECurrencyUI.STAR,
      m_Sprites = sprites
    };

    Animate(animationValues);
  }

  public void CleanStarFX()
  {
    // An already finished sequence is left alone. Otherwise the sequence jumps to its end and
    // fires all pending callbacks, leaving the wallet and pool in their final state.
    if (!m_OverallSequence.IsComplete())
      m_OverallSequence.Complete(true);
  }

  private List<string> CalculateNumericalWalletValues(int amountBefore, int amountGained, int amountAfter, int numberOfIcons)
  {
    List<string> walletValues = new List<string>();
    // For two or more icons this yields exactly numberOfIcons strings: the start, numberOfIcons -
    // 2 rounded-up steps, and the final amount. For example, a start of 10, a gain of 4 and 4
    // icons give 10, 11, 12, 14. With 0 or 1 icons, only the start and final values are returned.
    walletValues.Add(amountBefore.ToString());
    for (int i = 1; i < numberOfIcons - 1; i++)
    {
      float lMobUnit = (float)amountGained / (float)numberOfIcons;
      float lAmount = amountBefore + lMobUnit * i;

      string lCurrent = Mathf.CeilToInt(lAmount).ToString();
      walletValues.Add(lCurrent);
    }
    walletValues.Add(amountAfter.ToString());
    return walletValues;
  }

  private void Animate(AnimationValues aVal)
  {
    // Stored so that IsBusy can tell whether WaitCanPlay has finished.
    m_RefreshCoroutine = this.StartCoroutine<object>(WaitCanPlay(aVal));
  }

  IEnumerator WaitCanPlay(AnimationValues aVal)
  {
    bool useSlidingWallet = false;
    WalletUI wallet;

    // The sliding wallet is used when the caller asks for it or when no wallet is found for this
    // currency and wallet type. A lookup that returns the sliding wallet itself is handled the
    // same way, so its In/Out animation still plays.
    if (aVal.m_CurrencyFxParams.m_UseSlidingWallet || WalletUI.GetForAnimation(aVal.m_CurrencyType, aVal.m_CurrencyFxParams.MWalletType) == null || WalletUI.GetForAnimation(aVal.m_CurrencyType, aVal.m_CurrencyFxParams.MWalletType) == m_SlidingWalletUi)
    {
      wallet = m_SlidingWalletUi;
      useSlidingWallet = true;
    }
    else
    {
      wallet = WalletUI.GetForAnimation(aVal.m_CurrencyType, aVal.m_CurrencyFxParams.MWalletType);
    }

    // The wallet receives its value list before the waits below, ahead of the first landing icon.
    wallet.StartAnimation(aVal.m_CurrencyType, aVal.m_WalletValues);

    // wait for not in pause
    while (MonoSingleton<MainManager>.Instance.TimeSinceLastPause <= 1.5f)
    {
      // Loops one frame at a time until more than 1.5 seconds have passed since the last pause.
      yield return null;
    }

    // wait for not in hud status bar animation and for widget anchor update
    yield return null;
    yield return null;

    DoAnimation(aVal, wallet, useSlidingWallet);
  }

  void DoAnimation(AnimationValues aVal, WalletUI aWallet, bool aUseSlidingWallet)
  {
    // The first screen camera's depth is saved here and restored in OnComplete, because
    // m_ForceTopDepth raises it to 100 for the length of the effect.
    float startDepth = m_ScreenCameras[0].depth;
    if (aVal.m_CurrencyFxParams.m_ForceTopDepth)
    {
      m_ScreenCameras[0].depth = 100.00f;
    }

    // Keeps the back button blocked until OnComplete removes the blocker.
    BackButtonManager.AddBackButtonBlocker(this);

    m_IsPlaying = true;
    m_OverallSequence = DOTween.Sequence();

    // With the sliding wallet, the overall sequence first triggers the In animation and waits
    // m_SlidingInDelay before the icon part begins.
    if (aUseSlidingWallet)
      m_OverallSequence.AppendCallback(() =>
      {
        m_Animator.SetTrigger("In");
      })
      .AppendInterval(m_SlidingInDelay);

    float rotationIter = 0.0f;
    
    for (int i = 0; i < aVal.m_Sprites.Count; i++)
    {
      UISprite lSprite = aVal.m_Sprites[i];
      lSprite.gameObject.SetActive(true);
      lSprite.transform.parent = m_AnimationParent;
      Vector2 screenSpawnPosition;

      // Icons start at the caller's screen point, or by default at the camera's centre, converted
      // to world space by the first screen camera.
      if (aVal.m_CurrencyFxParams.m_OverrideScreenStart.HasValue)
      {
        screenSpawnPosition = aVal.m_CurrencyFxParams.m_OverrideScreenStart.Value;
      }
      else
      {
        screenSpawnPosition = new Vector3(m_ScreenCameras[0].pixelWidth / 2f, m_ScreenCameras[0].pixelHeight / 2f);
      }
      var spawnPosition = m_ScreenCameras[0].ScreenToWorldPoint((Vector3)screenSpawnPosition);
      lSprite.gameObject.transform.position = spawnPosition;

      var localScale = Vector3.one * UnityEngine.Random.Range(m_MinScale, m_MaxScale);
      if (i == aVal.m_Sprites.Count - 1)
      {
        lSprite.transform.localScale = Vector3.one * m_MaxScale;
      }
      lSprite.transform.localRotation = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(m_InitialRotationMin, m_InitialRotationMax));

      Sequence lIndividualSequence = DOTween.Sequence();

      lIndividualSequence.AppendInterval(m_InitialExpandDelay);
      float coeffExpand = 1.0f;
      // A lone icon gets a zero expand distance, so its expand step ends at m_AnimationParent's
      // local origin.
      if (aVal.m_Sprites.Count <= 1)
        coeffExpand = 0f;

      // Each icon's direction is a random 90 to 150 degrees plus the sum of all earlier random
      // angles, so successive icons fan out around the circle. For example, draws of 100 and 120
      // place the first two icons at 100 and 220 degrees.
      float lAngle = UnityEngine.Random.Range(90.0f, 150.0f);
      float lOutwardAngle = lAngle + rotationIter;
      rotationIter = rotationIter + lAngle;
      float coeffRandomSize = UnityEngine.Random.Range(m_MinExpandSizeRatio,m_MaxExpandSizeRatio);
      float coeffIconScale = Mathf.Min(Screen.width, Screen.height);
      // The distance scales with the smaller screen side. On a 1920x1080 screen with ratio 0.2 and
      // a size factor of 1, the offset is 216 units from the parent's local origin.
      float lExpandDistance = m_ScreenExpandRatio * coeffRandomSize * coeffIconScale * coeffExpand;
      var lDiffusion = Quaternion.Euler(0f, 0f, lOutwardAngle) * UnityEngine.Vector3.up * lExpandDistance;
      var relativePosition = UnityEngine.Vector3.zero + lDiffusion;
      // The expand time grows with the icon index and is then raised to
      // m_PerSpriteMoveToWalletPow. With the defaults, icon 0 takes 0.55^4 ≈ 0.09 s and icon 10
      // takes 1.05^4 ≈ 1.22 s, so later icons spread more slowly and land later.
      var moveToTime = m_ExpandTime + (i * m_PerSpriteMoveToWalletDelay);

      moveToTime = Mathf.Pow(moveToTime, m_PerSpriteMoveToWalletPow);

      lIndividualSequence.Append(lSprite.transform.DOLocalMove(relativePosition, moveToTime).SetEase(Ease.InOutCirc));
      lSprite.transform.localScale = Vector3.zero;
      lIndividualSequence.Join(lSprite.transform.DOScale(localScale, moveToTime).SetEase(Ease.InOutCirc));
      Vector3 walletSpritePosition = aWallet.m_IconTarget.position; 

      // The wallet icon is rendered by another camera. Its position is therefore converted to
      // screen space through the wallet panel's camera, then back to world space through this
      // screen's camera.
      Vector2 walletSpriteScreenPosition = aWallet.GetWalletSprite.Panel.mCam.WorldToScreenPoint(walletSpritePosition);
      var walletWorldPosition = m_ScreenCameras[0].ScreenToWorldPoint((Vector3)walletSpriteScreenPosition);
      lIndividualSequence.Append(lSprite.transform.DOMove(walletWorldPosition, m_SpriteToWalletTime).SetEase(Ease.InOutCubic));
      lIndividualSequence.Join(lSprite.transform.DOScale(aWallet.GetWalletSprite.transform.localScale * m_FinalScaleRatio, m_SpriteToWalletTime).SetEase(Ease.InOutCubic));
      lIndividualSequence.Join(lSprite.transform.DORotate(aWallet.GetWalletSprite.transform.eulerAngles, m_SpriteToWalletTime).SetEase(Ease.InOutCubic));

      // Runs as each icon lands: it parks and hides the icon, returns it to its pool, advances the
      // wallet text one step and plays the currency's sound if it has one.
      lIndividualSequence.AppendCallback(() =>
      {
        lSprite.transform.position = Vector3.one * 99999f;
        lSprite.gameObject.SetActive(false);

        m_Pool.ReleaseInstance(aVal.m_aIconPoolId, lSprite.gameObject);
        aWallet.ShowNextAnimationValue();
        var lSound = ReceiveCurrencyToSoundString(aVal.m_CurrencyType);
        if(!string.IsNullOrEmpty(lSound))
          AudioController.Play(lSound);
      });
      // Each icon's sequence is joined into the overall sequence, so the icons animate
      // concurrently rather than one after another.
      m_OverallSequence.Join(lIndividualSequence);
    }

    if (aUseSlidingWallet)
      m_OverallSequence.AppendInterval(m_SlidingInDelay).AppendCallback(() =>
      {
        m_Animator.SetTrigger("Out");
      });

    // OnComplete undoes DoAnimation's setup: it removes the blocker, notifies the caller, hides
    // the object, stops the wallet, clears the busy flag and restores the camera depth.
    m_OverallSequence.AppendInterval(m_OutDelay)
      .OnComplete(() =>
      {
        BackButtonManager.RemoveBackButtonBlocker(this);
        FunctionUtil.SafeInvoke(aVal.m_CurrencyFxParams.m_Callback);
        this.gameObject.SetActive(false);
        aWallet.StopAnimation();
        m_IsPlaying = false;
        m_ScreenCameras[0].depth = startDepth;
        if (m_startCulling != 0)
        {
          m_ScreenCameras[0].cullingMask = m_startCulling;
        }
      });
  }
}
