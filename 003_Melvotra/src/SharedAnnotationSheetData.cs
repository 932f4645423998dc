/// <summary>
/// Holds one shared annotation sheet's fields, copied unchanged by the constructor.
/// SharedAnnotationSheetLineBehaviour reads them: Date is parsed against SETTINGS.DATE_FORMAT,
/// SharingStatus 1 shows as shared by me, and SongId, ScoreId and InstrumentId drive opening.
/// </summary>
public class SharedAnnotationSheetData 
{
    public int SheetId ;
    public string SheetName ;
    public string Date ;
    public int SongId ;
    public int ScoreId ;
    public string ComposerName ;
    public string SongName ;
    public int InstrumentId ;
    public int SharingStatus ; 

    public SharedAnnotationSheetData(int sheetId, string sheetName, string date, int songId, int scoreId, string composerName, string songName, int instrumentId, int saringStatus)
    {
        SheetId = sheetId;
        SheetName = sheetName;
        Date = date;
        SongId = songId;
        ScoreId = scoreId;
        ComposerName = composerName;
        SongName = songName;
        InstrumentId = instrumentId;
        SharingStatus = saringStatus;
    }
}
