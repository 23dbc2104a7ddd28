/// <summary>
/// Holds one compile-time constant, publish, fixed at false and inlined wherever it is read.
/// </summary>
public class ClientDef
{
	public const bool publish = false;
}
