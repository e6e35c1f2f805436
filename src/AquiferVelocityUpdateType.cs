/// <summary>
/// AquiferInstancePool's Update passes Dynamic and FixedUpdate passes Fixed; PoolReset sets None.
/// </summary>
public enum AquiferVelocityUpdateType
{
	None = 0,
	Dynamic,
	Fixed,
}
