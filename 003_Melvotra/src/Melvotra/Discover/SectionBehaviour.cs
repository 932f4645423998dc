/*
 * Base for the Discover page sections, which load their items from the server. SetSection, or
 * OnEnable while nothing is loaded, calls GetSectionData. That call fills the layout with empty
 * placeholders, sends an "iGetSection" request for at most SectionTake items and passes the reply
 * to the subclass's ProcessData. A failed request or a false return from ProcessData removes the
 * section from the Discover panel. isLoaded tracks whether a load has finished, so that a section
 * that was inactive when asked to load fetches again once it is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Melvotra.Discover
{


    /// <summary>
    /// Non-generic base, so other code can hold any section without naming its view and data types.
    /// </summary>
    public class SectionBehaviour : MonoBehaviour
    {

    }

    public abstract class SectionBehaviour<TView, TData> : SectionBehaviour
        where TView : MonoBehaviour, IView<TData>
        where TData : class, IData
    {
        /// <summary>
        /// Sent as the "take" field, the item count asked of the server for one section.
        /// </summary>
        public const int SectionTake = 15;

        public TextMeshProUGUI TitleText;

        public ScrollRect Scroll;
        public LayoutBuilderBehaviour Layout;
        public TView ItemPrefab;
        /// <summary>
        /// Number of empty placeholder views shown while the request runs; 0 shows none.
        /// </summary>
        public int PreloadingItemCount;

        /// <summary>
        /// Stays Unknown until a subclass's ProcessData succeeds, and is then passed to the section
        /// panel on "see all".
        /// </summary>
        public DiscoverPanelBehaviour.SectionType CurrentSectionType { get; protected set; } = DiscoverPanelBehaviour.SectionType.Unknown;
        protected List<TView> items = new List<TView>();

        public string Id;
        /// <summary>
        /// Public backing field; assigning it directly skips the TitleText and emoji update done by
        /// TitleCaption.
        /// </summary>
        public string _titleCaption;

        private DebugConfig debug = new DebugConfig(DebugConfig.VerboseMode.Auto);
        
        /// <summary>
        /// False means the next OnEnable with a non-blank Id starts a fresh request.
        /// </summary>
        private bool isLoaded;

        public string TitleCaption
        {
            get { return _titleCaption; }
            set {
                _titleCaption = value;
                if (TitleText != null)
                    TitleText.text = EmojiParser.ProcessEmoji(value);
            }
        }

        public virtual void Awake()
        {
            
        }

        public virtual void ClearContent()
        {
            Layout.Clear();
            items.Clear();
            TransformUtils.DestroyChildren(Layout.transform);
        }

        public void CreatePreloadingItems()
        {
            ClearContent();
            // Adds PreloadingItemCount null entries; AddItem skips Set for null data, so these
            // views stay empty until ProcessData clears them.
            AddItems(Enumerable.Repeat<TData>(null, PreloadingItemCount));
            isLoaded = false;
        }

        void OnEnable()
        {
            if (!isLoaded)
            {
                // A blank or whitespace Id means the section was never assigned, so nothing is
                // requested.
                if (!string.IsNullOrWhiteSpace(Id))
                {
                    GetSectionData();
                }
            }
        }

        public void SetSection(string id, string title = "")
        {
            TitleCaption = title;
            Id = id;

            if (!string.IsNullOrWhiteSpace(id))
            {
                GetSectionData();
            }
        }

        /// <summary>
        /// Unity cannot start a coroutine on an inactive GameObject, so in that case the load is
        /// only marked pending and OnEnable starts it later.
        /// </summary>
        public void GetSectionData()
        {
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(GetSectionDataCoroutine());
            }
            else
            {
                isLoaded = false;
            }
        }

        protected IEnumerator GetSectionDataCoroutine()
        {
            CreatePreloadingItems();

            var action = "iGetSection";

            var shopInstrumentId = BasicObjects.Instance.SettingsManager.GetShopInstrumentId().ToString();

            MelvotraWWWForm json = new MelvotraWWWForm(action);
            json.AddField("sectionId", Id);
            json.AddField("take", SectionTake);
            json.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());
            json.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
            json.AddField("instrumentId", shopInstrumentId);
            json.AddField("subInstrumentId", BasicObjects.Instance.SettingsManager.GetShopSubInstrumentId());
            // "-2" is sent when no level has been stored.
            json.AddField("userLevelId", PlayerPrefs.GetString("UserLevelId", "-2"));
            json.AddField("isSubscribed", AccessManager.Instance.Subscription.IsSubscriptionActive);
            json.AddField("isPhone", SETTINGS.PhoneMode);

            if (debug.IsVerbose)
                Debug.Log(json.Serialize());

            var tr = new MelvotraRequest(this,json.Form);
            yield return tr.coroutine;



            // A null result means the request failed or the reply held an error; message then
            // carries the reason.
            var jo = ProductDownloaderBehaviour.GetJSONObjectIfNoErrors(tr, out var message,debug.IsVerbose);
            if (jo == null)
            {
                Debug.LogError(action+":\n"+message + "\nError = " + tr.Error);
                // The request is disposed on both paths, before the section is removed here and
                // after a good reply below.
                tr.Dispose();
                BasicObjects.Instance.ScreenManager.Discover.RemoveSection(this);
                yield break;
            }

            tr.Dispose();


            if (debug.IsVerbose)
                Debug.Log(action+":\n"+message);

            // isLoaded is still set to true after a failed ProcessData, so re-enabling the section
            // does not request it again.
            if(!ProcessData(jo))
            {
                BasicObjects.Instance.ScreenManager.Discover.RemoveSection(this);
            }

            isLoaded = true;
        }

        /// <summary>
        /// Subclasses override this; the base always returns false, which would remove the section.
        /// </summary>
        protected virtual bool ProcessData(JSONObject jo)
        {
            return false;
        }


        /// <summary>
        /// Size updates are held back per item and done once at the end, so adding n items resizes
        /// the container once, not n times.
        /// </summary>
        protected void AddItems(IEnumerable<TData> dataItems)
        {
            foreach (var item in dataItems)
            {
                AddItem(item, doUpdateSize: false);
            }
            Layout.UpdateContainerSize();
        }

        /// <summary>
        /// Each view goes under Scroll.content and into the layout; with null data it is an empty
        /// placeholder, but it still counts in items.
        /// </summary>
        protected virtual TView AddItem(TData data, bool doUpdateSize = true)
        {
            var masterpieceBehaviour = Instantiate(ItemPrefab, Scroll.content);
            Layout.Add(TransformUtils.GetRectTransform(masterpieceBehaviour));
            if (data != null)
                masterpieceBehaviour.Set(data);
            items.Add(masterpieceBehaviour);

            if(doUpdateSize)
                Layout.UpdateContainerSize();

            return masterpieceBehaviour;
        }

        /// <summary>
        /// The panel is opened first and filled afterwards by SetSectionPanelData.
        /// </summary>
        public virtual void OnSeeAllClick()
        {
            if (!string.IsNullOrWhiteSpace(Id))
            {
                BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Discover.SectionPanel);
                SetSectionPanelData();
            }
        }

        /// <summary>
        /// Sends no starting items; the shopping item sections override this to pass copies of what
        /// they show.
        /// </summary>
        public virtual void SetSectionPanelData()
        {
            BasicObjects.Instance.ScreenManager.Discover.SectionPanel.SetData(Id, TitleCaption, CurrentSectionType, null);
        }
    }
}
