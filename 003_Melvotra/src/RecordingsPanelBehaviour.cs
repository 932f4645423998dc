using Melvotra.Redesign.MyScores;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// My Scores panel listing one score's local recordings and videos. Deleting one marks the
/// cabinet for a reload when the panel closes.
/// </summary>
public class RecordingsPanelBehaviour : PanelBase
{
    public Text TitleText;
    public RectTransform Content;
    public RecordingBehaviour RecordingPrefab;
    public VideoBehaviour VideoPrefab;
    public ShareVideoCabinetBehaviour ShareVideoCabinet;

    public bool ReloadCabinetOnClose;

    /// <summary>
    /// Rebuilds the list from the item, recordings first, stacked from the top.
    /// </summary>
    public void Set(ShoppingItem item)
    {
        TitleText.text = ShoppingItemBehaviour.CombineTitle(item.ComposerName.Get(), item.SongName.Get());
        TransformUtils.DestroyChildren(Content, true);

        float height = 0;
        foreach (var recording in item.RecordingsDatas)
        {
            var line = Instantiate(RecordingPrefab, Content);
            line.Set(recording, item.SongId, false, this, null);
            height = Stack(line.GetRectTransform(), height);
        }

        foreach (var video in item.VideosDatas)
        {
            var line = Instantiate(VideoPrefab, Content);
            line.Set(video, item.SongId, false, this, null, null, ShareVideoCabinet);
            height = Stack(line.GetRectTransform(), height);
        }

        Content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
    }

    private static float Stack(RectTransform line, float top)
    {
        line.localScale = Vector3.one;
        line.anchoredPosition = new Vector2(0, -top);
        return top + line.rect.height;
    }

    public override void OnClosed()
    {
        base.OnClosed();
        PreviewPlayerBehaviour.Stop();

        if (ReloadCabinetOnClose)
        {
            ReloadCabinetOnClose = false;
            BasicObjects.Instance.ScreenManager.Scores.Reload();
        }
    }

    public void OnCloseClick()
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(this);
    }
}
