using UnityEngine;

/// <summary>
/// UI panel the user initiated the purchase from, along with other extra parameters.
/// </summary>
public class PurchaseSource
{
    /// <summary>
    /// Panel the purchase was executed in.
    /// </summary>
    public UILocation Location;

    /// <summary>
    /// If the purchase was executed inside the details panel.
    /// </summary>
    public bool IsFromDetailsPopup;

    /// <summary>
    /// If the Search panel was displaying the Collections tab.
    /// </summary>
    public bool IsCollectionsOnlyShopTab;

    /// <summary>
    /// If the purchase was executed inside a Discover Section Panel.
    /// </summary>
    public bool IsFromDiscoverSectionPanel;

    /// <summary>
    /// The type of banner the purchase was executed from.
    /// Only valid if Location is Home, otherwise None.
    /// </summary>
    public BannerType MyBannerType;

    /// <returns>A string with a general value for Section Type.</returns>
    public static string GetGeneralSectionType(DiscoverPanelBehaviour.SectionType sectionType)
    {
        // Categories and Searched keep their own name; every other section type is reported as
        // "Section", so SectionId is what tells those sections apart.
        if (sectionType == DiscoverPanelBehaviour.SectionType.Categories ||
            sectionType == DiscoverPanelBehaviour.SectionType.Searched)
        {
            return sectionType.ToString();
        }

        return "Section";
    }

    /// <returns>A string with a general value for Section Subtype.</returns>
    public static string GetGeneralSectionSubType(DiscoverPanelBehaviour.SectionType sectionType)
    {
        // Wishlist and FreeScores keep their name as subtype. For example, FreeScores gives type
        // "Section" and subtype "FreeScores", and Categories gives "Categories" and "".
        if (sectionType == DiscoverPanelBehaviour.SectionType.Wishlist ||
            sectionType == DiscoverPanelBehaviour.SectionType.FreeScores)
        {
            return sectionType.ToString();
        }

        if (sectionType == DiscoverPanelBehaviour.SectionType.Categories ||
            sectionType == DiscoverPanelBehaviour.SectionType.Searched)
        {
            // Empty means there is no subtype; Save and AppendParameters both skip it.
            return "";
        }

        return "Regular";
    }

    #region Discover Section extra parameters

    /// <summary>
    /// ID of the discover section the purchase was executed inside. Only valid
    /// if <see cref="IsFromDiscoverSectionPanel">IsFromDiscoverSectionPanel</see>
    /// is true, otherwise empty.
    /// This is used to save the purchase source to disk between game sessions.
    /// </summary>
    public string SectionId = "";

    /// <summary>
    /// Type of the discover section the purchase was executed inside. Only valid
    /// if <see cref="IsFromDiscoverSectionPanel">IsFromDiscoverSectionPanel</see>
    /// is true, otherwise empty.
    /// This is used to save the purchase source to disk between game sessions.
    /// <see cref="GetGeneralSectionType">GetGeneralSectionType</see> for generic section types override.
    /// </summary>
    public string SectionType = "";

    /// <summary>
    /// Subtype of the discover section the purchase was executed inside. Only valid
    /// if <see cref="IsFromDiscoverSectionPanel">IsFromDiscoverSectionPanel</see>
    /// is true, otherwise empty.
    /// This is used to save the purchase source to disk between game sessions.
    /// <see cref="GetGeneralSectionSubType">GetGeneralSectionSubType</see> for generic subtype overrides.
    /// </summary>
    public string SectionSubType = "";

    #endregion

    public PurchaseSource()
    {
        Location = UILocation.None;
        IsCollectionsOnlyShopTab = false;
        IsFromDetailsPopup = false;
        IsFromDiscoverSectionPanel = false;
        MyBannerType = BannerType.None;
    }

    /// <summary>
    /// MyBannerType and IsFromDiscoverSectionPanel are not set here, so they stay at their defaults
    /// (None and false).
    /// </summary>
    public PurchaseSource(UILocation location, bool isFromDetailsPopup = false)
    {
        Location = location;
        IsCollectionsOnlyShopTab = false;
        IsFromDetailsPopup = isFromDetailsPopup;
    }

    public static PurchaseSource FromSearch(bool isCollectionsOnlyShopTab, bool isFromDetailsPopup = false)
    {
        return new PurchaseSource()
        {
            Location = UILocation.Search,
            IsCollectionsOnlyShopTab = isCollectionsOnlyShopTab,
            IsFromDetailsPopup = isFromDetailsPopup
        };
    }

    public static PurchaseSource FromDiscover(bool isFromSectionPanel, DiscoverPanelBehaviour.SectionType sectionType,
        string sectionId, bool isFromDetailsPopup = false)
    {
        return new PurchaseSource()
        {
            Location = UILocation.Discover,
            IsFromDiscoverSectionPanel = isFromSectionPanel,
            IsFromDetailsPopup = isFromDetailsPopup,
            SectionId = sectionId,
            SectionType = GetGeneralSectionType(sectionType),
            SectionSubType = GetGeneralSectionSubType(sectionType)
        };
    }

    public static PurchaseSource FromBanner(UILocation location, BannerType bannerType)
    {
        return new PurchaseSource()
        {
            Location = location,
            MyBannerType = bannerType
        };
    }

    #region Serialization

    public void Save()
    {
        // Every key is either written or deleted according to Location, so values from an earlier
        // save with a different location never leak into a later Load.
        PlayerPrefs.SetString("PurchaseSource", Location.ToString());

        if (Location == UILocation.Search)
        {
            PlayerPrefs.SetInt("PurchaseSearchTab", IsCollectionsOnlyShopTab ? 1 : 0);
        }
        else
        {
            PlayerPrefs.DeleteKey("PurchaseSearchTab");
        }

        if (Location == UILocation.Discover)
        {
            PlayerPrefs.SetInt("PurchaseDiscoverIsSection", IsFromDiscoverSectionPanel ? 1 : 0);
            if (IsFromDiscoverSectionPanel)
            {
                PlayerPrefs.SetString("PurchaseDiscoverSectionId", SectionId);
                PlayerPrefs.SetString("PurchaseDiscoverSectionType", SectionType);
                // An empty subtype (Categories and Searched sections) is stored as a missing key;
                // Load reads it back as "" through the default value.
                if (!string.IsNullOrWhiteSpace(SectionSubType))
                {
                    PlayerPrefs.SetString("PurchaseDiscoverSectionSubType", SectionSubType);
                }
                else
                {
                    PlayerPrefs.DeleteKey("PurchaseDiscoverSectionSubType");
                }
            }
            else
            {
                PlayerPrefs.DeleteKey("PurchaseDiscoverSectionId");
                PlayerPrefs.DeleteKey("PurchaseDiscoverSectionType");
                PlayerPrefs.DeleteKey("PurchaseDiscoverSectionSubType");
            }
        }
        else
        {
            PlayerPrefs.DeleteKey("PurchaseDiscoverIsSection");
            PlayerPrefs.DeleteKey("PurchaseDiscoverSectionId");
            PlayerPrefs.DeleteKey("PurchaseDiscoverSectionType");
            PlayerPrefs.DeleteKey("PurchaseDiscoverSectionSubType");
        }

        // The details popup flag is only meaningful for these three locations; Load and
        // AppendParameters check the same set, so all three lists must change together.
        if (Location == UILocation.Search || Location == UILocation.Wishlist || Location == UILocation.Discover)
        {
            PlayerPrefs.SetInt("PurchaseFromDetailsPopup", IsFromDetailsPopup ? 1 : 0);
        }
        else
        {
            PlayerPrefs.DeleteKey("PurchaseFromDetailsPopup");
        }

        if (MyBannerType != BannerType.None)
        {
            PlayerPrefs.SetString("PurchaseBannerType", MyBannerType.ToString());
        }
        else
        {
            PlayerPrefs.DeleteKey("PurchaseBannerType");
        }

        // Flushes to disk right away so the source survives the app being closed before the
        // purchase result arrives in a later session.
        PlayerPrefs.Save();
    }

    public static PurchaseSource Load()
    {
        var purchaseSource = new PurchaseSource();
        // If the stored name is missing or no longer matches a UILocation member, TryParse fails
        // and sets Location to its default value rather than keeping None from the constructor.
        System.Enum.TryParse(PlayerPrefs.GetString("PurchaseSource"), out purchaseSource.Location);

        if (purchaseSource.Location == UILocation.Search)
        {
            purchaseSource.IsCollectionsOnlyShopTab = PlayerPrefs.GetInt("PurchaseSearchTab", 0) == 1;
        }

        if (purchaseSource.Location == UILocation.Discover)
        {
            purchaseSource.IsFromDiscoverSectionPanel = PlayerPrefs.GetInt("PurchaseDiscoverIsSection", 0) == 1;
            // Load mirrors Save: section fields are read only when the section flag was saved as
            // 1, otherwise they keep their "" defaults.
            if (purchaseSource.IsFromDiscoverSectionPanel)
            {
                purchaseSource.SectionId = PlayerPrefs.GetString("PurchaseDiscoverSectionId", "");
                purchaseSource.SectionType = PlayerPrefs.GetString("PurchaseDiscoverSectionType", "");
                purchaseSource.SectionSubType = PlayerPrefs.GetString("PurchaseDiscoverSectionSubType", "");
            }
        }

        if (purchaseSource.Location == UILocation.Search || purchaseSource.Location == UILocation.Wishlist ||
            purchaseSource.Location == UILocation.Discover)
        {
            purchaseSource.IsFromDetailsPopup = PlayerPrefs.GetInt("PurchaseFromDetailsPopup", 0) == 1;
        }

        if (PlayerPrefs.HasKey("PurchaseBannerType"))
        {
            // An unparseable stored banner name leaves MyBannerType at the enum's default, which
            // is None, so no banner parameter is appended.
            System.Enum.TryParse(PlayerPrefs.GetString("PurchaseBannerType"), out purchaseSource.MyBannerType);
        }

        return purchaseSource;
    }

    #endregion

    // Converts the source to a valid Analytics parameter value.
    public System.Collections.Generic.Dictionary<string, string> AppendParameters(string locationKey = "Source")
    {
        // Starts from an empty dictionary so none of the Add calls below can collide with an
        // existing key.
        return AppendParameters(new System.Collections.Generic.Dictionary<string, string>(), locationKey);
    }

    public System.Collections.Generic.Dictionary<string, string> AppendParameters(
        System.Collections.Generic.Dictionary<string, string> parameters, string locationKey = "Source")
    {
        // Dictionary.Add throws if a key already exists, so the caller's dictionary must not
        // already hold locationKey or any of the keys below.
        parameters.Add(locationKey, Location.ToString());

        if (Location == UILocation.Search)
        {
            parameters.Add("Search Tab", IsCollectionsOnlyShopTab ? "Collections" : "All");
        }

        if (Location == UILocation.Discover)
        {
            parameters.Add("Is From Section Panel", IsFromDiscoverSectionPanel ? "1" : "0");
            // Written even when IsFromDiscoverSectionPanel is false, in which case the values are
            // "" after Load.
            parameters.Add("Discover Section ID", SectionId);
            parameters.Add("Discover Section Type", SectionType);
            // Leaves out the subtype for Categories and Searched sections, whose general subtype
            // is "".
            if (!string.IsNullOrWhiteSpace(SectionSubType))
            {
                parameters.Add("Discover Section Subtype", SectionSubType);
            }
        }

        if (Location == UILocation.Search || Location == UILocation.Wishlist || Location == UILocation.Discover)
        {
            parameters.Add("Is From Details Popup", IsFromDetailsPopup ? "1" : "0");
        }

        // Unlike the fields above, this is not gated on Location, so a banner source gives this
        // parameter for whatever location it was created with.
        if (MyBannerType != BannerType.None)
        {
            parameters.Add("Banner Type", MyBannerType.ToString());
        }

        return parameters;
    }

    #region Banner Types

    public enum BannerType
    {
        None,
        FreeTrial,
        Countdown,
        Transactional,
        Editorial,
        Orange,
        Pink
    }

    #endregion
}
