/*
 * Nested view records and helpers for the game's presentation. RoamWorldSurface061 answers height
 * and collision queries against the current world grid for roaming movement. SurfaceMesh gathers
 * flat-shaded quads and bakes them into a Unity Mesh for terrain chunks. The other sealed classes
 * hold per-object view state for buildings, vehicles, event cards, research, scenery and household
 * items. The surface reads game.world on every call rather than keeping its own reference, so it
 * always queries the world currently held by the game. Mesh building runs in two steps: add every
 * quad first, then call Bake once.
 */
using System.Collections.Generic;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using RenderSettings = UnityEngine.RenderSettings;
using Random = UnityEngine.Random;
using UIImage = UnityEngine.UI.Image;
namespace DorteRel.Reborn
{
    public partial class DorteRelGame : MonoBehaviour
    {
        sealed class LivingBuildingView062 { public GameObject root; public GameObject wear; public Renderer[] windows; public Vector3 chimneyLocal, entryLocal; public bool chimney; public float lastLevel = -1f; }
        sealed class EventCardView063 { public RectTransform root; public Button button; public Text title, category, context; public UIImage icon, stripe; public RawImage portrait; public EventCard063 card; public WorldState owner; public bool compact; }
        sealed class RoamWorldSurface061 : IRoamSurface061
        {
            readonly DorteRelGame game;
            public RoamWorldSurface061(DorteRelGame game) { this.game = game; }
            /// <summary>
            /// With no world loaded, Size falls back to 1 and Height to 0.
            /// </summary>
            public int Size => game.world?.GridSize ?? 1;
            public float Height(float x, float z) => game.world?.Height(game.world.GridCell(x, z)) ?? 0f;
            /// <summary>
            /// Probes a 3x3 pattern of points spaced radius apart around (x, z). A probe blocks if
            /// it leaves the grid, lands on a missing tile, or (when walking) lands on water
            /// without a bridge. Walking also blocks where a probe tile rises more than about .43
            /// above the centre height, which acts as a step limit. Otherwise a probe blocks if its
            /// tile top is above y - .25.
            /// </summary>
            public bool Blocks(float x, float y, float z, float radius, bool groundWalk)
            {
                var w = game.world;
                if (w == null || w.tiles == null) return true;
                for (int oz = -1; oz <= 1; oz++) for (int ox = -1; ox <= 1; ox++)
                {
                    float sx = x + ox * radius, sz = z + oz * radius;
                    if (sx < 0 || sz < 0 || sx > w.GridSize - 1 || sz > w.GridSize - 1) return true;
                    int cell = w.GridCell(sx, sz); var t = w.tiles[cell];
                    if (t == null || (groundWalk && t.ground == Ground.Water && !t.transportBridge)) return true;
                    float tileY = w.Height(cell);
                    if (groundWalk ? tileY > Height(x, z) + RoamMotion061.MaximumStep + .001f : tileY > y - .25f) return true;
                    var b = w.BuildingAt(cell);
                    // Standing buildings block anything below a clearance of max(2.4, .9 + level *
                    // .7), so level 1 gives 2.4 and level 3 gives 3.0. Buildings with zero hp, or
                    // with catalog tool 182, let movement pass.
                    if (b != null && b.hp > 0 && b.catalogTool != 182 && y < tileY + Mathf.Max(2.4f, .9f + b.level * .7f)) return true;
                }
                return false;
            }
        }
        sealed class PresentedVehicle061 { public GameObject root; public TransportVehicle vehicle; public TransportMotion motion; public CarriageAnimation carriage; public VehicleRig062 rig; public Vector3 previous; public int seen, modelKey; public float lastVisible, heading, nextSound, nextCargo, nextSteam; }
        class TerrainChunk { public GameObject root; public Mesh land, water; public int stamp; public bool lowDetail; }
        class SurfaceMesh
        {
            public List<Vector3> v = new List<Vector3>(), normals = new List<Vector3>();
            public List<int> tri = new List<int>();
            public List<Color32> colors = new List<Color32>();
            public void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Color32 col)
            {
                // The normal comes from the first three corners, so all four share one flat normal
                // and the quad should be planar. Triangles (a, b, c) and (a, c, d) keep the same
                // winding.
                int i = v.Count; var n = Vector3.Cross(b - a, c - a).normalized;
                for (int k = 0; k < 4; k++) normals.Add(n);
                v.Add(a); v.Add(b); v.Add(c); v.Add(d);
                colors.Add(col); colors.Add(col); colors.Add(col); colors.Add(col);
                tri.Add(i); tri.Add(i + 1); tri.Add(i + 2); tri.Add(i); tri.Add(i + 2); tri.Add(i + 3);
            }
            public Mesh Bake()
            {
                var mesh = new Mesh();
                // Past 65535 vertices the default 16-bit index format cannot address them all, so
                // 32-bit indices are needed.
                if (v.Count > 65535) mesh.indexFormat = IndexFormat.UInt32;
                mesh.SetVertices(v); mesh.SetColors(colors); mesh.SetTriangles(tri, 0);
                // If the normal and vertex lists ever differ in length, the mesh recalculates its
                // normals instead.
                if (normals.Count == v.Count) mesh.SetNormals(normals);
                else mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                return mesh;
            }
        }
        class ResearchViewState { public int experts, archives, trials, ready; public ResearchRecord record; public bool enabled; }
        class SceneryGeometry { public Vector3[] vertices, normals; public Color32[] colors; public int[] triangles; }
        sealed class CachedVehicleModel062 { public VehiclePlan062 plan; public Mesh[] meshes; public int references, triangles; public long used; }
        // OwnedItem is declared in DorteRelGame.CreatureInspector.cs: class OwnedItem { public string name; public System.Func<float> amount; public System.Func<string> text; }
        sealed class HomeViewParts { public Transform hearth, pantry, stall, goods, food, timber, supplies; }
    }
}
