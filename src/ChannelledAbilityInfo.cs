/*
 * Poolable record pairing an ability with the character channelling it; PoolReset clears nothing,
 * so both fields keep their old values until overwritten.
 */
using Framework;

public class ChannelledAbilityInfo : IObjectPoolItem
{
    public Ability m_Ability;
    public ControllableCharacterBase m_Source;

    public ChannelledAbilityInfo()
    {

    }

    public void PoolReset()
    {

    }
}
