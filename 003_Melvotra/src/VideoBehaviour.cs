using Melvotra.Redesign.MyScores;
using Melvotra.Studio.StudioPanels;
using UnityEngine;
using UnityEngine.UI;

public class VideoBehaviour : MonoBehaviour
{
    /// <summary>
    /// When non-null, this row is shown in the full recordings list; when null, it is in the Studio
    /// flow.
    /// </summary>
    private RecordingsPanelBehaviour RecordingPanel;
    private StudioInitializerBehaviour StudioInitializer;

        
    //Either of these panels should be initialized
    //The logic depends on if user sees all video collection
    //or he is in the middle of a Studio flow.
    public ShareVideoStudioPanelBehaviour ShareVideoPanel;
    public ShareVideoCabinetBehaviour ShareVideoCabinet;

    public VideoData MyVideoData;

    public RawImage PlayButton;
    public GameObject ShareButton;
    public Text Name;

    /// <summary>
    /// Id of the song according to server. Is used when one of the following operations is performed: Share, Delete.
    /// </summary>
    int SongId;

    public void Set(VideoData videoData, int songId, bool canShare, RecordingsPanelBehaviour recordingPanel, StudioInitializerBehaviour studioInitializer, ShareVideoStudioPanelBehaviour shareVideoPanel, ShareVideoCabinetBehaviour shareVideoVabinetPanel = null)
    {
        RecordingPanel = recordingPanel;
        StudioInitializer = studioInitializer;
        ShareVideoPanel = shareVideoPanel;
        ShareVideoCabinet = shareVideoVabinetPanel;

        MyVideoData = videoData;

        // Underscores in stored names are shown as spaces.
        Name.text = MyVideoData.Name.Replace("_", " ");
        
        SongId = songId;

        if (MyVideoData.ServerURL == "")
        {
            Debug.Log("Creating VideoData for " + MyVideoData.Name + " with EMPTY serverURL");
        }
        else
        {
            Debug.Log("Creating VideoData for " + MyVideoData.Name + " with serverURL: "+ MyVideoData.ServerURL);
        }
    }

    public void OnPlayClick()
    {
        // The presence of the recordings panel picks which share panel is used, so the matching
        // panel must have been passed to Set.
        if (RecordingPanel != null)
        {
            BasicObjects.Instance.ScreenManager.OpenPanel(ShareVideoCabinet);
            ShareVideoCabinet.InitPopUp(MyVideoData.GetAbsoluteLocalAddress(), MyVideoData.Resolution);
        }
        else
        {
            BasicObjects.Instance.PopupInitializer.OpenPopup(ShareVideoPanel.GetComponent<Canvas>());
            ShareVideoPanel.InitPopUp(MyVideoData.GetAbsoluteLocalAddress(), MyVideoData.Resolution);
        }
    }

    public void OnDeleteClick()
    {
        if (RecordingPanel != null)
        {
            // Deletion in the recordings list goes through the server ids; in Studio the local
            // video is removed by the initializer.
            BasicObjects.Instance.ScreenManager.Scores.PrepareForRecordingDeletion(SongId, MyVideoData.Id);
        }
        else
        {
            StudioInitializer.OnDeleteLocalVideo(this);
        }
    }
}
