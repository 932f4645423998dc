/*
 * Shows one masterpiece, a group of related songs fetched from the server, as a top part (name,
 * image, markers and audio preview) and a bottom part of three selector groups for sub-instrument,
 * arrangement and level. Data arrives either by score id through GetMasterpieceByScoreId, which
 * first resolves the masterpiece, or through SetData with a ShoppingItem; both run
 * SetDataCoroutine, which clears the panel and waits on GetDetailsCoroutine to fetch the child
 * songs. ParseData fills the selector groups and the items dictionary. UpdateSelectedSong then
 * intersects the song ids of the selected selectors to pick one song, which SetSong shows and
 * announces through onSelectedShoppingItemChanged.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using UnityEngine.UI;
using UnityEngine;

using Melvotra.Utils;
using Melvotra.Framework;


/// <summary>
/// Derives from PanelBase, so OnOpened and OnClosed are its lifecycle hooks, and both reset the
/// panel through Clear.
/// </summary>
public class MasterpiecePanelBehaviour : PanelBase
{
    /// <summary>
    /// When true, Clear hides SelectorsLayout instead of blanking the texts. The details button,
    /// preloader toggling, analytics event and scroll sizing are skipped, and a masterpiece with at
    /// most one song hides the selectors and may auto-select that song.
    /// </summary>
    public bool IsCombinedPanel;

    [Header("Top Part")]
    public RectTransform TopPartContainer;
    public RawImage Image;
    public GameObject ImagePreloader;
    public GameObject PartnershipContainer;
    public Image PartnershipLogo;
    /// <summary>
    /// Shown by SetMarkers only when the selected item's PriceCode is the string "0".
    /// </summary>
    public TextWrapperBehaviour FreeScoreMarker;
    public Text ComposerNameText;
    public Text SongNameText;
    public Text BundleNameText;
    public AudioStreamButtonWithProgressBehaviour AudioStreamButton;

    [Header("Parameters")]
    public Sprite[] PartnershipImages;
    public Sprite[] PartnershipImagesBig;

    [Space]
    [Header("Bottom Part")]
    public GameObject BottomPart;
    public GameObject BottomPreloader;
    public SoloChildContentFitter BottomPanelFitter;
    public ScrollRect Scroll;
    public GameObject Gradient;
    public LayoutBuilderBehaviour SelectorsLayout;
    public MasterpieceSelectorGroupBehaviour SubInstrumentSelectorGroup;
    public MasterpieceSelectorGroupBehaviour ArrangementSelectorGroup;
    public MasterpieceSelectorGroupBehaviour LevelSelectorGroup;
    public TextWrapperBehaviour ViewDetailsButton;

    /// <summary>
    /// Its IsVerbose flag gates the logging of request forms and responses.
    /// </summary>
    private DebugConfig debug = new DebugConfig(DebugConfig.VerboseMode.Enabled);

    public bool HasMasterItem
    {
        get
        {
            // True from the moment SetDataCoroutine stores the item until the next Clear.
            return MasterItem != null;
        }
    }
    public ShoppingItem MasterItem { get; private set; }

    private ShoppingItem defaultShoppingItem;

    /// <summary>
    /// The song that ShowSongDetails opens; ParseData assigns it, and SetSong then replaces it.
    /// </summary>
    private ShoppingItem selectedShoppingItem;

    /// <summary>
    /// Set in ParseData when the shop settings already name a sub-instrument; the sub-instrument
    /// group is then hidden and selected by index instead of by the user.
    /// </summary>
    private bool isAutoSelectingSubInstrument;

    /// <summary>
    /// Maps child song id to its item. A repeated id overwrites the earlier entry, and
    /// UpdateSelectedSong resolves its chosen id here.
    /// </summary>
    private Dictionary<int, ShoppingItem> items = new Dictionary<int, ShoppingItem>();

    /// <summary>
    /// -1 while no image download runs; otherwise the id handed to DownloadManager.StopDownload.
    /// </summary>
    private int downloadId = -1;

    /// <summary>
    /// Raised only around the Clear call in SetDataCoroutine, so that Clear does not stop the
    /// coroutine that called it.
    /// </summary>
    private bool isClearingFromSetData;

    /// <summary>
    /// Resets the panel to an empty state. It also stops every coroutine on this behaviour, except
    /// when called from inside SetDataCoroutine, which must keep running.
    /// </summary>
    public void Clear()
    {
        if (!IsCombinedPanel)
        {
            this.ComposerNameText.text = "";
            this.SongNameText.text = "";
            this.BundleNameText.text = "";
            if (this.Image != null)
            {
                this.Image.texture = null;
            }
        }
        else
        {
            SelectorsLayout.gameObject.SetActive(false);
        }
        this.FreeScoreMarker.gameObject.SetActive(false);
        this.PartnershipContainer.gameObject.SetActive(false);
        this.items.Clear();

        SubInstrumentSelectorGroup.Clear();
        SubInstrumentSelectorGroup.gameObject.SetActive(false);

        ArrangementSelectorGroup.Clear();
        ArrangementSelectorGroup.gameObject.SetActive(false);

        LevelSelectorGroup.Clear();
        LevelSelectorGroup.gameObject.SetActive(false);

        if (this.Scroll != null)
        {
            // 1 is the top of a vertical ScrollRect, so the list reopens scrolled to the start.
            this.Scroll.verticalNormalizedPosition = 1.0f;
        }

        this.isAutoSelectingSubInstrument = false;
        this.MasterItem = null;
        if (downloadId >= 0)
        {
            PersistentSingletonPrefab<DownloadManager>.Instance.StopDownload(downloadId);
        }
        if (!this.isClearingFromSetData)
        {
            this.StopAllCoroutines();
        }
        // Negative means no preselection, which lets ParseData accept the preselected id sent by
        // the server.
        this.PreselectedScoreId = -1;
    }

    /// <summary>
    /// Clear runs before the timestamp is taken; openTimestamp later yields the loading time in the
    /// analytics event sent after details are parsed.
    /// </summary>
    public override void OnOpened()
    {
        base.OnOpened();
        Clear();
        openTimestamp = Time.realtimeSinceStartup;

        // The title depends on the current shop instrument setting, so it is refreshed on every
        // open.
        UpdateInstrumentSelectorTitle();
    }

    public override void OnClosed()
    {
        base.OnClosed();

        Clear();
    }

    /// <summary>
    /// Use carefully, after getting data or open a panel
    /// </summary>
    public void ClearUnsetInfo()
    {
        if (BundleNameText != null)
        {
            BundleNameText.text = "";
        }
        if (ComposerNameText != null)
        {
            ComposerNameText.text = "";
        }
        if (SongNameText != null)
        {
            SongNameText.text = "";
        }
        if (AudioStreamButton != null)
        {
            AudioStreamButton.gameObject.SetActive(false);
        }
        if (ViewDetailsButton != null)
        {
            ViewDetailsButton.gameObject.SetActive(false);
        }
    }

    private void UpdateInstrumentSelectorTitle()
    {
        int instrumentId = BasicObjects.Instance.SettingsManager.GetShopInstrumentId();
        string title = "";
        // Shop instrument id 0 takes the instruments title, and any other id the sub-instruments
        // title.
        if (instrumentId == 0)
        {
            title = VOCABULARY.MasterpieceSelectorInstruments.Get();
        }
        else
        {
            title = VOCABULARY.MasterpieceSelectorSubInstruments.Get();
        }

        SubInstrumentSelectorGroup.Title.text = title;
    }

    /// <summary>
    /// Hides the selectors and blanks the texts without a full Clear, stops any load in progress,
    /// then starts the lookup by score id.
    /// </summary>
    public void SetDataByScoreId(int scoreId, int instrumentId)
    {
        SelectorsLayout.gameObject.SetActive(false);
        ClearUnsetInfo();
        StopAllCoroutines();
        StartCoroutine(GetMasterpieceByScoreId(scoreId, instrumentId));
    }

    /// <summary>
    /// Set by SetDataCoroutine, possibly filled by ParseData from the response, and reset to -1 at
    /// the end of ParseData and in Clear.
    /// </summary>
    public int PreselectedScoreId { get; private set; }

    /// <summary>
    /// Ids of zero or below are logged and abandoned. Otherwise the song id and language are
    /// posted, and a successful answer becomes a ShoppingItem that is passed to SetDataCoroutine
    /// with scoreId as the preselected id, so the requested song is chosen among the masterpiece's
    /// children.
    /// </summary>
    public IEnumerator GetMasterpieceByScoreId(int scoreId, int instrumentId = -1)
    {
        if (scoreId <= 0)
        {
            Debug.LogError("Trying to get master " + scoreId);
            yield break;
        }

        string action = "iGetSongMaster";
        MelvotraWWWForm tform = new MelvotraWWWForm(action);
        tform.AddField("songId", scoreId);
        tform.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());

        if (debug.IsVerbose) Debug.Log(tform.Serialize()); //DEBUG

        MelvotraRequest tr = new MelvotraRequest(this, tform.Form, "", action);
        yield return tr.coroutine;

        string _err;
        JSONObject playlistFiles = ProductDownloaderBehaviour.GetJSONObjectIfNoErrors(tr, out _err, this.debug.IsVerbose, true);
        tr.Dispose();

        // An unknown score is answered with a status 0 and a message, not a masterpiece.
        if (playlistFiles == null || playlistFiles.HasField("status"))
        {
            Debug.LogError(tform.ActionName + ": " + tr.Error + _err);
        }
        else
        {
            if (debug.IsVerbose) Debug.Log(action + " :\n" + _err);

            ShoppingItem item = ShoppingItem.FromIQuickMasterpiece(playlistFiles, "");
            // SetDataCoroutine's internal Clear does not stop this outer coroutine, because it
            // raises isClearingFromSetData around that call.
            yield return this.StartCoroutine(SetDataCoroutine(item, scoreId, instrumentId));
        }
    }


    /// <summary>
    /// Stops every coroutine on this behaviour, including a pending details request, then returns
    /// the new coroutine so callers can yield until details are loaded and parsed. SetData(item)
    /// uses item.PreselectedScoreId, and SetData(item, 42) overrides it with 42.
    /// </summary>
    public Coroutine SetData(ShoppingItem shoppingItem, int preselectedScoreId = -1, int instrumentId = -1)
    {
        this.StopAllCoroutines();
        return this.StartCoroutine(this.SetDataCoroutine(shoppingItem, preselectedScoreId, instrumentId));
    }
    
    /// <summary>
    /// Order matters: clear, fill the top part, store MasterItem and the preselection, wait for
    /// details and parsing, then send analytics with the measured loading time.
    /// </summary>
    private IEnumerator SetDataCoroutine(ShoppingItem shoppingItem, int preselectedScoreId = -1, int instrumentId = -1)
    {
        this.isClearingFromSetData = true;
        this.Clear();
        this.isClearingFromSetData = false;

        isUpdatingTopPartToScore = shoppingItem.IsBundle && !shoppingItem.IsBand; // For bundles it is updated when selecting a song
        if (!isUpdatingTopPartToScore)
        {
            this.SetNameAndImage(shoppingItem);
        }

        if (!IsCombinedPanel)
        {
            this.ViewDetailsButton.gameObject.SetActive(true);
            this.ViewDetailsButton.SetText(shoppingItem.IsBundle ? VOCABULARY.ViewBundleDetails.Get() : VOCABULARY.ViewScoreDetails.Get());
        }

        this.MasterItem = shoppingItem;
        // An argument of 0 also counts as given. ParseData then ignores the server's preselection,
        // but searches only for positive ids, so the first child is selected.
        if (preselectedScoreId >= 0)
        {
            this.PreselectedScoreId = preselectedScoreId;
        }
        else
        {
            this.PreselectedScoreId = this.MasterItem.PreselectedScoreId;
        }

        // Waiting here ensures the selectors are built and a song is selected before the analytics
        // event is sent.
        yield return this.StartCoroutine(this.GetDetailsCoroutine(this.MasterItem.MasterpieceId, instrumentId));

        if (!IsCombinedPanel)
        {
            // A Source assigned by the caller is kept. Otherwise it comes from the item's
            // behaviour and then from the screen manager. Clear does not reset Source, so a value
            // found here stays for later loads.
            if (this.Source == null)
            {
                this.Source = (shoppingItem != null && shoppingItem.ShoppingItemBeh != null) ? shoppingItem.ShoppingItemBeh.GetPurchaseSource(false) : null;
                if (this.Source == null)
                {
                    this.Source = BasicObjects.Instance.ScreenManager.GetBasicPurchaseSource();
                }
            }

            // Loading time is the number of seconds since OnOpened, formatted with the invariant
            // culture. The preselected song id reports the argument, which is -1 when the caller
            // gave none, not the item's own value.
            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.MasterpieceDetailsOpened, this.Source.AppendParameters(new Dictionary<string, string>() {
                { "Loading Time", (Time.realtimeSinceStartup - openTimestamp).ToString(CultureInfo.InvariantCulture) },
                { "Masterpiece ID", this.MasterItem.MasterpieceId.ToString() },
                { "Preselected Song ID", preselectedScoreId.ToString() }
            }, "Source"));
        }
    }

    private void SetMarkers(ShoppingItem shoppingItem)
    {
        if (this.PartnershipContainer != null && this.PartnershipLogo != null)
        {
            Sprite partnershipLogo = null;

            // Example: Partnership 2 with three sprites selects element 1, while Partnership 4
            // with three sprites shows no logo.
            if (shoppingItem.Partnership > 0 && shoppingItem.Partnership <= this.PartnershipImages.Length)
            {
                partnershipLogo = this.PartnershipImages[shoppingItem.Partnership - 1];
            }

            PartnershipContainer.SetActive(partnershipLogo != null);
            PartnershipLogo.sprite = partnershipLogo;
            if (partnershipLogo != null)
            {
                this.PartnershipLogo.SetNativeSize();
                // A negative mipmap bias makes the texture sample sharper mip levels when the logo
                // is drawn scaled down.
                this.PartnershipLogo.sprite.texture.mipMapBias = -0.5f;
            }
            else if (this.PartnershipLogo != null)
            {
                // With no logo, the image width collapses to 0 so that it takes no horizontal
                // space in the layout.
                this.PartnershipLogo.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0.0f);
            }
        }

        bool isFreeScore = shoppingItem.PriceCode == "0";
        if (this.FreeScoreMarker != null)
        {
            this.FreeScoreMarker.gameObject.SetActive(isFreeScore);
        }
    }

    /// <summary>
    /// Band items count as songs even when they are bundles. The bundle name text is visible for
    /// every bundle, including bands, but is only written for non-band bundles.
    /// </summary>
    private void SetNameAndImage(ShoppingItem shoppingItem)
    {
        bool isSong = !shoppingItem.IsBundle || shoppingItem.IsBand;
        this.BundleNameText.gameObject.SetActive(shoppingItem.IsBundle);
        this.ComposerNameText.gameObject.SetActive(isSong);
        this.SongNameText.gameObject.SetActive(isSong);

        if (isSong)
        {
            this.ComposerNameText.text = shoppingItem.ComposerName.Get();
            this.SongNameText.text = shoppingItem.SongName.Get();
        }
        else // Bundle
        {
            this.BundleNameText.text = shoppingItem.SongName.Get();
        }

        DownloadImage(shoppingItem.ImageURL);
    }

    /// <summary>
    /// Any running download is stopped and the current texture cleared before the new request. A
    /// null URL leaves the image empty with the preloader hidden.
    /// </summary>
    public void DownloadImage(string imageUrl)
    {
        if (this.Image == null)
        {
            return;
        }
        if (downloadId >= 0)
        {
            PersistentSingletonPrefab<DownloadManager>.Instance.StopDownload(downloadId);

        }
        Image.texture = null;
        if(this.ImagePreloader != null)
        {
            this.ImagePreloader.SetActive(false);
        }
        if (imageUrl != null)
        {
            string imageBigUrl = DownloadManager.MakeFriendlyURL(imageUrl, true);
            if (!string.IsNullOrEmpty(imageUrl))
            {
                if (this.ImagePreloader != null)
                {
                    this.ImagePreloader.SetActive(true);
                }
                // OnDowloadCompleted receives the texture, resets downloadId and hides the
                // preloader.
                downloadId = PersistentSingletonPrefab<DownloadManager>.Instance.Download(imageBigUrl, OnDowloadCompleted);
            }
        }
    }
    public void OnDowloadCompleted(Texture2D t)
    {
        downloadId = -1;
        Image.texture = t;
        if (this.ImagePreloader != null)
        {
            this.ImagePreloader.SetActive(false);
        }
        BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
    }

    /// <summary>
    /// Unlike SetData, this neither stops running coroutines nor clears the panel first.
    /// </summary>
    public Coroutine GetDetails(int masterpieceId, int instrumentId = -1)
    {
        return StartCoroutine(GetDetailsCoroutine(masterpieceId, instrumentId));
    }

    public IEnumerator GetDetailsCoroutine(int masterpieceId, int instrumentId = -1)
    {
        string action = "iGetMaster";

        int selInstrumentId = BasicObjects.Instance.SettingsManager.GetShopInstrumentId();
        int selSubInstrumentId = BasicObjects.Instance.SettingsManager.GetShopSubInstrumentId();

        // An explicit instrument overrides the shop settings and forces sub-instrument 0. For
        // example, instrumentId 3 posts instrument 3 with sub-instrument 0, while -1 posts both
        // shop settings.
        if (instrumentId >= 0)
        {
            selInstrumentId = instrumentId;
            selSubInstrumentId = 0;
        }


        MelvotraWWWForm tform = new MelvotraWWWForm(action);
        tform.AddField("masterId", masterpieceId);
        tform.AddField("instrumentId", selInstrumentId);
        tform.AddField("subInstrumentId", selSubInstrumentId);
        // When the preference is missing, "-2" is posted as the user level.
        tform.AddField("userLevelId", PlayerPrefs.GetString("UserLevelId", "-2"));
        tform.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
        tform.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());

        if (debug.IsVerbose) Debug.Log(tform.Serialize()); //DEBUG

        MelvotraRequest tr = new MelvotraRequest(this, tform.Form, "", "");
        // For a non-combined panel, the top and bottom parts stay hidden behind the bottom
        // preloader while the request runs, and they are shown again whatever the outcome.
        if (!IsCombinedPanel)
        {
            this.BottomPreloader.SetActive(true);

            this.TopPartContainer.gameObject.SetActive(false);
            this.BottomPart.SetActive(false);
        }
        yield return tr.coroutine;
        if (!IsCombinedPanel)
        {
            this.BottomPreloader.SetActive(false);

            this.TopPartContainer.gameObject.SetActive(true);
            this.BottomPart.SetActive(true);
        }

        string _err;
        JSONObject playlistFiles = ProductDownloaderBehaviour.GetJSONObjectIfNoErrors(tr, out _err, this.debug.IsVerbose, false);
        tr.Dispose();

        // On failure the error is logged. In phone mode the panel closes itself; otherwise it
        // stays with empty selectors.
        if (playlistFiles == null)
        {
            Debug.LogError(action + ":\nError = " + tr.Error);
            if (SETTINGS.PhoneMode)
            {
                BasicObjects.Instance.ScreenManager.ClosePanel(this);
            }
        }
        else
        {
            if (debug.IsVerbose) Debug.Log(action + ":\n" + _err);
            this.ParseData(playlistFiles);
        }
    }

    /// <summary>
    /// Lazily built map from instrument id to sub-instrument id to selector index. Indices run
    /// consecutively over all instruments: the instrument itself under key 0, then each non-zero
    /// sub-instrument. Example: instrument A with subs 5 and 7, then instrument B with none, gives
    /// A {0:0, 5:1, 7:2} and B {0:3}.
    /// </summary>
    private Dictionary<int, Dictionary<int, int>> instrumentToIndexDict;

    private void InitInstrumentToIndexDict()
    {
        instrumentToIndexDict = new Dictionary<int, Dictionary<int, int>>();
        int idx = 0;
        foreach (int instrumentId in InstrumentDataConverter.GetAllInstrumentIds())
        {
            instrumentToIndexDict.Add(instrumentId, new Dictionary<int, int>());
            instrumentToIndexDict[instrumentId].Add(0, idx++);
            var subInstrumentsData = InstrumentDataConverter.GetSubInstrumentsData(instrumentId, true);
            foreach (var subInstrumentData in subInstrumentsData)
            {
                if (subInstrumentData.Id != 0)
                {
                    // Sub-instrument ids must be unique per instrument, since Dictionary.Add
                    // throws on a repeated key.
                    instrumentToIndexDict[instrumentId].Add(subInstrumentData.Id, idx++);
                }
            }
        }
    }
    /// <summary>
    /// Builds the map on first use. An unknown instrument or sub-instrument pair returns
    /// int.MaxValue, the same index used for the large band selector.
    /// </summary>
    private int GetInstrumentSelectorIndex(int instrumentId, int subInstrumentId = 0)
    {
        if (instrumentToIndexDict == null)
        {
            InitInstrumentToIndexDict();
        }

        if (instrumentToIndexDict.ContainsKey(instrumentId)
            && instrumentToIndexDict[instrumentId].ContainsKey(subInstrumentId))
        {
            return instrumentToIndexDict[instrumentId][subInstrumentId];
        }
        else
        {
            return int.MaxValue;
        }
    }

    /// <summary>
    /// Read only by a combined panel holding at most one song, to decide whether that song is shown
    /// automatically.
    /// </summary>
    public bool isAutoSelectingSoloScore = true; // Can be disabled for bundles

    /// <summary>
    /// The response is read by position: list[2] holds the child rows, and the optional list[3]
    /// holds a preselected song id as a string. In each row, list[0] is the song id and list[7] to
    /// list[10] hold instruments, difficulties and arrangements.
    /// </summary>
    private void ParseData(JSONObject jo)
    {
        if (jo.list.Count > 3)
        {
            int preselectedId = -1;
            // If the string fails to parse, TryParse yields 0, which passes the check and sets
            // PreselectedScoreId to 0 when no preselection existed; the search below then skips
            // it.
            int.TryParse(jo.list[3].str, out preselectedId);
            if (this.PreselectedScoreId < 0 && preselectedId >= 0)
            {
                this.PreselectedScoreId = preselectedId;
            }
        }

        ShoppingItem sh = null;

        bool isFirst = true;
        JSONObject gk = jo.list[2];


        SubInstrumentSelectorGroup.gameObject.SetActive(true);
        ArrangementSelectorGroup.gameObject.SetActive(true);
        LevelSelectorGroup.gameObject.SetActive(true);

        bool isPreselectedSongFound = false;
        // Only positive ids are searched. A missing id is logged, with an alert under the test
        // analytics token, and selection falls back to the first child.
        if (PreselectedScoreId > 0)
        {
            isPreselectedSongFound = gk.list.Any(s =>
            {
                int id;
                if (int.TryParse(s.list[0].str, out id))
                {
                    return id == PreselectedScoreId;
                }
                return false;
            });
            if (false == isPreselectedSongFound)
            {
                string message = $"Preselected Score ID {PreselectedScoreId} was not found in the Masterpiece ID {MasterItem.MasterpieceId}";
                Debug.LogError(message);
                if (MixPanelManagerBehaviour.MixpanelTokenType == MIXPANEL_TOKEN.Test)
                {
                    NativeWrapper.ShowAlert("Debug Message", message);
                }
            }
        }

        foreach (JSONObject song in gk.list)
        {
            ShoppingItem s = ShoppingItem.FromMasterChildren(song);
            bool isSelected;
            // Exactly one child is marked selected: the preselected one when found, otherwise the
            // first. Each child adds its entries to the groups with that flag.
            if (isPreselectedSongFound)
            {
                isSelected = s.SongId == PreselectedScoreId;
            }
            else
            {
                isSelected = isFirst;
            }
            this.items[s.SongId] = s;

            JSONObject designationJ = song.list[6];
            JSONObject instrumentsJ = song.list[7];
            JSONObject difficultiesJ = song.list[8];
            JSONObject arrangementJ = song.list[9];
            JSONObject arrangement2046J = song.list[10];

            string arr = "";
            // The arrangement is either a plain string or a container whose element 1 holds the
            // name; any other shape leaves it empty.
            if (arrangementJ.IsString)
            {
                arr = arrangementJ.str;
            }
            else if (arrangementJ.isContainer)
            {
                arr = arrangementJ.list[1].str;
            }

            bool isBigSelector = false;
            int instrumentId = BasicObjects.Instance.SettingsManager.GetShopInstrumentId();
            int songInstrumentId = s.InstrumentId;
            // A child without its own instrument (0 or below) falls back to the shop instrument.
            if (songInstrumentId <= 0)
            {
                songInstrumentId = instrumentId;
            }
            InstrumentData instrumentData = InstrumentDataConverter.GetInstrumentData(songInstrumentId);

            bool instrumentAdded = false;
            // Each entry's first key is the sub-instrument id and its first value the name. Band
            // children use the band sub-instrument icon and keep the raw key as index. Non-clef
            // instruments with known sub-instrument data use that data and the global index.
            // Everything else shows the whole instrument under its key-0 index.
            foreach (JSONObject instrument in instrumentsJ.list)
            {
                int instSelectorIndex = instrument.GetIntKeyByIndex(0);
                string instName = instrument.GetStringByIndex(0);
                int subInstrumentId = instSelectorIndex;
                Texture2D icon = instrumentData.Texture;

                if (songInstrumentId == InstrumentDataConverter.BandID) // Band
                {
                    icon = InstrumentDataConverter.GetBandSubInstrumentTexture(subInstrumentId);
                }
                else if (!InstrumentDataConverter.CheckIfClefTypeSubInstruments(songInstrumentId) && subInstrumentId > 0 
                    && InstrumentDataConverter.TryGetSubInstrumentData(out var subInstrumentData, songInstrumentId, subInstrumentId, true))
                {
                    icon = subInstrumentData.Texture;
                    // The server's name is replaced by the sub-instrument's full name when it is
                    // blank or the shop instrument is 0, and by the short name if that is still
                    // blank.
                    if (string.IsNullOrWhiteSpace(instName) || instrumentId == 0)
                    {
                        instName = subInstrumentData.FullName.Get();
                    }
                    if (string.IsNullOrWhiteSpace(instName))
                    {
                        instName = subInstrumentData.ShortName.Get();
                    }
                    instSelectorIndex = GetInstrumentSelectorIndex(songInstrumentId, subInstrumentId);
                }
                else
                {
                    // Instrument with no subinstrument tree
                    icon = instrumentData.Texture;
                    instName = instrumentData.Name.Get();
                    instSelectorIndex = GetInstrumentSelectorIndex(songInstrumentId);
                }

                // Compares the shop instrument, not the child's instrument, with BandID. For
                // sub-instrument 14, the child goes into all three groups with the
                // all-arrangements and all-levels labels, and isBigSelector stops a second
                // arrangement entry further down.
                if ((instrumentId == InstrumentDataConverter.BandID) && (subInstrumentId == 14)) // Band_AnimeJPop
                {
                    isBigSelector = true;
                    SubInstrumentSelectorGroup.AddSong(instName, icon, s.SongId, int.MaxValue, isSelected);
                    ArrangementSelectorGroup.AddSong(VOCABULARY.AllArrangementsSelector.Get(), s.SongId, -1, isSelected);
                    LevelSelectorGroup.AddSong(VOCABULARY.AllLevelsSelector.Get(), null, s.SongId, -1, isSelected);
                }
                else
                {
                    SubInstrumentSelectorGroup.AddSong(instName, icon, s.SongId, instSelectorIndex, isSelected);
                }
                instrumentAdded = true;
            }

            // Adding main instrument if none is added
            if (!instrumentAdded && instrumentId == 0)
            {
                SubInstrumentSelectorGroup.AddSong(instrumentData.Name.Get(), instrumentData.Texture, s.SongId, GetInstrumentSelectorIndex(songInstrumentId), isSelected);
            }

            // A level entry with two or more keys carries the id at list[0] and the name at
            // list[1]. A one-key entry uses the key as id, so {"3":"Easy"} gives id 3. A
            // non-numeric id makes int.Parse throw.
            foreach (JSONObject level in difficultiesJ.list)
            {
                if (level.IsObject && level.keys.Count > 0)
                {
                    int levelId = -1;
                    string levelName = "";
                    if (level.keys.Count > 1)
                    {
                        levelId = int.Parse( level.list[0].str );
                        levelName = level.list[1].str;
                    }
                    else
                    {
                        levelId = int.Parse(level.keys[0]);
                        levelName = level.list[0].str;
                    }
                    Texture2D lIcon = BasicObjects.Instance.IconsManager.GetSongLevelIcon(levelId);
                    LevelSelectorGroup.AddSong(levelName, lIcon, s.SongId, levelId, isSelected);
                }
            }

            // The first key is the arrangement id, and the label combines both names. For example,
            // arr "Piano" with name "Solo" shows "Piano (Solo)". Otherwise the plain arrangement
            // gets id -1, unless the large band selector already added one.
            if (arrangement2046J.IsObject)
            {
                int arrangementId = int.Parse(arrangement2046J.keys[0]);
                string arrangementName = arrangement2046J.list[0].str;
                arrangementName = GetCombinedArrangement(arr, arrangementName);
                ArrangementSelectorGroup.AddSong(arrangementName, s.SongId, arrangementId, isSelected);
            }
            else if (!isBigSelector)
            {
                ArrangementSelectorGroup.AddSong(arr, s.SongId, -1, isSelected);
            }

            if (isSelected)
            {
                sh = s;
            }
            isFirst = false;
        }
        // The preselection is consumed here, so a later details load does not reuse it.
        this.PreselectedScoreId = -1;

        // With one song or none, a combined panel hides the selectors, may show its only song, and
        // returns before UpdateSelectedSong. On phone, with a product page open, the panel closes
        // itself instead.
        if (this.items.Count <= 1)
        {
            if (IsCombinedPanel)
            {
                this.SelectorsLayout.gameObject.SetActive(false);
                if (this.items.Count > 0 && this.isAutoSelectingSoloScore)
                {
                    SetSong(this.items.First().Value);
                }
                return;
            }
            else if (SETTINGS.PhoneMode && (
                /*Check which product page is opened */
                (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.ScoreProductPage))
                || (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.BundleProductPage))
                || (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.BandProductPage))
                ))
            {
                BasicObjects.Instance.ScreenManager.ClosePanel(this);
                return;
            }
        }
        else
        {
            this.SelectorsLayout.gameObject.SetActive(true);
        }

        int shopInstId = BasicObjects.Instance.SettingsManager.GetShopInstrumentId();
        int shopSubInstId = BasicObjects.Instance.SettingsManager.GetShopSubInstrumentId();
        // Auto-selection applies when the shop instrument has sub-instruments and a sub-instrument
        // above 0 is chosen. The group is then hidden but still selected by its global index, so
        // it keeps filtering in UpdateSelectedSong.
        isAutoSelectingSubInstrument = InstrumentDataConverter.InstrumentHasSubInstrument(shopInstId, false) && shopSubInstId > 0;

        SubInstrumentSelectorGroup.gameObject.SetActive(!SubInstrumentSelectorGroup.IsEmpty && !isAutoSelectingSubInstrument);
        if (!SubInstrumentSelectorGroup.IsEmpty && !isAutoSelectingSubInstrument)
        {
            SubInstrumentSelectorGroup.LayoutSelectors();
        }
        if (isAutoSelectingSubInstrument)
        {
            SubInstrumentSelectorGroup.SelectByIndex(GetInstrumentSelectorIndex(shopInstId, shopSubInstId), false);
        }

        ArrangementSelectorGroup.gameObject.SetActive(!ArrangementSelectorGroup.IsEmpty);
        if (!ArrangementSelectorGroup.IsEmpty)
        {
            ArrangementSelectorGroup.LayoutSelectors();
        }
        LevelSelectorGroup.gameObject.SetActive(!LevelSelectorGroup.IsEmpty);
        if (!LevelSelectorGroup.IsEmpty)
        {
            LevelSelectorGroup.LayoutSelectors();
        }
        UpdateBottomPartSize();

        // SetSong, called from UpdateSelectedSong, replaces this with the song actually chosen.
        selectedShoppingItem = sh;
        UpdateSelectedSong();
    }

    /// <summary>
    /// Narrows the candidates group by group, skipping empty groups. The first non-empty group
    /// seeds the set, and each later group first hides selectors outside the set and then
    /// intersects with its own selection. Example: instrument {11,12,13}, arrangement {12,13} and
    /// level {13} leave {13}. MasterItem must be set, since the log text reads it.
    /// </summary>
    public void UpdateSelectedSong()
    {
        HashSet<int> songIds = new HashSet<int>();
        bool isFirstSet = true;

        MasterSelectorBehaviour selectedInstrumentSelector = null;
        MasterSelectorBehaviour selectedArrangementSelector = null;
        MasterSelectorBehaviour selectedLevelSelector = null;

        if (!SubInstrumentSelectorGroup.IsEmpty)
        {
            selectedInstrumentSelector = SubInstrumentSelectorGroup.GetSelected();
            IntersectIds(selectedInstrumentSelector, songIds, isFirstSet);
            isFirstSet = false;
        }

        if (!ArrangementSelectorGroup.IsEmpty)
        {
            if (!isFirstSet)
            {
                ArrangementSelectorGroup.FilterSelectorsBySongIds(songIds);
            }
            else
            {
                ArrangementSelectorGroup.ResetFilter();
            }
            selectedArrangementSelector = ArrangementSelectorGroup.GetSelected();
            IntersectIds(selectedArrangementSelector, songIds, isFirstSet);
            isFirstSet = false;
        }

        if (!LevelSelectorGroup.IsEmpty)
        {
            if (!isFirstSet)
            {
                LevelSelectorGroup.FilterSelectorsBySongIds(songIds);
            }
            else
            {
                LevelSelectorGroup.ResetFilter();
            }
            selectedLevelSelector = LevelSelectorGroup.GetSelected();
            IntersectIds(selectedLevelSelector, songIds, isFirstSet);
            isFirstSet = false;
        }

        UpdateBottomPartSize();
        string debugParams = $"masterId={MasterItem.MasterpieceId} selectors=\"{selectedInstrumentSelector?.Text}|{selectedArrangementSelector?.Text}|{selectedLevelSelector?.Text}\"";
        // One id is shown. Several ids are logged, with an alert under the test token, and one is
        // picked at random, because Random.Range with ints excludes the upper bound. No ids leaves
        // the previous selection unchanged.
        if (songIds.Count == 1)
        {
            int songId = songIds.Single();
            Debug.Log("Selected song " + songId);
            SetSong(this.items[songId]);
        }
        else if (songIds.Count > 1)
        {
            string message = $"Masterpiese ID: {MasterItem.MasterpieceId}\nSelected few songs {string.Join(", ", songIds)}\nat {debugParams}";
            Debug.LogError(message);
            if (MixPanelManagerBehaviour.MixpanelTokenType == MIXPANEL_TOKEN.Test)
            {
                NativeWrapper.ShowAlert("Debug Message", message);
            }
            int songIndex = UnityEngine.Random.Range(0, songIds.Count);
            int songId = songIds.ElementAt(songIndex);
            SetSong(this.items[songId]);
        }
        else // no songs found
        {
            string message = "Masterpiese ID: " + MasterItem.MasterpieceId + "\nCan't select any song at " + debugParams;
            Debug.LogError(message);
            if (MixPanelManagerBehaviour.MixpanelTokenType == MIXPANEL_TOKEN.Test)
            {
                NativeWrapper.ShowAlert("Debug Message", message);
            }
        }
    }

    /// <summary>
    /// The first group copies its ids into the empty set, and later groups keep only the ids they
    /// share with it.
    /// </summary>
    private void IntersectIds(MasterSelectorBehaviour selector, HashSet<int> previousResult, bool isFirstSet = false)
    {
        if (isFirstSet)
        {
            previousResult.UnionWith(selector.SongIds);
        }
        else
        {
            previousResult.IntersectWith(selector.SongIds);
        }
    }


    /// <summary>
    /// Set by SetDataCoroutine for non-band bundles, so that SetSong shows each chosen child in the
    /// top part.
    /// </summary>
    private bool isUpdatingTopPartToScore = false;

    /// <summary>
    /// Refreshes the top part only for non-band bundles, and updates markers every time. The audio
    /// preview is shown for songs and bands and hidden for other bundles. Listeners are then
    /// notified, and an unassigned event is skipped.
    /// </summary>
    private void SetSong(ShoppingItem shoppingItem)
    {
        selectedShoppingItem = shoppingItem;

        if (isUpdatingTopPartToScore)
        {
            this.SetNameAndImage(shoppingItem);
        }

        this.SetMarkers(shoppingItem);

        if (this.AudioStreamButton != null)
        {
            bool isAudioAvailable = !shoppingItem.IsBundle || shoppingItem.IsBand;
            if (isAudioAvailable)
            {
                this.AudioStreamButton.gameObject.SetActive(true);
                this.AudioStreamButton.SetAudioURL(shoppingItem.AudioPreviewUrl, true);
            }
            else
            {
                this.AudioStreamButton.gameObject.SetActive(false);
            }
        }

        onSelectedShoppingItemChanged?.Invoke(shoppingItem);
    }

    private string GetCombinedArrangement(string accompaniment, string arrangement)
    {
        // Example: "Piano" and "Solo" give "Piano (Solo)".
        return accompaniment + " (" + arrangement + ")";
    }

    public void OnCloseClicked()
    {
        // The preview stops before the panel closes, so audio does not continue afterwards.
        PreviewPlayerBehaviour.Stop();
        BasicObjects.Instance.ScreenManager.ClosePanel(this);
    }

    /// <summary>
    /// Realtime seconds at OnOpened; the value is unaffected by Time.timeScale.
    /// </summary>
    private float openTimestamp;
    public PurchaseSource Source;

    /// <summary>
    /// Picks the product page by item kind, checking band before bundle, and needs a selected item.
    /// For plain songs in a non-combined panel, the preview URL and playing state move to the
    /// page's button so playback carries over.
    /// </summary>
    public void ShowSongDetails()
    {
        ShoppingItem shopping = this.selectedShoppingItem;
        ProductPagePanelBehaviour panel = BasicObjects.Instance.ScreenManager.ScoreProductPage;
        if (shopping.IsBand)
        {
            panel = BasicObjects.Instance.ScreenManager.BandProductPage;
        }
        else if (shopping.IsBundle)
        {
            panel = BasicObjects.Instance.ScreenManager.BundleProductPage;
        }
        BasicObjects.Instance.ScreenManager.OpenPanel(panel, false, false);
        panel.SetShoppingItem(shopping, false);
        if (!shopping.IsBundle && !shopping.IsBand && !IsCombinedPanel)
        {
            panel.AudioStreamButton.SetAudioURL(AudioStreamButton.MyUrl, false);
            PersistentSingletonPrefab<PreviewPlayerBehaviour>.Instance.ChangeClient(panel.AudioStreamButton, this.AudioStreamButton.MyState);
        }
    }

    /// <summary>
    /// A concrete serializable subclass lets the generic UnityEvent be assigned in the inspector.
    /// </summary>
    [System.Serializable]
    public class ShoppingItemUnityEvent : UnityEngine.Events.UnityEvent<ShoppingItem>
    {

    }

    public ShoppingItemUnityEvent onSelectedShoppingItemChanged;

    /// <summary>
    /// Disabling scrolls back to the top and hides both the scrollbar and the gradient. Enabling
    /// shows the gradient but leaves the scrollbar as it was.
    /// </summary>
    private void SetScrollState(bool isEnabled)
    {
        this.Scroll.enabled = isEnabled;
        this.Gradient.SetActive(isEnabled);
        if (!isEnabled)
        {
            this.Scroll.verticalNormalizedPosition = 1.0f;
            this.Scroll.verticalScrollbar.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// ContextMenu lets this run from the component's inspector menu in the editor.
    /// </summary>
    [ContextMenu("UpdateBottomPartSize")]
    public void UpdateBottomPartSize()
    {
        SelectorsLayout.UpdateAllChildren();
        if (!IsCombinedPanel)
        {
            // The space left below the top part is the parent height plus TopPartContainer's
            // bottom offset, minus the fitter's vertical padding. Example: 1000 + (-600) - 40 =
            // 360. Selectors 500 high are clipped to 360 and scroll; at 300 high they keep 300 and
            // scrolling is off.
            float topPartContainerBottomPosY = TopPartContainer.parent.GetRectTransform().rect.height + TopPartContainer.offsetMin.y - BottomPanelFitter.Paddings.vertical;

            float currentHeight = SelectorsLayout.GetRectTransform().rect.height;

            float newHeight = Mathf.Min(currentHeight, topPartContainerBottomPosY);

            SetScrollState(currentHeight > newHeight);
            Scroll.GetRectTransform().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);

            BottomPanelFitter.UpdateSize();
        }
    }
}
