/*
 * Reports how the last session ended, builds the knowledge atlas overlay and a resident's research
 * list, and places resident name labels on screen. ToggleResearch fills researchStates through
 * CacheResearchDashboard, builds the panels, and registers closures in researchUpdates.
 * RefreshResearch re-caches the states and runs every closure, so each closure reads
 * researchStates by topic index and must not outlive CloseResearch, which clears the list. The
 * rebuild closure regenerates topic cards for the chosen age or sector. Name labels follow a
 * per-pass order: BeginResidentLabels062 resets the shared layout and hidden count,
 * PlaceResidentLabel062 runs once per actor, and EndResidentLabels062 shows a grouped-names notice
 * based on the count gathered in between.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DorteRel.Reborn
{
    public partial class DorteRelGame : MonoBehaviour
    {
        /// <summary>
        /// Builds a multi-line report: one sentence for the interrupted flag, the storage issue on
        /// its own line only when that string is non-empty, then the current size of
        /// recentErrors061.
        /// </summary>
        string ReleaseHealth061()
        {
            return (previousSessionInterrupted061
                ? "The previous session ended without closing its marker. Save slots & backups can recover an autosave or an earlier version. This can also follow a power loss or forced exit."
                : "No interrupted previous session was detected.")
                + (string.IsNullOrEmpty(releaseStorageIssue061) ? "" : "\n" + releaseStorageIssue061)
                + "\nRecorded errors this session (bounded to 32): " + recentErrors061.Count;
        }
        void CloseRelease061()
        {
            // Both handlers are unsubscribed before the null check. A repeated call, explicit or
            // from quitting, then finds no handlers and a null lease and returns early.
            Application.logMessageReceived -= RecordReleaseError061;
            Application.quitting -= CloseRelease061;
            if (sessionLease061 == null) return;
            // The lease file is truncated to zero length before disposal. An IOException is
            // swallowed so the finally block still disposes the stream and nulls the field.
            try { sessionLease061.SetLength(0); sessionLease061.Flush(); }
            catch (IOException) { }
            finally { sessionLease061.Dispose(); sessionLease061 = null; }
        }
        void CacheResearchDashboard()
        {
            // One entry per WorldState.Topics in the same order, so index i matches the ledger's
            // topic number and the indices every atlas closure uses.
            researchStates = new ResearchViewState[WorldState.Topics.Length];
            for (int i = 0; i < researchStates.Length; i++)
            {
                ResearchTopic topic = WorldState.Topics[i];
                ResearchViewState item = new ResearchViewState
                {
                    enabled = world.TopicEnabled(topic),
                    record = world.researchLedger.Find(r => r.topic == i)
                };
                foreach (Person p in world.life)
                {
                    // Only living humans count toward experts, trials and readiness.
                    if (p.hp <= 0f || p.species != Species.Human) continue;
                    // A person is either an expert or contributes to trials and readiness, never
                    // both.
                    if (world.Knows(p, topic)) item.experts++;
                    else
                    {
                        // Trials keeps the highest count among non-knowers rather than a sum.
                        // Non-knowers with 1 and 3 trials give 3.
                        item.trials = Mathf.Max(item.trials, world.TopicTrials(p, topic));
                        if (world.ResearchEligible(p, topic)) item.ready++;
                    }
                }
                // Only standing huts (hp above zero) that archived the topic are counted.
                foreach (Hut h in world.huts) if (h.hp > 0f && world.Archived(h, topic)) item.archives++;
                researchStates[i] = item;
            }
        }
        /// <summary>
        /// Checks run in the same priority as ResearchStatus, so a card's colour always matches its
        /// status word. A living expert wins over archives, which win over a disabled rule.
        /// </summary>
        Color ResearchColor(ResearchViewState s)
        {
            if (s.experts > 0) return new Color(.30f, .55f, .24f);
            if (s.archives > 0) return new Color(.7f, .49f, .15f);
            if (!s.enabled) return new Color(.42f, .39f, .37f);
            if (s.ready > 0 || s.trials > 0) return new Color(.23f, .52f, .65f);
            return s.record != null ? new Color(.53f, .48f, .42f) : new Color(.39f, .28f, .2f);
        }

        /// <summary>
        /// Example: no experts or archives, rule enabled, trials 0 and ready 2 gives READY TO
        /// EXPERIMENT. Any trials above zero gives EXPERIMENTING regardless of ready.
        /// </summary>
        string ResearchStatus(ResearchViewState s)
        {
            if (s.experts > 0) return "DISCOVERED";
            if (s.archives > 0) return "PRESERVED";
            if (!s.enabled) return "RULE DISABLED";
            if (s.trials <= 0) return s.ready > 0 ? "READY TO EXPERIMENT" : s.record == null ? "AWAITING REQUIREMENTS" : "KNOWLEDGE LOST";
            return "EXPERIMENTING";
        }
        string ResearchPicture(ResearchTopic t)
        {
            // Type 9 topics pick from six icons by index / 4, so indices 0–3 share the first and
            // 4–7 the second. The array covers indices 0 through 23.
            if (t.type == 9) return new[] { "InventoryIcons/Seeds", "InventoryIcons/Iron", "ToolIcons/Train", "ToolIcons/StructureGuardhouse", "InventoryIcons/Bandage", "ToolIcons/StructureTownHall" }[t.index / 4];
            if (t.type == 8) return "ToolIcons/Horse";
            // Keywords are tested in order and the first match wins. A name containing both "iron"
            // and "road" gets the road icon, because road is checked first.
            string n = t.name.ToLowerInvariant();
            if (n.Contains("rail") || n.Contains("steam")) return "ToolIcons/Train";
            if (n.Contains("flight") || n.Contains("aviation")) return "ToolIcons/Plane";
            if (n.Contains("road")) return "ToolIcons/Road";
            if (n.Contains("vehicle") || n.Contains("engine")) return "ToolIcons/Car";
            if (n.Contains("iron")) return "InventoryIcons/Iron";
            if (n.Contains("bronze")) return "InventoryIcons/Bronze";
            if (n.Contains("copper")) return "InventoryIcons/Copper";
            if (n.Contains("water")) return "InventoryIcons/Water";
            // Type 2 topics fall back to seeds only when no earlier keyword matched.
            if (n.Contains("crop") || t.type == 2) return "InventoryIcons/Seeds";
            if (n.Contains("food") || n.Contains("forag")) return "InventoryIcons/Food";
            if (n.Contains("wood") || n.Contains("shelter")) return "InventoryIcons/Timber";
            if (n.Contains("trade") || n.Contains("market")) return "InventoryIcons/Trade_credits";
            if (n.Contains("care") || n.Contains("medicine")) return "InventoryIcons/Bandage";
            if (n.Contains("clay") || n.Contains("ceramic")) return "InventoryIcons/Clay_flask";
            if (n.Contains("masonry")) return "InventoryIcons/Bricks";
            // Null means no illustration path; ResearchPictureAt then uses the atlas icon.
            return t.type == 7 ? "ToolIcons/StructureLaboratory" : null;
        }

        void ResearchPictureAt(RectTransform parent, ResearchTopic t, float x, float y, float size)
        {
            string path = ResearchPicture(t);
            // The atlas icon is the fallback both when no path exists and when the sprite fails to
            // load.
            Sprite sprite = path == null ? null : Resources.Load<Sprite>(path);
            if (sprite != null)
            {
                Image image = At(parent, "Topic illustration", x, y, size, size).gameObject.AddComponent<Image>();
                // raycastTarget is off so clicks on the picture reach the card button underneath.
                image.sprite = sprite; image.preserveAspect = true; image.raycastTarget = false;
            }
            else AtlasIcon(parent, "Dark_Ink/" + AtlasTopicIcon(t), x, y, size, size);
        }

        void ToggleResearch()
        {
            // A second call while the overlay exists closes it, making this a toggle.
            if (researchRoot != null) { CloseResearch(); return; }
            if (world == null || !world.hasPlanet) { Say("Create a planet first."); return; }
            CancelPlacement();
            world.CaptureResearch(false);
            // States are cached before any closure is built, because the closures index
            // researchStates directly.
            CacheResearchDashboard();
            RectTransform root = Rect(ui, "Research overlay", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            researchRoot = root.gameObject; AtlasArt(root, "A15_Screen_Dim_Overlay", true);
            RectTransform panel = Rect(root, "Knowledge atlas", new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(-620f, -355f), new Vector2(620f, 355f));
            AtlasArt(panel, "P04_Decorative_Parchment_Panel", true);
            TextAt(panel, "THE KNOWLEDGE ATLAS", 30, ink, 28f, 645f, 1030f, 42f, TextAnchor.MiddleLeft).fontStyle = FontStyle.Bold;
            B(panel, "Close", "Close", 1092f, 648f, 120f, 40f, CloseResearch, accent, 18);
            Text summary = TextAt(panel, "", 18, ink, 28f, 598f, 1184f, 35f, TextAnchor.MiddleLeft);
            RectTransform progressBack = At(panel, "Knowledge progress", 28f, 582f, 1184f, 10f);
            Fill(progressBack, wood);
            RectTransform progress = Rect(progressBack, "Recorded discoveries", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            Fill(progress, accent);
            // Example: 12 recorded out of 48 topics sets anchorMax.x to 0.25, so the bar fills a
            // quarter of its track.
            researchUpdates.Add(() =>
            {
                int experts = researchStates.Count(s => s.experts > 0), archived = researchStates.Count(s => s.archives > 0),
                    recorded = researchStates.Count(s => s.record != null), active = researchStates.Count(s => s.experts == 0 && s.trials > 0);
                summary.text = recorded + " / " + researchStates.Length + " recorded    |    " + experts + " living discoveries    |    " + archived
                    + " archived    |    " + active + " experiments";
                progress.anchorMax = new Vector2(recorded / (float)researchStates.Length, 1f);
            });

            // Locals captured by the closures below and shared between them. Changing era, sector
            // or chosen takes effect at the next rebuild or refresh.
            int era = 0, chosen = 0, sector = 0;
            bool sectorMode = false;
            // Declared null first so button lambdas created before the assignment can call it.
            // They only run on click, after rebuild has been assigned.
            Action rebuild = null;
            List<Button> sectorButtons = new List<Button>();
            List<Action> cardUpdates = new List<Action>();
            // Card updaters run through one researchUpdates entry. Rebuild can then replace the
            // cards by clearing cardUpdates alone.
            researchUpdates.Add(() => { foreach (Action update in cardUpdates) update(); });
            List<GameObject> nodes = new List<GameObject>();
            List<Button> ageButtons = new List<Button>();
            RectTransform timeline = At(panel, "Technologies", 250f, 44f, 610f, 515f);
            AtlasArt(timeline, "P05_Inner_Recessed_Box");
            ScrollRect scroll = timeline.gameObject.AddComponent<ScrollRect>();
            scroll.horizontal = false; scroll.movementType = ScrollRect.MovementType.Clamped;
            RectTransform viewport = Rect(timeline, "Viewport", Vector2.zero, Vector2.one, new Vector2(8f, 8f), new Vector2(-8f, -8f));
            viewport.gameObject.AddComponent<RectMask2D>(); scroll.viewport = viewport;
            // Content is anchored and pivoted at the top, and rebuild sets its height. Cards are
            // therefore laid out downward from the top edge.
            RectTransform content = Rect(viewport, "Topic cards", new Vector2(0f, 1f), Vector2.one, Vector2.zero, Vector2.zero); content.pivot = new Vector2(.5f, 1f); scroll.content = content;

            RectTransform details = At(panel, "Selected discovery", 880f, 44f, 332f, 515f);
            AtlasArt(details, "P05_Inner_Recessed_Box");
            Text title = TextAt(details, "", 23, ink, 18f, 426f, 296f, 70f);
            title.fontStyle = FontStyle.Bold;
            Text state = TextAt(details, "", 16, ink, 18f, 382f, 296f, 38f, TextAnchor.MiddleLeft);
            Text metrics = TextAt(details, "", 18, ink, 18f, 278f, 296f, 98f);
            TextAt(details, "WHAT IS NEEDED", 16, dim, 18f, 240f, 296f, 28f, TextAnchor.MiddleLeft);
            Text requirements = TextAt(details, "", 18, ink, 18f, 117f, 296f, 120f);
            Text history = TextAt(details, "", 16, dim, 18f, 18f, 296f, 90f);
            researchUpdates.Add(() =>
            {
                // Reads chosen at each refresh, so the details follow the last clicked card or the
                // first visible topic.
                ResearchTopic t = WorldState.Topics[chosen]; ResearchViewState s = researchStates[chosen];
                title.text = t.name; state.text = ResearchStatus(s); ExperienceText061.SetColor(state, ResearchColor(s));
                metrics.text = s.experts + " living experts\n" + s.archives + " household archives\n" + s.ready + " ready researchers\n"
                    + s.trials + (t.type == 7 || t.type == 9 ? " / 4 trials" : " best recorded trials");
                // A topic with no positive iq requirement is described as learned through
                // practice.
                requirements.text = t.requirements + (t.iq > 0 ? "\nIntelligence: " + t.iq + "+" : "\nLearned through practical activity");
                history.text = s.record == null ? "Not yet recorded. Experiments and practical work lead to discovery."
                    : "First recorded by " + s.record.inventor + "\n" + (s.record.imported ? "From an earlier save" : "Simulation day " + Mathf.FloorToInt(s.record.day));
            });

            for (int a = 0; a < WorldState.ResearchAgeNames.Length; a++)
            {
                // Copies the loop variable so each lambda keeps its own age instead of the value
                // after the loop ends.
                int age = a;
                Button b = B(panel, "Age " + a, WorldState.ResearchAgeNames[a], 28f, 522 - a * 34, 204f, 30f, () => { era = age; rebuild(); }, card, 15);
                ageButtons.Add(b);
                Text label = b.GetComponentInChildren<Text>();
                researchUpdates.Add(() =>
                {
                    int total = 0, done = 0;
                    // Counts the topics of this age and how many have a ledger record.
                    for (int k = 0; k < researchStates.Length; k++) if (WorldState.ResearchAge(WorldState.Topics[k]) == age) { total++; if (researchStates[k].record != null) done++; }
                    label.text = WorldState.ResearchAgeNames[age] + "  " + done + "/" + total;
                });
            }
            // Swaps which button set is visible, then rebuilds using the era or sector kept from
            // before.
            B(panel, "Browse sectors", "Sectors / ages", 864f, 648f, 210f, 40f, () => { sectorMode = !sectorMode; foreach (Button k in ageButtons) k.gameObject.SetActive(!sectorMode); foreach (Button k in sectorButtons) k.gameObject.SetActive(sectorMode); rebuild(); }, accent, 18);
            for (int b = 0; b < WorldState.SectorNames.Length; b++)
            {
                // Copied for the same per-lambda capture reason as age above.
                int branch = b;
                Button button = B(panel, "Sector " + b, WorldState.SectorNames[b], 28f, 478 - b * 77, 204f, 68f, () => { sector = branch; rebuild(); }, card, 17);
                // Sector buttons start hidden because the atlas opens in age mode.
                sectorButtons.Add(button); button.gameObject.SetActive(false);
                Text label = button.GetComponentInChildren<Text>();
                researchUpdates.Add(() =>
                {
                    int done = 0;
                    // A sector is the type 9 topics whose index / 4 equals the branch, four per
                    // sector, the same grouping ResearchPicture uses.
                    for (int i = 0; i < WorldState.Topics.Length; i++) if (WorldState.Topics[i].type == 9 && WorldState.Topics[i].index / 4 == branch && researchStates[i].record != null) done++;
                    label.text = WorldState.SectorNames[branch] + "  " + done + " / 4";
                });
            }
            Text note = TextAt(panel, "", 15, dim, 28f, 12f, 1184f, 27f, TextAnchor.MiddleLeft);
            rebuild = () =>
            {
                // Old cards and their updaters are dropped together, so no updater is left
                // pointing at a destroyed Text.
                foreach (GameObject node in nodes) Destroy(node); nodes.Clear(); cardUpdates.Clear();
                int[] visible = Enumerable.Range(0, WorldState.Topics.Length)
                    .Where(i => sectorMode ? WorldState.Topics[i].type == 9 && WorldState.Topics[i].index / 4 == sector
                    : WorldState.ResearchAge(WorldState.Topics[i]) == era).ToArray();
                // Selection resets to the first visible topic. If none are visible, the previous
                // choice stays.
                if (visible.Length > 0) chosen = visible[0];
                for (int b = 0; b < ageButtons.Count; b++) AtlasSelect(ageButtons[b], b == era, false);
                for (int b = 0; b < sectorButtons.Count; b++) AtlasSelect(sectorButtons[b], b == sector, false);
                // Two columns at 125 units per row, with at least 499 height. Seven topics give 4
                // rows, 500; five give 3 rows, 375, raised to 499.
                float contentHeight = Mathf.Max(499, Mathf.CeilToInt(visible.Length / 2f) * 125);
                content.sizeDelta = new Vector2(0, contentHeight);
                for (int v = 0; v < visible.Length; v++)
                {
                    int id = visible[v]; ResearchTopic t = WorldState.Topics[id]; ResearchViewState s = researchStates[id];
                    // Column is v % 2 and row is v / 2; v = 3 lands at x 295, one row below the
                    // top. A click zeroes researchRefreshAt so RefreshResearch runs at once
                    // instead of waiting out the interval.
                    Button b = B(content, "Discover " + t.name, "", (v % 2) * 295, contentHeight - 119 - (v / 2) * 125, 286f, 115f, () => { chosen = id; researchRefreshAt = 0f; RefreshResearch(); }, card, 18);
                    nodes.Add(b.gameObject); RectTransform box = b.transform as RectTransform;
                    ResearchPictureAt(box, t, 12f, 59f, 38f);
                    TextAt(box, t.name, 18, ink, 57f, 56f, 217f, 52f, TextAnchor.MiddleLeft).fontStyle = FontStyle.Bold;
                    Text status = TextAt(box, ResearchStatus(s), 13, ResearchColor(s), 12, 29, 262, 24, TextAnchor.MiddleLeft);
                    RectTransform meterBack = At(box, "Discovery state", 12, 14, 262, 7);
                    Image bar = Fill(meterBack, ResearchColor(s));
                    Outline glow = b.gameObject.AddComponent<Outline>(); glow.effectDistance = new Vector2(2, -2);
                    cardUpdates.Add(() =>
                    {
                        ResearchViewState current = researchStates[id]; Color color = ResearchColor(current);
                        status.text = ResearchStatus(current); ExperienceText061.SetColor(status, color);
                        // Glow alpha is 0.7 with living experts and 0.45 with readiness or trials.
                        // Otherwise it is 0, which makes the outline invisible.
                        bar.color = color; glow.effectColor = new Color(color.r, color.g, color.b, current.experts > 0 ? .7f : current.ready > 0 || current.trials > 0 ? .45f : 0f);
                    });
                }
                note.text = sectorMode ? "Each sector develops through practical prerequisites, experiments and shared archives." : WorldState.ResearchAgeMilestones[era];
                // Each rebuild scrolls back to the top.
                scroll.verticalNormalizedPosition = 1f;
                // Zeroing the timer forces the following refresh past its throttle so new cards
                // get current values.
                researchRefreshAt = 0f;
                RefreshResearch();
            };
            rebuild();
        }
        void ResearchCards(Person p)
        {
            DynamicText("Knowledge overview", () => "Discoveries: " + world.TopicKnownCount(p) + "\nResearch experience: " + p.researchExperience.ToString("0.0"), 56);
            RectTransform section=Section(44,"Research catalogue");
            B(section,"Open atlas","Open planet research atlas",0,0,374,44,ToggleResearch,accent);
            // Known topics come first, because true sorts above false in descending order, then by
            // branch and name.
            var items=WorldState.Topics.Where(t=>world.ShowPersonalTopic(p,t)).OrderByDescending(t=>world.Knows(p,t)).ThenBy(t=>t.branch).ThenBy(t=>t.name).ToList();
            if(items.Count==0){DynamicText("No research",()=>"No discoveries or experiments yet. The research atlas shows all available topics.",56);return;}
            // Starts as null so the first item always emits a heading. Because of the sort, the
            // heading changes at most once after that.
            bool? completed=null;
            foreach(var item in items)
            {
                ResearchTopic t=item; bool known=world.Knows(p,t);
                if(completed!=known){Heading(known?"COMPLETED DISCOVERIES":"EXPERIMENTS IN PROGRESS");completed=known;}
                RectTransform row=Section(64,t.name,card);
                AtlasIcon(row,"Dark_Ink/"+AtlasTopicIcon(t),14,17,30,30);
                TextAt(row,t.name,21,ink,56,25,300,32,TextAnchor.MiddleLeft).fontStyle=FontStyle.Bold;
                TextAt(row,t.branch,16,dim,56,7,300,24,TextAnchor.MiddleLeft);
                // The text is rebuilt through DynamicText, so a topic turning known switches from
                // requirements to Learned, or Demonstrated for type 5.
                DynamicText("Discovery details",()=>(world.Knows(p,t)?(t.type==5?"Demonstrated":"Learned"):(!world.TopicEnabled(t)?"Paused by world rules":(world.ResearchEligible(p,t)?"Ready for an experiment":"Awaiting prerequisites")))+(world.Knows(p,t)?"":"\nRequirements: "+t.requirements),56);
            }
        }
        /// <summary>
        /// SetActive(false) hides the overlay immediately, since Unity defers Destroy to the end of
        /// the frame. The update list is cleared even when the root was already null.
        /// </summary>
        void CloseResearch(){ if(researchRoot!=null){ researchRoot.SetActive(false); Destroy(researchRoot); researchRoot=null; } researchUpdates.Clear(); }
        /// <summary>
        /// Throttled to once every three unscaled seconds, so it keeps working while game time is
        /// paused. Setting researchRefreshAt to 0 forces the next call through.
        /// </summary>
        void RefreshResearch(){ if(researchRoot==null || Time.unscaledTime<researchRefreshAt) return; researchRefreshAt=Time.unscaledTime+3f; CacheResearchDashboard(); foreach(Action u in researchUpdates) u(); }
        /// <summary>
        /// Count from the most recent label pass, between BeginResidentLabels062 and
        /// EndResidentLabels062.
        /// </summary>
        public int HiddenResidentNames062 { get { return hiddenNameCount062; } }
        void BeginResidentLabels062()
        {
            nameLayout062.Clear(); hiddenNameCount062=0;
            // The stored preference is clamped to 0–3, so an out-of-range saved value still maps
            // to a defined mode.
            residentNames062=(ResidentNameMode062)Mathf.Clamp(PlayerPrefs.GetInt("DorteRel.Names062",0),0,3);
        }
        void PlaceResidentLabel062(Person person,ActorView view,bool refresh)
        {
            if(view.label==null) return;
            bool focused=person.id==selectedPerson;
            float ageScale=PopulationAgeScale(person),
                creatureSize=world.Trait(person,"Size");
            // Head height is 0.76 for humans, or the species' adult visual height plus 0.18.
            // Either is scaled by age scale and the Size trait.
            Vector3 head=view.root.transform.position+Vector3.up*(person.species==Species.Human?.76f:AdultVisualHeight(person.species)+.18f)*ageScale*creatureSize;
            Vector3 screen=cam.WorldToScreenPoint(head);
            // Within 32 pixels of the pointer, compared as squared distances.
            bool nearPointer=Input.mousePresent && ((Vector2)screen-(Vector2)Input.mousePosition).sqrMagnitude<32f*32f;
            // Orthographic cameras use the zoom threshold and perspective cameras a 20-unit
            // distance. Both also require namesToggle.
            bool closeEnough=(cam.orthographic ? zoom<18f : (head-cam.transform.position).sqrMagnitude<20f*20f) && namesToggle;
            // A positive screen z means the head is in front of the camera.
            bool candidate=screen.z>0f && NameLayoutRules062.Candidate(residentNames062,focused,nearPointer,closeEnough);
            // The focused resident's label skips the occlusion test.
            if(candidate && !focused && ResidentOccluded062(head)) candidate=false;
            view.label.text=person.name+(focused?"\n"+person.action:"");
            // Width is the text's preferred width plus 16, clamped to 64–250 canvas units, then
            // multiplied by scaleFactor for screen pixels. Preferred width 40 at scale 2 gives 64,
            // then 128 pixels.
            float width=Mathf.Clamp(view.label.preferredWidth+16,64,250), height=focused?46:25,scale=Mathf.Max(.1f,canvas.scaleFactor);
            // The box is centred horizontally on the head with its bottom at head height.
            LabelBox062 box=new LabelBox062(screen.x-width*scale/2f,screen.y,width*scale,height*scale);
            if(candidate)
            {
                // Reserves 112 or 174 scaled units at the bottom while the bottom bar is active,
                // otherwise 18.
                float reservedBottom=bottom!=null && bottom.activeInHierarchy ? (CompactDock?112f:174f)*scale : 18f*scale;
                // Failed placements are counted here for the grouped-names notice in
                // EndResidentLabels062.
                if(!nameLayout062.Place(box,Screen.width,Screen.height,reservedBottom,80f*scale,focused)){hiddenNameCount062++;candidate=false;}
            }
            view.label.gameObject.SetActive(candidate);
            if(!candidate) return;
            Vector2 local;
            // The label is positioned half its height above the head point, matching the box
            // reserved above.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(labels,new Vector2(screen.x,screen.y+height*scale/2f),null,out local);
            view.label.rectTransform.anchoredPosition=local; view.label.rectTransform.sizeDelta=new Vector2(width,height);
            ExperienceText061.SetColor(view.label,focused?(Color)new Color32(255,228,152,255):Color.white);
        }
        bool ResidentOccluded062(Vector3 head)
        {
            Vector3 eye=cam.transform.position;
            // Samples 12 points strictly between head and camera at i/13, skipping both ends.
            for(int i=1;i<=12;i++)
            {
                Vector3 p=Vector3.Lerp(head,eye,i/13f);
                // Cells are centred on integer coordinates, so the grid spans −0.5 to GridSize −
                // 0.5. Samples outside it are ignored.
                if(p.x<-.5f || p.z<-.5f || p.x>=world.GridSize-.5f || p.z>=world.GridSize-.5f) continue;
                int index=world.GridCell(p.x,p.z);
                if(world.Height(index)+.08f>p.y) return true;
                // Buildings only block within the first four samples, the part of the line nearest
                // the head, and up to 0.95 above the ground.
                if(i<=4 && world.BuildingAt(index)!=null && world.Height(index)+.95f>p.y) return true;
            }
            return false;
        }
        void EndResidentLabels062()
        {
            // Created once, lazily, and only after the labels container exists.
            if(crowdedNames062==null && labels!=null)
            {
                crowdedNames062=TextAt(labels,"",14,Color.white,24,185,330,30,TextAnchor.MiddleLeft); FitLine(crowdedNames062,10,14);
                crowdedNames062.gameObject.AddComponent<Outline>().effectColor=new Color(0,0,0,.85f);
            }
            if(crowdedNames062==null) return;
            // Shown only in Nearby mode and only when at least one name was hidden this pass.
            crowdedNames062.gameObject.SetActive(hiddenNameCount062>0 && residentNames062==ResidentNameMode062.Nearby);
            crowdedNames062.text=hiddenNameCount062+" names grouped - zoom or select";
        }
    }
}
