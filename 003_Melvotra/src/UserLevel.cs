/// <summary>
/// Explicit levels; Unknown and Teacher are negative, so default(UserLevel) is Beginner.
/// </summary>
public enum UserLevel
{
	Unknown = -2,
	Teacher = -1,
	Beginner = 0,
	Intermediate = 1,
	Advanced = 2,
    Virtuoso = 3,
	Amateur = 4,
	Professional = 5
};
