/// <summary>
/// Marks a change as Up or Down, with None for neither.
/// </summary>
public enum ChangeType
{
	Up,
	Down,
	None
}
