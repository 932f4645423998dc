/*
 * OnResetClick deletes and saves all PlayerPrefs, then quits the application and pauses the
 * editor; OnViewLogClick opens the scores log.
 */
using UnityEngine;
using UnityEngine.UI;

public class TempProfileBehaviour : MonoBehaviour
{

	void Start()
	{
    }

	public void OnResetClick()
	{
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
		Application.Quit();
		Debug.Break();
	}

	public void OnViewLogClick()
	{
        BasicObjects.Instance.ScreenManager.Scores.ViewLogFile();
	}

	void Update()
	{
		
	}
}
