/// <summary>
/// Holds one shared recording's fields, copied unchanged by the constructor. SongId, ScoreId and
/// InstrumentId tie the recording to a score, while StreamURL, Date and ShareEmail are kept as raw
/// strings.
/// </summary>
public class SharedRecordingData 
{
    public int RecordingId ;
    public string RecordingTitle ;
    public string StreamURL ;
    public string Date ;
    public string ComposerName ;
    public string SongName ;
    public string ShareEmail ;
    public int SongId ;
    public int ScoreId ;
    public int InstrumentId ;
    
    public SharedRecordingData(int recordingId, string recordingTitle, string streamURL, string date, string composerName, string songName, string shareEmail, int songId, int scoreId, int instrumentId)
    {
        RecordingId = recordingId;
        RecordingTitle = recordingTitle;
        StreamURL = streamURL;
        Date = date;
        ComposerName = composerName;
        SongName = songName;
        ShareEmail = shareEmail;
        SongId = songId;
        ScoreId = scoreId;
        InstrumentId = instrumentId;
    }

}
