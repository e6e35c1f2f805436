/*
 * Converts times to seconds or milliseconds since the UTC 1970 epoch by subtracting the shared
 * epoch and truncating the elapsed span.
 */
using System;

public static class DateTimeExt {

	public static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public static ulong ToTimestamp(this DateTime value)
	{
	    return (ulong)(value - epoch).TotalSeconds;
	}

	public static int UnixTime()
	{
		return (int)(DateTime.UtcNow - epoch).TotalSeconds;
	}

	public static long UnixTimeMS()
	{
		return (long)(DateTime.UtcNow - epoch).TotalMilliseconds;
	}
}
