/*
 * SetFolderData stores the folder, sets the texts for the user's type and restarts the fetch. The
 * fetch clears the list, runs one request per contact kind in turn (each adding a line per
 * returned row), then stacks all lines by display name. OnShareClick splits the selected lines
 * into colleagues and the rest. ShareFolderCoroutine then posts each non-empty group in order and
 * stops at the first failure; tracking, the success alert and closing happen only when every
 * request succeeded. SetFolderData stops all coroutines, including a share still in progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shares a My Scores folder with the user's contacts: a student with teachers, a verified
/// teacher with students and colleagues. Colleagues are sent in their own request as "friend".
/// </summary>
public class ShareInCabinetPanelBehaviour : PanelBase
{
    public Text TitleText;
    public Text MainText;
    public RectTransform Content;
    public UserToShareLineBehaviour UserToSharePrefab;
    public GameObject Preloader;

    private int folderId;
    private string folderName = "";
    private readonly List<UserToShareLineBehaviour> userLines = new List<UserToShareLineBehaviour>();

    /// <summary>
    /// A time stamp to the millisecond, so two uploads of the same file get different names.
    /// </summary>
    public static string GetTimeID()
    {
        // Seventeen digits in UTC, ordered year, month, day, hour, minute, second, millisecond, so
        // string order is time order. The invariant culture keeps the calendar and digits fixed in
        // every locale.
        return DateTime.UtcNow.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture);
    }

    public void SetFolderData(int folderId, string folderName)
    {
        this.folderId = folderId;
        this.folderName = folderName;
        // For example, a short name "Piano_Pieces" shows as "Piano Pieces". folderName keeps its
        // underscores for the requests.
        TitleText.text = FolderNode.GetShortFolderName(folderName).Replace('_', ' ');

        var userType = AccessManager.Instance.UserType;
        MainText.text = userType == AccessManager.UserTypes.Student ? VOCABULARY.ChooseTeacherForFolder.Get() : VOCABULARY.ChooseStudentsColleaguesForFolder.Get();

        // Stops an earlier fetch still running, so lines from two fetches never mix.
        StopAllCoroutines();
        StartCoroutine(FetchUsersCoroutine(userType));
    }

    /// <summary>
    /// Users who are neither students nor verified teachers have nobody to share with.
    /// </summary>
    private IEnumerator FetchUsersCoroutine(AccessManager.UserTypes userType)
    {
        Preloader.SetActive(true);
        TransformUtils.DestroyChildren(Content, true);
        userLines.Clear();

        if (userType == AccessManager.UserTypes.Student)
        {
            yield return StartCoroutine(FetchUsersCoroutine("iGetMyTeachers", ManagedUserType.Teacher, 1, 2));
        }
        else if (userType == AccessManager.UserTypes.TeacherVerified)
        {
            // Students and colleagues are fetched one after the other. Colleague rows hold the
            // accepted flag at index 1, which moves the name to 2 and the date to 3.
            yield return StartCoroutine(FetchUsersCoroutine("iGetInvitations", ManagedUserType.Student, 1, 2));
            yield return StartCoroutine(FetchUsersCoroutine("iGetFriends", ManagedUserType.Friend, 2, 3));
        }
        else
        {
            CloseMyself();
            yield break;
        }

        float top = 0;
        // Lines arrive in server order and are laid out here by display name, using the default
        // culture-sensitive string comparison. Each line sits below the previous one by that
        // line's height. For example, heights 80, 80 and 120 give y positions 0, -80 and -160, and
        // a Content height of 280.
        foreach (var line in userLines.OrderBy(line => line.NameText.text))
        {
            var rect = line.GetRectTransform();
            rect.anchoredPosition = new Vector2(0, -top);
            top += rect.rect.height;
        }
        // Content's height becomes the summed line heights, so the scrollable area matches the
        // list.
        Content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, top);
        Preloader.SetActive(false);
    }

    /// <summary>
    /// Rows are read by position: email at 0, then the name and the last share date at the given
    /// indexes. Colleague rows carry an accepted flag at 1; pending colleagues are left out.
    /// </summary>
    private IEnumerator FetchUsersCoroutine(string action, ManagedUserType userType, int nameIndex, int dateIndex)
    {
        var form = new MelvotraWWWForm(action);
        form.AddField("email", PlayerPrefs.GetString("UserEmail", ""));
        form.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
        form.AddField("folderId", folderId);

        var tr = new MelvotraRequest(this, form.Form, "", 15, action);
        yield return tr.coroutine;

        if (ProductDownloaderBehaviour.WWWRHasError(tr))
        {
            tr.Dispose();
            NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetConnection.Get());
            CloseMyself();
            yield break;
        }

        // The rows are the second element of the top-level list, parsed after the encoding fix.
        // Each row is itself a list read by index.
        JSONObject rows = new JSONObject(DownloadManager.FixCharacterEncoding(tr.Response)).list[1];
        tr.Dispose();

        foreach (JSONObject row in rows.list)
        {
            // The flag is a number, so 0 is skipped and 1 is kept. The 0.5 cut also accepts any
            // other value at or above it.
            if (userType == ManagedUserType.Friend && row.list[1].n < 0.5f)
                continue;

            string email = row.list[0].str;
            // A blank or spaces-only name falls back to the email as the shown name.
            string name = row.list[nameIndex].str.Trim();
            var line = Instantiate(UserToSharePrefab, Content);
            line.Set(name == "" ? email : name, email, userType, true, row.list[dateIndex].str);
            userLines.Add(line);
        }
    }

    public void OnShareClick()
    {
        // Only selected lines count. Each group's emails are joined with "|" below, so two
        // students become one string with a bar between their addresses.
        var emailsTo = userLines.Where(line => line.IsSelected && line.UserType != ManagedUserType.Friend).Select(line => line.Email).ToList();
        var friendEmailsTo = userLines.Where(line => line.IsSelected && line.UserType == ManagedUserType.Friend).Select(line => line.Email).ToList();

        if (emailsTo.Count == 0 && friendEmailsTo.Count == 0)
        {
            NativeWrapper.ShowAlert(VOCABULARY.NoSelectionTitle.Get(), VOCABULARY.NoSelectionText.Get());
            return;
        }

        // Any user who is not a verified teacher shares as "student".
        string sender = AccessManager.Instance.UserType == AccessManager.UserTypes.TeacherVerified ? "teacher" : "student";
        StartCoroutine(ShareFolderCoroutine(sender, string.Join("|", emailsTo), string.Join("|", friendEmailsTo)));
    }

    private IEnumerator ShareFolderCoroutine(string sender, string emailsTo, string friendEmailsTo)
    {
        Preloader.SetActive(true);

        // An empty group is skipped, so sharing with colleagues only posts a single request.
        if (emailsTo != "")
        {
            bool success = false;
            // An IEnumerator cannot return a value, so ShareFolderRequest reports through the
            // callback. Yielding the iterator runs it to the end before success is checked.
            yield return ShareFolderRequest(sender, emailsTo, result => success = result);
            if (!success)
                yield break;
        }

        if (friendEmailsTo != "")
        {
            bool success = false;
            yield return ShareFolderRequest("friend", friendEmailsTo, result => success = result);
            if (!success)
                yield break;
        }

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.FolderShared, new Dictionary<string, string>
        {
            { "Email", PlayerPrefs.GetString("UserEmail", "") },
            { "Emails To", emailsTo },
            { "Friend Emails To", friendEmailsTo },
            { "Folder Id", folderId.ToString(CultureInfo.InvariantCulture) },
            { "Folder Name", folderName },
            { "sender", sender }
        });

        NativeWrapper.ShowAlert(VOCABULARY.UploadSuccessfulTitle.Get(), VOCABULARY.FolderShareSuccessfulText.Get());
        CloseMyself();
    }

    /// <summary>
    /// On failure the panel stays open with an alert, so the user can try again.
    /// </summary>
    private IEnumerator ShareFolderRequest(string sender, string emailsTo, Action<bool> onDone)
    {
        var form = new MelvotraWWWForm(ImsRequest.iShareFolder);
        form.AddField("email", PlayerPrefs.GetString("UserEmail", ""));
        form.AddField("folderId", folderId);
        form.AddField("folderName", folderName);
        form.AddField("emailsTo", emailsTo);
        form.AddField("sender", sender);

        var tr = new MelvotraRequest(this, form.Form, "", 30, ImsRequest.iShareFolder);
        yield return tr.coroutine;

        // Success is read before Dispose releases the request.
        bool success = !ProductDownloaderBehaviour.WWWRHasError(tr);
        tr.Dispose();
        if (!success)
        {
            Preloader.SetActive(false);
            NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetConnection.Get());
        }
        // onDone runs on both paths, so the caller's flag is always set.
        onDone(success);
    }

    public void CloseMyself()
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(this);
    }
}
