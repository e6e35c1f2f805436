/*
 * Event shapes, one passing a FusionCore and the other a slot index with its Fusable.
 */
namespace Framework
{
	//--------------------------------------------------------------------------------------------------
	public delegate void FusionCoreStateEvent(FusionCore fusionCore);
	public delegate void FusableEvent(int slot, Fusable component);
}
