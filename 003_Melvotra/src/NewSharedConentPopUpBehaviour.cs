/*
 * Tells a verified teacher or a student that shared content exists, and closes at once for other
 * user types. The static IsInFriendMode flag picks colleague or student wording for teachers and
 * is passed to the cabinet on click. Closing resets the flag to false.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class NewSharedConentPopUpBehaviour : MonoBehaviour
{
	public MyCabinetMenuBehaviour MyCabinet;
	public Text MainText;
	
	public static bool IsInFriendMode = false;

	// Start is called before the first frame update
	void Start()
	{

	}

	public void CloseMySelf()
	{
		BasicObjects.Instance.ScreenManager.CloseCurrentPopup();
	}

	public void OnClosed()
	{
		IsInFriendMode = false;
	}

	public void OnOpened()
	{
		string userType = "";
		if (AccessManager.Instance.UserType == AccessManager.UserTypes.TeacherVerified)
		{
			userType = "teacher";
		}
		else if (AccessManager.Instance.UserType == AccessManager.UserTypes.Student)
		{
			userType = "student";
		}


		if (userType == "")
		{
			CloseMySelf();
			return;
		}
		if (userType == "student")
		{
			MainText.text = VOCABULARY.TeachersSharedContent.Get();
		}
		else
		{
			// Teachers see colleague wording in friend mode and student wording otherwise.
			MainText.text =IsInFriendMode? VOCABULARY.ColleaguesSharedContent.Get(): VOCABULARY.StudentsSharedContent.Get();
			
		}
	}
	
	public void OnClick()
	{
		MyCabinet.ManageSharedContent(IsInFriendMode);
	}
}
