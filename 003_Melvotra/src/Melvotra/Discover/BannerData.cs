namespace Melvotra.Discover
{
    /// <summary>
    /// One banner or category of a discover row, read by position from the section reply:
    /// [id, title, image url].
    /// </summary>
    public class BannerData : IData
    {
        public string Id;
        public string ImageUrl;

        public BannerData(JSONObject category, bool isCategory)
        {
            Id = category.list[0].str;
            ImageUrl = category.list[2].str;
        }
    }
}
