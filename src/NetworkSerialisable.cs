/// <summary>
/// Implementers write themselves to a NetworkWriter and read themselves back from a NetworkReader.
/// </summary>
public interface NetworkSerialisable
{
	void Serialise(Framework.NetworkWriter writer);

	void Deserialise(Framework.NetworkReader reader);
}
