/// <summary>
/// Web service action names.
/// </summary>
public static class WebAPIReturnCodes
{
    public const string iGetUserInfo = "iGetUserInfo";
}
