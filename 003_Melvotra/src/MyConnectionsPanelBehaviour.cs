using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Profile panel listing the user's teachers, students or colleagues. A contact opens the
/// details panel with what was shared; a contact with nothing shared shows an empty view here.
/// </summary>
public class MyConnectionsPanelBehaviour : PanelBase
{
    /// <summary>
    /// Bottom padding of the connection lists, so the last line clears the phone or tablet
    /// bottom bar.
    /// </summary>
    public const int LayoutBuilderPhoneBottomPadding = 250;
    public const int LayoutBuilderTabletBottomPadding = 150;

    public ConnectionDetailsPanelBehaviour ConnectionDetailsPanel;
    public InvitationsPanelBehaviour InvitationsPanel;
    public Text TitleText;
    public RectTransform Content;
    public LayoutBuilderBehaviour MyLayoutBuilder;
    /// <summary>
    /// Line with the contact's name; its button opens the contact.
    /// </summary>
    public TextWrapperBehaviour ConnectionLinePrefab;
    public GameObject InviteButton;
    public GameObject NoConnectionsView;
    public GameObject EmptyUserView;
    public Text EmptyUserTitle;
    public Text EmptyUserText;
    public PreloaderWithDelayBehaviour MyPreloader;

    public string UserEmail { get; private set; } = "";
    public ManagedUserType PopUpType { get; private set; } = ManagedUserType.Student;

    private readonly Dictionary<string, TextWrapperBehaviour> linesByEmail = new Dictionary<string, TextWrapperBehaviour>();

    public override void OnOpened()
    {
        base.OnOpened();
        EmptyUserView.SetActive(false);
        NoConnectionsView.SetActive(false);
        ClearLines();
    }

    private void ClearLines()
    {
        TransformUtils.DestroyChildren(Content, true);
        MyLayoutBuilder.Clear(false);
        linesByEmail.Clear();
    }

    /// <summary>
    /// Loads the user's contacts of this type. Students invite nobody, so only teachers see the
    /// invite button.
    /// </summary>
    public void SetData(string userEmail, ManagedUserType popUpType)
    {
        UserEmail = userEmail;
        PopUpType = popUpType;

        switch (PopUpType)
        {
            case ManagedUserType.Teacher: TitleText.text = VOCABULARY.TeachersSharedContent.Get(); break;
            case ManagedUserType.Student: TitleText.text = VOCABULARY.StudentsSharedContent.Get(); break;
            default: TitleText.text = VOCABULARY.ColleaguesSharedContent.Get(); break;
        }
        InviteButton.SetActive(PopUpType != ManagedUserType.Teacher);
        MyLayoutBuilder.Paddings.bottom = SETTINGS.PhoneMode ? LayoutBuilderPhoneBottomPadding : LayoutBuilderTabletBottomPadding;

        StopAllCoroutines();
        StartCoroutine(FetchConnectionsCoroutine());
    }

    /// <summary>
    /// Rows are read by position: teacher rows are [email, name, picture], student and colleague
    /// rows [email, picture version, name, picture]. A contact without a name shows its email.
    /// </summary>
    private IEnumerator FetchConnectionsCoroutine()
    {
        MyPreloader.StartWithDelay(PreloaderDelayType.NoDelay);
        ClearLines();

        string action = PopUpType == ManagedUserType.Teacher ? "iGetMyTeachers" : PopUpType == ManagedUserType.Student ? "iGetInvitations" : "iGetFriends";
        var form = new MelvotraWWWForm(action);
        form.AddField("email", UserEmail);
        form.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
        form.AddField("includeAnnotationSheetsSharedByMe", 1);

        var tr = new MelvotraRequest(this, form.Form, "", 15, action);
        yield return tr.coroutine;

        if (ProductDownloaderBehaviour.WWWRHasError(tr, true))
        {
            tr.Dispose();
            MyPreloader.FadeOutAndDisable();
            NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetConnection.Get());
            BasicObjects.Instance.ScreenManager.ClosePanel(this);
            yield break;
        }

        JSONObject rows = new JSONObject(DownloadManager.FixCharacterEncoding(tr.Response)).list[1];
        tr.Dispose();

        int nameIndex = PopUpType == ManagedUserType.Teacher ? 1 : 2;
        foreach (JSONObject row in rows.list)
        {
            string email = row.list[0].str;
            string name = row.list[nameIndex].str.Trim();
            AddLine(string.IsNullOrEmpty(name) || name == "," ? email : name, email);
        }

        MyLayoutBuilder.UpdateContainerSize();
        NoConnectionsView.SetActive(rows.list.Count == 0);
        MyPreloader.FadeOutAndDisable();
    }

    private void AddLine(string name, string email)
    {
        var line = Instantiate(ConnectionLinePrefab, Content);
        line.SetText(name);
        line.GetComponent<Button>().onClick.AddListener(() => OpenConnection(name, email));
        MyLayoutBuilder.Add(line.GetRectTransform(), false);
        linesByEmail[email] = line;
    }

    public void OpenConnection(string name, string email)
    {
        EmptyUserView.SetActive(false);
        BasicObjects.Instance.ScreenManager.OpenPanel(ConnectionDetailsPanel);
        ConnectionDetailsPanel.SetData(name, email, PopUpType);
    }

    public void OnConnectionRenamed(string email, string name)
    {
        if (linesByEmail.TryGetValue(email, out var line))
            line.SetText(string.IsNullOrEmpty(name) ? email : name);
    }

    /// <summary>
    /// Shown when the opened contact has nothing shared, in either direction.
    /// </summary>
    public void OnEmptyUserLineOpened(string name, string email)
    {
        EmptyUserView.SetActive(true);
        EmptyUserTitle.text = VOCABULARY.NoContentSharedTitle.Get();
        switch (PopUpType)
        {
            case ManagedUserType.Teacher: EmptyUserText.text = string.Format(VOCABULARY.NoContentSharedTeacherText.Get(), string.IsNullOrEmpty(name) ? email : name); break;
            case ManagedUserType.Student: EmptyUserText.text = string.Format(VOCABULARY.NoContentSharedStudentText.Get(), string.IsNullOrEmpty(name) ? email : name); break;
            default: EmptyUserText.text = string.Format(VOCABULARY.NoContentSharedColleagueText.Get(), string.IsNullOrEmpty(name) ? email : name); break;
        }
    }

    public void OnEmptyUserViewClose()
    {
        EmptyUserView.SetActive(false);
    }

    public void OnInviteClick()
    {
        BasicObjects.Instance.ScreenManager.OpenPanel(InvitationsPanel);
        InvitationsPanel.SetType(PopUpType);
    }

    public void OnCloseClick()
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(this);
    }
}
