using SGoap;

/// <summary>
/// A sensor of a character's AI: it watches the world, sets the agent's states, and tells its
/// current reading through Value.
/// </summary>
public abstract class AIBasicSensor : Sensor
{
    public abstract bool Value { get; }
}
