/// <summary>
/// Screen contexts Cabinet, Shop and Studio, implicitly numbered zero to two.
/// </summary>
public enum SCREEN_RESOUTIONS
{
    Cabinet,
    Shop,
    Studio,
}
