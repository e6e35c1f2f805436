/// <summary>
/// Names for the two animation layers of CharacterAnimationController as the NPC code uses them.
/// UpperBody is layer 0, which plays the one-shot actions (Spawn, Death, Alerted; their handlers
/// are registered on 0, as the player's are), and LowerBody is layer 1, which is set to idle
/// beside them.
/// </summary>
public static class AnimationLayer
{
    public enum Index
    {
        UpperBody = 0,
        LowerBody = 1,
    }
}
