/// <summary>
/// Tags a config entry as a Value, a Percent or a Term.
/// </summary>
public enum ConfigType
{
	Value,
	Percent,
	Term
}
