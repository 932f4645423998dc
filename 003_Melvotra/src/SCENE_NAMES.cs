/// <summary>
/// Scene identifiers; the default value is InitScene, the member at zero.
/// </summary>
public enum SCENE_NAMES
{
    InitScene,
    ShopRedesign,
    ShopPhone,
    ChooseLevel,
    Studio,
    StudioPhoneNew,
    Empty,
    WaitMode,
    Tuner
}
