/*
 * Reads an email from an input field and starts the AddNewsletter coroutine for any text
 * containing an @. Start builds a VocabularyTerm from seven strings and stores it in
 * languadeListId.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class NewsletterBehaviour : MonoBehaviour
{
    public InputField EmailTxt;

    private VocabularyTerm languadeListId;

    // Start is called before the first frame update
    void Start()
    {
        languadeListId = new VocabularyTerm("<mailing-list-id-1>", "<mailing-list-id-2>", "<mailing-list-id-3>", "<mailing-list-id-4>", "", "", "");
	}

    // Update is called once per frame
    void Update()
    {

    }

    public void OnSignUpClick()
    {
        string emailStr = EmailTxt.text;
        // Only the presence of an @ is checked, so even "@" alone passes to the coroutine.
        if (!emailStr.Contains("@"))
            return;

        StartCoroutine(AddNewsletter(emailStr));
    }


    IEnumerator AddNewsletter(string email)
    {
        yield break;
    }
}
