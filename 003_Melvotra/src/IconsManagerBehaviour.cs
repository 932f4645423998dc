/*
 * Holds inspector-assigned icon and texture arrays and maps numeric ids to them. Feature and style
 * lookups index the arrays directly, returning null or a default style texture when the id lies
 * past the end. Difficulty lookups read DifficultyLevelIcons, where slot 4 is for All and slot 5
 * for any other user level. Instrument lookups use InstrumentDataConverter to check ids and find
 * array positions. Sub-instrument lookups fall back to the instrument's own icon.
 */
using UnityEngine;

public class IconsManagerBehaviour : MonoBehaviour
{
    [SerializeField]
    public Texture2D[] FeatureImages;

    [SerializeField]
    public Texture2D[] InstrumentIcons;

    [SerializeField]
    public Texture2D[] DifficultyLevelIcons;

    [SerializeField]
    public Texture2D[] SaxSubTextures;
    [SerializeField]
    public Texture2D[] RecorderSubTextures;
    [SerializeField]
    public Texture2D[] ClarinetSubTextures;
    [SerializeField]
    public Texture2D[] TrumpetSubTextures;
    [SerializeField]
    public Texture2D[] TromboneSubTextures;
    [SerializeField]
    public Texture2D[] GuitarSubTextures;
    [SerializeField]
    public Texture2D[] SingerSubTextures;
    [SerializeField]
    public Texture2D[] TubaSubTextures;
    [SerializeField]
    public Texture2D[] FrenchHornSubTextures;
    [SerializeField]
    public Texture2D[] PercussionsSubTextures;
    [SerializeField]
    public Texture2D[] EuphoniumSubTextures;

    [SerializeField]
    public Texture2D[] StylesTextures;
    [SerializeField]
    public Texture2D DefaultStyleTexture;

    public Texture2D GetFeatureImage(int featureId)
    {
        if (featureId < FeatureImages.Length)
        {
            return FeatureImages[featureId];
        }

        return null;
    }

    public Texture2D GetUserLevelIcon(int userLevelId)
    {
        switch (userLevelId)
        {
            case (int)SongDifficultyLevelEnum.Easy:
            case (int)SongDifficultyLevelEnum.Medium:
            case (int)SongDifficultyLevelEnum.Hard:
            case (int)SongDifficultyLevelEnum.Expert:
                // Easy through Expert use their enum value as the index, so those values must be
                // valid slots in the array.
                return DifficultyLevelIcons[userLevelId];
            case (int)SongDifficultyLevelEnum.All:
                return DifficultyLevelIcons[4];
            default:
                return DifficultyLevelIcons[5];
        }
    }

    public Texture2D GetSongLevelIcon(int songLevelId)
    {
        // All is checked first. After that, levels below 3 use slot 0, 3–4 slot 1, 5–6 slot 2 and
        // 7 or more slot 3, e.g. 4 gives slot 1.
        if (songLevelId == (int)SongDifficultyLevelEnum.All)
            return DifficultyLevelIcons[4];
        if (songLevelId < 3)
            return DifficultyLevelIcons[0];
        if (songLevelId < 5)
            return DifficultyLevelIcons[1];
        if (songLevelId < 7)
            return DifficultyLevelIcons[2];
        return DifficultyLevelIcons[3];
    }

    public Texture2D GetInstrumentIconById(int instrumentId)
    {
        // SAX_NEW is answered with the guitar icon through a recursive call.
        if (instrumentId == (int)InstrumentIdEnum.SAX_NEW) //default
        {
            return GetInstrumentIconById((int)InstrumentIdEnum.GUITAR);
        }
        
        if (!InstrumentDataConverter.IsValidInstrumentId(instrumentId))
        {
            Debug.LogError("No instrument with id " + instrumentId);
            return null;
        }
            
        // InstrumentIcons must follow the order of GetAllInstrumentIds, because an id's position
        // in that list is the array index.
        int instrumentIndex = InstrumentDataConverter.GetAllInstrumentIds().IndexOf(instrumentId);
        return InstrumentIcons[instrumentIndex];
    }

    public Texture2D GetStyleImage(int styleId)
    {
        // A missing or null entry falls back to DefaultStyleTexture.
        if (StylesTextures.Length > styleId && StylesTextures[styleId] != null)
        {
            return StylesTextures[styleId];
        }
        return DefaultStyleTexture;
    }
    
    public Texture2D GetSubInstrumentIconById(int instrumentId, int subInstrumentId)
    {
        var subInsts = InstrumentDataConverter.GetSubInstrumentsData(instrumentId);
        // Linear search for a matching sub-instrument id.
        for (int i = 0; i < subInsts.Count; i++)
        {
            if (subInsts[i].Id == subInstrumentId)
            {
                return subInsts[i].Texture;
            }
        }
        
        // With no match, the instrument's own icon is returned, which is null for an invalid
        // instrument id.
        return GetInstrumentIconById(instrumentId);
    }
}
