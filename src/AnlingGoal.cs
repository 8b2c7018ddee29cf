/// <summary>
/// Twelve goal values an Anling can hold, from Stay to FollowMainPlayer.
/// </summary>
public enum AnlingGoal
{
	Stay,
	Wander,
	Hunt,
	Attack,
	Execution,
	ResponseBeCaught,
	Protect,
	CareCody,
	Die,
	ResponseCare,
	Response,
	FollowMainPlayer
}
