/// <summary>
/// Implemented by learnable commands to expose their StudyKey string.
/// </summary>
public interface ILearnableCommand
{
	string StudyKey { get; }
}
