/// <summary>
/// Marks the data classes that views (IView) and sections display.
/// </summary>
public interface IData
{
}
