/*
 * Holds the simulation's plain data records, two small animation behaviours, and a menu backdrop.
 * Rules switches simulation features, and Empty gives a copy with all of them off. FlamePulse
 * scales a flame in step with world time. MenuButtonMotion eases a button's scale from pointer
 * events. VillageMenuDiorama builds a small island village on layer 30 at an offset origin. A
 * disabled camera renders it by hand about 30 times a second into a RenderTexture shown on a
 * RawImage. Initialize must run first; until then Update and AnimateScene do nothing because the
 * camera is null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DorteRel.Reborn
{
    /// <summary>
    /// Every feature defaults on except wars. Empty clears every flag, wars included.
    /// </summary>
    [Serializable] public class Rules { public bool wars; public bool motion = true, needs = true, births = true, predators = true, towns = true, regrowth = true, gravity = true, weather = true, nations = true, invention = true, community = true, agriculture = true, economy = true, mind = true, engineering = true; public static Rules Empty() { return new Rules { motion = false, needs = false, births = false, predators = false, towns = false, regrowth = false, gravity = false, weather = false, nations = false, wars = false, invention = false, community = false, agriculture = false, economy = false, mind = false, engineering = false }; } }
    /// <summary>
    /// The constructor takes values in field order, so swapping two float arguments silently swaps
    /// their meaning.
    /// </summary>
    public readonly struct AnimalProfile { public readonly Diet diet; public readonly float speed, hungerRate, huntAt, damage, maturity, lifespan, birthInterval, meat; public readonly bool social; public AnimalProfile(Diet d, float s, float h, float hunt, float attack, float age, float life, float birth, float @yield, bool group) { diet = d; speed = s; hungerRate = h; huntAt = hunt; damage = attack; maturity = age; lifespan = life; birthInterval = birth; meat = @yield; social = group; } }
    [Serializable] public class WorldDisaster { public int id, kind, cell; public float age, duration = 24f, angle, pulse; public bool landed; }
    [Serializable] public class Village { public int id, anchor, level = 1; public string name; public float progress, sharedFood; }
    [Serializable] public class Bond { public int id; public string name; public float affinity; }
    [Serializable] public class Chronicle { public float time; public string message; }
    [Serializable] public class AncestorRecord { public Person person; public string status; public float time; }
    [Serializable] public class CachedVillageLine { public int schema; public int era = -1; public string personality, scenario, line, context; }
    [Serializable] public class VillageVoiceLibrary { public int schema = 2; public List<CachedVillageLine> entries = new List<CachedVillageLine>(); }
    public enum ChronicleKind061 { Birth, Death, Discovery, Family, Migration, Conflict, Disaster, Leadership, Ecology, Economy, Achievement, Civic, Space }
    public enum ArmyPhase061 { Rallying, Marching, Occupying, Returning, Completed, Cancelled }
    public enum AnimalGuild { Grazer, Browser, PackHunter, AmbushHunter, Scavenger, ShoreForager, Dryland, Generalist }
    public struct CityLightSector062 { public float x, z, height, strength; public int buildings; }
    public struct BuildingPresence062 { public int occupants, awake, sleeping, workers; }
    /// <summary>
    /// The phase adds x and z position, so neighbouring flames flicker out of step. Width swings
    /// between 0.77 and 1.03 and height between 0.61 and 1.07 of the scale captured in Start; depth
    /// stays fixed.
    /// </summary>
    public class FlamePulse : MonoBehaviour { public DorteRelGame game; private Vector3 original; private void Start() { original = transform.localScale; } private void Update() { if (game == null || game.world == null) return; float phase = game.world.time * 9f + transform.position.x * 2.1f + transform.position.z; transform.localScale = new Vector3(original.x * (.9f + .13f * Mathf.Sin(phase)), original.y * (.84f + .23f * Mathf.Sin(phase * 1.3f)), original.z); } }
    /// <summary>
    /// Pressed wins over hover. Exit clears both flags, so dragging off a pressed button does not
    /// leave it shrunk. The smoothing uses unscaled time, so it still runs when time scale is zero
    /// and does not depend on frame rate. At 60 fps each frame closes 1 − e^(−0.3) ≈ 26% of the
    /// gap. OnDisable snaps the scale back to one.
    /// </summary>
    public sealed class MenuButtonMotion : MonoBehaviour, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler, UnityEngine.EventSystems.IPointerDownHandler, UnityEngine.EventSystems.IPointerUpHandler { private bool hovering, pressed; public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData e) { hovering = true; } public void OnPointerExit(UnityEngine.EventSystems.PointerEventData e) { hovering = false; pressed = false; } public void OnPointerDown(UnityEngine.EventSystems.PointerEventData e) { pressed = true; } public void OnPointerUp(UnityEngine.EventSystems.PointerEventData e) { pressed = false; } private void Update() { float target = pressed ? .98f : hovering ? 1.025f : 1f; transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one * target, 1f - Mathf.Exp(-Time.unscaledDeltaTime * 18f)); } private void OnDisable() { hovering = pressed = false; transform.localScale = Vector3.one; } }
    internal sealed class SearchResult061 { public int kind, id, score; public string title, details; }
    public sealed class VillageMenuDiorama : MonoBehaviour
    {
        /// <summary>
        /// owned lists every material this component creates so OnDestroy can free them; palette
        /// lets boxes of one colour share a material.
        /// </summary>
        private readonly List<Material> owned = new List<Material>(); private readonly Dictionary<Color, Material> palette = new Dictionary<Color, Material>(); private readonly List<Transform> trees = new List<Transform>(), clouds = new List<Transform>(), smoke = new List<Transform>(), walkers = new List<Transform>(), ripple = new List<Transform>(); private readonly List<Vector3> treePositions = new List<Vector3>(); private GameObject stage; private Camera view; private RenderTexture target; private Mesh block; private Material foliage; private Vector3 origin = new Vector3(5000f, 0f, 5000f); private float nextFrame;
        /// <summary>
        /// Materials are cached by exact Color, so two colours that differ only slightly each get a
        /// new material.
        /// </summary>
        private Material Dye(Color c) { Material m; if (palette.TryGetValue(c, out m)) return m; m = new Material(Resources.Load<Shader>("MenuSolid")); m.color = c; m.SetFloat("_Glossiness", .04f); palette[c] = m; owned.Add(m); return m; }
        /// <summary>
        /// Every box reuses the cube mesh passed to Initialize and sits on layer 30, the only layer
        /// the menu camera and sun see.
        /// </summary>
        private Transform Box(string name, Transform parent, Vector3 position, Vector3 scale, Color color) { GameObject o = new GameObject(name) { layer = 30 }; o.transform.SetParent(parent, false); o.transform.localPosition = position; o.transform.localScale = scale; o.AddComponent<MeshFilter>().sharedMesh = block; o.AddComponent<MeshRenderer>().sharedMaterial = Dye(color); return o.transform; }
        /// <summary>
        /// Meshes load from Resources by name, and all of them share the single foliage material;
        /// stage must already exist.
        /// </summary>
        private Transform Asset(string name, Vector3 p, Vector3 size) { GameObject o = new GameObject(name) { layer = 30 }; o.transform.SetParent(stage.transform, false); o.transform.localPosition = p; o.transform.localScale = size; o.AddComponent<MeshFilter>().sharedMesh = Resources.Load<Mesh>("SceneryMeshes/" + name); o.AddComponent<MeshRenderer>().sharedMaterial = foliage; return o.transform; }
        public void Initialize(UnityEngine.UI.RawImage image, Mesh cube)
        {
            // The stage sits at (5000, 0, 5000), and every part is placed in local coordinates
            // relative to it.
            block = cube; stage = new GameObject("Menu village presentation"); stage.transform.position = origin; foliage = new Material(Resources.Load<Shader>("MenuScenery")); owned.Add(foliage);
            Color soil = new Color(.38f, .25f, .13f), grass = new Color(.39f, .55f, .22f), timber = new Color(.32f, .18f, .08f);
            Box("Water", stage.transform, new Vector3(0f, -.54f, 0f), new Vector3(80f, .2f, 80f), new Color(.23f, .51f, .56f));
            Box("Island soil", stage.transform, new Vector3(0f, -.2f, 0f), new Vector3(8.8f, .6f, 6.8f), soil);
            Box("Grassy island", stage.transform, new Vector3(0f, .1f, 0f), new Vector3(8.9f, .16f, 6.9f), grass);
            Box("Walking lane", stage.transform, new Vector3(0f, .2f, -.95f), new Vector3(7.8f, .04f, .58f), new Color(.65f, .49f, .28f));
            Box("Cottage lane", stage.transform, new Vector3(-1.6f, .21f, .1f), new Vector3(.55f, .04f, 1.7f), new Color(.65f, .49f, .28f));
            House(new Vector3(-1.6f, .16f, .85f), 1f); House(new Vector3(1.65f, .16f, 1.5f), .78f);
            // Trees 0–5 form a back row at z 2.6, stepping x by 1.47. Trees 6–8 stand at x −3.65
            // and trees 9–10 at x 3.65, with z = −2.5 + (i mod 3) × 1.55. Example: i = 7 gives z
            // −0.95, height 2.04 and y 1.2. Pines are i = 0, 4 and 8 (Pine0, Pine4, Pine1).
            for (int i = 0; i < 11; i++) { float x = i < 6 ? -3.9f + i * 1.47f : i < 9 ? -3.65f : 3.65f; float z = i < 6 ? 2.6f : -2.5f + i % 3 * 1.55f; float h = 1.9f + i % 3 * .14f; Transform tree = Asset(i % 4 == 0 ? "Pine" + (i % 7) : "Broadleaf" + (i % 7), new Vector3(x, .18f + h * .5f, z), new Vector3(1.27f, h, 1.27f)); trees.Add(tree); treePositions.Add(tree.localPosition); }
            for (int i = 0; i < 6; i++) { Asset("Shrub", new Vector3(-3.7f + i * 1.3f, .35f, -2.8f), new Vector3(.64f,.38f,.55f)); Asset("Wildflowers", new Vector3(-3.2f + i * 1.2f, .3f, -1.7f), new Vector3(.35f,.27f,.3f)); }
            Asset("Stone2", new Vector3(3.5f, .43f, .3f), new Vector3(.85f,.54f,.65f)); Asset("Copper1", new Vector3(3.2f, .43f, -.2f), new Vector3(.56f,.47f,.53f));
            Box("Garden soil", stage.transform, new Vector3(1.5f, .22f, -2.1f), new Vector3(2.1f, .08f, 1f), soil);
            for (int i = 0; i < 8; i++) Asset("Shrub", new Vector3(.75f + i % 4 * .47f, .35f, -2.4f + i / 4 * .55f), new Vector3(.34f,.25f,.3f));
            for (int i = 0; i < 7; i++) Box("Fence post", stage.transform, new Vector3(.35f + i * .41f, .48f, -2.82f), new Vector3(.095f, .62f, .095f), timber);
            Box("Fence rail", stage.transform, new Vector3(1.58f, .52f, -2.82f), new Vector3(2.65f, .1f, .07f), timber);
            // The order of children matters. Shirt, head and hair are children 0–2, the legs 3–4
            // and the arms 5–6, which AnimateScene swings by index. Inserting a box earlier would
            // animate the wrong parts. The eyes face −Z.
            for (int i = 0; i < 3; i++) { Transform person = new GameObject("Walking villager").transform; person.SetParent(stage.transform, false); walkers.Add(person); Color cloth = i == 0 ? new Color(.27f,.46f,.57f) : i == 1 ? new Color(.62f,.30f,.15f) : new Color(.46f,.49f,.25f); Box("Shirt", person, new Vector3(0f,.48f,0f), new Vector3(.25f,.31f,.19f), cloth); Box("Head", person, new Vector3(0f,.77f,0f), new Vector3(.26f,.26f,.24f), new Color(.74f,.48f,.28f)); Box("Hair", person, new Vector3(0f,.9f,0f), new Vector3(.28f,.09f,.26f), timber); Box("Left leg", person, new Vector3(-.07f,.22f,0f), new Vector3(.1f,.26f,.12f), timber); Box("Right leg", person, new Vector3(.07f,.22f,0f), new Vector3(.1f,.26f,.12f), timber); Box("Left arm", person, new Vector3(-.17f,.46f,0f), new Vector3(.09f,.26f,.11f), cloth); Box("Right arm", person, new Vector3(.17f,.46f,0f), new Vector3(.09f,.26f,.11f), cloth); for (int s = -1; s <= 1; s += 2) Box("Eye", person, new Vector3(s * .065f,.79f,-.125f), new Vector3(.025f,.025f,.01f), new Color(.12f,.1f,.06f)); }
            for (int i = 0; i < 3; i++) { Transform cloud = new GameObject("Drifting cloud").transform; cloud.SetParent(stage.transform, false); clouds.Add(cloud); for (int p = 0; p < 3; p++) Box("Cloud bank", cloud, new Vector3(p * .55f, 0f, p % 2 * .13f), new Vector3(.95f,.37f,.65f), new Color(.87f,.90f,.78f)); }
            // The puffs are placed every frame by AnimateScene, so their zero start position never
            // shows.
            for (int i = 0; i < 5; i++) smoke.Add(Box("Chimney puff", stage.transform, Vector3.zero, Vector3.one * .16f, new Color(.76f,.78f,.68f)));
            for (int i = 0; i < 7; i++) ripple.Add(Box("Water glint", stage.transform, new Vector3(-5f + i * 1.5f, -.42f, -4.2f - i % 2 * .5f), new Vector3(.7f,.012f,.035f), new Color(.46f,.67f,.65f)));
            // The sun lights only layer 30, so it does not affect the game world.
            Light sun = new GameObject("Menu sunlight").AddComponent<Light>(); sun.transform.SetParent(stage.transform, false); sun.type = LightType.Directional; sun.intensity = .65f; sun.color = new Color(1f, .88f, .68f); sun.cullingMask = 1 << 30; sun.shadows = LightShadows.Soft; sun.shadowStrength = .5f; sun.transform.rotation = Quaternion.Euler(48f, -38f, 0f);
            // The camera stays disabled so Unity never draws it on its own; Update calls Render at
            // a throttled rate.
            view = new GameObject("Menu camera").AddComponent<Camera>(); view.transform.SetParent(stage.transform, false); view.cullingMask = 1 << 30; view.orthographic = true; view.orthographicSize = 4.25f; view.nearClipPlane = .1f; view.farClipPlane = 60f; view.clearFlags = CameraClearFlags.Color; view.backgroundColor = new Color(.5f,.68f,.65f); view.enabled = false;
            // One frame is drawn at once so the image is not blank before the first Update.
            target = new RenderTexture(1000,600,24) { antiAliasing = 2 }; target.Create(); view.targetTexture = target; image.texture = target; AnimateScene(0f); view.Render();
        }
        private void House(Vector3 position, float scale)
        {
            Transform house = new GameObject("Timber cottage").transform; house.SetParent(stage.transform, false); house.localPosition = position; house.localScale = Vector3.one * scale;
            Color timber = new Color(.31f,.18f,.08f), plaster = new Color(.82f,.69f,.43f), tile = new Color(.55f,.22f,.1f);
            Box("Stone foundation", house, new Vector3(0,.16f,0), new Vector3(1.7f,.32f,1.45f), new Color(.43f,.43f,.34f));
            Box("Plaster walls", house, new Vector3(0,.79f,0), new Vector3(1.5f,1.1f,1.27f), plaster);
            // The two roof slopes lean ±32° about Z, and each shingle row copies its slope's
            // rotation so it lies flat on it.
            for (int side = -1; side <= 1; side += 2) { Box("Corner beam", house, new Vector3(side * .7f,.78f,-.64f), new Vector3(.1f,1.15f,.1f), timber); Transform roof = Box("Roof slope", house, new Vector3(side * .43f,1.54f,0), new Vector3(1.13f,.14f,1.65f), tile); roof.localRotation = Quaternion.Euler(0, 0, side * -32); for (int row = 0; row < 4; row++) Box("Shingle row", house, new Vector3(side * .43f,1.6f,-.62f + row * .41f), new Vector3(1.13f,.045f,.06f), new Color(.67f,.30f,.13f)).localRotation = roof.localRotation; }
            // The window frame, glass and cross step toward −Z (−0.66, −0.71, −0.74), so each
            // layer sits in front of the one before.
            Box("Roof ridge", house, new Vector3(0,1.89f,0), new Vector3(.16f,.13f,1.7f), tile); Box("Door", house, new Vector3(-.24f,.59f,-.65f), new Vector3(.39f,.8f,.06f), timber); Box("Window frame", house, new Vector3(.39f,.91f,-.66f), new Vector3(.42f,.46f,.08f), timber); Box("Warm window", house, new Vector3(.39f,.91f,-.71f), new Vector3(.3f,.34f,.03f), new Color(.95f,.65f,.2f)); Box("Window cross", house, new Vector3(.39f,.91f,-.74f), new Vector3(.035f,.34f,.03f), timber); Box("Chimney", house, new Vector3(.46f,1.9f,.35f), new Vector3(.25f,.6f,.25f), new Color(.47f,.42f,.31f));
        }
        private void AnimateScene(float t)
        {
            // The camera sways ±0.45 in x around 7 while always aiming 0.3 above the stage centre.
            if (view == null) return; view.transform.localPosition = new Vector3(7f + Mathf.Sin(t * .06f) * .45f, 7.6f, -10.7f); view.transform.LookAt(origin + new Vector3(0,.3f,0));
            // A stored wind setting of 0 stops tree sway; any other value, or no value, keeps it.
            float wind = PlayerPrefs.GetInt("DorteRel.Village.Wind", 1) == 0 ? 0f : 1f;
            for (int i = 0; i < trees.Count; i++) trees[i].localRotation = Quaternion.Euler(Mathf.Sin(t * .8f + i) * .7f * wind, 0, Mathf.Sin(t * .65f + i) * 1.1f * wind);
            // Clouds wrap across x from −7.5 to 7.5 in a 15-unit loop. The 4.2 offsets keep the
            // three clouds spread apart.
            for (int i = 0; i < clouds.Count; i++) clouds[i].localPosition = new Vector3(Mathf.Repeat(t * .08f + i * 4.2f, 15f) - 7.5f, 3.6f + i * .28f, 3.8f + i * .2f);
            // Each puff's loop runs from 0 to 1: it rises 1.5, drifts 0.45 and grows from 0.12 to
            // 0.30. The 0.2 offsets space the five puffs evenly. The start (−1.14, z 1.2) matches
            // the first cottage's chimney: −1.6 + 0.46 and 0.85 + 0.35.
            for (int i = 0; i < smoke.Count; i++) { float loop = Mathf.Repeat(t * .16f + i * .2f, 1f); smoke[i].localPosition = new Vector3(-1.14f + loop * .45f, 2.45f + loop * 1.5f, 1.2f); smoke[i].localScale = Vector3.one * (.12f + loop * .18f); }
            // Walkers pace x between −2.7 and 2.7 along the lane. The sign of cos(a), the
            // direction of motion, picks the ±90° yaw that turns the −Z face toward travel.
            // Children 3–6 swing ±18°, with odd and even parts half a cycle apart.
            for (int i = 0; i < walkers.Count; i++) { float a = t * .2f + i * 2.05f; float step = Mathf.Cos(a); Transform p = walkers[i]; p.localPosition = new Vector3(Mathf.Sin(a) * 2.7f, .16f + Mathf.Abs(Mathf.Sin(t * 5f + i)) * .016f, -.95f + i * .1f); p.localRotation = Quaternion.Euler(0, step > 0 ? -90 : 90, 0); for (int part = 3; part < 7; part++) p.GetChild(part).localRotation = Quaternion.Euler(Mathf.Sin(t * 5f + i + part % 2 * Mathf.PI) * 18f, 0,0); }
            // Glint width varies from 0.4 to 0.9.
            for (int i = 0; i < ripple.Count; i++) ripple[i].localScale = new Vector3(.65f + Mathf.Sin(t + i) * .25f, .012f, .035f);
        }
        /// <summary>
        /// Frames are limited to about 30 per second on unscaled time, so the scene keeps moving
        /// while the game is paused.
        /// </summary>
        private void Update() { if (view == null || Time.unscaledTime < nextFrame) return; nextFrame = Time.unscaledTime + 1f/30f; AnimateScene(Time.unscaledTime); view.Render(); }
        private void OnEnable() { if (stage != null) stage.SetActive(true); }
        private void OnDisable() { if (stage != null) stage.SetActive(false); }
        /// <summary>
        /// The render texture is released and destroyed, and so is every material in owned. The
        /// cube mesh is not destroyed, as Initialize received it from outside.
        /// </summary>
        private void OnDestroy() { if (stage != null) Destroy(stage); if (target != null) { target.Release(); Destroy(target); } foreach (Material m in owned) if (m != null) Destroy(m); }
    }
}
