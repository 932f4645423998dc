/*
 * Holds one session's id, duration and play time, and converts it to and from a "|"-separated
 * string kept in PlayerPrefs.
 */
using UnityEngine;

public class RoyaltyTrackSessionData
{
  public int   SessionId;
  public float SessionDuration;
  public float SessionPlayTime;
  // -----------------------------------------------------------------------------------------------------------------
  public RoyaltyTrackSessionData(int sessionId, float sessionDuration, float sessionPlayTime)
  {
    SessionId = sessionId;
    SessionDuration = sessionDuration;
    SessionPlayTime = sessionPlayTime;
  }
  // -----------------------------------------------------------------------------------------------------------------
  public RoyaltyTrackSessionData(string playerPrefsData)
  {
    string[] parts = playerPrefsData.Split('|');

    // With any part count other than three, all fields keep their default zero; non-numeric parts
    // make Parse throw.
    if (parts.Length == 3)
    {
      SessionId = int.Parse(parts[0]);
      SessionDuration = float.Parse(parts[1]);
      SessionPlayTime = float.Parse(parts[2]);
    }
  }
  // -----------------------------------------------------------------------------------------------------------------
  public string ToPlayerPrefsData()
  {
    // Times are rounded up, so id 42 with duration 12.3 and play time 6.1 is stored as "42|13|7".
    return SessionId.ToString() + "|" + Mathf.Ceil(SessionDuration).ToString() + "|" + Mathf.Ceil(SessionPlayTime).ToString();
  }
}
