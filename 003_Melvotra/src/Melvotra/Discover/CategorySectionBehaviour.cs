/*
 * Same flow as the banner section but for "categories" replies: type check, title from data index
 * 1, items from data index 2, then placeholders are replaced with banner views built with
 * BannerData's flag set to true.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melvotra.Discover
{
    public class CategorySectionBehaviour : SectionBehaviour<BannerBehaviour, BannerData>
    {
        protected override bool ProcessData(JSONObject jo)
        {
            string sectionType = jo.list[1].str;
            if (sectionType != "categories") 
            {
                Debug.LogError("Section id " + Id + " type mismatch. Got \"" + sectionType + "\", \"categories\" expected."); 
                // Any false return here leads the base coroutine to remove the section.
                return false;
            }

            if(jo.list[2].list.Count == 0)
            {
                Debug.LogError("Section id " + Id + " data is empty");
                return false;
            }

            TitleCaption = jo.list[2].list[1].str;
            CurrentSectionType = DiscoverPanelBehaviour.SectionType.Categories; // as the other sections set theirs: "see all" asks for the category

            JSONObject categories = jo.list[2].list[2];

            if(categories.list.Count == 0)
            {
                Debug.LogError("Section id " + Id + " is empty");
                return false;
            }

            List<BannerData> dataItems = new List<BannerData>();
            foreach (JSONObject category in categories.list)
            {
                dataItems.Add(new BannerData(category, true));
            }

            // Clearing first removes the preloading placeholders before the real items are added.
            ClearContent();
            AddItems(dataItems);
            return true;
        }
    }
}
