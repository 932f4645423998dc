/*
 * Renders every line of the current score, with the active annotation sheet's images, drawn lines
 * and text on top, into one JPG per line, then writes an HTML page that lays those JPGs out in
 * order. Print starts TakeScreenshotCoroutine, which does one line per pass: it places the line
 * image, culls and places the overlays that overlap that line, renders PrintCamera into a
 * RenderTexture, saves the pixels, then destroys the children before the next line. All images and
 * the page share one GUID prefix inside a Print folder. Desktop and editor builds open the page in
 * the browser; other builds hand it to NativeWrapper.PrintHtml.
 */
using System.Globalization;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Melvotra.Framework;
using Melvotra.Model.Studio;
using Melvotra.Utils;

public class PrintContainerBehaviour : MonoBehaviour
{
    /// <summary>
    /// Static so it can be read without a reference to this component; raised for the whole print
    /// run and lowered only when the coroutine finishes.
    /// </summary>
    public static bool NeedPreloader;
    public Score CurrentScore;
    public RectTransform ImagePrefab;
    public RectTransform AnnotationPrefab;
    public RectTransform LinePrefab;
    public RectTransform TextAnnotationPrefab;
    public Camera PrintCamera;
    public Canvas PrintCanvas;
    public Texture2D PrintTexture;
    public Texture2D MelvotraTopLogo;

    private string PrintFolderName = "Print";
    private const int PrintLineWidth = 1536;
    /// <summary>
    /// Recomputed for each score line, because each line can have its own height in
    /// SETTINGS.SCORE_IMAGE_HEIGHTS.
    /// </summary>
    private int PrintLineHeight;
    /// <summary>
    /// Re-entry guard. StartCoroutine runs synchronously up to the first yield, so the flag is
    /// already true before Print returns and a second call is ignored.
    /// </summary>
    private bool PrintingInProgress;

    private RectTransform MyRectTransform;

    //------------------------

    private void Start()
    {
        // Children are cleared at startup so that only objects built during a print sit under this
        // container.
        CurrentScore = PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore;
        ClearPreviousImages();
        MyRectTransform = GetComponent<RectTransform>();
    }

    //------------------------

    private void Update()
    {

    }

    //------------------------

    public void Print()
    {
        // While a print is running, a second call returns before sending the analytics event or
        // starting another coroutine.
        if (PrintingInProgress)
            return;

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ScorePrintGenerated, new Dictionary<string, string>()
            {
                { "Email", PlayerPrefs.GetString("UserEmail") },
                { "Song Id", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString(CultureInfo.InvariantCulture) },
                { "Score Id", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId.ToString(CultureInfo.InvariantCulture) },
                { "By Subscription", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongBySubscription.ToString(CultureInfo.InvariantCulture) }
            });

        StartCoroutine(TakeScreenshotCoroutine());
    }

    //------------------------

    private void ClearPreviousImages()
    {
        // Destroy takes effect at the end of the frame, which is why the coroutine waits a frame
        // after calling this before it builds the next line.
        for (int i = transform.childCount - 1; i >= 0; --i)
            Destroy(transform.GetChild(i).gameObject);
    }

    //------------------------

    private void SetupAnnotations(float lineStart, float lineEnd)
    {
        // Converts score coordinates to print pixels. The print width is fixed at 1536, so if
        // SCORE_IMAGE_WIDTH were 1024 the ratio would be 1.5.
        float ratio = PrintLineWidth / SETTINGS.SCORE_IMAGE_WIDTH;

        var manager = FindObjectOfType<AnnotationsManagerBehaviour>();
        // An out-of-range sheet index means there are no overlays to place, so the method returns
        // without adding anything.
        if (manager.CurrentAnnotationSheetId >= CurrentScore.AnnotationSheets.Count)
            return;

        var annotations = CurrentScore.AnnotationSheets[manager.CurrentAnnotationSheetId].Annotations;
        for (int i = 0; i < annotations.Count; i++)
        {
            var imageHeight = manager.GetSpriteForAnnotation(annotations[i].ImageId).rect.height;
            // Position is the centre of the image, so the vertical span is half the sprite height
            // above and below it. The pivot set further down matches this.
            float annotationTop = (annotations[i].Position.y - imageHeight / 2) * ratio;
            float annotationBottom = (annotations[i].Position.y + imageHeight / 2f) * ratio;

            // Only annotations whose span overlaps [lineStart, lineEnd) are kept. With a line
            // covering 0 to 384, an annotation whose top is at 400 is skipped.
            if (annotationTop >= lineEnd)
                continue;
            if (annotationBottom < lineStart)
                continue;

            var newAnnotation = Instantiate(AnnotationPrefab);
            newAnnotation.SetParent(GetComponent<RectTransform>());
            newAnnotation.localScale = Vector3.one;
            newAnnotation.GetComponent<RawImage>().texture = manager.GetSpriteForAnnotation(annotations[i].ImageId).texture;
            newAnnotation.GetComponent<RawImage>().SetNativeSize();
            // SetNativeSize sizes the object at the sprite's pixel size, and this line then scales
            // it into print space.
            newAnnotation.sizeDelta *= ratio;
            newAnnotation.pivot = new Vector2(.5f, .5f);
            newAnnotation.anchoredPosition = new Vector2(annotations[i].Position.x, annotations[i].Position.y) * ratio;
            newAnnotation.gameObject.name = "Annotation" + i.ToString(CultureInfo.InvariantCulture);
        }
    }

    //------------------------

    private void SetupLines(float lineStart, float lineEnd)
    {
        float ratio = PrintLineWidth / SETTINGS.SCORE_IMAGE_WIDTH;

        var manager = FindObjectOfType<AnnotationsManagerBehaviour>();
        if (manager.CurrentAnnotationSheetId >= CurrentScore.AnnotationSheets.Count)
            return;

        var lines = CurrentScore.AnnotationSheets[manager.CurrentAnnotationSheetId].Lines;
        for (int i = 0; i < lines.Count; i++)
        {
            // A line's vertical extent runs from Position.y minus BottomHeight to Position.y plus
            // TopHeight, and the same overlap test as for annotations is applied to it.
            float annotationTop = (lines[i].Position.y - lines[i].BottomHeight) * ratio;
            float annotationBottom = (lines[i].Position.y + lines[i].TopHeight) * ratio;

            if (annotationTop >= lineEnd)
                continue;
            if (annotationBottom < lineStart)
                continue;

            var newLine = Instantiate(LinePrefab);
            newLine.SetParent(GetComponent<RectTransform>());
            newLine.localScale = Vector3.one;
            var points = new List<Vector2>();
            foreach (var p in lines[i].Points)
                points.Add(p * ratio);

            newLine.GetComponent<LineBehaviour>().SetData(points, lines[i].LineWidth, lines[i].LineColor, false);
            // Each line gets its own small z offset (-2, -1.999, …) so overlapping lines have
            // distinct depths. The anchoredPosition set next changes only x and y.
            newLine.localPosition = new Vector3(0, 0, -2 + i * .001f);
            newLine.anchoredPosition = new Vector2(lines[i].Position.x, lines[i].Position.y) * ratio;
            newLine.gameObject.name = "Line" + i.ToString(CultureInfo.InvariantCulture);
        }
    }

    //------------------------

    private void SetupTextAnnotations(float lineStart, float lineEnd)
    {
        float ratio = PrintLineWidth / SETTINGS.SCORE_IMAGE_WIDTH;

        var manager = FindObjectOfType<AnnotationsManagerBehaviour>();
        if (manager.CurrentAnnotationSheetId >= CurrentScore.AnnotationSheets.Count)
            return;

        var textAnnotations = CurrentScore.AnnotationSheets[manager.CurrentAnnotationSheetId].TextAnnotations;
        for (int i = 0; i < textAnnotations.Count; i++)
        {
            float top = textAnnotations[i].Position.y * ratio;
            // The text's lower edge is taken as one print width below its top, so the overlap test
            // uses a tall fixed span.
            float bottom = top + PrintLineWidth;

            if (top >= lineEnd)
                continue;
            if (bottom < lineStart)
                continue;

            var newTextAnnotation = Instantiate(TextAnnotationPrefab);
            newTextAnnotation.SetParent(GetComponent<RectTransform>());
            newTextAnnotation.localScale = Vector3.one;
            // The font size is scaled and then rounded to a whole number. At a ratio of 1.5, a
            // size of 20 becomes 30.
            newTextAnnotation.GetComponent<TextAnnotationBehaviour>().SetData(textAnnotations[i].Text, Mathf.RoundToInt(textAnnotations[i].FontSize * ratio), textAnnotations[i].TextColor);
            newTextAnnotation.localPosition = new Vector3(0, 0, 0);
            newTextAnnotation.anchoredPosition = new Vector2(textAnnotations[i].Position.x, textAnnotations[i].Position.y) * ratio;
            newTextAnnotation.gameObject.name = "TextAnnotation" + i.ToString(CultureInfo.InvariantCulture);
        }
    }

    //------------------------

    private IEnumerator TakeScreenshotCoroutine()
    {
        PrintingInProgress = true;
        NeedPreloader = true;
        yield return new WaitForEndOfFrame();

        // Each run first empties the existing Print folder or creates it. Folder contents left
        // from the previous run are therefore passed to ClearInsideDirectory before anything is
        // written.
        string printDir = Path.Combine(FileUtils.GetRootAddress(), PrintFolderName);
        if (Directory.Exists(printDir))
            ProductDownloaderBehaviour.ClearInsideDirectory(printDir);
        else
            Directory.CreateDirectory(printDir);

        string printGuid = System.Guid.NewGuid().ToString().Replace("-", "");

        PrintLineHeight = Mathf.RoundToInt(SETTINGS.SCORE_IMAGE_HEIGHTS[0] / SETTINGS.SCORE_IMAGE_WIDTH * PrintLineWidth);
        // The canvas reference height is the first line's print height times the number of lines.
        // With a height of 384 and 10 lines it becomes 3840.
        PrintCanvas.GetComponent<CanvasScaler>().referenceResolution = new Vector2(0f, PrintLineHeight * CurrentScore.ScoreLines.Count);
        yield return new WaitForEndOfFrame();

        List<Vector2> ScoreLinesSizes = new List<Vector2>();
        for (int i = 0; i < CurrentScore.ScoreLines.Count; i++)
        {

            PrintLineHeight = Mathf.RoundToInt(SETTINGS.SCORE_IMAGE_HEIGHTS[i] / SETTINGS.SCORE_IMAGE_WIDTH * PrintLineWidth);
            // The container is shifted by the negated offset of the line, and the line image is
            // placed at the positive offset. The current line's content therefore ends up at the
            // container's own position.
            MyRectTransform.anchoredPosition = new Vector2(0f, -PagingImageLoaderBehaviour.GetPosOfScoreLine(i) / SETTINGS.SCORE_IMAGE_WIDTH * PrintLineWidth);

            var newImage = Instantiate(ImagePrefab);
            newImage.SetParent(GetComponent<RectTransform>());
            newImage.localScale = Vector3.one;
            newImage.anchoredPosition = new Vector3(0f, PagingImageLoaderBehaviour.GetPosOfScoreLine(i) / SETTINGS.SCORE_IMAGE_WIDTH * PrintLineWidth, 0);
            newImage.GetComponent<RawImage>().texture = PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.LoadLocalTexture2D(CurrentScore.ScoreLines[i]);
            newImage.sizeDelta = new Vector2(PrintLineWidth, PrintLineHeight);
            newImage.gameObject.name = "ScoreLine" + i.ToString(CultureInfo.InvariantCulture);

            // Converts the line's span to print pixels. With position 512, width 1024 and height
            // 256, the line starts at 768 and ends at 1152.
            float lineStart = (PagingImageLoaderBehaviour.GetPosOfScoreLine(i) * PrintLineWidth) / SETTINGS.SCORE_IMAGE_WIDTH;
            float lineEnd = lineStart + SETTINGS.SCORE_IMAGE_HEIGHTS[i] * PrintLineWidth / SETTINGS.SCORE_IMAGE_WIDTH;

            SetupAnnotations(lineStart, lineEnd);
            // The extra frame between setup steps is waited only when IOS_DEVICE_NEW is false.
            if (!SETTINGS.IOS_DEVICE_NEW)
                yield return new WaitForEndOfFrame();

            SetupLines(lineStart, lineEnd);
            if (!SETTINGS.IOS_DEVICE_NEW)
                yield return new WaitForEndOfFrame();

            SetupTextAnnotations(lineStart, lineEnd);
            yield return new WaitForEndOfFrame();
            
            // Determine display image size based on print size
            int printImageWidth = 1024;
            int printImageHeight = printImageWidth;
            int displayImageHeight = Mathf.RoundToInt((float)PrintLineHeight / PrintLineWidth * printImageWidth);
            ScoreLinesSizes.Add(new Vector2(printImageHeight, displayImageHeight));
           
            // Renders at full print resolution with a 24-bit depth buffer. Point filtering and
            // antiAliasing 1 keep the pixels unsmoothed.
            var screenShot = new RenderTexture(PrintLineWidth, PrintLineHeight, 24, RenderTextureFormat.ARGB32);
            PrintCamera.targetTexture = screenShot;
            screenShot.anisoLevel = 0;
            screenShot.filterMode = FilterMode.Point;
           
            screenShot.antiAliasing = 1;
           
            yield return new WaitForEndOfFrame();
            // ReadPixels copies from RenderTexture.active, so the camera's target must be made
            // active before the copy.
            RenderTexture.active = PrintCamera.targetTexture;
            PrintCamera.Render();
            PrintTexture = new Texture2D(PrintCamera.targetTexture.width, PrintCamera.targetTexture.height, TextureFormat.ARGB32, false);
            PrintTexture.ReadPixels(new Rect(0, 0, PrintCamera.targetTexture.width, PrintCamera.targetTexture.height), 0, 0, false);
            PrintTexture.Apply();
            // Encodes at JPG quality 100, the highest setting, and names the file by GUID and line
            // index so the HTML can reference it.
            byte[] bytes = PrintTexture.EncodeToJPG(100);
            File.WriteAllBytes(Path.Combine(printDir, printGuid + i.ToString(CultureInfo.InvariantCulture) + ".jpg"), bytes);
            yield return new WaitForEndOfFrame();

            // The children are destroyed and the RenderTexture is released before the next line,
            // so overlays from one line never show up in another line's render.
            ClearPreviousImages();
            screenShot.Release();
            // Unloads assets that are no longer referenced now that the line's objects are gone.
            yield return Resources.UnloadUnusedAssets();
            yield return new WaitForEndOfFrame();
        }

        // Only mobile builds write the logo file, because only their HTML includes the logo image.
        if (MyPlatform.IOS || MyPlatform.ANDROID)
        {
            byte[] bytes = MelvotraTopLogo.EncodeToJPG(100);
            File.WriteAllBytes(Path.Combine(printDir, "melvotraLogo.jpg"), bytes);
        }

        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(.1f);

        // Generate HTML page to print
        string html = "<!DOCTYPE html><html><head><title>" + CurrentScore.Name.Get() + "</title><meta charset=\"UTF-8\"></head>";
        if (MyPlatform.IOS || MyPlatform.ANDROID)
        {
            html += "<body><div style=\"text-align:center\"><img src=\"melvotraLogo.jpg\"></img></div>";
            html += "<h1 style=\"text-align:center;font-weight: normal;\">" + CurrentScore.Name.Get() + "</h1>";
        }
        else
        {
            // On desktop the page calls window.print itself 750 ms after it loads.
            html += "<body onload=\"setTimeout(function(){ window.print(); }, 750);\">";
            html += "<h1 style=\"text-align:center;font-weight: normal;\">" + CurrentScore.Name.Get() + "</h1>";
        }

        for (int i = 0; i < CurrentScore.ScoreLines.Count; i++)
        {
            // Emits one img per score line, in order, using the same GUID-index file names and the
            // sizes recorded during rendering.
            html += "<img src=\"" + printGuid + i.ToString(CultureInfo.InvariantCulture) + ".jpg\" style=\"vertical-align:middle;width:" + ScoreLinesSizes[i].x + "px;height:" + ScoreLinesSizes[i].y + "px;\"/>";
        }

        if (MyPlatform.PC || MyPlatform.MAC || MyPlatform.EDITOR)
            html += "<h3 style=\"text-align:center;font-weight: normal;\">&copy; 2018 Rensavia<br />www.melvotra.example</h3>";

        html += "</body></html>";

        string printFileName = printGuid + ".html";
        string printFilePath = Path.Combine(printDir, printFileName);
        File.WriteAllText(printFilePath, html);

        if (MyPlatform.EDITOR || MyPlatform.PC || MyPlatform.MAC)
        {
            string targetUrl = "file://" + printFilePath;
            // Spaces in the path are encoded as %20 on every desktop and editor platform except
            // PC.
            if (!MyPlatform.PC)
                targetUrl = targetUrl.Replace(" ", "%20");

            Application.OpenURL(targetUrl);
        }
        else
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            // Mobile builds pass the folder, the file name, the title and the HTML text to the
            // native printing layer.
            NativeWrapper.PrintHtml(printDir, printFileName, CurrentScore.Name.Get(), html);
        }

        yield return new WaitForEndOfFrame();
        yield return Resources.UnloadUnusedAssets();
        // Both flags are cleared only after this final unload, so the preloader and the re-entry
        // guard cover the whole run.
        NeedPreloader = false;

        PrintingInProgress = false;
    }

    private IEnumerator PrintFakeCallbackCoroutine()
    {
        // Waits one second and then calls NativePrintFinished with "true".
        yield return new WaitForSeconds(1f);
        NativePrintFinished("true");
    }

    public void NativePrintFinished(string printed)
    {
        // Only logs the value it receives.
        Debug.Log("NativePrintFinished: " + printed);
    }
}
