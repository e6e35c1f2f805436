//--------------------------------------------------------------------------------------------------
public enum LoginResultCode
{
	/// <summary>
	/// Codes 0x01 to 0x0E form one block, with SUCCEEDED at 1. Zero is not a defined member, so a
	/// default-initialised value matches none of them.
	/// </summary>
	SUCCEEDED = 0x01,
	FAILED_UNKNOWN_ERROR						= 0x02,
	FAILED_THIRD_PARTY_AUTH_DESERIALISATION		= 0x03,
	FAILED_AUTH									= 0x04,
	FAILED_PROFILE_ALREADY_LOCKED			= 0x05,
	FAILED_PROFILE_LOAD							= 0x06,
	FAILED_AUTH_NEEDS_REFRESH_TOKEN				= 0x07,
	FAILED_NETWORK_SERVICES_DOWN				= 0x08,
	FAILED_INVALID_ACCESS_TOKEN					= 0x09,
	FAILED_INVALID_CLIENT_VERSION				= 0x0A,
	FAILED_SERVER_SHUTTING_DOWN					= 0x0B,
	FAILED_NEWER_BUILD_VERSION					= 0x0C,
	FAILED_AUTH_DEVICE_AND_THIRD_PARTY_CONFLICT	= 0x0D,
	FAILED_USER_ORPHANED						= 0x0E,

	/// <summary>
	/// The FAILED_CLIENT_ codes sit in a separate decimal block from 101 to 107. The gap from 15 to
	/// 100 keeps them apart from the first block.
	/// </summary>
	FAILED_CLIENT_LOAD_BALANCER_NO_SERVERS		= 101,
	FAILED_CLIENT_LOAD_BALANCER_ERROR			= 102,
	FAILED_CLIENT_NO_INTERNET					= 103,
	FAILED_CLIENT_NETWORK_VERSION_MISMATCH		= 104,
	FAILED_CLIENT_FAILED_TO_CONNECT				= 105,
	FAILED_CLIENT_CONNECTION_TIMED_OUT			= 106,
	FAILED_CLIENT_UNKNOWN_ERROR					= 107
}
