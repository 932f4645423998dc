using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Melvotra.Framework;
using UnityEngine;

/// <summary>
/// App-wide constants, colours, formats and small helpers for this desktop build.
/// </summary>
public static class SETTINGS
{
    #region Platform

    /// <summary>
    /// The phone layouts are never used on desktop.
    /// </summary>
    public static readonly bool PhoneMode = false;

    /// <summary>
    /// Only a recent iOS device counts as new (more work per frame, larger pools); a desktop build
    /// is none.
    /// </summary>
    public static readonly bool IOS_DEVICE_NEW = false;

    /// <summary>
    /// Sent to the server as "retina" (1 = yes) so it returns high-resolution images.
    /// </summary>
    public static readonly int THIS_IS_RETINA_SCREEN = 1;

    /// <summary>
    /// The desktop build records video through the web camera.
    /// </summary>
    public static readonly bool CanDoVideoRecording = MyPlatform.IsDesktopPlatform();

    /// <summary>
    /// Set from the iGetAppSettings reply; no promo codes until the server enables them.
    /// </summary>
    public static bool IsPromoCodeEnabled = false;

    #endregion

    #region Server

    /// <summary>
    /// The web service endpoint that requests post their action forms to.
    /// </summary>
    public static readonly string SERVER_ADDR = "https://ws.sheetmusic.example/desktop/index.php";

    #endregion

    #region Layout

    /// <summary>
    /// Canvas width in reference units (the iPad retina width); screen points are scaled to it.
    /// </summary>
    public static readonly float CAMERA_SCREEN_WIDTH = 1536f;

    public static readonly float RETINA_SCREEN_WIDTH = 1536f;

    /// <summary>
    /// Landscape width over height (2048 x 1536).
    /// </summary>
    public static readonly float LANDSCAPE_RATIO = 2048f / 1536f;

    /// <summary>
    /// Width of a score line image in score units; a container scale of 1 fills the canvas width.
    /// </summary>
    public static readonly float SCORE_IMAGE_WIDTH = 1536f;

    /// <summary>
    /// Positions in the web service's data are in units half the size of the app's score units.
    /// </summary>
    public static readonly float WEB_TO_IPAD_SCALE_KOEF = 2f;

    /// <summary>
    /// Heights of the current score's line images, top line first; empty while no score is set.
    /// </summary>
    public static List<float> SCORE_IMAGE_HEIGHTS
    {
        get
        {
            var score = PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore;
            return score?.ScoreOnScreenHeight ?? new List<float>();
        }
    }

    /// <summary>
    /// Height of the current score's tallest line image.
    /// </summary>
    public static float SCORE_IMAGE_MAX_HEIGHT
    {
        get
        {
            var heights = SCORE_IMAGE_HEIGHTS;
            return heights.Count > 0 ? heights.Max() : 0f;
        }
    }

    /// <summary>
    /// Dragged annotations sit this far from the pointer, so the pointer does not cover them.
    /// </summary>
    public static readonly Vector2 ANNOTATION_DRAG_OFFSET = new Vector2(0f, 40f);

    #endregion

    #region Audio

    /// <summary>
    /// Concert pitch (A4 in Hz) of the audio files.
    /// </summary>
    public static readonly float AUDIO_FILE_CONCERT_PITCH = 440f;

    #endregion

    #region Formats

    /// <summary>
    /// Separates the entries of lists stored in one PlayerPrefs string (folder names and ids,
    /// recent songs).
    /// </summary>
    public static readonly char[] Separator = { '|' };

    /// <summary>
    /// Dates exchanged with the server and kept in PlayerPrefs.
    /// </summary>
    public static readonly string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";
    public static readonly string DATE_ONLY_FORMAT = "yyyy-MM-dd";
    public static readonly string CB_DATE_FORMAT = "dd.MM.yyyy HH:mm";
    public static readonly string LAST_SHARE_DATE_FORMAT = "dd MMM yyyy, HH:mm";
    public static readonly string SHARED_CONNECTION_LINES_DATE_Format = "d MMMM yyyy";
    public static readonly string SHARED_CONNECTION_LINES_TIME_Format = "HH:mm";

    /// <summary>
    /// Shares dated before this (in DATE_FORMAT) raise no notification.
    /// </summary>
    public static readonly string NotificationsStartDate = "2021-01-01 00:00:00";

    #endregion

    #region Colors

    public static readonly Color MelvotraPink = new Color(223f / 255f, 3f / 255f, 111f / 255f);
    public static readonly Color MelvotraGreen = new Color(0f, 176f / 255f, 163f / 255f);
    public static readonly Color MelvotraPhoneGreen = new Color(6f / 255f, 176f / 255f, 163f / 255f);
    public static readonly Color LightGrey = new Color(204f / 255f, 204f / 255f, 204f / 255f);
    public static readonly Color GreyText = new Color(128f / 255f, 128f / 255f, 128f / 255f);
    public static readonly Color DefaultInstrumentGrey = new Color(158f / 255f, 158f / 255f, 158f / 255f);
    public static readonly Color RedesignBlack = new Color(34f / 255f, 34f / 255f, 34f / 255f);
    public static readonly Color RedesignDarkGrey = new Color(85f / 255f, 85f / 255f, 85f / 255f);
    public static readonly Color RedesignMelvotraPink = new Color(230f / 255f, 0f, 118f / 255f);
    public static readonly Color RedesignGreen = new Color(46f / 255f, 184f / 255f, 92f / 255f);
    public static readonly Color RedesignRed = new Color(230f / 255f, 57f / 255f, 70f / 255f);

    #endregion

    #region Helpers

    /// <summary>
    /// Key of the request encryption, shared with the web service: MELVOTRA_AES_KEY or the
    /// project default (32 ASCII characters, an AES-256 key). The IV is its first 16 bytes.
    /// </summary>
    private static readonly byte[] EncryptionKey = Encoding.ASCII.GetBytes(
        Environment.GetEnvironmentVariable("MELVOTRA_AES_KEY") is { Length: > 0 } key ? key : "melvotra-standin-key-0123456789a");

    /// <summary>
    /// Rijndael with a 128-bit block (AES), CBC and PKCS7 padding over the UTF-8 text, as Base64.
    /// </summary>
    public static string EncryptRJ128(string plainText)
    {
        using Aes aes = Aes.Create();
        aes.Key = EncryptionKey;
        aes.IV = EncryptionKey.Take(16).ToArray();
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;
        byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
        using ICryptoTransform encryptor = aes.CreateEncryptor();
        return Convert.ToBase64String(encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length));
    }

    public static string UTF8ToBase64String(string text)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
    }

    /// <summary>
    /// Normalizes text for matching a search: trimmed, lower case, without accents.
    /// </summary>
    public static string ProcessSearch(string text)
    {
        string decomposed = text.Trim().ToLowerInvariant().Normalize(NormalizationForm.FormD);
        var result = new StringBuilder(decomposed.Length);
        foreach (char c in decomposed)
        {
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
            {
                result.Append(c);
            }
        }
        return result.ToString().Normalize(NormalizationForm.FormC);
    }

    /// <summary>
    /// Index of the score line whose image spans the y position (lines stack upwards from 0 at
    /// the bottom of the last one), or -1 when no line does.
    /// </summary>
    public static int GetLineId(float y)
    {
        var heights = SCORE_IMAGE_HEIGHTS;
        float lineBottom = 0f;
        for (int i = heights.Count - 1; i >= 0; i--)
        {
            float lineTop = lineBottom + heights[i];
            if (y >= lineBottom && y < lineTop)
            {
                return i;
            }
            lineBottom = lineTop;
        }
        return -1;
    }

    #endregion
}
