/*
 * Two page layouts whose explicit values fix their integer form.
 */
namespace Melvotra.ScorePlayer.Rendering
{
    public enum PageLayoutType
    {
        VerticalScroll = 0,
        PageByPage = 1
    }
}
