/*
 * Base class for pooled upgrade-screen rows. Unpooling shows the row with its scroll data and
 * refreshes it, pooling hides it, and subclasses override RefreshDisplay and OnButtonClick.
 * m_Shown tracks whether the row is shown, and SetTints recolors only while the row is shown and
 * active.
 */
using FrimaEngine;
using UnityEngine;

public class UpgradeScreenBaseContent : ScrollableRenderer
{
    #region Members

    protected bool m_Shown = false;
    public Color m_EnabledTint = new Color(1f, 1f, 1f, 1f);
    public Color m_DisabledTint = new Color(0.5f, 0.5f, 0.5f, 1f);

    #endregion

    #region Methods

    public override void OnUnPool(object aDataModel)
    {
        base.OnUnPool(aDataModel);
        // The pooled model must be an UpgradeScreen.ScrollData, or the cast throws.
        Show((UpgradeScreen.ScrollData)aDataModel);
    }

    public override void OnPool()
    {
        Hide();
        base.OnPool();
    }

    public virtual void Show(UpgradeScreen.ScrollData aScrollData)
    {
        m_Shown = true;
        gameObject.SetActive(true);
        RefreshDisplay();
    }

    public virtual void Hide()
    {
        m_Shown = false;
        gameObject.SetActive(false);
    }

    public virtual void RefreshDisplay()
    {
    }

    protected virtual void OnButtonClick()
    {
        RefreshDisplay();
    }

    protected void SetTints(UISprite a_Icon, bool aEnabled)
    {
        if (m_Shown && gameObject != null && gameObject.activeSelf)
        {
            Color tint = aEnabled ? m_EnabledTint : m_DisabledTint;
            // Only the RGB channels come from the tint, so the icon keeps its own alpha. The
            // parent sprite, if it has one, gets the same color.
            tint.a = a_Icon.color.a;
            a_Icon.color = tint;

            UISprite parentSprite = a_Icon.parent.GetComponent<UISprite>();
            if (parentSprite != null)
            {
                parentSprite.color = tint;
            }
        }
    }

    protected void SetPromoTag(UISprite a_TagSprite, UILabel a_TagLabel, ShopPromoTagData a_TagData, string a_ReplaceParam = null)
    {
        a_TagSprite.enabled = true;
        a_TagSprite.gameObject.SetActive(true);
        a_TagSprite.spriteName = a_TagData.m_SpriteId;
        a_TagSprite.MarkAsChanged();

        // A non-empty replacement parameter is passed into the localized string; otherwise the
        // plain string is used.
        if (!string.IsNullOrEmpty(a_ReplaceParam))
        {
            a_TagLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_SHOP, a_TagData.m_LocId, a_ReplaceParam);
        }
        else
        {
            a_TagLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_SHOP, a_TagData.m_LocId);
        }

        a_TagLabel.enabled = true;
        a_TagLabel.color = a_TagData.m_TextColor;
        a_TagLabel.effectColor = a_TagData.m_TextOutlineColor;
    }

    #endregion    
}
