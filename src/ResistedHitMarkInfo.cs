/*
 * Pooled record pairing a source character with another character; PoolReset clears nothing.
 */
using Framework;
public class ResistedHitMarkInfo : IObjectPoolItem
{
    public ControllableCharacterBase m_Source;
    public ControllableCharacterBase m_Character;

    public ResistedHitMarkInfo()
    {

    }

    public void PoolReset()
    {

    }
}
