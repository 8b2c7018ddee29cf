/// <summary>
/// Something that shows the progress of work done on it (a bar over a lock, a platform, ...).
/// Values from 0 to 1 are progress; negative values are codes (-1 no work, -2 failed, ...).
/// </summary>
public interface IProgressReader
{
    float _Progress { get; set; }
}
