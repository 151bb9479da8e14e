/*
 * Builds a slope-colored ribbon mesh along the map's trajectory once, at Start. Awake finds the
 * MapControl among its parent's children. ReloadMesh measures the map's collider bounds, walks the
 * trajectory points, emits a four-vertex cross-section for each point it keeps and joins each
 * section to the one before with three quads. The MapControl must already hold a Trajectory of at
 * least two points when Start runs.
 */
using System.Collections.Generic;
using PeldaRia.GeoMaths;
using PeldaRia.Trajectories;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace PeldaRia.Map
{
    public class MapTrajectoryMesh : MonoBehaviourWithLog
    {
        /// <summary>
        /// Half the ribbon width at zoom coefficient 1; positions divide it by
        /// Map.GetZoomCoeficient, so ZoomLevel 13 (coefficient 2.5) gives 0.2.
        /// </summary>
        private const float HorizontalOffset = 0.5f;
        
        private Mesh mesh;
        
        public MapControl Map { get; private set; }
        public Bounds MapBounds { get; private set; }

        /// <summary>
        /// When true, each section's lower vertices drop to the lowest point of the map colliders;
        /// otherwise they sit HorizontalOffset / zoom coefficient below the top edge.
        /// </summary>
        public bool MeshElevation { get; set; }
        
        private void Awake()
        {
            Map = transform.parent.GetComponentInChildren<MapControl>();
        }

        private void Start()
        {
            ReloadMesh();
        }

        private void ReloadMesh()
        {
            var colliders = Map.GetComponentsInChildren<MeshCollider>();
            
            // With no colliders, MapBounds stays a zero-size box at the origin, so MapBounds.min.y
            // is 0.
            MapBounds = new Bounds();
            if (colliders.Length > 0)
            {
                MapBounds = colliders[0].bounds;
                foreach (var meshCollider in colliders)
                {
                    // Bounds is a struct, so the property value is copied, grown with Encapsulate
                    // and assigned back.
                    var bounds = MapBounds;
                    bounds.Encapsulate(meshCollider.bounds);
                    MapBounds = bounds;
                }
            }

            var trajectory = Map.Trajectory;
            
            var mapMesh = new List<Vector3>();
            var mapUVs = new List<Vector2>();
            var mapTriangles = new List<int>();

            var lastPoint = Map.GetWorldPositionAt(0);
                
            var y = Map.GetMapYForPoint(lastPoint);
            if (y != float.MinValue)
            {
                lastPoint.y = y;
            }
                
            var posDerivation = Map.GetWorldPositionAt(1) - lastPoint;
            // Flattening the direction keeps the offset horizontal; the cross product with up
            // gives a sideways vector scaled to the half-width, and secondPoint mirrors lastPoint
            // across the path.
            posDerivation.y = 0;
            var toRightNormalized = Vector3.Normalize(Vector3.Cross(posDerivation, Vector3.up)) * HorizontalOffset / Map.GetZoomCoeficient();

            lastPoint += toRightNormalized;
            var secondPoint = lastPoint - toRightNormalized * 2;

            // The vertices of each section go in this order: lowered first edge, first edge,
            // second edge, lowered second edge; the triangle indices below rely on it.
            mapMesh.Add(MeshElevation ? new Vector3(lastPoint.x, MapBounds.min.y, lastPoint.z) : lastPoint + Vector3.down * (HorizontalOffset / Map.GetZoomCoeficient()));
            mapMesh.Add(lastPoint);
            
            mapMesh.Add(secondPoint);
            mapMesh.Add(MeshElevation ? new Vector3(secondPoint.x, MapBounds.min.y, secondPoint.z) : secondPoint + Vector3.down * (HorizontalOffset / Map.GetZoomCoeficient()));
            
            // The first section's UV x is the first segment's slope divided by 0.1, e.g. 0.05
            // gives 0.5; all four vertices share it.
            var uv = new Vector2(((float)((Trajectory)trajectory).GetSlopeAtSegment(0) / 0.1f), 0);
            
            mapUVs.Add(uv);
            mapUVs.Add(uv);
            mapUVs.Add(uv);
            mapUVs.Add(uv);
            
            int prevPointIndex = 0;
            float prevDistance = 0;
            for (var index = 1; index < trajectory.PointCount; index++)
            {
                var distance = (float)trajectory.GetDistanceAt(index);
                        
                // Points closer than 10 distance units to the last kept point are skipped; the
                // final point is always kept so the ribbon reaches the end.
                if (distance - prevDistance < 10 && index != trajectory.PointCount - 1)
                {
                    continue;
                }

                lastPoint = Map.GetWorldPositionAt(index);
                
                y = Map.GetMapYForPoint(lastPoint);
                if (y != float.MinValue)
                {
                    lastPoint.y = y;
                }
                
                posDerivation = lastPoint - Map.GetWorldPositionAt(prevPointIndex);
                posDerivation.y = 0;
                posDerivation.Normalize();
                
                if (index < trajectory.PointCount - 1)
                {
                    var nextPosDerivation = Map.GetWorldPositionAt(index + 1) - lastPoint;
                    nextPosDerivation.y = 0;
                    nextPosDerivation.Normalize();

                    // Inside the route the incoming and outgoing directions are averaged, so the
                    // sideways offset splits the angle between the two segments; the final point
                    // uses the incoming direction only.
                    posDerivation = Vector3.Lerp(posDerivation, nextPosDerivation, 0.5F);
                }
                
                toRightNormalized = Vector3.Normalize(Vector3.Cross(posDerivation, Vector3.up)) * (HorizontalOffset / Map.GetZoomCoeficient());

                lastPoint += toRightNormalized;
                secondPoint = lastPoint - toRightNormalized * 2;

                mapMesh.Add(MeshElevation ? new Vector3(lastPoint.x, MapBounds.min.y, lastPoint.z) : lastPoint + Vector3.down * (HorizontalOffset / Map.GetZoomCoeficient()));
                mapMesh.Add(lastPoint);
                
                mapMesh.Add(secondPoint);
                mapMesh.Add(MeshElevation ? new Vector3(secondPoint.x, MapBounds.min.y, secondPoint.z) : secondPoint + Vector3.down * (HorizontalOffset / Map.GetZoomCoeficient()));
                
                // UV x maps slope into 0..1 as (slope * 5 + 1) / 2: slope 0 gives 0.5, 0.1 gives
                // 0.75, -0.2 gives 0, and 0.3 gives 1.25, which is clamped to 1.
                uv = new Vector2(Mathf.Clamp01((float)((((Trajectory)trajectory).GetSlopeAtSegment(index - 1) * 5 + 1) / 2)), 0);
                mapUVs.Add(uv);
                mapUVs.Add(uv);
                mapUVs.Add(uv);
                mapUVs.Add(uv);
                
                // Compute index positions of current segment.
                // We need points of last two segments for triangles construction
                var tri1 = mapMesh.Count - 8;
                // Count - 8 to Count - 5 are the previous section's vertices v0..v3 and Count - 4
                // to Count - 1 the current section's c0..c3; the pairs (v0,c0,c1)+(v0,c1,v1),
                // (v1,c1,c2)+(v1,c2,v2) and (v2,c2,c3)+(v2,c3,v3) form one side wall, the top
                // strip and the other side wall, with no bottom face.
                var tri2 = mapMesh.Count - 4;
                var tri3 = mapMesh.Count - 3;
                    
                var tri4 = mapMesh.Count - 8;
                var tri5 = mapMesh.Count - 3;
                var tri6 = mapMesh.Count - 7;
                        
                var tri7 = mapMesh.Count - 7;
                var tri8 = mapMesh.Count - 3;
                var tri9 = mapMesh.Count - 2;
                    
                var tri10 = mapMesh.Count - 7;
                var tri11 = mapMesh.Count - 2;
                var tri12 = mapMesh.Count - 6;
                        
                var tri13 = mapMesh.Count - 6;
                var tri14 = mapMesh.Count - 2;
                var tri15 = mapMesh.Count - 1;
                    
                var tri16 = mapMesh.Count - 6;
                var tri17 = mapMesh.Count - 1;
                var tri18 = mapMesh.Count - 5;

                // Add triangles as quads
                mapTriangles.Add(tri1);
                mapTriangles.Add(tri2);
                mapTriangles.Add(tri3);
                      
                mapTriangles.Add(tri4);
                mapTriangles.Add(tri5);
                mapTriangles.Add(tri6);
                    
                mapTriangles.Add(tri7);
                mapTriangles.Add(tri8);
                mapTriangles.Add(tri9);
                    
                mapTriangles.Add(tri10);
                mapTriangles.Add(tri11);
                mapTriangles.Add(tri12);
                      
                mapTriangles.Add(tri13);
                mapTriangles.Add(tri14);
                mapTriangles.Add(tri15);
                    
                mapTriangles.Add(tri16);
                mapTriangles.Add(tri17);
                mapTriangles.Add(tri18);

                // Only kept points advance these, so the 10-unit gap is measured from the last
                // section built.
                prevDistance = distance;
                prevPointIndex = index;
            }

            mesh = new Mesh();
            mesh.SetVertices(mapMesh);
            mesh.SetIndices(mapTriangles.ToArray(), MeshTopology.Triangles, 0);
            mesh.SetUVs(0, mapUVs);
            mesh.RecalculateTangents();
            mesh.RecalculateNormals();

            var meshFilter = gameObject.AddComponent<MeshFilter>();
            meshFilter.mesh = mesh;

            var material = new Material(Shader.Find("Unlit/Texture"));

            // The gradient texture is sampled by each section's UV x, and the white tint leaves
            // its colors unchanged.
            material.mainTexture = Resources.Load<Texture2D>("Images/AltitudeChart/SlopeGradient");
            material.color = Color.white;
        
            var meshRenderer = gameObject.AddComponent<MeshRenderer>();
            meshRenderer.material = material;
        }
    }
}
