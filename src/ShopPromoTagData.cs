/*
 * Serializable ids and text colors that describe one shop promo tag.
 */
using UnityEngine;

[System.Serializable]
public class ShopPromoTagData
{
    public string m_TemplateId;
    public string m_SpriteId;
    public string m_LocId;
    public Color m_TextColor;
    public Color m_TextOutlineColor;
}
