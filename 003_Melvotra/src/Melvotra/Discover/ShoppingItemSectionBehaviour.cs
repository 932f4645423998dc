/*
 * Same flow as the masterpiece section but for "songs_and_bundles" or "wishlist" replies. Items
 * are built with the current shop instrument id, each item records its view, and "see all" hands
 * the panel cloned items.
 */
using System.Linq;
using UnityEngine;

namespace Melvotra.Discover
{
    public class ShoppingItemSectionBehaviour : SectionBehaviour<ShoppingItemBehaviour, ShoppingItem>
    {         
        protected override bool ProcessData(JSONObject jo)
        {
            string type = jo.list[1].str;
            if (type != "songs_and_bundles" && type != "wishlist") 
            {
                Debug.LogError("Section id " + Id + " type mismatch. Got \"" + type + "\". \"songs_and_bundles\" or \"wishlist\" expected.");
                return false;
            }

            if(jo.list[2].list.Count == 0)
            {
                Debug.LogError("Section id " + Id + " data is empty");
                return false;
            }

            TitleCaption = jo.list[2].list[1].str;

            JSONObject songs = jo.list[2].list[2];

            if(songs.list.Count==0)
            {
                Debug.LogError("Section id " + Id + " is empty");
                return false;
            }

            // Any type that passed the check but is not "wishlist" is treated as Songs.
            CurrentSectionType = type == "wishlist" ? DiscoverPanelBehaviour.SectionType.Wishlist : DiscoverPanelBehaviour.SectionType.Songs;

            // The shop instrument id is read once per song entry, not once per section.
            var dataItems = songs.list.Select(songsJo => ShoppingItem.FromIGetQuickSongs(songsJo, BasicObjects.Instance.SettingsManager.GetShopInstrumentId())).ToList();

            ClearContent();
            AddItems(dataItems);

            return true;
        }

        protected override ShoppingItemBehaviour AddItem(ShoppingItem data, bool doUpdateSize = true)
        {
            ShoppingItemBehaviour songBehaviour = base.AddItem(data, doUpdateSize);
            if(data != null)
            {
                data.ShoppingItemBeh = songBehaviour;
            }
            return songBehaviour;
        }

        public override void SetSectionPanelData()
        {
            BasicObjects.Instance.ScreenManager.Discover.SectionPanel.SetData(Id, TitleCaption, CurrentSectionType, GetStartingItems());
        }

        /// <summary>
        /// Builds the array from each view's Item through Clone(), not from the shown instances.
        /// </summary>
        protected ShoppingItem[] GetStartingItems()
        {
            return items.Select(sib => sib.Item.Clone()).ToArray();
        }
    }
}
