/// <summary>
/// Eight studio menu identifiers, with None at zero as the default.
/// </summary>
public enum STUDIO_MENUS
{
    None,
    Main,
    Annotate,
    Draw,
    Highlight,
    Text,
    CommentBox,
    Erase
}
