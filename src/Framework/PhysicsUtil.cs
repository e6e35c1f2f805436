/*
 * Static helpers over Unity physics queries. They find floor and ceiling heights, cast rays, pick
 * world points from the screen, and test a capsule as a row of spheres. In the cast methods, a
 * Radius above zero selects a sphere cast and anything else selects a thin raycast.
 * GetFloorHeightWithCeilingFirst chains GetCeilingHeight and GetFloorHeight, and its downward
 * search covers twice Distance because it starts from the ceiling.
 */
using UnityEngine;

namespace Framework
{
    public sealed class PhysicsUtil
    {
        public static float GRAVITY = -10f; // Unity5でデフォルトの-9.81fより強めにしないと飛行機から落ちてこない

        public enum CapsuleDirection
        {
            XAxis = 0,
            YAxis = 1,
            ZAxis = 2
        }

        /// <summary>
        /// The sphere cast starts Radius above the position and travels Distance + Radius, so its
        /// reach below the position matches the plain ray. A miss returns 100 below the input,
        /// whatever Distance is: from y = 5 the result is -95.
        /// </summary>
        public static float GetFloorHeight(Vector3 Position, int LayerMask, float Distance = 100f, float Radius = -1f)
        {
            bool isHit = false;
            RaycastHit result;
            if (Radius > 0f)
            {
                isHit = Physics.SphereCast(Position.WithY(Position.y + Radius), Radius, Vector3.down, out result, Distance + Radius, LayerMask);
            }
            else
            {
                isHit = Physics.Raycast(Position, Vector3.down, out result, Distance, LayerMask);
            }

            if (isHit)
            {
                return result.point.y;
            }
            else
            {
                return Position.y - 100.0f;
            }
        }

        /// <summary>
        /// 天井を見つけて、天井に当たっていたら逆方向にレイキャストをして、天井から出て、床を見つける高さを戻す
        /// </summary>
        public static float GetFloorHeightWithCeilingFirst(Vector3 Position, int LayerMask, float Distance = 100f, float Radius = -1f)
        {
            bool hasHitFloor = false;
            // After this call hasHitFloor is true only when the upward cast struck a
            // TerrainCollider. The repeat starts at that hit height, and GetCeilingHeight lifts it
            // 0.1 further, so it continues upward past the terrain; only one repeat is made.
            float ceilingHeight = GetCeilingHeight(ref hasHitFloor, Position, LayerMask, Distance, Radius);
            if (hasHitFloor)
            {
                // 上方向からのレイキャストが地面に当たった（天井ではなく、地面に当たった）場合、もう一度レイキャスト
                ceilingHeight = GetCeilingHeight(ref hasHitFloor, Position.WithY(ceilingHeight), LayerMask, Distance, Radius);
            }
            // 0.01fを引くのは床に重なって上方向にレイキャストが飛ばないようにさせるため
            float floorHeight = GetFloorHeight(Position.WithY(ceilingHeight - 0.01f), LayerMask, Distance * 2f, Radius);
            return floorHeight;
        }

        /// <summary>
        /// The ray starts 0.1 above Position. On a hit it returns the hit height and leaves
        /// HasHitFloor true only if the collider is a TerrainCollider. On a miss it returns
        /// Position.y + Distance, without the 0.1 offset, with HasHitFloor false.
        /// </summary>
        public static float GetCeilingHeight(ref bool HasHitFloor, Vector3 Position, int LayerMask, float Distance, float Radius = -1f)
        {
            RaycastHit result;
            if (Radius > 0f)
            {
                HasHitFloor = Physics.SphereCast(Position.WithY(Position.y + 0.1f + Radius), Radius, Vector3.up, out result, Distance + Radius, LayerMask);
            }
            else
            {
                HasHitFloor = Physics.Raycast(Position + Vector3.up * 0.1f, Vector3.up, out result, Distance, LayerMask);
            }

            if (HasHitFloor)
            {
                if (result.collider as TerrainCollider == null)
                {
                    HasHitFloor = false;
                }
                return result.point.y;
            }
            else
            {
                return Position.y + Distance;
            }
        }

        /// <summary>
        /// Returns whether anything was hit; RaycastHitInfo is filled by whichever cast ran.
        /// </summary>
        public static bool RayCast(Vector3 Position, Vector3 Direction, int LayerMask, float Distance, out RaycastHit RaycastHitInfo, float Radius = -1f)
        {
            bool isHit = false;
            if (Radius > 0f)
            {
                isHit = Physics.SphereCast(Position, Radius, Direction, out RaycastHitInfo, Distance, LayerMask);
            }
            else
            {
                isHit = Physics.Raycast(Position, Direction, out RaycastHitInfo, Distance, LayerMask);
            }
            return isHit;
        }

        /// <summary>
        /// Returns the first hit point, or the end of the ray on a miss; that fallback is Distance
        /// away only when Direction has unit length.
        /// </summary>
        public static Vector3 GetSlopeRaycastPosition(Vector3 Position, Vector3 Direction, int LayerMask, float Distance)
        {
            RaycastHit result;
            if (Physics.Raycast(Position, Direction, out result, Distance, LayerMask))
            {
                return result.point;
            }
            else
            {
                return Position + (Direction * Distance);
            }
        }


        /// <summary>
        /// Casts 200 units from the main camera against LayerMask plus the BlockLayerBit layer. A
        /// hit on the blocking layer still returns true but leaves TargetPoint unchanged. With the
        /// default BlockLayerBit of 0, layer 0 is always added to the mask. With no main camera it
        /// returns false.
        /// </summary>
        public static bool ScreenToWorld(Vector2 ScreenPosition, int LayerMask, ref Vector3 TargetPoint, int BlockLayerBit = 0)
        {
            if (Camera.main == null)
            {
                return false;
            }
            Ray ray = Camera.main.ScreenPointToRay(new Vector3(ScreenPosition.x, ScreenPosition.y, 0f));
            RaycastHit result;
            bool isHit = Physics.Raycast(ray, out result, 200f, LayerMask | (1 << BlockLayerBit));

            if (isHit)
            {
                if (result.collider.gameObject.layer != BlockLayerBit)
                {
                    TargetPoint = result.point;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Approximates a capsule overlap by spheres one diameter apart from Start, plus one at
        /// End. Example: length 5, radius 1 checks spheres at 0 and 2, then at End (5). The
        /// do-while always tests Start, so a zero-length segment checks that point twice.
        /// </summary>
        public static bool CheckCapsule(Vector3 Start, Vector3 End, float Radius, int LayerMask)
        {
            float diameter = Radius * 2f;
            Vector3 Dif = End - Start;
            Vector3 normalized = Dif.normalized;
            float distance = Dif.magnitude;

            Vector3 point = Start;
            do
            {
                if (Physics.CheckSphere(point, Radius, LayerMask))
                {
                    return true;
                }

                point += normalized * diameter;
                distance -= diameter;
            } while (distance > diameter);

            if (Physics.CheckSphere(End, Radius, LayerMask))
            {
                return true;
            }
            return false;
        }
    }
}
