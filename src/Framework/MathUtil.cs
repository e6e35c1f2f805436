/*
 * Static geometry helpers on Unity vectors: projecting points onto segments and rays, a ray–sphere
 * hit, containment tests for circles, spheres and cones, closest approach of two segments, and a
 * falloff between two radii. The cone tests share one core. The angle and 2D overloads derive
 * radii or flatten their inputs onto the tip's height, then call the radius-based IsPointInCone.
 * That core measures depth along the axis and uses PerpDistance for sideways offset. Several tests
 * return a bool and also write Distance through a ref parameter.
 */
using System;
using UnityEngine;

namespace Framework
{
    public sealed class MathUtil
    {
        /// <summary>
        /// Rotation holds Euler angles in degrees, applied to the offset from Pivot. A positive
        /// Length rescales the rotated offset to that length, while the default -1 keeps the
        /// original distance. For example, Point (1,0,0), Pivot at the origin and Rotation (0,90,0)
        /// give about (0,0,-1).
        /// </summary>
        public static Vector3 RotatePointAroundPivot(Vector3 Point, Vector3 Pivot,
                                                            Vector3 Rotation, float Length = -1f)
        {
            Vector3 dir = Point - Pivot; // get point direction relative to pivot
            dir = Quaternion.Euler(Rotation) * dir; // rotate it
            if (Length > 0f)
                dir = dir.normalized * Length;
            Point = dir + Pivot; // calculate rotated point
            return Point; // return it
        }

        /// <summary>
        /// The projection is clamped to [0, segment length], so points beyond either end snap to
        /// that endpoint. For example, start (0,0,0), end (10,0,0) and point (15,3,0) give dot 15,
        /// clamped to 10, so the result is (10,0,0). If start equals end, the heading normalises to
        /// zero and lineStart comes back.
        /// </summary>
        public static Vector3 NearestPointOnLine(Vector3 lineStart, Vector3 lineEnd, Vector3 point)
        {
            //Get heading
            Vector3 heading = (lineEnd - lineStart);
            float magnitudeMax = heading.magnitude;
            heading.Normalize();

            //Do projection from the point but clamp it
            Vector3 lhs = point - lineStart;
            float dotP = Vector3.Dot(lhs, heading);
            dotP = Mathf.Clamp(dotP, 0f, magnitudeMax);
            return lineStart + heading * dotP;
        }

        /// <summary>
        /// The fraction along the segment is found in the horizontal plane, and that same fraction
        /// is then applied along the real, sloped segment. For example, start (0,0,0), end (10,5,0)
        /// and point (4,100,2) give a horizontal dot of 4 out of 10. That is 0.4, so the result is
        /// (4,2,0), and the point's height has no effect.
        /// </summary>
        public static Vector3 NearestPointOnLineIgnoringY(Vector3 lineStart, Vector3 lineEnd, Vector3 point)
        {
            Vector3 a = lineStart.WithY(lineEnd.y);
            Vector3 b = lineEnd - a;

            //Get heading
            float magnitudeMax = b.magnitude;
            Vector3 heading = b.normalized;

            //Do projection from the point but clamp it
            float dotP = Vector3.Dot(point - a, heading);
            dotP = Mathf.Clamp(dotP, 0f, magnitudeMax);
            float perc = dotP / magnitudeMax;
            return lineStart + perc * (lineEnd - lineStart).magnitude * (lineEnd - lineStart).normalized;
        }

        /// <summary>
        /// Unlike the segment helpers, t is not clamped, so points behind the origin project behind
        /// it. For example, origin (0,0,0), direction (1,0,0) and point (-3,2,0) give t = -3 and
        /// the result (-3,0,0).
        /// </summary>
        public static Vector3 NearestPointOnRay(Ray _Ray, Vector3 point)
        {
            float t = Vector3.Dot(point - _Ray.origin, _Ray.direction) / Vector3.Dot(_Ray.direction, _Ray.direction);

            return _Ray.origin + t * _Ray.direction;
        }

        /// <summary>
        /// The quadratic here relies on a unit direction, which Unity's Ray keeps normalised. For
        /// example, an origin of (0,0,-5) heading +z at a unit sphere on the origin gives b = -5, c
        /// = 24, discr = 1 and t = 4, hitting (0,0,-1). On false, both ref values keep whatever the
        /// caller passed in.
        /// </summary>
        public static bool IntersectRaySphere(Ray ray, Vector3 sphereOrigin, float sphereRadius,
                                                ref Vector3 IntersectPoint, ref float Magnitude)
        {
            Vector3 m = ray.origin - sphereOrigin;
            float b = Vector3.Dot(m, ray.direction);
            float c = Vector3.Dot(m, m) - sphereRadius * sphereRadius;

            // Exit if r's origin outside sphere (c > 0) and r pointing away from sphere (b > 0)
            if (c > 0f && b > 0f)
                return false;

            float discr = b * b - c;

            // A negative discriminant corresponds to ray missing sphere
            if (discr < 0f)
                return false;

            // Ray now found to intersect sphere, compute smallest t value of intersection
            float t = -b - Mathf.Sqrt(discr);
            // Clamp t to force response of 0 if inside
            if (t < 0f)
                t = 0f;

            // After the clamp, an origin inside the sphere reports the origin itself with
            // Magnitude 0.
            IntersectPoint = ray.origin + t * ray.direction;
            Magnitude = t;
            return true;
        }


        /// <summary>
        /// Distance is always written, even on false. The test passes when the point's own radius
        /// overlaps the circle: distance minus PointRadius is strictly below Radius. For example,
        /// distance 5, PointRadius 1 and Radius 4.5 give 4 &lt; 4.5, so true.
        /// </summary>
        public static bool IsPointInCircle(Vector3 Point, float PointRadius,
                                            Vector3 Centre, float Radius, ref float Distance)
        {
            Distance = (Point - Centre).MagnitudeXZ();
            return (Distance - PointRadius) < Radius;
        }

        /// <summary>
        /// Same overlap rule as IsPointInCircle, but with full 3D distance.
        /// </summary>
        public static bool IsPointInSphere(Vector3 Point, float PointRadius,
                                            Vector3 Centre, float Radius, ref float Distance)
        {
            Distance = (Point - Centre).magnitude;
            return (Distance - PointRadius) < Radius;
        }

        public static bool IsPointIn2DCone(Vector3 Point, float PointRadius,
                                            Vector3 ConeTip, Vector3 ConeDirection, float ConeLength,
                                            float ConeAngle, ref float Distance)
        {
            // ConeAngle is the full opening angle in degrees. The end radius is sin(half angle)
            // times length, and the start radius is half of that, capped at 1. For example, 60°
            // and length 10 give end 5 and start 1.
            float EndWidth = Mathf.Sin(ConeAngle * Mathf.Deg2Rad * 0.5f) * ConeLength;
            float StartWidth = Mathf.Min(EndWidth * 0.5f, 1f);
            // Point and direction are flattened onto the tip's horizontal plane before the shared
            // test.
            Point.y = ConeTip.y;
            ConeDirection = ConeDirection.WithY(0f).normalized;

            return IsPointInCone(Point, PointRadius, ConeTip, ConeDirection,
                                    ConeLength, StartWidth, EndWidth, ref Distance);
        }

        public static bool IsPointIn2DCone(Vector3 Point, float PointRadius,
                                            Vector3 ConeTip, Vector3 ConeDirection, float ConeLength,
                                            float StartRadius, float EndRadius, ref float Distance)
        {
            // Same flattening as the angle overload, but with radii supplied by the caller.
            Point.y = ConeTip.y;
            ConeDirection = ConeDirection.WithY(0f).normalized;

            return IsPointInCone(Point, PointRadius, ConeTip, ConeDirection,
                                    ConeLength, StartRadius, EndRadius, ref Distance);
        }

        public static bool IsPointInCone(Vector3 Point, float PointRadius,
                                        Vector3 ConeTip, Vector3 ConeDirection, float ConeLength,
                                        float ConeAngle, ref float Distance)
        {
            // Same radius derivation as the 2D angle overload, without flattening Point or
            // ConeDirection.
            float EndWidth = Mathf.Sin(ConeAngle * Mathf.Deg2Rad * 0.5f) * ConeLength;
            float StartWidth = Mathf.Min(EndWidth * 0.5f, 1f);

            return IsPointInCone(Point, PointRadius, ConeTip, ConeDirection,
                    ConeLength, StartWidth, EndWidth, ref Distance);
        }

        public static float PerpDistance(Vector3 Point, Vector3 LineStart, Vector3 LineEnd)
        {
            // This is the 2D cross product in XZ of the line direction and the offset to Point.
            // Its sign gives the side, and it equals the perpendicular distance only for a
            // unit-length direction. For example, a line from the origin toward (1,0,0) and point
            // (0,0,3) give 3.
            return (LineEnd.x - LineStart.x) * (Point.z - LineStart.z) - (LineEnd.z - LineStart.z) * (Point.x - LineStart.x);
        }

        public static bool IsPointInCone(Vector3 Point, float PointRadius, // point can be deflected to tip
                                       Vector3 ConeTip, Vector3 ConeDirection, float ConeLength,
                                       float StartRadius, float EndRadius, ref float Distance)
        {
            // ConeDirection must be unit length for this dot product to be a true depth along the
            // axis. The 2D overloads normalise it first.
            Distance = Vector3.Dot(Point - ConeTip, ConeDirection);

            // Early reject when the point's radius lies wholly before the tip or past the cone's
            // length. Distance then keeps this raw depth.
            if (Distance + PointRadius < 0f || Distance - PointRadius > ConeLength)
                return false;

            // The depth is clamped slightly inside both ends, so the radius lookup uses a fraction
            // strictly between 0 and 1.
            Distance = Mathf.Clamp(Distance, 0.01f, ConeLength - 0.01f);
            float ConeRadius = FloatExt.RemapValueInRange(Distance / ConeLength, 0f, 1f, StartRadius, EndRadius);
            Quaternion q90 = Quaternion.Euler(0f, -90f, 0f);
            Vector3 ConeCentre = ConeTip + ConeDirection * Distance;

            // The sideways offset is limited to the local radius and applied along the axis
            // rotated -90° about Y, which lies on the point's side. For example, direction (1,0,0)
            // and a point at z = 3 move the centre toward +z.
            float PerpDist = Mathf.Clamp(PerpDistance(Point, ConeTip, ConeTip + ConeDirection), -ConeRadius, ConeRadius);
            ConeCentre += q90 * ConeDirection * PerpDist;

            // Finish adjusting closest point to be inside cone
            Vector3 d = ConeCentre - Point;
            if (d.magnitude <= PointRadius)
            {
                Point = ConeCentre;
            }
            else
            {
                // The point moves up to PointRadius toward the nearest spot on the cone, or onto
                // it if within reach. The final test then treats the moved point as a single
                // position.
                Point += d.normalized * PointRadius;
            }

            // Point is not comletely inside cone so we need to do actual collision.
            Distance = Vector3.Dot(Point - ConeTip, ConeDirection);
            if (Distance < 0f || Distance > ConeLength)
                return false;

            // The radius is looked up again at the moved point's own depth, and Distance is left
            // as that depth.
            ConeRadius = FloatExt.RemapValueInRange(Distance / ConeLength, 0f, 1f, StartRadius, EndRadius);
            float a = (Point - ConeTip - Distance * ConeDirection).magnitude;
            return a <= ConeRadius;
        }

        /// <summary>
        /// Finds the closest approach between segments L1a–L1b and L2a–L2b, using parameter s on
        /// the first and t on the second, each clamped to [0,1]. D near zero means near-parallel,
        /// so s is fixed at 0 and t is solved alone. Point is not a position: it is the first
        /// closest point minus the second. For example, (0,0,0)-(2,0,0) against (1,1,0)-(1,3,0)
        /// gives s 0.5 and t 0, so Point is (0,-1,0) and the return is 1.
        /// </summary>
        public static float LineToLineDistance(Vector3 L1a, Vector3 L1b,
                                                Vector3 L2a, Vector3 L2b, out Vector3 Point)
        {
            Vector3 d1 = L1b - L1a;
            Vector3 d2 = L2b - L2a;
            Vector3 r = L1a - L2a;

            float a = Vector3.Dot (d1, d1);
            float e = Vector3.Dot (d1, d2);
            float f = Vector3.Dot (d2, d2);

            float c = Vector3.Dot (d1, r);
            float b = Vector3.Dot (d2, r);

            float D = a*f - e*e;
            float sNumerator, sDenominator = D;
            float tNumerator, tDenominator = D;

            if (D < 1E-5f) {
                sNumerator = 0;
                sDenominator = 1;
                tNumerator = b;
                tDenominator = f;
            }
            else {
                sNumerator = (e*b - f*c);
                tNumerator = (a*b - e*c);
            
                if (sNumerator < 0) {
                    sNumerator  = 0;
                    tNumerator  = b;
                    tDenominator = f;
                }
                else if (sNumerator > sDenominator) {
                    sNumerator  = sDenominator;
                    tNumerator  = b + e;
                    tDenominator = f;
                }
            }        
        
        
            // Once t is clamped to an end, s is recomputed for that end and clamped to [0,1]: -c/a
            // for t = 0, and (e-c)/a for t = 1.
            if (tNumerator < 0)
            {
                tNumerator = 0;

                if (-c < 0)
                {
                    sNumerator = 0; 
                }
                else if (-c > a)
                {
                    sNumerator = sDenominator;
                }
                else
                {
                    sNumerator = -c;
                    sDenominator = a; 
                }
            }
            else if (tNumerator > tDenominator)
            {
                tNumerator = tDenominator;

                if ((-c + e) < 0)
                {
                    sNumerator = 0; 
                }
                else if ((-c + e) > a)
                {
                    sNumerator = sDenominator;
                }
                else
                {
                    sNumerator = (-c + e);
                    sDenominator = a; 
                }
            }

            // Near-zero numerators become 0 outright. This also keeps a zero-length second
            // segment, where f and b are both 0, from dividing 0 by 0.
            float sc = (Mathf.Abs(sNumerator) < 1E-5f ? 0.0f : sNumerator / sDenominator);
            float tc = (Mathf.Abs(tNumerator) < 1E-5f ? 0.0f : tNumerator / tDenominator);

            
            Point = (r + sc * d1 - tc * d2);
            return Point.magnitude;
        }

        /// <summary>
        /// Returns 1 at or inside InnerRadius and -1 beyond OuterRadius. Between the two, the
        /// distance is remapped from 1 toward 0. A point outside therefore reads differently from
        /// the 0 reached at exactly OuterRadius.
        /// </summary>
        public static float CalculateInnerOuterRadiusInfluence(Vector3 Position, Vector3 Origin,
                                                                float InnerRadius, float OuterRadius)
        {
            float mag = (Position - Origin).magnitude;
            if (mag > OuterRadius)
                return -1f;

            return mag <= InnerRadius ? 1f : FloatExt.RemapValueInRange(mag, InnerRadius, OuterRadius, 1f, 0f);
        }
    }
}
