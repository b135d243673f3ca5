/*
 * Serializable data template for a shop article: localization ids for name and description, a
 * Reward, a currency template id, an integer price, an external product id, a tag template id and
 * an integer icon code. ToString prints all of them.
 */
using System;
using com.garrarel.snowstorm.template;
using frima.localization.driver.messaging;
using com.garrarel.mobs.module.commons.template;

namespace com.garrarel.mobs.module.shop.template
{
	[Serializable]
	public class ShopArticleTemplate : Template
    {
        public LocalizationId nameLocId;
        public LocalizationId descLocId;
        public Reward reward;
        public string currencyTemplateId;
        public int price;
        public string externalProductId;
        public string tagTemplateId;
        public int articleIcon;
       
        public override string ToString()
        {
            return "[ShopArticleTemplate nameLocId=\"" + nameLocId + "\", descLocId=\"" + descLocId  + "\", reward=\"" + reward  + "\", currencyTemplateId=\"" + currencyTemplateId + "\", price=\"" + price + "\", externalProductId=\"" + externalProductId + "\", tagTemplateId=\"" + tagTemplateId + "\", articleIcon=\"" + articleIcon + "\"]";
        }
	}
}
