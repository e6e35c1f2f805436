/*
 * Poolable list of pet controls, preallocated for 8 and cleared on return to the pool.
 */
using System.Collections.Generic;
using Framework;

public class PetList : IObjectPoolItem
{
    public List<PetControl> m_Pets;

    public PetList()
    {
        m_Pets = new List<PetControl>(8);
    }

    public void PoolReset()
    {
        m_Pets.Clear();
    }
}
