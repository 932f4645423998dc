/// <summary>
/// Small view contracts: a Set method restricted to IData types, a layout refresh, and callbacks
/// for when internet access is gained or lost.
/// </summary>
public interface IView<TData> where TData : IData
{
    void Set(TData data);
}

public interface ICustomLayout
{
    void UpdateLayout();
}

public interface IInternetSensible
{
    void OnInternetAvailable();
    void OnInternetNotAvailable();
}
