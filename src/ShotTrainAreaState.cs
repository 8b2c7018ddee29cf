/// <summary>
/// Two modes, Tutorial and Normal, for the shot training area.
/// </summary>
public enum ShotTrainAreaState
{
	Tutorial,
	Normal
}
