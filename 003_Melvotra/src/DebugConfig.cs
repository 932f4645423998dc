/// <summary>
/// Per-class logging switch: Enabled logs, Disabled does not, Auto follows the global
/// VerboseByDefault switch (off by default).
/// </summary>
public class DebugConfig
{
    public enum VerboseMode
    {
        Auto,
        Enabled,
        Disabled
    }

    public static bool VerboseByDefault = false;

    private readonly VerboseMode mode;

    public DebugConfig(VerboseMode IsVerbose = VerboseMode.Auto)
    {
        mode = IsVerbose;
    }

    public bool IsVerbose => mode == VerboseMode.Enabled || (mode == VerboseMode.Auto && VerboseByDefault);
}
