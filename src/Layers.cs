/*
 * Resolves the project's named physics layers once, in the static initialiser, into layer indices
 * and single-bit masks for raycasts and collision filters.
 */
using UnityEngine;

public static class Layers
{
	public static int NameToLayer(string name)
	{
		int layer = LayerMask.NameToLayer(name);
		// An unknown name is logged and still returned as -1. C# masks the shift count, so its
		// mask becomes 1 << 31 (int.MinValue), not zero.
		if(layer == -1)
		{
			Debug.LogError("Unknown layer '" + name + "'!");
		}
		return layer;
	}

	/// <summary>
	/// Static readonly fields initialise in textual order, so each Mask reads the Bit declared just
	/// above it. Example: Default is built-in layer 0, giving mask 1; a layer at index 8 would give
	/// 256.
	/// </summary>
	public static readonly int DefaultBit = NameToLayer("Default");
	public static readonly int DefaultMask = 1 << DefaultBit;

	public static readonly int PlayerBit = NameToLayer("Player");
	public static readonly int PlayerMask = 1 << PlayerBit;

	public static readonly int TerrainBit = NameToLayer("Terrain");
	public static readonly int TerrainMask = 1 << TerrainBit;

	public static readonly int WaterBit = NameToLayer("Water");
	public static readonly int WaterMask = 1 << WaterBit;

	public static readonly int NPCBit = NameToLayer("NPC");
	public static readonly int NPCMask = 1 << NPCBit;

	public static readonly int UIBit = NameToLayer("UI");
	public static readonly int UIMask = 1 << UIBit;	

	public static readonly int NavMeshWallsBit = NameToLayer("Nav Mesh Walls");
	public static readonly int NavMeshWallsMask = 1 << NavMeshWallsBit;	

	public static readonly int PlayerTriggersBit = NameToLayer("PlayerTriggers");
	public static readonly int PlayerTriggersMask = 1 << PlayerTriggersBit;
	
	public static readonly int BlockNavRaycastBit = NameToLayer("BlockNavRaycast");
	public static readonly int BlockNavRaycastMask = 1 << BlockNavRaycastBit;

    public static readonly int PlayerPetBit = NameToLayer("Player Pet");
    public static readonly int PlayerPetMask = 1 << PlayerPetBit;

    public static readonly int CollideWithPlayerBit = NameToLayer("CollideWithPlayer");
    public static readonly int CollideWithPlayerMask = 1 << CollideWithPlayerBit;

    public static readonly int ARCameraBit = NameToLayer("ARCamera");
    public static readonly int ARCameraMask = 1 << ARCameraBit;
}
