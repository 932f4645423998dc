/*
 * Unity component with a login call (email, platform, and whether it is a registration) and an
 * event call tagged with a JUSTTRACK_CATEGORY value: none, specific or game.
 */
using System.Net.Mail;
using UnityEngine;
using UnityEngine.UI;




public class JustTrackManagerBehaviour : MonoBehaviour
{
    public enum JUSTTRACK_CATEGORY
    {
        none,
        specific,
        game
    };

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
    /// Callers that omit the last two arguments pass an empty eventData2 and a durationInSeconds of
    /// -10000.
    /// </summary>
    public void LogEvent2 (string eventName, JUSTTRACK_CATEGORY category, string elementName, string eventData1,  string eventData2="", double durationInSeconds=-10000)
    {
        
    }             
                     
}
