/// <summary>
/// One device signed in to the user's account, as the server lists it (keyed by its server id).
/// </summary>
public class UserActiveDeviceData
{
    public string DeviceName;
    public string ServerId;
    public string DeviceUniqueIdentifier;

    public UserActiveDeviceData(string deviceName, string serverId, string deviceUniqueIdentifier)
    {
        DeviceName = deviceName;
        ServerId = serverId;
        DeviceUniqueIdentifier = deviceUniqueIdentifier;
    }
}
