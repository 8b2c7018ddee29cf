using SGoap;

/// <summary>
/// Base of the characters' GOAP sensors: each one reads a fact of the world into a Value (and
/// often into the agent's states), and reaches the agent as the game's AIAgent.
/// </summary>
public abstract class AIBasicSensor : Sensor
{
    public abstract bool Value { get; }

    public new AIAgent Agent => base.Agent as AIAgent;
}
