/*
 * Holds per-LED color state, plus flag bits naming the three LEDs that combine with | into
 * LedSequenceEvent masks.
 */
namespace Framework {
public class Led {
    [System.Flags]
    public enum LedFlag {
        None = 0,
        Led1 = 1 << 0, // = 00000001 = 1
        Led2 = 1 << 1, // = 00000010 = 2
        Led3 = 1 << 2, // = 00000100 = 4
        Led1_2_3 = (1 << 0) | (1 << 1) | (1 << 2), // = 00000111 = 7
    }

    public int NumberOfSupportedColors { get; set; }
    public UnityEngine.Color32 CurrentState { get; set; }
}
}
