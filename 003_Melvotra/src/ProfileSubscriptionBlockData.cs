/// <summary>
/// Plain holder for the title, subtitle, button caption and button action of one profile
/// subscription block, all set by the constructor.
/// </summary>
public class ProfileSubscriptionBlockData
{
	public string Title;

	public string Subtitle;

	public string ButtonText;

	public ProfileSubscriptionButtonAction ButtonAction;

	public ProfileSubscriptionBlockData(string title, string subtitle, string buttonText, ProfileSubscriptionButtonAction buttonAction)
	{
		Title = title;
		Subtitle = subtitle;
		ButtonText = buttonText;
		ButtonAction = buttonAction;
	}
}
