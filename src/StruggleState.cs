/// <summary>
/// Tracks a struggle as ongoing, failed or succeeded.
/// </summary>
public enum StruggleState
{
	Struggle,
	StruggleFail,
	StruggleSuccess
}
