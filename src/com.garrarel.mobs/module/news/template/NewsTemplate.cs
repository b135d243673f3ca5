/*
 * Serializable data template for a news item: localization ids for title, subtitle and text, an
 * integer news type, a forceShow flag, and contentId and icon strings, all printed by ToString.
 */
using System;
using com.garrarel.snowstorm.template;
using frima.localization.driver.messaging;
using Object = System.Object;

namespace com.garrarel.mobs.module.news.template
{
	[Serializable]
	public class NewsTemplate : Template
    {
        public LocalizationId titleLocId;
        public LocalizationId subtitleLocId;
        public LocalizationId textLocId;
        public int newsType;
        public bool forceShow;
        public string contentId;
        public string icon;
        
        public override string ToString()
        {
            return "[NewsTemplate titleLocId=\"" + titleLocId  + "\", subtitleLocId=\"" + subtitleLocId + "\", textLocId=\"" + textLocId + "\", newsType=\"" + newsType + "\", forceShow=\"" + forceShow + "\", contentId=\"" + contentId + "\", icon=\"" + icon + "\"]";
        }


	}
}
