/// <summary>
/// Holds one shared folder's fields, copied unchanged by the constructor. ScoresNumber stays a
/// string that SharedFolderLineBehaviour formats into its score count, and Date is parsed there
/// against SETTINGS.DATE_FORMAT.
/// </summary>
public class SharedFolderData 
{
    public int FolderId;
    public string FolderName;
    public string Date;
    public string SharerName;
    public string SharerEmail;
    public string ScoresNumber;
    

    public SharedFolderData(int folderId, string folderName, string date, string sharerName, string sharerEmail, string scoresNumber)
    {
        FolderId = folderId;
        FolderName = folderName;
        Date = date;
        SharerName = sharerName;
        SharerEmail = sharerEmail;
        ScoresNumber = scoresNumber;
    }
}
