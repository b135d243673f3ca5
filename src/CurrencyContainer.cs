/*
 * Keeps a currency bar's three labels in step with CurrencyManager and pins its widget to the
 * parent's rect. Start only flags the anchors; the first Update applies them once. After that,
 * every frame compares the cached amounts against the manager and rewrites a label only when its
 * amount changed.
 */
using UnityEngine;
using FrimaEngine;

public class CurrencyContainer : MonoBehaviour
{
  public UILabel m_HardCurrencyLabel;
  public UILabel m_SoftCurrencyLabel;
  public UILabel m_PrestigeCurrencyLabel;
  public UIWidget m_UIWidget;

  /// <summary>
  /// Anchors follow NGUI's scheme: relative picks a point along the parent's edge span (1 is the
  /// right or top edge) and absolute adds an offset. The defaults give a strip 1338 wide and 152
  /// tall at the parent's top-right corner.
  /// </summary>
  [Range(0f, 1f)]
  public float m_AnchorLeftRelative = 1f;
  public int m_AnchorLeftAbsolute = -1338;
  [Range(0f, 1f)]
  public float m_AnchorRightRelative = 1f;
  public int m_AnchorRightAbsolute = 0;
  [Range(0f, 1f)]
  public float m_AnchorBottomRelative = 1f;
  public int m_AnchorBottomAbsolute = -152;
  [Range(0f, 1f)]
  public float m_AnchorTopRelative = 1f;
  public int m_AnchorTopAbsolute = 0;

  private bool m_NeedAnchorUpdate;

  /// <summary>
  /// These start at -1 so the first Update sees a difference from any real amount and writes all
  /// three labels.
  /// </summary>
  private MobUnit m_DisplayedSoftCurrency = new MobUnit(-1, -1);
  private int m_DisplayedPrestigeCurrency = -1;
  private int m_DisplayedHardCurrency = -1;

  void Awake()
  {

  }

  void Start()
  {
    transform.localScale = new Vector3(1, 1, 1);

    // The anchors are applied on the first Update rather than here; the flag makes that happen
    // exactly once.
    m_NeedAnchorUpdate = true;
    m_HardCurrencyLabel.text = "0";
  }

  // Update is called once per frame
  void Update()
  {
    if (m_NeedAnchorUpdate)
    {
      UpdateAnchors();
      m_NeedAnchorUpdate = false;
    }

    if (m_DisplayedHardCurrency != MonoSingleton<CurrencyManager>.Instance.HardCurrency)
    {
      m_DisplayedHardCurrency = MonoSingleton<CurrencyManager>.Instance.HardCurrency;
      m_HardCurrencyLabel.text = m_DisplayedHardCurrency.ToString();
    }

    if (m_DisplayedSoftCurrency != MonoSingleton<CurrencyManager>.Instance.JuiceQuantity)
    {
      m_DisplayedSoftCurrency = MonoSingleton<CurrencyManager>.Instance.JuiceQuantity;
      m_SoftCurrencyLabel.text = m_DisplayedSoftCurrency.ToString();
    }

    if (m_DisplayedPrestigeCurrency != MonoSingleton<CurrencyManager>.Instance.PrestigePoint)
    {
      m_DisplayedPrestigeCurrency = MonoSingleton<CurrencyManager>.Instance.PrestigePoint;
      m_PrestigeCurrencyLabel.text = m_DisplayedPrestigeCurrency.ToString();
    }
  }

  private void UpdateAnchors()
  {
    // The parent is expected to carry a UIRect, and all four widget edges are tied to it.
    UIRect rect = transform.parent.GetComponent<UIRect>();

    m_UIWidget.leftAnchor.target = transform.parent;
    m_UIWidget.leftAnchor.rect = rect;
    m_UIWidget.leftAnchor.relative = m_AnchorLeftRelative;
    m_UIWidget.leftAnchor.absolute = m_AnchorLeftAbsolute;

    m_UIWidget.rightAnchor.target = transform.parent;
    m_UIWidget.rightAnchor.rect = rect;
    m_UIWidget.rightAnchor.relative = m_AnchorRightRelative;
    m_UIWidget.rightAnchor.absolute = m_AnchorRightAbsolute;

    m_UIWidget.bottomAnchor.target = transform.parent;
    m_UIWidget.bottomAnchor.rect = rect;
    m_UIWidget.bottomAnchor.relative = m_AnchorBottomRelative;
    m_UIWidget.bottomAnchor.absolute = m_AnchorBottomAbsolute;

    m_UIWidget.topAnchor.target = transform.parent;
    m_UIWidget.topAnchor.rect = rect;
    m_UIWidget.topAnchor.relative = m_AnchorTopRelative;
    m_UIWidget.topAnchor.absolute = m_AnchorTopAbsolute;

    m_UIWidget.UpdateAnchors();
    // After this one forced update, the widget recomputes its anchors only when it is enabled, not
    // every frame.
    m_UIWidget.updateAnchors = UIRect.AnchorUpdate.OnEnable;
  }
}
