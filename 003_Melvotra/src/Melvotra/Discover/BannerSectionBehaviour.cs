/*
 * Turns a "banners" section reply into banner views, and can keep one notification banner pinned
 * at the top of the same scroll layout. ProcessData checks the type string at index 1 and reads
 * the title and items from the array at index 2. It then rebuilds the view with the base
 * ClearContent and AddItems. ClearContent is overridden so that a rebuild destroys every other
 * child but puts the notification banner back into the emptied layout first, which keeps it above
 * the banners. ShowNotificationBanner creates or removes that banner at any time.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Melvotra;
using UnityEngine.UI;

namespace Melvotra.Discover
{
    public class BannerSectionBehaviour : SectionBehaviour<BannerBehaviour, BannerData>
    {
        public GameObject NotificationBannerPrefab;

        /// <summary>
        /// Null while no notification banner is shown; only ShowNotificationBanner sets or clears
        /// it.
        /// </summary>
        [CanBeNull]
        private GameObject NotificationBanner;

        /// <summary>
        /// Returning false makes the base coroutine remove this section from the Discover panel.
        /// The data array needs at least three entries: 1 is the title and 2 is the banner list.
        /// </summary>
        protected override bool ProcessData(JSONObject jo)
        {
            string sectionType = jo.list[1].str;
            if (sectionType != "banners") 
            {
                Debug.LogError("Section id " + Id + " type mismatch. Got \"" + sectionType + "\", \"banners\" expected."); 
                return false;
            }

            if(jo.list[2].list.Count == 0)
            {
                Debug.LogError("Section id " + Id + " data is empty");
                return false;
            }

            TitleCaption = jo.list[2].list[1].str;
            CurrentSectionType = DiscoverPanelBehaviour.SectionType.Banners; // as the other sections set theirs: "see all" asks for the banner

            JSONObject banners = jo.list[2].list[2];
            List<BannerData> dataItems = new List<BannerData>();

            if(banners.list.Count == 0)
            {
                Debug.LogError("Section id " + Id + " is empty");
                return false;
            }

            foreach (JSONObject category in banners.list)
            {
                // The false flag marks plain banners; CategorySectionBehaviour builds the same
                // BannerData with true.
                dataItems.Add(new BannerData(category, false));
            }
            
            // Clearing first drops the preloading placeholders that the base coroutine created
            // before the request.
            ClearContent();
            AddItems(dataItems);

            return true;
        }

        public override void ClearContent()
        {
            Layout.Clear();
            items.Clear();

            // Check for notification banner to exclude it from destroy
            if (NotificationBanner != null) {
                TransformUtils.DestroyChildren(
                    Layout.transform, TransformUtils.GetRectTransform(NotificationBanner)
                );
                // Layout.Clear() above emptied the layout list, so the kept banner must be added
                // again; being the first entry after the clear, it stays ahead of the items
                // AddItems appends.
                Layout.Add(TransformUtils.GetRectTransform(NotificationBanner));
            }
            else {
                TransformUtils.DestroyChildren(Layout.transform);
            }

            Layout.UpdateContainerSize();
        }

        public void ShowNotificationBanner(bool isVisible)
        {
            if (isVisible)
            {
                if (NotificationBanner == null)
                {
                    // Parented under Scroll.content like the section items, so it scrolls with
                    // them.
                    NotificationBanner = Instantiate(NotificationBannerPrefab, Scroll.content);
                    NotificationBanner.GetComponent<Button>().onClick.AddListener(OnNotificationBannerClick);
                    // Calling again while a banner exists does nothing, so at most one
                    // notification banner is ever created.
                    Layout.AddAsFirst(TransformUtils.GetRectTransform(NotificationBanner));
                }
            }
            else if (NotificationBanner != null)
            {
                Layout.Remove(TransformUtils.GetRectTransform(NotificationBanner));
                Destroy(NotificationBanner);
                NotificationBanner = null;
                // After removing the banner from the layout, the remaining items are laid out
                // again to close the gap at the top.
                Layout.UpdateAddedItems();
            }
        }

        private void OnNotificationBannerClick() {
            BasicObjects.Instance.Shop.ShowNotificationPopup(new PurchaseSource(UILocation.Discover));
        }
    }
}
