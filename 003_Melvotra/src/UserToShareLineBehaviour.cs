using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Component for lines at share/library sharing.
/// </summary>
public class UserToShareLineBehaviour : MonoBehaviour
{
    /// <summary>
    /// The checkbox graphic.
    /// </summary>
    public Image Checkbox;

    /// <summary>
    /// The checked sprite.
    /// </summary>
    public Sprite CheckedSprite;

    /// <summary>
    /// The unchecked sprite.
    /// </summary>
    public Sprite UncheckedSprite;

    /// <summary>
    /// The name text.
    /// </summary>
    public Text NameText;

    /// <summary>
    /// The email text.
    /// </summary>
    public Text EmailText;

    /// <summary>
    /// LastShared tag
    /// </summary>
    public UnityEngine.UI.Text LastSharedText;

    /// <summary>
    /// Student and colleague indicator
    /// </summary>
    public Image StudentColleagueIndicator;

    /// <summary>
    /// The student icon sprite
    /// </summary>
    public Sprite StudentIcon;

    /// <summary>
    /// The colleague icon sprite
    /// </summary>
    public Sprite ColleagueIcon;

    /// <summary>
    /// Is this user checked
    /// </summary>
    public bool IsSelected;

    /// <summary>
    /// Type of user account on the server: regular, student or a teacher
    /// </summary>
    public ManagedUserType UserType;

    public string Email = "";

    const float PhoneNoEmailNameHeight = 70f;

    const float PhoneNoEmailNameHeightCabinet = 82f;

    /// <summary>
    /// Init the line with specified name and email
    /// </summary>
    /// <param name="name">Name of the user</param>
    /// <param name="email">Email of the user</param>
    /// <param name="userType">Type of user account on the server: regular, student or a teacher</param>
    /// <param name="lastSharedDate">Last share date of this file</param>
    public void Set(string name, string email, ManagedUserType userType, bool sharingInCabinet, string lastSharedDate = "")
    {
        NameText.text = name;

        // Named plain users show only the name; the email text is cleared and, on phones, the name
        // box is resized to fill the freed space.
        if (userType == ManagedUserType.Teacher && !string.IsNullOrEmpty(name))
        {
            EmailText.text = "";
            if (SETTINGS.PhoneMode)
            {
                NameText.GetComponent<RectTransform>().sizeDelta = new Vector2(NameText.GetComponent<RectTransform>().sizeDelta.x, sharingInCabinet ? PhoneNoEmailNameHeightCabinet : PhoneNoEmailNameHeight);
            }
        }
        else
        {
            EmailText.text = email;
        }

        // The email is kept even when hidden, so the selection can still be identified by it.
        Email = email;
        UserType = userType;

        // Set resets the selection, so a reused row always starts unchecked.
        IsSelected = false;

        if (LastSharedText != null)
        {
            if (lastSharedDate == "")
            {
                LastSharedText.text = "";
            }
            else
            {
                DateTime dt;
                // The date must match SETTINGS.DATE_FORMAT in en-US form; a date that does not
                // parse shows no label.
                bool result = DateTime.TryParseExact(lastSharedDate, SETTINGS.DATE_FORMAT, 
                    new System.Globalization.CultureInfo("en-us"), System.Globalization.DateTimeStyles.None, out dt);
                if (!result)
                {
                    LastSharedText.text = "";
                }
                else
                {
                    // The stored date is converted to local time only for display.
                    LastSharedText.text = VOCABULARY.LastShared.Get() + "\n" + dt.ToLocalTime().ToString(SETTINGS.LAST_SHARE_DATE_FORMAT);
                }                
            }
        }

        if( UserType == ManagedUserType.Teacher )
        {
            // The indicator is hidden here; for other types the sprite is set and the object
            // is reactivated, so a reused row hidden before shows it again.
            StudentColleagueIndicator.gameObject.SetActive(false);
        }
        else
        {
            StudentColleagueIndicator.sprite = (UserType == ManagedUserType.Student) ? StudentIcon : ColleagueIcon;
            StudentColleagueIndicator.gameObject.SetActive(true);
        }
        UpdateSelection();
    }



    void UpdateSelection()
    {
        Checkbox.sprite = IsSelected ? CheckedSprite : UncheckedSprite;
    }

    /// <summary>
    /// Called when user taps on the checkbox.
    /// </summary>
    public void OnCheckboxClick()
    {
        IsSelected = !IsSelected;
        UpdateSelection();
    }
}
