using UnityEngine;

/// <summary>
/// Scene hub: each scene that uses it holds one, with its managers set as inspector references.
/// Instance is the hub of the loaded scene.
/// </summary>
public class BasicObjects : MonoBehaviour
{
    /// <summary>
    /// Songs that belong to no folder sit in the root folder, whose name is empty.
    /// </summary>
    public const string DefaultFolderName = "";

    private static BasicObjects instance;

    /// <summary>
    /// Set in Awake; when nothing has set it yet, the scene's hub is looked up.
    /// </summary>
    public static BasicObjects Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<BasicObjects>();
            }
            return instance;
        }
    }

    public ScreenManager ScreenManager;
    public SettingsManagerBehaviour SettingsManager;
    public PopupInitializerBehaviour PopupInitializer;
    public FrameRateManagerBehaviour FrameRateManager;
    public FoldersManagerBehaviour FoldersManager;
    public IconsManagerBehaviour IconsManager;
    public BackgroundCoroutinesBehaviour BackgroundCoroutines;
    public ShopBehaviour Shop;
    public StudioMenuBehaviour StudioMenu;
    public BannerManagerBehaviour BannerManager;
    public WebCameraManagerBehaviour WebCamManager;
    public AutoSynchManagerBehaviour AutoSynchManager;
    public SongDetailsDownloaderBehaviour SongDetailsDownloader;
    public CoverImageLoaderBehaviour CoverImageLoader;
    public WishlistMenuBehaviour Wishlist;
    public Camera ScoresCamera;
    public RectTransform ShopCanvas;
    public RectTransform CabinetCanvas;

    private static bool isMoviePlayed;

    /// <summary>
    /// Kept for the whole app run, not per hub, so only the first shop start plays the movie.
    /// </summary>
    public bool IsMoviePlayed
    {
        get => isMoviePlayed;
        set => isMoviePlayed = value;
    }

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Re-applies the current language to the scene's translated labels, inactive panels
    /// included, after a language switch.
    /// </summary>
    public void Initialize()
    {
        foreach (TranslateBehaviour translate in FindObjectsOfType<TranslateBehaviour>(true))
        {
            translate.Translate();
        }
    }
}
