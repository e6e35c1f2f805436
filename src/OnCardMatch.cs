/// <summary>
/// Callback shape carrying a 64-bit card id and a 32-bit batch id.
/// </summary>
public delegate void OnCardMatch(ulong cardId, uint batchId);
