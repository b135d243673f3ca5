/*
 * Serializable promotion template that refers to a shop article by its template id and gives that
 * article a new integer price.
 */
using System;
using com.garrarel.snowstorm.template;

namespace com.garrarel.mobs.module.shop.template
{
	[Serializable]
	public class PricePromotionTemplate : Template
    {
        public string shopArticleTemplateId;
        public int newPrice;
        
        public override string ToString()
        {
            return "[PricePromotionTemplate shopArticleTemplateId=\"" + shopArticleTemplateId + "\", newPrice=\"" + newPrice + "\"]";
        }

	}
}
