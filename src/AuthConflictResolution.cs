/// <summary>
/// How a login settles a device account that clashes with a third-party account. Sent as an int in
/// the login request.
/// </summary>
public enum AuthConflictResolution
{
	NONE = 0,
	CONTINUE_WITH_DEVICE_RECORD,
	LINK_DEVICE_TO_EXISTING_THIRD_PARTY,
}
