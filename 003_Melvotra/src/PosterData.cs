/*
 * Describes a shop poster: its id, size, location, image, texts, show count, button caption,
 * section and line spacing. The second constructor turns string codes for size and section into
 * enum values.
 */
using System.Xml.Serialization;

public class PosterData
{
    public int Id;

    public POSTER_SIZE Size;

    public POSTER_LOCATION Location;


    public string ImageUrl;

    public string Title;

    public string MainText;

    public int ShowCount;

    public string ButtonCaption;

    public SHOP_SECTION Section;

    public float LineSpacing = 1.05f;


    /// <summary>
    /// Location and Section keep their enum default values, and LineSpacing keeps its initial 1.05.
    /// </summary>
    public PosterData()
    {
        Id = -1;
        Size = POSTER_SIZE.S;

        ImageUrl = "";

        Title = "";
        MainText = "";

        ShowCount = 0;
        ButtonCaption = "";

    }
    public PosterData(int id, string size, POSTER_LOCATION location, string imageUrl, string title, string mainText, int showCount, string buttonCaption, string section, float lineSpacing)
    {
        Id = id;
        LineSpacing = lineSpacing;

        // Only "s" and "m" match; any other code leaves Size at the enum's zero value.
        switch (size)
        {
            case "s":
                {
                    Size = POSTER_SIZE.S;
                    break;
                }

            case "m":
                {
                    Size = POSTER_SIZE.M;
                    break;
                }
        }

        // "1" gives Collections, while "0", any other string and null all give All.
        switch (section)
        {
            case "0":
                {
                    Section = SHOP_SECTION.All;
                    break;
                }

            case "1":
                {
                    Section = SHOP_SECTION.Collections;
                    break;
                }

            default:
                {
                    Section = SHOP_SECTION.All;
                    break;
                }
        }

        Location = location;

        ImageUrl = imageUrl;

        Title = title;
        MainText = mainText;

        ShowCount = showCount;
        ButtonCaption = buttonCaption;
    }

}
