/// <summary>
/// Names five body parts: the head, two arms and two legs.
/// </summary>
public enum SliceType
{
	Head,
	LeftArm,
	RightArm,
	LeftLeg,
	RightLeg
}
