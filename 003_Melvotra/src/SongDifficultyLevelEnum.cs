/// <summary>
/// User levels as the difficulty icons index them: Easy to Expert are icons 0 to 3; All (the
/// teacher's every-level choice, id -1) has its own icon.
/// </summary>
public enum SongDifficultyLevelEnum
{
	All = -1,
	Easy = 0,
	Medium = 1,
	Hard = 2,
	Expert = 3
}
