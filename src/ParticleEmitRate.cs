/*
 * At Start, optionally scales a particle system's constant emission rate by a size measure of its
 * emitter shape, so a larger emitter spawns more particles. UpdateEmitRateFromArea reads the shape
 * module and picks a volume, surface area, length or mesh sum according to the shape type. It
 * multiplies m_EmitRate by that measure and writes the product as both the minimum and maximum of
 * rateOverTime. The work runs once, so later changes to the shape are not picked up.
 */
using UnityEngine;

public class ParticleEmitRate : MonoBehaviour 
{
    /// <summary>
    /// Rate per unit of shape measure. The final rate is this value times the measure, so 10 with a
    /// 2×3×1 box gives 60.
    /// </summary>
    public float m_EmitRate = 0;
    /// <summary>
    /// When false, Start leaves whatever emission rate was set in the inspector.
    /// </summary>
    public bool m_AreaCalculation = false;
	// Use this for initialization
	void Start () 
    {
        if (m_AreaCalculation)
        {
            UpdateEmitRateFromArea();
        }
	}

    /// <summary>
    /// Assumes a ParticleSystem on the same GameObject. The measure is a volume for solid shapes,
    /// an area for shells and a length for edges, so m_EmitRate means different units per shape
    /// type.
    /// </summary>
    void UpdateEmitRateFromArea()
    {
        ParticleSystem pSys = GetComponent<ParticleSystem>();
        ParticleSystem.ShapeModule pShape = pSys.shape;

        float emitRate = m_EmitRate;
        // Starts at 0, so a shape type not handled by the switch multiplies the rate down to 0.
        float areaValue = 0.0f;

        // With the shape module disabled, nothing is written and the emission keeps its existing
        // rate.
        if (pShape.enabled == true)
        {
            switch (pShape.shapeType)
            {
                // Box
                case ParticleSystemShapeType.Box:
                    // Box volume x·y·z; a box with any zero dimension gives 0 and so stops
                    // emission.
                    areaValue = pShape.box.x * pShape.box.y * pShape.box.z;
                    break;

                // Circle
                case ParticleSystemShapeType.Circle:
                    // Disc area πr²; radius 2 gives about 12.57.
                    areaValue = Mathf.PI * (pShape.radius * pShape.radius);
                    break;

                // CircleEdge
                case ParticleSystemShapeType.CircleEdge:
                    // Circumference 2πr; radius 1 gives about 6.28.
                    areaValue = Mathf.PI * 2 * pShape.radius;
                    break;

                // Sphere
                case ParticleSystemShapeType.Sphere:
                    // Sphere volume (4/3)πr³; radius 1 gives about 4.19.
                    areaValue = Mathf.PI * (pShape.radius * pShape.radius * pShape.radius) * (4.0f / 3.0f);
                    break;

                // SphereShell
                case ParticleSystemShapeType.SphereShell:
                    // Sphere surface area 4πr².
                    areaValue = Mathf.PI * (pShape.radius * pShape.radius) * 4;
                    break;

                // Hemisphere
                case ParticleSystemShapeType.Hemisphere:
                    // Half a sphere's volume, (2/3)πr³.
                    areaValue = Mathf.PI * (pShape.radius * pShape.radius * pShape.radius) * (2.0f / 3.0f);
                    break;

                // HemisphereShell
                case ParticleSystemShapeType.HemisphereShell:
                    // Half a sphere's surface area, 2πr².
                    areaValue = Mathf.PI * (pShape.radius * pShape.radius) * 2;
                    break;

                case ParticleSystemShapeType.SingleSidedEdge:
                    // Treats the radius as half the edge's length.
                    areaValue = pShape.radius * 2;
                    break;

                // Mesh
                case ParticleSystemShapeType.Mesh:
                    {
                        // The default 1 leaves the base rate unchanged when no mesh is assigned or
                        // the mesh shape type is neither Triangle nor Edge.
                        areaValue = 1.0f;
                        Mesh mesh = pShape.mesh;
                        if (mesh != null)
                        {
                            // MeshShapeType.Triangle
                            if (pShape.meshShapeType == ParticleSystemMeshShapeType.Triangle)
                            {
                                areaValue = 0.0f;
                                // Every three indices in triangles form one triangle, and their
                                // areas are summed into the total surface area.
                                for (int i = 0; i < mesh.triangles.Length; i += 3)
                                {
                                    Vector3 v1 = mesh.vertices[mesh.triangles[i]];
                                    Vector3 v2 = mesh.vertices[mesh.triangles[i + 1]];
                                    Vector3 v3 = mesh.vertices[mesh.triangles[i + 2]];

                                    //Find the lengths of each side
                                    Vector3 side1 = v2 - v1;
                                    Vector3 side2 = v3 - v2;
                                    Vector3 side3 = v1 - v3;

                                    float d1 = side1.magnitude;
                                    float d2 = side2.magnitude;
                                    float d3 = side3.magnitude;

                                    // Heron's formula uses the semi-perimeter s. A 3-4-5 triangle
                                    // gives s = 6 and an area of sqrt(6·3·2·1) = 6.
                                    float s = (d1 + d2 + d3) * 0.5f;

                                    float a = Mathf.Sqrt(s * (s - d1) * (s - d2) * (s - d3));

                                    areaValue += a;
                                }
                            }

                            // MeshShapeType.Edge
                            if (pShape.meshShapeType == ParticleSystemMeshShapeType.Edge)
                            {
                                areaValue = 0.0f;
                                // Edge mode sums each triangle's perimeter, so an edge shared by
                                // two triangles is counted twice.
                                for (int i = 0; i < mesh.triangles.Length; i += 3)
                                {
                                    Vector3 v1 = mesh.vertices[mesh.triangles[i]];
                                    Vector3 v2 = mesh.vertices[mesh.triangles[i + 1]];
                                    Vector3 v3 = mesh.vertices[mesh.triangles[i + 2]];

                                    //Find the lengths of each side
                                    Vector3 side1 = v2 - v1;
                                    Vector3 side2 = v3 - v2;
                                    Vector3 side3 = v1 - v3;

                                    // A 3-4-5 triangle adds 12 to the total.
                                    float edgeLen = side1.magnitude + side2.magnitude + side3.magnitude;
                                    areaValue += edgeLen;
                                }
                            }
                        }
                    }
                    break;
            }

            emitRate *= areaValue;


            ParticleSystem.EmissionModule pEmission = pSys.emission;
            // If emission is disabled, the computed rate is discarded.
            if (pEmission.enabled)
            {
                ParticleSystem.MinMaxCurve rateOverTime = pEmission.rateOverTime;
                // MinMaxCurve is a value type, so the edited copy must be assigned back for the
                // change to reach the particle system.
                rateOverTime.constantMin = emitRate;
                rateOverTime.constantMax = emitRate;
                pEmission.rateOverTime = rateOverTime;
            }
        }
    }
}
