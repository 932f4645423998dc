namespace Melvotra.Discover
{
    /// <summary>
    /// One banner or category of a discover row, read by position from the section reply:
    /// [id, title, image url]. The id is what the "see all" panel asks the server for.
    /// </summary>
    public class BannerData : IData
    {
        public string Id;
        public string Title;
        public string ImageUrl;
        public bool IsCategory;

        public BannerData(JSONObject category, bool isCategory)
        {
            Id = category.list[0].str;
            Title = category.list[1].str;
            ImageUrl = category.list[2].str;
            IsCategory = isCategory;
        }
    }
}
