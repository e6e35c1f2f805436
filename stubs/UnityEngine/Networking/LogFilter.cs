// Stand-in for the Unity engine: LogFilter, holding the UNet logging level.
namespace UnityEngine.Networking
{
    public class LogFilter
    {
        public enum FilterLevel
        {
            Developer = 0,
            Debug = 1,
            Info = 2,
            Warn = 3,
            Error = 4,
            Fatal = 5
        }

        public static int currentLogLevel { get; set; } = (int)FilterLevel.Info;
    }
}
