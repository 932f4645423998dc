/*
 * Builds an instrument-picker menu and keeps the chosen instrument and user level in PlayerPrefs.
 * Awake makes one Instrument per id from InstrumentDataConverter, spawns a button for each under
 * ScrollviewContent, and fills the register popup and the account dropdowns with instrument and
 * user level names. Each button is handed this menu as its owner. OnInstrumentButtonClick,
 * SetInstrument and SetUserLevel write the "InstrumentId", "UserInstrumentId" and "UserLevelId"
 * keys that OnOpened and OnBackClick read back. The static coroutines wait a few frames, then post
 * the instrument or level to the server when a logged-in email is stored.
 */
using System.Collections;
using System.Collections.Generic;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;

[System.Obsolete]
public class SelectInstrumentsMenuBehaviour : MonoBehaviour
{
    #region fields

    public TeacherVerificatorBehaviour TeacherVerificator;
    public GameObject ScrollviewContent;
    public InstrumentButtonBehaviour InstrumentButtonPrefab;
    public Animator SubInstrumentSelection;

    /// <summary>
    /// Built once in InitialiseInstruments, in the order GetAllInstrumentIds returns; button i and
    /// this list's entry i refer to the same instrument.
    /// </summary>
    List<Instrument> instruments;
    /// <summary>
    /// Textures indexed in parallel with InstrumentDataConverter.NewIds, so an id's texture sits at
    /// that id's position in NewIds.
    /// </summary>
    public Texture2D[] Instruments;
    List<InstrumentButtonBehaviour> buttons = new List<InstrumentButtonBehaviour>();
    /// <summary>
    /// Filled only for instruments other than id 298, so these arrays need one slot per non-skipped
    /// instrument.
    /// </summary>
    public RawImage[] RegisterPopupImages;
    public Text[] RegisterPopupTexts;
    public Text[] RegisterPopupUserLevelTexts;
    public Dropdown ViewAccountInstrumentDropdown;
    public Dropdown CreateAccountInstrumentDropdown;
    public Dropdown ViewAccountUserLevelDropdown;
    public Dropdown CreateAccountUserLevelDropdown;

    public bool isOpened;

    /// <summary>
    /// Grid cell widths per orientation; the button text width is derived from them by subtracting
    /// 6.
    /// </summary>
    float LandscapeCellWidth = 284.8f;
    float PortraitCellWidth = 374.5f;
    public GridLayoutGroup InstrumentsGrid;

    /// <summary>
    /// Chooses OnBackClick's target: true returns to the Scores panel, false returns to music
    /// theory or the shop.
    /// </summary>
    public bool NavigatedFromCabinet = true;

    #endregion

    #region methods

    private void Awake()
    {
        // The language is read once here, and in this class the names are not rebuilt when it
        // changes later.
        InitialiseInstruments(VOCABULARY.GetCurrentLangCode());
    }

    public void OnOpened()
    {
        isOpened = true;
        UpdateCanvasResolution(ScreenManager.DeviceIsPortrait());

        // When the key is absent, no button's id string matches, so every button is deselected.
        string instrumentIdStr = PlayerPrefs.GetString("InstrumentId");
        foreach (var button in buttons)
        {
            button.SetSelection(button.Instrument.Id.ToString() == instrumentIdStr);
        }
    }

    public void OnClosed()
    {
        isOpened = false;
    }

    public void UpdateCanvasResolution(bool devicePortrait)
    {
        // In phone mode the scaler and the grid keep their current values.
        if (SETTINGS.PhoneMode) return;

        if (devicePortrait)
        {
            GetComponent<CanvasScaler>().referenceResolution = new Vector2(1536, 2048);
            // Only the cell width changes; the existing cell height is carried over.
            InstrumentsGrid.cellSize = new Vector2(PortraitCellWidth, InstrumentsGrid.cellSize.y);       
        }
        else
        {
            GetComponent<CanvasScaler>().referenceResolution = new Vector2(2048, 1536);
            InstrumentsGrid.cellSize = new Vector2(LandscapeCellWidth, InstrumentsGrid.cellSize.y);
        }

        if (buttons.Count > 0)
        {
            foreach (var button in buttons)
            {
                // Keeps the label inside its cell, e.g. portrait 374.5 - 6 = 368.5 and landscape
                // 284.8 - 6 = 278.8.
                button.SetTextWidth((devicePortrait ? PortraitCellWidth : LandscapeCellWidth) - 6);
            }
        }
    }

    public Texture2D GetInstrumentTexture(int instrumentId)
    {
        // Ids not listed in NewIds fall back to the first texture instead of failing the lookup.
        if (InstrumentDataConverter.NewIds.Contains(instrumentId))
        {
            return Instruments[InstrumentDataConverter.NewIds.IndexOf(instrumentId)];
        }

        return Instruments[0];
    }

    private void InitialiseInstruments(LANGUAGE_CODE lang)
    {
        instruments = new List<Instrument>();

        foreach (var instrId in InstrumentDataConverter.GetAllInstrumentIds())
        {
            var name = InstrumentDataConverter.GetInstrumentName(instrId, lang);
            // Every instrument built here gets an empty hand override.
            var handOverride = "";
            var instrument = new Instrument(instrId, handOverride, name);

            instruments.Add(instrument);
        }

        CreateInstrumentButtons();
    }

    private void CreateInstrumentButtons()
    {
        // Replaces the list without destroying earlier button objects, so this is meant to run
        // once.
        buttons = new List<InstrumentButtonBehaviour>();

        // Counts skipped id-298 entries so the popup slot index closes the gap, e.g. ids [a, 298,
        // b] fill slots 0 and 1.
        var missingInstruments = 0;
        for (int i = 0; i < instruments.Count; i++)
        {
            var button = Instantiate(InstrumentButtonPrefab);
            button.GetComponent<RectTransform>().SetParent(ScrollviewContent.GetComponent<RectTransform>());
            button.SetInstrument(instruments[i], this, SubInstrumentSelectionBehaviour.InstrumentIdsWithSubInstruments.Contains(instruments[i].Id));
            // Unlike GetInstrumentTexture there is no fallback here: every instrument id must
            // appear in NewIds, because IndexOf gives -1 and indexing Instruments with -1 throws.
            button.SetTexture(Instruments[InstrumentDataConverter.NewIds.IndexOf(instruments[i].Id)]);
            // Resets the scale to 1 after reparenting so the button keeps its prefab size under
            // the scroll content.
            button.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
            // Stacks buttons 50 units apart starting 25 below the top, e.g. i = 2 gives y = -125.
            button.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0, -25 + -i * 50, 0);
            buttons.Add(button);
            if (instruments[i].Id != 298)
            {
                RegisterPopupImages[i - missingInstruments].texture = Instruments[InstrumentDataConverter.NewIds.IndexOf(instruments[i].Id)];
                RegisterPopupImages[i - missingInstruments].SetNativeSize();
                RegisterPopupTexts[i - missingInstruments].text = instruments[i].Name;
            }
            else
            {
                missingInstruments++;
            }
        }

        // Account
        List<string> strings = new List<string>();
        // Applies the same id-298 exclusion as the popup, so the dropdown order matches the popup
        // slots.
        for (int i = 0; i < instruments.Count; i++)
        {
            if (instruments[i].Id != 298)
            {
                strings.Add(instruments[i].Name);
            }
        }
        // Adds one blank option after the names, so the dropdown holds one more entry than the
        // listed instruments.
        strings.Add("");

        ViewAccountInstrumentDropdown.ClearOptions();
        ViewAccountInstrumentDropdown.AddOptions(strings);
                
        // The create-account dropdowns are optional and skipped when unassigned; the view-account
        // ones must be set.
        if (CreateAccountInstrumentDropdown != null) 
        {
            CreateAccountInstrumentDropdown.ClearOptions();
        }

        if (CreateAccountInstrumentDropdown != null) 
        {
            CreateAccountInstrumentDropdown.AddOptions(strings);
        }

        for (int i = 0; i < RegisterPopupUserLevelTexts.Length; i++)
        {
            // Re-fetches the name list on every pass; it must have at least as many entries as
            // there are texts.
            RegisterPopupUserLevelTexts[i].text = UserLevelDataConverter.GetUserLevelNames(VOCABULARY.GetCurrentLangCode())[i];
        }

        ViewAccountUserLevelDropdown.ClearOptions();
        ViewAccountUserLevelDropdown.AddOptions(UserLevelDataConverter.GetUserLevelNames(VOCABULARY.GetCurrentLangCode()));
           
        if (CreateAccountUserLevelDropdown != null)
        {
            CreateAccountUserLevelDropdown.ClearOptions();
        }

        if (CreateAccountUserLevelDropdown != null)
        {
            CreateAccountUserLevelDropdown.AddOptions(UserLevelDataConverter.GetUserLevelNames(VOCABULARY.GetCurrentLangCode()));
        }
    }

    public void SelectSubInstrument(int instrumentId)
    {
        BasicObjects.Instance.ScreenManager.OpenPopup(SubInstrumentSelection);
        // The popup is opened first, then told which main instrument's sub-instruments to show.
        SubInstrumentSelection.GetComponent<SubInstrumentSelectionBehaviour>().SetSubInstrument(instrumentId);
    }

    public void OnSubInstrumentSelected(int mainInstrumentId, int subInstrumentId)
    {
        // Only the first button whose id matches is handled; if none matches, the popup stays
        // open.
        foreach (var btn in buttons)
        {
            if (btn.Instrument.Id == mainInstrumentId)
            {
                BasicObjects.Instance.ScreenManager.CloseCurrentPopup();
                // The sub-instrument id is not passed on; the main instrument goes through the
                // normal click path.
                OnInstrumentButtonClick(btn.Instrument);
                return;
            }
        }
    }

    public void OnInstrumentButtonClick(Instrument instrument)
    {
        // Changes only the shop instrument: the shop is reloaded, the server is not updated, and
        // "UserInstrumentId" and the free scores are left alone.
        SetInstrument(instrument.Id, true, false, true);
        if (instrument.Id == InstrumentDataConverter.MusicTheoryID)
        {
            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MusicTheory, false);
            Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.MusicTheoryOpened);
        }
        else
        {            
            // Reads back the id SetInstrument just stored and sends its English name, or the raw
            // stored string when no name is found.
            var instrumentName = "";
            if (int.TryParse(PlayerPrefs.GetString("InstrumentId"), out var value)) {
                instrumentName = InstrumentDataConverter.GetInstrumentName(value, LANGUAGE_CODE.En);
            }
            Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ShopOpened, new Dictionary<string, string> { { "Instrument", instrumentName == "" ? PlayerPrefs.GetString("InstrumentId") : instrumentName } });
        }
        MixPanelManagerBehaviour.Instance.UpdateProfile(MixPanelEvents.ActionSetOnce, new Dictionary<string, string> { { "First Shop Open", MixPanelManagerBehaviour.GetCurrentTime() } });
        MixPanelManagerBehaviour.Instance.UpdateProfile(MixPanelEvents.ActionSet, new Dictionary<string, string> { { "Last Shop Open", MixPanelManagerBehaviour.GetCurrentTime() } });

        // Sends "1" with the add action, so each call increases the profile's count by one.
        MixPanelManagerBehaviour.Instance.UpdateProfile(MixPanelEvents.ActionAdd, new Dictionary<string, string> { { "Number of Shop Open", "1" } });

        // Runs after SetInstrument, so the tracked shop instrument is the one just chosen.
        TrackChangeInstrument(UILocation.Search);
    }

    public void SetInstrument(int newInstrumentId, bool reloadShop, bool updateOnWeb, bool isShopOnly)
    {
        // Only a full (non-shop-only) change rewrites the user's own instrument and adds missing
        // free scores for it.
        if (!isShopOnly) {
            PlayerPrefs.SetString("UserInstrumentId", newInstrumentId.ToString(CultureInfo.InvariantCulture));
            PlayerPrefs.Save();
            BasicObjects.Instance.ScreenManager.Scores.AddMissingFreeScores(false);
        }
        if (updateOnWeb)
        { 
            // The coroutine waits several frames before reading settings, so the "InstrumentId"
            // write below has already happened by then.
            StartCoroutine(UpdateInstrumentOnWebCoroutine(this));
            MixPanelManagerBehaviour.Instance.UpdateProfile(MixPanelEvents.ActionSet, new Dictionary<string, string> { { "$instrument", newInstrumentId.ToString(CultureInfo.InvariantCulture) } });
        }

        PlayerPrefs.SetString("InstrumentId", newInstrumentId.ToString(CultureInfo.InvariantCulture));
        PlayerPrefs.Save();
        if (reloadShop)
        {
            BasicObjects.Instance.ScreenManager.Search.ReloadShop(true);
            // The music theory panel is only refreshed when music theory itself is chosen.
            if (newInstrumentId == InstrumentDataConverter.MusicTheoryID) { var musicTheory = FindObjectOfType<MusicTheoryPanelBehaviour>(); if (musicTheory != null) { musicTheory.ForcedUpdateInfo(); } }
        }

        // Names the instrument in the current UI language, whereas the tracking in
        // TrackChangeInstrument uses English.
        MixPanelManagerBehaviour.Instance.TrackEvent(
            MixPanelEvents.InstrumentShop, new Dictionary<string, string> { { "Instrument Name", InstrumentDataConverter.GetInstrumentName(newInstrumentId, VOCABULARY.GetCurrentLangCode()) }, { "Instrument ID", newInstrumentId.ToString(CultureInfo.InvariantCulture) } });
    }

    public void TrackChangeInstrument(UILocation location)
    {
        var instrId = BasicObjects.Instance.SettingsManager.GetShopInstrumentId();
        var instrIdString = instrId.ToString();

        var trackingDict = new Dictionary<string, string>
        {
            { "Instrument ID", instrIdString },
            { "Instrument Name", InstrumentDataConverter.GetInstrumentName(instrId, LANGUAGE_CODE.En) },
            { "Location", location.ToString() }
        };

        if (InstrumentDataConverter.InstrumentHasSubInstrument(instrId))
        {
            // Sub-instrument fields are added only when the current shop instrument has
            // sub-instruments.
            var subInstrId = BasicObjects.Instance.SettingsManager.GetShopSubInstrumentId();
            var subInstrIdString = subInstrId.ToString();
            var subInstrName = InstrumentDataConverter.GetSubInstrumentData(instrId, subInstrId).FullName.Get();

            trackingDict.Add("Sub Instrument Name", subInstrName);
            trackingDict.Add("Sub Instrument ID", subInstrIdString);
        }

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.UserInstrumentChange, trackingDict);
    }

    public static IEnumerator UpdateInstrumentOnWebCoroutine(MonoBehaviour owner)
    {
        // Random.Range with int bounds excludes the upper bound, so it waits 3, 4 or 5 frames.
        var numberOfFramesToWait = UnityEngine.Random.Range(3, 6);
        for (int i = 0; i < numberOfFramesToWait; i++)
            yield return new WaitForEndOfFrame();

        var email = PlayerPrefs.GetString("UserEmail", "");
        var instrvalue = BasicObjects.Instance.SettingsManager.GetShopInstrumentId();
        var levelvalue = PlayerPrefs.GetString("UserLevelId", "-2");
        // Sends only when an email is stored and the shop instrument id is positive.
        if (email != "" && instrvalue >0)
        {
            // The payload is the email and the id joined by one space, then passed through
            // EncryptRJ128.
            var dataString = SETTINGS.EncryptRJ128(email + " " + instrvalue);
            if (PlayerPrefs.GetInt("UserLoggedIn", 0) == 1)
            {
                var form = new WWWForm();
                form.AddField("action", "iSetUserInstrument");
                form.AddField("data", dataString);
                MelvotraRequest tr = new MelvotraRequest(owner, form, "", 15, "iSetUserInstrument");
                yield return tr.coroutine;
            }
        }
    }

    /// <summary>
    /// Unlike SetInstrument, a reload here refreshes the music theory panel whenever one exists,
    /// whatever the instrument.
    /// </summary>
    public void SetUserLevel(int levelId, bool reloadShop, bool updateOnWeb)
    {        
        PlayerPrefs.SetString("UserLevelId", levelId.ToString(CultureInfo.InvariantCulture));
        PlayerPrefs.Save();
        if (reloadShop)
        {
            BasicObjects.Instance.ScreenManager.Search.ReloadShop(true);
            var handler = FindObjectOfType<MusicTheoryPanelBehaviour>();
            if (handler != null)
            {
                handler.ForcedUpdateInfo();
            }
        }

        MixPanelManagerBehaviour.Instance.TrackEvent(
            MixPanelEvents.LevelAccount, new Dictionary<string, string> { { "Level ID", levelId.ToString(CultureInfo.InvariantCulture) } });
        MixPanelManagerBehaviour.Instance.UpdateProfile(MixPanelEvents.ActionSet, new Dictionary<string, string> { { "$level", levelId.ToString(CultureInfo.InvariantCulture) } });
        // The web update starts after the new level is saved, so the coroutine reads the new
        // value.
        if (updateOnWeb) {StartCoroutine(UpdateUserLevelOnWebCoroutine(this));}
    }

    public static IEnumerator UpdateUserLevelOnWebCoroutine(MonoBehaviour owner)
    {
        var numberOfFramesToWait = UnityEngine.Random.Range(3, 6);
        for (int i = 0; i < numberOfFramesToWait; i++)
            yield return new WaitForEndOfFrame();

        var email = PlayerPrefs.GetString("UserEmail", "");
        var instrvalue = BasicObjects.Instance.SettingsManager.GetUserInstrumentId();
        // A missing key yields "-2", so the check below blocks only an explicitly stored empty
        // string.
        var levelvalue = PlayerPrefs.GetString("UserLevelId", "-2");
        if (email != "" && levelvalue != "")
        {
            // Same payload shape as the instrument update: the email, a space, then the level
            // string.
            var dataString = SETTINGS.EncryptRJ128(email + " " + levelvalue);
            if (PlayerPrefs.GetInt("UserLoggedIn", 0) == 1)
            {
                var form = new WWWForm();
                form.AddField("action", "iSetUserLevel");
                form.AddField("data", dataString);

                MelvotraRequest tr = new MelvotraRequest(owner, form, "", 15, "iSetUserLevel");
                yield return tr.coroutine;
                tr.Dispose();

                // The local shop info and the banner data are refreshed only after the level
                // request finishes.
                var feedbackScreenHandler = FindObjectOfType<ShopBehaviour>();
                feedbackScreenHandler.UpdateLocalUserInfo();
                BasicObjects.Instance.BannerManager.UpdateBannerData();

            }
        }
    }

    public void OnBackClick()
    {
        if (NavigatedFromCabinet)
        {
            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Scores, true);
        }
        else if (PlayerPrefs.GetString("InstrumentId") == InstrumentDataConverter.MusicTheoryID.ToString(CultureInfo.InvariantCulture))
        {
            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MusicTheory, false);
            Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.MusicTheoryOpened);
        }
        else {
            // Same shop-opened tracking as OnInstrumentButtonClick, but without changing the
            // instrument.
            var instrumentName = "";
            if (int.TryParse(PlayerPrefs.GetString("InstrumentId"), out var value)) {
                instrumentName = InstrumentDataConverter.GetInstrumentName(value, LANGUAGE_CODE.En);
            }
            Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ShopOpened, new Dictionary<string, string> { { "Instrument", instrumentName == "" ? PlayerPrefs.GetString("InstrumentId") : instrumentName } });
        }
    }

    #endregion
}
