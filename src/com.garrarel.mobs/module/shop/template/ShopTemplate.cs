/*
 * Serializable shop layout: a ShopTemplate holds a list of ShopArticleInfo entries, each naming a
 * shop article id and an integer position. Both types have a ToString that prints their fields.
 */
using System;
using System.Collections.Generic;
using com.garrarel.snowstorm.template;

namespace com.garrarel.mobs.module.shop.template
{
	[Serializable]
	public class ShopArticleInfo
	{
		public string	shopArticleId;
		public int 		position;

		public override string ToString()
		{
			return "[ShopArticleInfo shopArticleId=\"" + shopArticleId + "\", position=\"" + position + "\"]";
		}
	}

	[Serializable]
	public class ShopTemplate : Template
	{
		public List<ShopArticleInfo> shopArticleList;

		public override string ToString()
		{
			return "[ShopTemplate shopArticleList=\"" + shopArticleList + "\"]";
		}
	}
}
