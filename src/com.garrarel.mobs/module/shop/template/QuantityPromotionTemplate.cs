/*
 * Serializable promotion template that refers to a shop article by its template id and gives it a
 * new integer quantity.
 */
using System;
using com.garrarel.snowstorm.template;

namespace com.garrarel.mobs.module.shop.template
{
	[Serializable]
	public class QuantityPromotionTemplate : Template
    {
        public string shopArticleTemplateId;
        public int newQuantity;

        public override string ToString()
        {
            return "[QuantityPromotionTemplate shopArticleTemplateId=\"" + shopArticleTemplateId + "\", newQuantity=\"" + newQuantity + "\"]";
        }
   	}
}
