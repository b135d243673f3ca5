/*
 * Fills a pooled section-title row from its data before the base unpool runs: special sections get
 * orange decoration lines, others teal, and the title is white either way.
 */
using UnityEngine;

public class UpgradeScreenTitleContent : ScrollableRenderer
{
	public UILabel m_Title;

	public UISprite m_DecoLine;

    public UISprite m_DecoLine2;

    public override void OnUnPool(object aDataModel)
	{
		// The pooled model must be a TitleScrollData, or the cast throws.
		m_Title.text = ((UpgradeScreen.TitleScrollData)aDataModel).m_Title;
	
		if(((UpgradeScreen.TitleScrollData)aDataModel).m_isSpecial)
		{
			m_DecoLine.color = new Color(1f, 0.6f, 0f, 1f);
            m_DecoLine2.color = new Color(1f, 0.6f, 0f, 1f);
            m_Title.color = new Color(1f, 1f, 1f, 1f);
		}
		else
		{
			m_DecoLine.color = new Color(0.023f, 1f, 0.8f, 1f);
            m_DecoLine2.color = new Color(0.023f, 1f, 0.8f, 1f);
            m_Title.color = new Color(1f, 1f, 1f, 1f);
		}

		base.OnUnPool(aDataModel);
	}
}
