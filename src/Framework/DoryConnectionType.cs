/*
 * Selects a transport kind: Unix datagram socket, Unix stream socket, TCP socket, or MOCK.
 */
using UnityEngine;
using Framework;

namespace Framework
{
	public enum DoryConnectionType
	{
		UNIX_DATAGRAM_SOCKET,
		UNIX_STREAM_SOCKET,
		TCP_SOCKET,
		MOCK
	};
}
