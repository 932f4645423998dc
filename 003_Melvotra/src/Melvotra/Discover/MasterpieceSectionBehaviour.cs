/*
 * Turns a "masterpieces" or "free_scores" reply into shopping item views, and records on each item
 * the view that shows it. One class serves both types; CurrentSectionType records which of the two
 * it got. On "see all", the section panel gets the results of Clone() on each shown item rather
 * than the section's own instances.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Melvotra.Discover
{
    public class MasterpieceSectionBehaviour : SectionBehaviour<ShoppingItemBehaviour, ShoppingItem>
    {
        protected override bool ProcessData(JSONObject jo)
        {
            string type = jo.list[1].str;
            if (type != "masterpieces" && type != "free_scores") 
            {
                Debug.LogError("Section id " + Id + " type mismatch." +
                    "Got \"" + type + "\", \"masterpieces\" or \"free_scores\" expected.");
                return false;
            }

            if(jo.list[2].list.Count == 0)
            {
                Debug.LogError("Section id " + Id + " data is empty");
                return false;
            }

            TitleCaption = jo.list[2].list[1].str;

            JSONObject masterpieces = jo.list[2].list[2];

            if(masterpieces.list.Count==0)
            {
                // Unlike the other checks this only logs at info level, but the false return still
                // removes the section.
                Debug.Log("Section id " + Id + " is empty");
                return false;
            }

            // Any type that passed the check but is not "free_scores" is treated as
            // "masterpieces".
            CurrentSectionType = type == "free_scores" ? DiscoverPanelBehaviour.SectionType.FreeScores : DiscoverPanelBehaviour.SectionType.Masterpieces;

            List<ShoppingItem> dataItems = new List<ShoppingItem>();
            foreach (JSONObject masterpieceJo in masterpieces.list)
            {
                ShoppingItem dataItem = ShoppingItem.FromIQuickMasterpiece(masterpieceJo);
                dataItems.Add(dataItem);
            }
            
            ClearContent();
            AddItems(dataItems);

            return true;
        }

        protected override ShoppingItemBehaviour AddItem(ShoppingItem data, bool doUpdateSize = true)
        {
            ShoppingItemBehaviour productBehaviour = base.AddItem(data, doUpdateSize);
            // Data is null for preloading placeholders, which have no item to link back to.
            if(data != null)
            {
                data.ShoppingItemBeh = productBehaviour;
            }
            return productBehaviour;
        }

        public override void SetSectionPanelData()
        {
            BasicObjects.Instance.ScreenManager.Discover.SectionPanel.SetData(Id, TitleCaption, CurrentSectionType, GetStartingItems());
        }

        /// <summary>
        /// Builds the array from each view's Item through Clone(), so the panel is not handed the
        /// instances this section shows.
        /// </summary>
        protected ShoppingItem[] GetStartingItems()
        {
            return items.Select(sib => sib.Item.Clone()).ToArray();
        }
    }

}
