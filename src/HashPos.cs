/*
 * Packs an integer grid position, taken relative to a minimum corner, into one int and unpacks it
 * again, using 11 bits for x, 10 for y and 11 for z.
 */
using UnityEngine;

public sealed class HashPos
{
    const int TX_BITS = 11;
    const int TY_BITS = 10;
    const int TZ_BITS = 11;

    #region Statics (Public)
    public static int GenerateHash(Vector3 MinPos, Vector3 Position)
    {
        int minX = (int)MinPos.x;
        int minY = (int)MinPos.y;
        int minZ = (int)MinPos.z;

        int px = (int)Position.x - minX;
        int py = (int)Position.y - minY;
        int pz = (int)Position.z - minZ;

        // Offsets must lie in 0–2047 for x and z and 0–1023 for y, or bits spill into the next
        // field; e.g. offset (3,2,1) gives 3 + (2<<11) + (1<<21) = 2101251.
        return px | (py << TX_BITS) | (pz << (TX_BITS + TY_BITS));
    }

    public static Vector3 GetPostionFromHash(Vector3 MinPos, int Hash)
    {
        int minX = (int)MinPos.x;
        int minY = (int)MinPos.y;
        int minZ = (int)MinPos.z;

        int TX = 0x07FF;
        int TY = 0x03FF;
        int TZ = 0x07FF;

        // The masks match the bit widths: 0x07FF keeps 11 bits and 0x03FF keeps 10, so each
        // shifted field is cut back to its own range.
        int px = Hash & TX;
        int py = (Hash >> TX_BITS) & TY;
        int pz = (Hash >> (TX_BITS + TY_BITS)) & TZ;

        return new Vector3(minX + px, minY + py, minZ + pz);
    }
    #endregion
}
