/*
 * Turns world and actor state into visuals and menus. A coroutine animates a ring, particles and
 * an icon for a cast power until its time runs out or the effect epoch moves on. When procedural
 * craft is on, styling methods reshape held tools and tint houses from stored shape numbers. The
 * rules menu rebuilds itself after every toggle, and a cache builds faceted head and body meshes.
 * Biome methods pick a regional biome for each tile and blend corner colours into the ground mesh,
 * and a release routine holds a session marker file and keeps a bounded queue of recent errors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace DorteRel.Reborn
{
    public partial class DorteRelGame : MonoBehaviour
    {
        /// <summary>
        /// Coroutine that stops when its root is destroyed, when effectEpoch no longer equals the
        /// epoch it was started with, or when the duration has passed. Raising effectEpoch
        /// therefore ends every running effect on its next frame. It uses unscaled time, so it
        /// keeps animating while Time.timeScale is zero.
        /// </summary>
        IEnumerator AnimatePower(PowerDefinition def, int cell, int epoch)
        {
            // The matching decrement at the end runs only if the epoch is unchanged, and it is
            // clamped at zero.
            activePowerEffects++;
            var root = new GameObject("Power: " + def.title).transform;
            root.SetParent(landscape, false);
            root.localPosition = new Vector3(world.GridX(cell), world.Height(cell) + 0.12f, world.GridZ(cell));
            // Single-cell tools use radius 1, and brush tools use brush minus a half, at least 1.
            // The radius is then raised to zoom/90 so the effect stays visible when zoomed out.
            // Example: brush 3 at zoom 180 gives max(2.5, 2) = 2.5, and at zoom 360 it gives 4.
            float radius = SingleCellTool(def.tool) ? 1f : Mathf.Max(1f, brush - .5f); radius = Mathf.Max(radius, zoom / 90f);
            bool disaster=def.group == 2, water = def.sound == "water" || def.sound == "rain", snow = def.sound == "snow", field = def.sound == "forest" || def.sound == "grass", place = def.group == 3, trait = def.group >= 4;
            // The checks run in order, so a disaster is always orange even if its sound is water,
            // and traits come before every sound-based colour.
            Color32 color = disaster ? C(236,100,57) : trait ? C(183,125,241) : water ? C(93,193,244) : snow ? C(207,238,255) : field ? C(124,218,103) : place ? C(237,192,87) : C(130,241,190);
            // These tool overrides replace whatever colour the group and sound chose.
            if (def.tool == Tool.Drought || def.tool == Tool.Heatwave) color = C(248,175,61);
            if (def.tool == Tool.Frost) color = C(172,223,255);
            // The 24 ring points are in local space, so they move with root. The line width grows
            // with radius.
            var ring = root.gameObject.AddComponent<LineRenderer>(); ring.useWorldSpace = false; ring.loop = true; ring.positionCount = 24; ring.sharedMaterial = Mat(color);
            ring.startWidth = ring.endWidth = .055f * radius;
            var pieces = new Transform[10]; for (int i = 0; i < pieces.Length; i++) pieces[i] = Block(root, "Effect particle", Vector3.zero, Vector3.one * .13f * radius, color).transform;
            var glyph = new GameObject("Power symbol").transform; glyph.SetParent(root, false);
            Sprite effectIcon;
            // Icons are cached per tool and loaded once. A missing texture leaves no glyph and is
            // looked up again on the next cast. Pixels-per-unit equal to the width makes the
            // sprite one unit wide.
            if (!effectSprites.TryGetValue(def.tool, out effectIcon) || effectIcon == null)
            { Texture2D icon = Resources.Load<Texture2D>("ToolIcons/" + PowerCatalog.IconKey(def.tool)); if (icon != null) { icon.filterMode = FilterMode.Point; effectIcon = Sprite.Create(icon, new Rect(0, 0, icon.width, icon.height), new Vector2(.5f, .5f), icon.width); effectSprites[def.tool] = effectIcon; } }
            if (effectIcon != null) { SpriteRenderer sprite = glyph.gameObject.AddComponent<SpriteRenderer>(); sprite.sprite = effectIcon; sprite.sortingOrder = 20; }
            // Reversal effects play inward: the ring shrinks and the pieces sink instead of
            // rising.
            bool reversal = def.group == 6 || def.tool == Tool.Mortalize || def.tool == Tool.NormalSize || def.tool == Tool.RestoreNeedsLaw || def.tool == Tool.ClearDivine;
            bool deposit = def.tool == Tool.TimberGift || def.tool == Tool.StoneGift || def.tool == Tool.FibreGift || def.tool == Tool.ClayGift || def.tool == Tool.TinGift || def.tool == Tool.MeatGift;
            // Disasters play in about half the time of other powers.
            float elapsed = 0, duration = disaster ? .58f : 1.05f;
            while (root != null && epoch == effectEpoch && elapsed < duration)
            {
                elapsed += Time.unscaledDeltaTime; float t = Mathf.Clamp01(elapsed / duration);
                // A normal ring grows from 0.18r to 1.33r, and a reversal ring runs the other way.
                // At t = 0.5 both are 0.755r.
                float ringRadius = radius * (reversal ? 1.33f - t * 1.15f : 0.18f + t * 1.15f);
                // The ring bobs up on a half sine, peaking at 0.115 above root when t is 0.5.
                for (int i = 0; i < 24; i++) { float a = i * Mathf.PI * 2f / 24f; ring.SetPosition(i, new Vector3(Mathf.Cos(a) * ringRadius, .025f + Mathf.Sin(t * Mathf.PI) * .09f, Mathf.Sin(a) * ringRadius)); }
                // Pieces are spaced evenly around the circle, and trait effects spin them by 4
                // radians over the run. i%3 staggers them into three height tiers. Water and snow
                // fall from 1.4r, disasters arc up and back down, and others rise.
                for (int i = 0; i < pieces.Length; i++) { float a = i * Mathf.PI * 2f / pieces.Length + (trait ? t * 4f : 0f); float reach = reversal ? ringRadius : (disaster ? ringRadius : radius * (.35f + .35f * t)); float height = water || snow ? radius*(1.4f*(1f-t)+(i%3)*.13f) : disaster ? radius*Mathf.Sin(t*Mathf.PI)*(.3f+(i%3)*.19f) : radius*(.15f+t*(.9f+(i%3)*.12f));
                    // These overrides run after the group heights, and reversal comes last, so a
                    // reversal deposit tool uses the reversal curve.
                    if (deposit) height=radius*(1f-t)*(1.6f+(i%3)*.13f); if (reversal) height=radius*(1f-t)*(.9f+(i%3)*.1f);
                    // Scale shrinks toward zero with t but is floored at 0.005, so the piece never
                    // reaches zero scale.
                    pieces[i].localPosition = new Vector3(Mathf.Cos(a) * reach, height, Mathf.Sin(a) * reach); pieces[i].localRotation = Quaternion.Euler(i*27+t*180, i*17, t*120); pieces[i].localScale = Vector3.one * Mathf.Max(.005f,(1-t)*.15f*radius); }
                glyph.localPosition = Vector3.up * radius * (.7f + t * .65f);
                // Billboards the icon toward the camera each frame.
                if (cam != null) glyph.rotation = Quaternion.LookRotation(cam.transform.forward, Vector3.up);
                // The icon swells and shrinks on a sine of t, floored at 0.01 for the same reason
                // as the pieces.
                glyph.localScale = Vector3.one * Mathf.Max(.01f, Mathf.Sin(t * Mathf.PI) * radius);
                yield return null;
            }
            // Root is destroyed whether the loop finished or was cancelled.
            if (root != null) Destroy(root.gameObject);
            if (epoch == effectEpoch) activePowerEffects = Mathf.Max(0, activePowerEffects - 1);
        }

        /// <summary>
        /// Each tool is restyled only when the shape cached on the view differs from the person's
        /// shape, so calling this every frame costs little. A shape of 0 leaves the current look in
        /// place.
        /// </summary>
        void StyleProceduralTools(ActorView actor, Person person)
        {
            if (!world.ProceduralCraft) return;
            if (actor.heldBucket != null && person.vesselShape > 0 && actor.vesselShape != person.vesselShape)
            {
                actor.vesselShape = person.vesselShape; float capacity = world.VesselCapacity(person);
                // Width and depth grow with the square root of capacity, so the footprint grows
                // roughly with capacity. Capacity 4 gives x 0.42 and z 0.38.
                actor.heldBucket.transform.localScale = new Vector3(.21f * Mathf.Sqrt(capacity),.22f,.19f*Mathf.Sqrt(capacity));
            }
            if (actor.heldAxe != null && person.axeShape > 0 && actor.axeShape != person.axeShape)
            {
                actor.axeShape = person.axeShape; Transform head = actor.heldAxe.transform.Find("Stone head"), haft = actor.heldAxe.transform.Find("Handle");
                // Each head dimension cycles on a different modulus of the shape number. The tilt
                // runs from -14 to +14 degrees. Example: axeShape 12 gives a head of 0.19, 0.17,
                // 0.07 and a tilt of 0.
                if (head != null) { head.localScale = new Vector3(.11f+(person.axeShape%7)*.016f,.12f+(person.axeShape%5)*.025f,.07f+(person.axeShape%3)*.03f); head.localRotation = Quaternion.Euler(0,0,(person.axeShape%5-2)*7f); }
                // Haft length scales with ToolReach for the same shape, so a longer reach shows as
                // a longer handle.
                if (haft != null) haft.localScale = new Vector3(.045f+(person.axeShape%4)*.008f,.055f,.32f*world.ToolReach(person.axeShape));
            }
            if (actor.heldHammer != null && person.hammerShape > 0 && actor.hammerShape != person.hammerShape)
            {
                actor.hammerShape = person.hammerShape; Transform head = actor.heldHammer.transform.Find("Hammer head");
                if (head != null) head.localScale = new Vector3(.18f+(person.hammerShape%6)*.025f,.1f+(person.hammerShape%5)*.018f,.09f+(person.hammerShape%4)*.02f);
            }
        }
        /// <summary>
        /// The shape comes from the hut, or from world.HouseShape when the hut has none, and 0
        /// skips styling. The random generator is seeded from shape and heritage, so the same hut
        /// always gets the same colour and sizes. Reordering the rng calls would change every
        /// house.
        /// </summary>
        void StyleProceduralHouse(GameObject o, Hut h)
        {
            if (!world.ProceduralCraft) return; int shape = h.proceduralShape>0 ? h.proceduralShape : world.HouseShape(h); if (shape == 0) return;
            StyleStandaloneStructure(o.transform, h);
            var rng = new System.Random(shape + h.heritage * 17); Transform t = o.transform;
            Color32 color = C((byte)rng.Next(105,181),(byte)rng.Next(76,137),(byte)rng.Next(52,100));
            // Only active children named Roof or Walls are tinted.
            foreach (Transform child in t) if (child.gameObject.activeSelf && (child.name=="Roof" || child.name=="Walls")) { Renderer r=child.GetComponent<Renderer>(); if (r!=null) r.sharedMaterial=Mat(color); }
            // Heritage 1 to 3 stops after the tint. Heritage 0 or 4 and above also gets the
            // entrance step.
            if (h.heritage < 4 && h.heritage != 0) return;
            float step = .16f + (float)rng.NextDouble()*.14f, width = .38f + (float)rng.NextDouble()*.26f; int side = shape % 2 == 0 ? 1 : -1;
            // On sand the step is raised and made thicker.
            float height = world.tiles[h.cell].ground == Ground.Sand ? .12f : .05f;
            Block(t,"Local entrance step",new Vector3(0,height,-.65f),new Vector3(width,height*2,step),color);
            // From level 2 a canopy is added on the side chosen by shape parity, tilted between 18
            // and 42 degrees by shape%5.
            if (h.level >= 2) { float slope = 18+(shape%5)*6; var canopy=Block(t,"Local canopy",new Vector3(side*.39f,.91f,-.66f),new Vector3(.38f,.09f,step+.24f),color); canopy.transform.localRotation=Quaternion.Euler(slope,0,0); Block(t,"Local canopy support",new Vector3(side*.49f,.44f,-.77f),new Vector3(.065f,.88f,.065f),Dark(color,.75f)); }
        }

        /// <summary>
        /// Starts the rules menu from fresh settings. Random.Range with integers excludes its
        /// maximum, so the seed falls in 1 to 999998.
        /// </summary>
        void BeginProbability(bool custom)
        {
            probabilityCustom = custom; directHistorical = false; creationMapSize = 100; creationProbability = new ProbabilitySettings { enabled = true, seed = UnityEngine.Random.Range(1, 999999) }; ProbabilityMenu();
        }
        /// <summary>
        /// The screen is rebuilt from scratch. Each button changes s, which is the same object as
        /// creationProbability, and then calls this method again, so highlights always match the
        /// current settings. Selected options use the accent colour.
        /// </summary>
        void ProbabilityMenu()
        {
            ResetMenuBody(); ProbabilitySettings s = creationProbability;
            TextAt(menuBody,"FOUNDATIONS OF YOUR UNIVERSE",38,ink,20,747,1280,58);
            TextAt(menuBody,"Choose the rules, not the destiny. Every world can follow a different history.",20,dim,20,691,1280,48);
            TextAt(menuBody,"01  ELEMENTS OF THE UNIVERSE",24,ink,20,635,1280,42);
            B(menuBody,"Known elements","Known elements",20,574,620,56,()=>{s.randomElements=false; ProbabilityMenu();},s.randomElements?card:accent);
            // Ensure runs before the redraw because the random-mode label below reads element
            // names.
            B(menuBody,"Random elements","Random elements",660,574,640,56,()=>{s.randomElements=true; s.Ensure(); ProbabilityMenu();},s.randomElements?accent:card);
            // In random mode the label previews element names at indices 0, 10 and 13.
            TextAt(menuBody,s.randomElements ? "Seed " + s.seed + " · " + s.ElementName(0) + " · " + s.ElementName(10) + " · " + s.ElementName(13) : "Earth-like gases and minerals: oxygen, nitrogen, iron, copper and more.",18,dim,20,525,790,45);
            if (s.randomElements) B(menuBody,"Atlas","Element atlas",820,525,260,42,ElementAtlasMenu,card,18);
            // Reroll regenerates the elements even while known elements is selected.
            B(menuBody,"Seed","Reroll",1100,525,200,42,()=>{s.seed=UnityEngine.Random.Range(1,999999); s.GenerateElements(); ProbabilityMenu();},card,18);
            TextAt(menuBody,"02  LIFE ORIGINS",24,ink,20,472,1280,42);
            B(menuBody,"Animals",s.proceduralAnimals ? "Animals: procedural" : "Animals: library",20,413,620,54,()=>{s.proceduralAnimals=!s.proceduralAnimals; ProbabilityMenu();},s.proceduralAnimals?accent:card);
            B(menuBody,"Humans",s.proceduralHumans ? "Humans: procedural" : "Humans: library",660,413,640,54,()=>{s.proceduralHumans=!s.proceduralHumans; ProbabilityMenu();},s.proceduralHumans?accent:card);
            TextAt(menuBody,"03  CHANGE OVER TIME",24,ink,20,354,1280,42);
            B(menuBody,"Evolution",s.evolution ? "Biological evolution: ON" : "Biological evolution: OFF",20,294,620,55,()=>{s.evolution=!s.evolution; ProbabilityMenu();},s.evolution?accent:card);
            B(menuBody,"Craft",s.proceduralCraft ? "Tools & houses: procedural" : "Tools & houses: library",660,294,640,55,()=>{s.proceduralCraft=!s.proceduralCraft; ProbabilityMenu();},s.proceduralCraft?accent:card);
            B(menuBody,"All procedural",s.AllProcedural ? "All procedural: ON" : "All procedural: OFF",20,219,620,54,()=>{s.SetAllProcedural(!s.AllProcedural); ProbabilityMenu();},s.AllProcedural?accent:card);
            B(menuBody,"Calendars",s.proceduralCalendars ? "Calendars: procedural" : "Calendars: cultural traditions",660,219,640,54,()=>{s.proceduralCalendars=!s.proceduralCalendars; ProbabilityMenu();},s.proceduralCalendars?accent:card,21);
            TextAt(menuBody,"One year = 365 days. Evolution needs generations and 1,000 years.",18,dim,20,133,770,70,TextAnchor.UpperLeft);
            B(menuBody,"Currency",s.proceduralEconomy?"Currency names: procedural":"Currency names: cultural",820,145,480,48,()=>{s.proceduralEconomy=!s.proceduralEconomy; ProbabilityMenu();},s.proceduralEconomy?accent:card,18);
            B(menuBody, "Back", "< Main menu", 20, 48, 270, 64, MainMenu, card, 21);
            // The custom path builds a draft from Preset(0), shares the probability settings with
            // its planets and opens the wizard on its first planet and page.
            B(menuBody, "Continue", probabilityCustom ? "Configure universe >" : "Choose scenario >", 865, 48, 435, 64, ()=>{ if (probabilityCustom) { universeDraft = Preset(0); ApplyProbability(universeDraft); wizardPlanet=0; wizardPage=0; Wizard(); } else ScenarioMenu(); }, accent, 23);
        }
        void ElementAtlasMenu()
        {
            // Ensure makes sure the element list is filled before it is laid out.
            ResetMenuBody(); ProbabilitySettings s = creationProbability; s.Ensure();
            TextAt(menuBody,"PROCEDURAL ELEMENT ATLAS",34,ink,20,746,1280,58);
            TextAt(menuBody,"Seed " + s.seed + " · Fictional materials use functional analogues, not real atomic chemistry.",20,dim,20,694,1280,46);
            // Elements fill columns of eight rows, 69 units apart, with columns 645 units apart.
            // Element 9 lands in column 1, row 1, at x 665 and y 551.
            for (int i = 0; i < s.elements.Count; i++)
            { UniverseElement e = s.elements[i]; int column=i/8,row=i%8; float x=20+column*645f,y=620-row*69f; TextAt(menuBody,e.name + "  ·  " + e.role,20,ink,x,y,620,32,TextAnchor.MiddleLeft); TextAt(menuBody,"Strength " + e.strength.ToString("0.00") + "   Reactivity " + e.reactivity.ToString("0.00"),17,dim,x,y-26,620,30,TextAnchor.MiddleLeft); }
            B(menuBody,"Back","< Foundations",20,48,310,64,ProbabilityMenu,accent,22);
        }
        void ApplyProbability(UniverseData u)
        {
            // Falls back to creationProbability. All planets then share the one settings object,
            // so a change through any planet shows on all of them.
            if (u.probability == null) u.probability = creationProbability; if (u.probability == null) return; u.probability.Ensure(); foreach (PlanetSlot plan in u.planets) plan.setup.probability = u.probability;
        }
        /// <summary>
        /// Gas i maps to element i. Without probability settings the fixed name table is used.
        /// </summary>
        string GasLabel(PlanetSetup p, int i) { return p.probability != null ? p.probability.ElementName(i) : PlanetSetup.GasNames[i]; }
        /// <summary>
        /// Minerals start at element index 7, so mineral 0 is element 7.
        /// </summary>
        string MineralLabel(PlanetSetup p, int i) { return p.probability != null ? p.probability.ElementName(7 + i) : PlanetSetup.MineralNames[i]; }

        /// <summary>
        /// Meshes are cached by sides*16 + profile. Keys stay distinct only while
        /// profile is below 16.
        /// </summary>
        Mesh MorphologyMesh(int sides, int profile)
        {
            int key = sides * 16 + profile; Mesh existing; if (morphologyMeshes.TryGetValue(key, out existing)) return existing;
            var vertices = new List<Vector3>(); var indices = new List<int>();
            // Four rings run from bottom to top. The bottom width varies with profile%4 and the
            // top width with (profile/4)%3. Profile 5 gives 0.32 at the bottom and 0.295 at the
            // top.
            float[] heights = { -.5f,-.34f,.28f,.5f }, widths = { .28f+.04f*(profile%4),.48f,.5f,.25f+.045f*((profile/4)%3) };
            // Angles are offset by half a step, so a flat face rather than a corner sits on each
            // axis.
            Vector3 Point(int ring, int i) { float a=(i+.5f)*Mathf.PI*2f/sides; return new Vector3(Mathf.Cos(a)*widths[ring],heights[ring],Mathf.Sin(a)*widths[ring]); }
            void Face(Vector3 a, Vector3 b, Vector3 c)
            {
                // If the face normal points toward the origin, the winding is swapped so it points
                // outward. This relies on the shape being centred on the origin.
                if (Vector3.Dot(Vector3.Cross(b-a,c-a),(a+b+c)/3f)<0) { Vector3 swap=b; b=c; c=swap; }
                // Each triangle gets its own three vertices, so RecalculateNormals produces flat,
                // faceted shading.
                int n=vertices.Count; vertices.Add(a); vertices.Add(b); vertices.Add(c); indices.Add(n); indices.Add(n+1); indices.Add(n+2);
            }
            for (int i=0;i<sides;i++)
            {
                int next=(i+1)%sides;
                // Each side gets three bands of two triangles between the rings, plus one triangle
                // in each end cap.
                for (int ring=0;ring<3;ring++) { Face(Point(ring,i),Point(ring+1,i),Point(ring+1,next)); Face(Point(ring,i),Point(ring+1,next),Point(ring,next)); }
                Face(new Vector3(0,heights[0],0),Point(0,i),Point(0,next));
                Face(new Vector3(0,heights[3],0),Point(3,i),Point(3,next));
            }
            // The cache owns the mesh, and ReleaseMorphologyMeshes is what destroys it.
            var mesh=new Mesh { name="Generated anatomy profile " + key }; mesh.SetVertices(vertices); mesh.SetTriangles(indices,0); mesh.RecalculateNormals(); mesh.RecalculateBounds(); morphologyMeshes.Add(key,mesh); return mesh;
        }
        void ApplyGeneratedMesh(ActorView actor, LifeDesign design)
        {
            // Sizes map to an index from 0 to 10 with floor((size - 0.5) * 7). A head size of 1.0
            // gives 3, so the head has 4 + 2*(3%3) = 4 facets. Heads can have 4, 6 or 8 facets.
            if (design == null || !design.generated) return; int head=Mathf.Clamp(Mathf.FloorToInt((design.headSize-.5f)*7f),0,10), facet=4+2*(head%3), body=Mathf.Clamp(Mathf.FloorToInt((design.bodyWidth-.5f)*7f),0,10);
            foreach (Transform part in actor.body)
            {
                if (part.name != "Head" && part.name != "Body" && part.name != "Torso") continue;
                MeshFilter filter=part.GetComponent<MeshFilter>(); if (filter==null) continue;
                // Bodies and torsos always use six sides, with the profile taken from body width.
                filter.sharedMesh=MorphologyMesh(part.name == "Head" ? facet : 6, part.name == "Head" ? head : body);
            }
        }
        void ReleaseMorphologyMeshes()
        {
            // Actors may share these meshes. After Clear, the next request builds fresh ones.
            foreach (Mesh mesh in morphologyMeshes.Values) if (mesh != null) Destroy(mesh);
            morphologyMeshes.Clear();
        }

        RegionalBiome BiomeAt(int x,int z)
        {
            // Ground 0 counts as coast. When climate data is ready it decides the biome first.
            int cell=world.GridId(x,z); Tile tile=world.tiles[cell]; if (tile.ground==Ground.Water) return RegionalBiome.Coast;
            if (tile.climateReady061)
            {
                switch ((ClimateBiome061)tile.biome061)
                {
                case ClimateBiome061.Desert: return RegionalBiome.Dunes;
                case ClimateBiome061.Rainforest: return RegionalBiome.Rainforest;
                case ClimateBiome061.Wetland: return RegionalBiome.Wetland;
                case ClimateBiome061.Tundra: return RegionalBiome.Taiga;
                case ClimateBiome061.Alpine: return RegionalBiome.Alpine;
                case ClimateBiome061.Volcanic: return RegionalBiome.Volcanic;
                case ClimateBiome061.Barren: return RegionalBiome.Barren;
                // Woodland splits by climate. Below 8 degrees it is taiga, then dry ground gives
                // birch grove. Example: 12 degrees and moisture 0.3 gives BirchGrove.
                case ClimateBiome061.Woodland: return tile.climateTemperature061 < 8f ? RegionalBiome.Taiga : tile.climateMoisture061 < .42f ? RegionalBiome.BirchGrove : RegionalBiome.TemperateWoodland;
                // Grassland turns to savannah only when it is both hot and fairly dry.
                case ClimateBiome061.Grassland: return tile.climateTemperature061 > 25f && tile.climateMoisture061 < .48f ? RegionalBiome.Savannah : RegionalBiome.Meadow;
                }
            }
            // Tiles without climate data fall back to ground type, elevation and noise.
            if (tile.ground == Ground.Snow || tile.elevation >= 4) return RegionalBiome.Alpine;
            if (tile.ground == Ground.Sand) return RegionalBiome.Dunes;
            // Noise offsets depend on the world seed, so the regional layout differs between
            // worlds. The modulus keeps those offsets small.
            float regional=Mathf.PerlinNoise(x*.045f+world.seed%997,z*.045f+31f), wetness=Mathf.PerlinNoise(x*.055f+137f,z*.055f+world.seed%613);
            if (regional>.6f && wetness<.52f) return RegionalBiome.Savannah;
            if (wetness>.62f && tile.elevation<=1) return RegionalBiome.Wetland;
            if (tile.ground==Ground.Forest) return regional<.4f ? RegionalBiome.Taiga : wetness<.44f ? RegionalBiome.BirchGrove : RegionalBiome.TemperateWoodland;
            return RegionalBiome.Meadow;
        }
        Color32 BiomeColor(int x,int z,Tile tile)
        {
            // Water returns early with a fixed colour for fresh water. Snow keeps its base colour,
            // and stone does too unless its climate biome index is 10 or 11.
            Color32 baseColor=groundColors[(int)tile.ground];
            if (tile.ground==Ground.Water) return tile.climateReady061 && tile.freshWater061 ? C(67,141,143) : baseColor;
            if (tile.ground==Ground.Snow || (tile.ground==Ground.Stone && (!tile.climateReady061 || (tile.biome061!=(int)ClimateBiome061.Volcanic && tile.biome061!=(int)ClimateBiome061.Barren)))) return baseColor;
            Color32 regional=baseColor; RegionalBiome biome=BiomeAt(x,z);
            switch (biome) { case RegionalBiome.Rainforest: regional=C(67,124,81); break; case RegionalBiome.Volcanic: regional=C(91,88,83); break; case RegionalBiome.Barren: regional=C(151,145,126); break; case RegionalBiome.Dunes: regional=C(207,180,118); break; case RegionalBiome.Savannah: regional=C(153,157,83); break; case RegionalBiome.Wetland: regional=C(76,119,98); break; case RegionalBiome.BirchGrove: regional=C(123,151,87); break; case RegionalBiome.Taiga: regional=C(77,117,106); break; case RegionalBiome.TemperateWoodland: regional=C(91,137,72); break; case RegionalBiome.Meadow: regional=C(125,157,90); break; case RegionalBiome.Alpine: regional=C(151,160,141); break; }
            // Mixes 72% regional colour into the ground colour. A biome missing from the switch
            // leaves the ground colour unchanged.
            return Color.Lerp(baseColor,regional,.72f);
        }
        Color32 BiomeCorner(int x,int z,int dx,int dz,Tile tile,Color32 center)
        {
            // Farms, ash, burns, water and bordered tiles while borders are shown keep a flat
            // colour with no blending.
            if (tile.farm || tile.ash>0 || tile.burn>0 || tile.ground==Ground.Water || (showBorders && world.rules.nations && world.NationAt(world.GridId(x,z))!=null)) return center;
            Color accumulated=Color.black; int matches=0;
            // Averages the tile itself and its neighbours one step along dx, dz and both. Cells
            // off the grid, other elevations and special tiles are skipped, so cliffs keep hard
            // edges. The tile itself always passes, so matches is at least one.
            for (int xPoint=0;xPoint<2;xPoint++) for (int zPoint=0;zPoint<2;zPoint++)
            {
                int nx=x+(xPoint==0?0:dx), nz=z+(zPoint==0?0:dz);
                if (nx<0 || nz<0 || nx>=world.GridSize || nz>=world.GridSize) continue;
                Tile neighbour=world.tiles[world.GridId(nx,nz)];
                if (neighbour.farm || neighbour.ash>0 || neighbour.burn>0 || neighbour.elevation!=tile.elevation || neighbour.ground==Ground.Water) continue;
                accumulated += BiomeColor(nx,nz,neighbour); matches++;
            }
            return matches<=0 ? center : (Color32)(accumulated/matches);
        }
        void BlendGroundQuad(SurfaceMesh mesh,int x,int z,Tile tile,Vector3 a,Vector3 b,Vector3 c,Vector3 d,Color32 color)
        {
            // Overwrites the four colours Quad just appended. Corners a, b, c and d take
            // directions (-1,-1), (-1,1), (1,1) and (1,-1).
            int start=mesh.colors.Count; mesh.Quad(a,b,c,d,color);
            mesh.colors[start]=BiomeCorner(x,z,-1,-1,tile,color);
            mesh.colors[start+1]=BiomeCorner(x,z,-1,1,tile,color);
            mesh.colors[start+2]=BiomeCorner(x,z,1,1,tile,color);
            mesh.colors[start+3]=BiomeCorner(x,z,1,-1,tile,color);
        }

        void InitializeRelease061()
        {
            // Runs once. The log and quit handlers are hooked up before the file work, so errors
            // are still recorded if the marker fails.
            if (releaseInitialized061) return; releaseInitialized061=true; Application.logMessageReceived+=RecordReleaseError061; Application.quitting+=CloseRelease061;
            try
            {
                string directory=System.IO.Path.Combine(Application.persistentDataPath,"Diagnostics"); System.IO.Directory.CreateDirectory(directory); sessionMarker061=System.IO.Path.Combine(directory,"session.running");
                // FileShare.None keeps the file locked while this stream stays open, so another
                // instance opening it gets an IOException.
                sessionLease061=new System.IO.FileStream(sessionMarker061,System.IO.FileMode.OpenOrCreate,System.IO.FileAccess.ReadWrite,System.IO.FileShare.None);
                // A marker that is not empty when opened is taken to mean the previous session was
                // interrupted.
                previousSessionInterrupted061=sessionLease061.Length>0; byte[] stamp=System.Text.Encoding.UTF8.GetBytes("DorteRel 0.63.1\n" + DateTime.UtcNow.ToString("O"));
                // The file is truncated before the stamp is written, and Flush(true) pushes it
                // through to disk.
                sessionLease061.SetLength(0); sessionLease061.Write(stamp,0,stamp.Length); sessionLease061.Flush(true);
            }
            catch (System.IO.IOException) { releaseStorageIssue061="The session marker is unavailable or another game instance owns it."; }
            catch (UnauthorizedAccessException) { releaseStorageIssue061="The diagnostics folder is not writable."; }
        }
        void RecordReleaseError061(string message,string stack,LogType kind)
        {
            // Only errors, exceptions and asserts are kept.
            if (kind!=LogType.Error && kind!=LogType.Exception && kind!=LogType.Assert) return;
            // Keeps at most 32 entries by dropping the oldest before adding a new one.
            if (recentErrors061.Count>=32) recentErrors061.Dequeue();
            recentErrors061.Enqueue(DateTime.UtcNow.ToString("HH:mm:ss") + " " + kind + " · " + ExperienceRules061.Plain(message,360) + "\n" + ExperienceRules061.Plain(stack,240));
        }
    }
}
