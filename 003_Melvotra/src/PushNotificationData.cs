/// <summary>
/// Holds an instrument id, its name and a search request string, all set together by the
/// constructor.
/// </summary>
public class PushNotificationData {
	public int InstrumentId;
	public string InstrumentName;
	public string SearchRequest;

	public PushNotificationData(int instrumentId, string instrumentName, string searchRequest) {
		this.InstrumentId = instrumentId;
		this.InstrumentName = instrumentName;
		this.SearchRequest = searchRequest;
	}
}
