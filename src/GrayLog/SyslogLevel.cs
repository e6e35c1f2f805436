/*
 * Syslog severity levels, from Emergency at 0 through Debug at 7, following the standard syslog
 * numbering.
 */
namespace GrayLog
{
	//--------------------------------------------------------------------------------------------------
	[System.Serializable]
	public enum SyslogLevel
	{
		Emergency = 0,
		Alert,
		Critical,
		Error,
		Warning,
		Notice,
		Informational,
		Debug,
	}
}
