/*
 * Fetches shop data for songs from the server. GetQuickShoppingItem requests one item by post id
 * through iGetQuickSongs. It hands the first result to the callback, or null on an error or an
 * empty result. DownloadShoppingItemDetailsCoroutine loads details for an existing ShoppingItem
 * through the band or song details action and writes them into the item with ParseDetails.
 * currentlyLoadingIds holds the ids that have a details request in flight, so a second call for
 * the same song during that time returns at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class SongDetailsDownloaderBehaviour: MonoBehaviour
{
    public  DebugConfig debug = new DebugConfig(DebugConfig.VerboseMode.Auto);
    private HashSet<int>     currentlyLoadingIds = new HashSet<int>();
    // =================================================================================================================
    public Coroutine GetQuickShoppingItem(int songId, Action<ShoppingItem> callback)
    {
      return StartCoroutine(GetQuickShoppingItemCoroutine(songId, callback));
    }
    // -----------------------------------------------------------------------------------------------------------------
    private IEnumerator GetQuickShoppingItemCoroutine(int songId, Action<ShoppingItem> callback)
    {
      BasicObjects.Instance.SettingsManager.GetShopInstrumentId();

      string action = "iGetQuickSongs";

      var    form   = new MelvotraWWWForm(action);

      form.AddField("postId"             , songId             );
      form.AddField("useSuggester"       , 1                  );
      form.AddField("excludePurchasedData", 1  );
      form.AddField("includeHidden", SearchPanelBehaviour.IncludeHidden);
      form.AddField("langCode"           , VOCABULARY.GetCurrentWebLangCode());
      form.AddField("email"              , BasicObjects.Instance.SettingsManager.GetUserEmail());

      // With the Test token type, a testFlight flag is added to the request.
      if ( MixPanelManagerBehaviour.MixpanelTokenType == MIXPANEL_TOKEN.Test ) form.AddField("testFlight", 1);

      form.AddField("includeBundles", 1);

      // The time is formatted with the invariant culture, so the decimal separator is always a
      // dot.
      form.AddField("time"               , Time.time.ToString(CultureInfo.InvariantCulture));
      form.AddField("page"               , 1);

      if(debug.IsVerbose) Debug.Log(form.Serialize());

      var tr = new MelvotraRequest(this, form.Form, _extraDebug: $"iGetQuickSongs with post id");
      yield return tr.coroutine;

      var jsonObject = ProductDownloaderBehaviour.GetJSONObjectIfNoErrors(tr, out var resultsJsonString, debug.IsVerbose);

      if(jsonObject == null)
      {
        Debug.LogError(action + " Error: " + tr.Error);
        callback?.Invoke(null);
        yield break;
      }

      // Results sit in the second element of the reply; only the first result is used.
      if (jsonObject.list[1].list.Count > 0)
      {
        if ( debug.IsVerbose ) Debug.Log($"{action}: {resultsJsonString}");

        JSONObject song = jsonObject.list[1].list[0];

        callback?.Invoke(ShoppingItem.FromIGetQuickSongs(song));
      }
      else
      {
        // On an empty result the callback receives null, so callers do not wait on it
        // forever.
        Debug.LogError($"Empty result: {action} with post id:\n{resultsJsonString}");
        callback?.Invoke(null);
      }
    }
    // -----------------------------------------------------------------------------------------------------------------
    public IEnumerator DownloadShoppingItemDetailsCoroutine(ShoppingItem shoppingItem)
    {
      // An item that already has its details is skipped without a request.
      if ( currentlyLoadingIds.Contains(shoppingItem.SongId) || shoppingItem.HasDetails ) yield break;

      currentlyLoadingIds.Add(shoppingItem.SongId);

      // Band items use the band details action, and all others use the song details action.
      bool   isBand = InstrumentDataConverter.GetInstrumentId(shoppingItem.Instrument.Get()) == InstrumentDataConverter.BandID;

      string action = isBand ? "iGetQuickBandDetails" : "iGetQuickSongDetails";

      var form = new MelvotraWWWForm(action);
      form.AddField("id", shoppingItem.SongId.ToString(CultureInfo.InvariantCulture));
      form.AddField("lang", VOCABULARY.GetCurrentWebLangCode());
      form.AddField("isBundle", shoppingItem.IsBundle.ToString(CultureInfo.InvariantCulture));

      var SongDetailsRequest = new MelvotraRequest(this, form.Form, "", 10f, action);

      if(debug.IsVerbose) Debug.Log(form.Serialize());

      yield return SongDetailsRequest.coroutine;

      // On a failed request the id is released, so a later call can try again.
      if (SongDetailsRequest.Result != UnityEngine.Networking.UnityWebRequest.Result.Success)
      {
        currentlyLoadingIds.Remove(shoppingItem.SongId);
        Debug.LogError($"{nameof(SongDetailsDownloaderBehaviour)}: song ID: {shoppingItem.SongId} error: {SongDetailsRequest.Error}");
        yield break;
      }

      var jsonObject = ProductDownloaderBehaviour.GetJSONObjectIfNoErrors(SongDetailsRequest, out var resultsJsonString, debug.IsVerbose, true);

      if ( debug.IsVerbose ) Debug.Log($"{action}: {resultsJsonString}");

      shoppingItem.ParseDetails(jsonObject);

      // The id is released only after ParseDetails returns.
      currentlyLoadingIds.Remove(shoppingItem.SongId);
    }
  }
