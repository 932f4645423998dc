using System.Net.Mail;
using AppsFlyerSDK;
using MelvoTra;
using MelvoTra.Common;
using MelvoTra.Debugg;
using MelvoTra.Management;
using MelvoTra.Management.Account;
using MelvoTra.Management.Exercises;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Category tag that callers pass to LogEvent2 together with an event name and an element name.
/// </summary>
public enum JUSTTRACK_CATEGORY
{
    none,
    specific,
    game
};


public class JustTrackManagerBehaviour : MonoBehaviour
{
    void Awake()
    {
    }
 
    private void SetUserEmail(string email)
    {
    }


    public void LogLogin (string userEmail, string platform, bool thisIsRegistration)
    {
    }   

       
    /// <summary>
    /// Callers may omit eventData2 and durationInSeconds; their defaults are "" and -10000.
    /// </summary>
    public void LogEvent2 (string eventName, JUSTTRACK_CATEGORY category, string elementName, string eventData1,  string eventData2="", double durationInSeconds=-10000)
    {
        
    }             
                     
}
