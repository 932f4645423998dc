/*
 * Measures how long a studio session lasts and how much of it is spent playing, and reports both
 * to the server. SubmitScoreOpen posts a form whose reply carries the session id. SetStudioPlayer
 * starts TrackStudioSessionCoroutine, which waits for that id and then follows the player's play
 * and pause changes. While doing so it backs up the running totals to PlayerPrefs every 10 seconds
 * while playing, or every 2 while paused. EndSession closes any open play span and submits the
 * totals. On awake, a backup left by an earlier run is submitted after a 3 second delay and
 * removed.
 */
using System.Collections;
using UnityEngine;
using Melvotra.Framework;

public class RoyaltyTrackerBehaviour : PersistentSingletonPrefab<RoyaltyTrackerBehaviour>
{
  private         float            PlayModeBackUpTime  = 10;
  private         float            PauseModeBackUpTime = 2;
  
        private         int                  CurrentSessionId;
  private         StudioPlayerBehaviour StudioPlayer;
  private         float                CurrentSessionStartTime;
  private         float                CurrentPlayTimeStart;
  private         float                CurrentSessionTotalPlayTime;
  private         bool                 IsPlaying;
  private         Coroutine            SessionTrackingCoroutine;
  private         float                LastBackUpTime;
  // -----------------------------------------------------------------------------------------------------------------

  public void SubmitScoreOpen(MelvotraWWWForm form, string requestDebug)
  {
    StartCoroutine(SubmitScoreOpenCoroutine(form, requestDebug));
  }

  public void SetStudioPlayer(StudioPlayerBehaviour studioPlayer)
  {
    StudioPlayer = studioPlayer;
    SessionTrackingCoroutine = StartCoroutine(TrackStudioSessionCoroutine());
  }

  public void EndSession()
  {
    StopCoroutine(SessionTrackingCoroutine);

    // A zero id means none was received or the session was already ended, so nothing is sent.
    if (CurrentSessionId == 0)
    {
      return;
    }

    if (IsPlaying)
    {
      IsPlaying = false;
      CurrentSessionTotalPlayTime += Time.time - CurrentPlayTimeStart;
    }
    
    float sessionDuration = Time.time - CurrentSessionStartTime;

    SubmitSession(new RoyaltyTrackSessionData(CurrentSessionId, sessionDuration, CurrentSessionTotalPlayTime));

    // Cleared so that a second call returns early instead of submitting again.
    CurrentSessionId = 0;
  }

  protected override void CustomAwake()
  {
    base.CustomAwake();
    RecoverDataFromPreviousUsage();
  }

  private IEnumerator SubmitScoreOpenCoroutine(MelvotraWWWForm form, string requestDebug)
  {
    var tr = new MelvotraRequest(this, form.Form, "", 15f, requestDebug);
    yield return tr.coroutine;

    var jsonObject = ProductDownloaderBehaviour.GetJSONObjectIfNoErrors(tr);

    tr.Dispose();

    if (jsonObject != null)
    {
      // The session id is read as a string from the second element of the reply; zero or
      // unparsable values leave the current id unchanged.
      string sessionIdString = jsonObject.list[1].str;

      if (int.TryParse(sessionIdString, out var sessionIdInt))
      {
        if (sessionIdInt != 0)
          SetCurrentSessionId(sessionIdInt);
      }
    }
  }

  private void SetCurrentSessionId(int sessionId)
  {
    this.CurrentSessionId = sessionId;
  }

  private void RecoverDataFromPreviousUsage()
  {
    string dataString = PlayerPrefs.GetString("RoyaltyTrackerData", "");
    if (dataString != "")
    {
      RoyaltyTrackSessionData royaltyTrackSessionData = new RoyaltyTrackSessionData(dataString);
      // The recovered data is sent after 3 seconds, but its key is deleted right away, before that
      // delayed submission runs.
      SubmitSession(royaltyTrackSessionData, 3);
      PlayerPrefs.DeleteKey("RoyaltyTrackerData");
      PlayerPrefs.Save();
    }
  }

  private IEnumerator TrackStudioSessionCoroutine()
  {
    // The start time is taken before waiting for the id, so that wait counts toward the session
    // duration.
    CurrentSessionStartTime = Time.time;
    CurrentSessionTotalPlayTime = 0;

    while (CurrentSessionId == 0)
    {
      yield return null;
    }

    LastBackUpTime = Time.time;
    IsPlaying = false;

    while (true)
    {
      float backUpTime = IsPlaying ? PlayModeBackUpTime : PauseModeBackUpTime;
      if (Time.time - LastBackUpTime > backUpTime)
      {
        BackUpResults();
      }

      // Play and pause spans are counted only when the player's state changes (and while a
      // scene without the player, such as wait mode, is open, the state is kept).
      if(StudioPlayerBehaviour.Instance == null || IsPlaying == StudioPlayerBehaviour.Instance.IsPlaying)
      {
        yield return null;
        continue;
      }
      
      if (StudioPlayerBehaviour.Instance.IsPlaying)
      {
        CurrentPlayTimeStart = Time.time;
      }
      else
      {
        // Closes a play span: play started at 100 and paused at 112 adds 12 seconds.
        CurrentSessionTotalPlayTime += Time.time - CurrentPlayTimeStart;
      }

      IsPlaying = StudioPlayerBehaviour.Instance.IsPlaying;
      
      yield return null;
    }
  }

  private void BackUpResults()
  {
    // Nothing is stored until a positive session id exists.
    if (CurrentSessionId < 1) return;
    float sessionDuration = Time.time - CurrentSessionStartTime;
    float playTime = CurrentSessionTotalPlayTime;

    if (IsPlaying)
    {
      // Adds the still-open play span: with a total of 30, play started at 100 and now 112, the
      // stored play time is 42.
      playTime += (Time.time - CurrentPlayTimeStart);
    }

    RoyaltyTrackSessionData royaltyTrackSessionData =
      new RoyaltyTrackSessionData(this.CurrentSessionId, sessionDuration, playTime);

    PlayerPrefs.SetString("RoyaltyTrackerData", royaltyTrackSessionData.ToPlayerPrefsData());
    PlayerPrefs.Save();
    LastBackUpTime = Time.time;
  }

  private void SubmitSession(RoyaltyTrackSessionData session, float submissionDelay = 0f)
  {
    StartCoroutine(SubmitSessionCoroutine(session, submissionDelay));
  }

  private IEnumerator SubmitSessionCoroutine(RoyaltyTrackSessionData session, float submissionDelay = 0f)
  {

    yield return null;

    yield return new WaitForSeconds(submissionDelay);

    var form = new MelvotraWWWForm("iLogOpenSession");

    // Both times are sent as whole seconds, rounded up.
    form.AddField("openId", session.SessionId);
    form.AddField("sessionDuration", Mathf.CeilToInt(session.SessionDuration));
    form.AddField("sessionPlayTime", Mathf.CeilToInt(session.SessionPlayTime));

    MelvotraRequest tr; 
    tr = new MelvotraRequest(this, form.Form, "", 15f, "iLogOpenSession");
  }
}
