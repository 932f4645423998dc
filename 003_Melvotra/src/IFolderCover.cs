/// <summary>
/// Implementers take a FolderNode through SetFolderCovers and update themselves from it.
/// </summary>
public interface IFolderCover
{
    void SetFolderCovers(FolderNode node);
}
