//------------------------------------------
/// <summary>
/// Receives the index of the chosen reward.
/// </summary>
public delegate void RewardDialogDelegate( int index );
