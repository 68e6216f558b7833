/*
 * Shows one shared speech bubble for a spoken line and records the line for both speaker and
 * listener. While the game is paused it fills a disk-backed cache of short remarks by asking a
 * local chat model about one villager at a time. The rest builds scene objects from colored
 * blocks: one material is cached per color, villagers and animals are assembled from body-part
 * blocks and then styling passes, and huts get optional props that start hidden. Each frame the
 * scene refresh runs under a profiler marker, and the cosmos is laid out as spheres for stars,
 * planets and moons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Unity.Profiling;

namespace DorteRel.Reborn {
    public partial class DorteRelGame : MonoBehaviour
    {
        /// <summary>
        /// Sizes, fills and times the shared bubble, passes the line to RememberVillageLine for
        /// both people and plays a voice effect. Returns at once when either person is missing or
        /// the line is blank.
        /// </summary>
        void ShowVillageLine(Person speaker, Person listener, string line, bool cached)
        {
            if (speaker == null || listener == null || string.IsNullOrWhiteSpace(line)) return;
            // The 156-character limit matches the cap that GenerateLibraryLine puts on cached
            // remarks.
            line = ConversationRules063.Clean(line, ConversationRules063.BubbleLimit);
            // The bubble is built on first use and then reused. Its bottom-center pivot lets later
            // height changes grow it upward from its anchor.
            if (speechRoot == null) {
                RectTransform p = Rect(labels, "Village speech", new Vector2(.5f,.5f), new Vector2(.5f,.5f), Vector2.zero, Vector2.zero);
                p.pivot = new Vector2(.5f,0);
                Fill(p, panel, false);
                speechRoot = p.gameObject;
                DockArrowGraphic tail = NativeUIRenderer063.Add<DockArrowGraphic>(At(p, "Speech tail", 0f, -12f, 24f, 16f));
                tail.color = panel; tail.raycastTarget = false;
                RectTransform tailRect = (RectTransform)tail.transform;
                tailRect.anchorMax = tailRect.anchorMin = new Vector2(.5f, 0f); tailRect.anchoredPosition = new Vector2(-12f, -12f);
                speechName063 = TextAt(p, "", 12, dim, 16f, 0f, 288f, 20f, TextAnchor.UpperLeft);
                // Rich text is off so that names and model-written lines containing angle-bracket
                // markup are shown literally.
                speechName063.supportRichText = false;
                speechText = TextAt(p, "", 18, ink, 16f, 12f, 288f, 84f, TextAnchor.UpperLeft);
                speechText.supportRichText = false;
            }
            RectTransform rect = (RectTransform)speechRoot.transform;
            // Width follows the label canvas less a 48 px margin, clamped to 220–340; for example,
            // a 300-wide canvas gives 252.
            float width = Mathf.Clamp(labels.rect.width - 48f, 220f, 340f);
            speechText.rectTransform.sizeDelta = new Vector2(width - 32f, 108f);
            speechText.text = line;
            // Each pass asks Clean for 12 fewer characters, never below 60, until the text fits in
            // 134 px. An overflowing 156-character line is retried at 144, 132 and so on, down to
            // 60 at most.
            while (speechText.preferredHeight > 134f && line.Length > 60) { line = ConversationRules063.Clean(line, Mathf.Max(60, line.Length - 12)); speechText.text = line; }
            // Height is the text height plus 48 px of padding, clamped to 94–182; for example, a
            // preferredHeight of 70 gives 118. The text area then gets height minus 45.
            float height = Mathf.Clamp(speechText.preferredHeight + 48f, 94f, 182f); rect.sizeDelta = new Vector2(width,height);
            speechText.rectTransform.sizeDelta = new Vector2(width - 32f, height - 45f);
            // Narrow bubbles allow 14 characters per name and wider ones 22, so the two names plus
            // the separator fit on the 20 px row.
            int nameLimit = width < 280f ? 14 : 22;
            speechName063.text = ConversationRules063.Clean(speaker.name,nameLimit)+"  /  "+ConversationRules063.Clean(listener.name,nameLimit);
            // The name row is placed at height - 31 so that it follows the resized bubble.
            speechName063.rectTransform.sizeDelta = new Vector2(width - 32f,20f); speechName063.rectTransform.anchoredPosition = new Vector2(16f, height - 31f);
            // The bubble shows for 0.045 s per character, clamped to 4.5–8 s; for example, 120
            // characters give 5.4 s. speechUntil also holds back TickVoiceLibrary until the bubble
            // has expired.
            speechPerson=speaker.id; speechWorld063=world; speechUntil=Time.unscaledTime+Mathf.Clamp(line.Length*.045f,4.5f,8f);
            // The speaker's record names both parties. The listener's record is phrased as
            // addressed to "me".
            RememberVillageLine(speaker, speaker.name + " to " + listener.name + ": " + line);
            RememberVillageLine(listener, speaker.name + " to me: " + line);
            // The last argument steps with id % 4 through .9, .98, 1.06 and 1.14, so villagers
            // next to each other sound different.
            PlayEffect("human", 3, .12f, LocalPan(speaker.x, speaker.z), .9f + (speaker.id % 4) * .08f);
        }

        /// <summary>
        /// Runs only while paused, with no bubble, comic speaker, menu, settings or conversation
        /// open, with local AI ready and every voice option on, and with no request in flight. It
        /// also waits until the throttle time has passed.
        /// </summary>
        void TickVoiceLibrary()
        {
            if(!paused || Time.unscaledTime<speechUntil || comicSpeaker!=null || !localAIReady || !localAIEnabled || !backgroundVoiceLibrary || !villageVoices || !SpeechAllowed || !surface || menuRoot.activeSelf || settingsRoot!=null || conversationRoot!=null || conversationRequest!=null || Time.unscaledTime<nextLibraryRequest) return;
            // The 30 s delay is set before anything else, so even an early return waits a full
            // interval. Generation stops once the library holds 320 entries.
            nextLibraryRequest=Time.unscaledTime+30f; LoadVoiceLibrary(); if(world.life.Count==0 || voiceLibrary.entries.Count>=320) return;
            // At most SoundActorBudget people are examined per tick.
            int examined=Mathf.Min(SoundActorBudget,world.life.Count);
            for(int i=0;i<examined;i++)
            {
                // libraryCursor persists across ticks, so the scan resumes round-robin where it
                // stopped. The uint casts keep the modulo non-negative even after the counter
                // wraps past int.MaxValue.
                Person p=world.life[(int)((uint)libraryCursor++ % (uint)world.life.Count)];
                if(!world.CanAmbientTalk063(p)) continue;
                ConversationFacts063 facts=world.ConversationFacts(p); int matches=0;
                // Counts the cached lines whose context key equals this person's current fact key.
                foreach(CachedVillageLine candidate in voiceLibrary.entries) if(candidate.context==facts.Key) matches++;
                // A context with fewer than two cached lines starts one request and ends the tick,
                // so only one request is ever started per tick. The current conversationGeneration
                // is passed so that a stale reply can be recognized.
                if(matches<2) { conversationRoutine=StartCoroutine(GenerateLibraryLine(p,world,facts,conversationGeneration)); return; }
            }
        }
        /// <summary>
        /// Sends a system prompt built from CharacterContext and a fixed instruction, then waits
        /// for the reply. A reply that is still relevant and valid is merged into the library, and
        /// the library is saved to disk.
        /// </summary>
        IEnumerator GenerateLibraryLine(Person person, WorldState state, ConversationFacts063 facts, int generation)
        {
            VillageChatRequest request=new VillageChatRequest{max_tokens=120,temperature=.8f}; request.messages.Add(new VillageMessage("system",CharacterContext(state,person)));
            request.messages.Add(new VillageMessage("user","Say one short remark about your current situation, under 24 words and 156 characters. No names, invented memories, personal possessions, completed actions or stage directions. Set intent none and targetPersonId -1."));
            // Setting conversationRequest makes TickVoiceLibrary skip its turn until this request
            // is cleared. The request times out after 14 s.
            LocalModelRequest web=new LocalModelRequest(LocalChatUrl,"POST"); conversationRequest=web;
            web.uploadHandler=new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonUtility.ToJson(request))); web.downloadHandler=new DownloadHandlerBuffer(); web.SetRequestHeader("Content-Type","application/json"); web.timeout=14;
            yield return web.SendWebRequest();
            // A generation change while waiting means the reply belongs to an outdated
            // conversation, so it is dropped.
            if(generation!=conversationGeneration){web.Dispose();yield break;}
            // The request and routine are cleared before validation, so a rejected reply does not
            // block later requests.
            string body=ModelContent063(web); web.Dispose(); if(conversationRequest==web)conversationRequest=null; conversationRoutine=null;
            StructuredVillageReply059 reply;
            // The reply is rejected if the world was replaced, the person died, their fact key
            // changed during the request, the reply fails validation, the intent is not "none", or
            // the speech exceeds 156 characters. A rejection sets a 60 s back-off instead of the
            // usual 30 s.
            if(world!=state || !state.IsLiving(person.id) || state.ConversationFacts(person).Key!=facts.Key || !ValidConversationReply063(state,person,facts,body,out reply) || reply.intent!="none" || reply.speech.Length>ConversationRules063.BubbleLimit) {nextLibraryRequest=Time.unscaledTime+60f;yield break;}
            // The new line is tagged with the era, context key, personality and scene it was
            // generated for. Lookups in TickVoiceLibrary match on context.
            VillageVoiceLibrary batch=new VillageVoiceLibrary(); batch.entries.Add(new CachedVillageLine{schema=2,era=(int)facts.era,context=facts.Key,personality=facts.personality,scenario=facts.scene.ToString(),line=ConversationRules063.Clean(reply.speech,ConversationRules063.BubbleLimit)});
            // Entries are removed from the front of the list, re-serializing after each removal,
            // until the JSON fits VoiceFileLimit063 bytes. The file is written to a .tmp path and
            // then swapped in with Replace or Move, so the previous file is replaced as a whole.
            // It is written as UTF-8 without a BOM, and any I/O error is only logged.
            MergeVoiceLibrary(batch); try{string updated=JsonUtility.ToJson(voiceLibrary);while(Encoding.UTF8.GetByteCount(updated)>VoiceFileLimit063 && voiceLibrary.entries.Count>0){voiceLibrary.entries.RemoveAt(0);updated=JsonUtility.ToJson(voiceLibrary);}string tempPath=VoiceLibraryPath+".tmp";File.WriteAllText(tempPath,updated,new UTF8Encoding(false));if(File.Exists(VoiceLibraryPath))File.Replace(tempPath,VoiceLibraryPath,null);else File.Move(tempPath,VoiceLibraryPath);}catch(Exception voiceError){Debug.LogWarning("Voice library save failed: "+voiceError.Message);}
        }

        /// <summary>
        /// Returns one shared material per color from palette. A cached entry that Unity reports as
        /// null, because it was destroyed, is rebuilt. The shader comes from the BlockWorld
        /// resource, falling back to Standard and then Diffuse.
        /// </summary>
        Material Mat(Color32 c)
        {
            Material existing;
            if (palette.TryGetValue(c, out existing) && existing != null) return existing;
            Shader shader = Resources.Load<Shader>("BlockWorld"); if (shader == null) shader = Shader.Find("Standard"); if (shader == null) shader = Shader.Find("Diffuse");
            Material m = new Material(shader);
            m.color = c;
            // Low glossiness is set only when the chosen shader has that property, since the
            // fallback shaders may lack it.
            if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", .06f);
            materials.Add(m);
            palette[c] = m;
            return m;
        }
        /// <summary>
        /// Builds an opaque color. The byte casts truncate out-of-range values instead of clamping
        /// them, so 300 becomes 44.
        /// </summary>
        static Color32 C(int r, int g, int b) { return new Color32((byte)r, (byte)g, (byte)b, 255); }
        /// <summary>
        /// Scales each channel by v and truncates, keeping alpha at 255. For example, (169,128,88)
        /// at .7 becomes (118,89,61).
        /// </summary>
        static Color32 Dark(Color32 c, float v) { return C((int)(c.r * v), (int)(c.g * v), (int)(c.b * v)); }

        GameObject Block(Transform par, string name, Vector3 pos, Vector3 scale, Color32 c)
        {
            // The aliased name, not the name passed in, selects the mesh and material and becomes
            // the object's name.
            name = SceneryAlias(name);
            GameObject go = new GameObject(name);
            go.transform.SetParent(par, false);
            go.transform.localPosition = pos;
            go.transform.localScale = scale;
            go.AddComponent<MeshFilter>().sharedMesh = SceneryMesh(name);
            go.AddComponent<MeshRenderer>().sharedMaterial = SurfaceMaterial(c, name);
            // Banners, but not banner poles, matched case-insensitively, get a depth of at least
            // max(width, .1) and a DorteRelBanner component.
            if (name.ToLowerInvariant().Contains("banner") && !name.ToLowerInvariant().Contains("pole")) { go.transform.localScale = new Vector3(scale.x, scale.y, Mathf.Max(scale.x, .1f)); go.AddComponent<DorteRelBanner>().Initialize(); }
            return go;
        }

        /// <summary>
        /// Uses a built-in sphere primitive with the cached color material. Its collider is
        /// destroyed, so the sphere never takes part in physics or raycasts.
        /// </summary>
        GameObject Sphere(Transform par, string name, Vector3 pos, float size, Color32 c)
        {
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            go.name = name;
            go.transform.SetParent(par, false);
            go.transform.localPosition = pos;
            go.transform.localScale = Vector3.one * size;
            go.GetComponent<Renderer>().sharedMaterial = Mat(c);
            UnityEngine.Object.Destroy(go.GetComponent<Collider>());
            return go;
        }

        /// <summary>
        /// The joint transform is the part that rotates. The limb hangs half its length below the
        /// pivot, so it swings about its top. legRest grows alongside legs so that their indices
        /// stay aligned.
        /// </summary>
        void AddLeg(ActorView a, Vector3 pivot, float length, float width, Color32 col)
        {
            // The foot sits just above the limb's bottom end and is pushed forward by 22% of the
            // width, in a darker shade of the limb color.
            Transform leg = new GameObject("Joint").transform;
            leg.SetParent(a.body, false);
            leg.localPosition = pivot;
            a.legs.Add(leg);
            a.legRest.Add(Quaternion.identity);
            Block(leg, "Limb", new Vector3(0, -length / 2f, 0), new Vector3(width, length, width), col);
            Block(leg, "Foot", new Vector3(0, -length + .06f, width * .22f), new Vector3(width * 1.05f, .12f, width * 1.4f), Dark(col, .7f));
        }

        /// <summary>
        /// Places a root at the person's ground height and builds base anatomy by body type. It
        /// then applies design or default styling passes, adds held tools for humans, sets the
        /// final scale and, unless previewOnly, adds a name label.
        /// </summary>
        ActorView MakeActor(Person p, LifeDesign draft = null, bool previewOnly = false)
        {
            // The phase is derived from the id, so actors created together do not start in step.
            ActorView actor = new ActorView { root = new GameObject(p.name), phase = p.id * .7f, renderedDesign = p.designId, skin = C(190, 145, 108) };
            actor.root.transform.SetParent(actors, false);
            actor.root.transform.position = new Vector3(p.x, world.Height(world.GridCell(p.x, p.z)), p.z);
            actor.last = actor.root.transform.position;
            actor.body = new GameObject("Anatomy").transform;
            actor.body.SetParent(actor.root.transform, false);
            Color32 coat = C(169, 128, 88);
            float size = 1f;
            Species body = WorldState.BodyBasis(p.species);
            if (body == Species.Human)
            {
                coat = C(190, 145, 108);
                // One of four shirt colors, chosen by id % 4.
                Color32 shirt = new[] { C(63, 126, 154), C(170, 91, 67), C(100, 142, 81), C(130, 104, 165) }[p.id % 4];
                Block(actor.body, "Torso", new Vector3(0, .79f, 0), new Vector3(.37f, .47f, .22f), shirt);
                Block(actor.body, "Head", new Vector3(0, 1.22f, 0), new Vector3(.34f, .34f, .33f), coat);
                Block(actor.body, "Hair", new Vector3(0, 1.38f, -.01f), new Vector3(.35f, .07f, .35f), C(67, 49, 37));
                // The loop runs for side -1 and then 1. Each pass adds a leg with a pivot at .56
                // and then an arm with a pivot at .99. legs therefore ends as left leg, left arm,
                // right leg, right arm, which is why legs[3] serves as the hand further down.
                for (int side = -1; side <= 1; side += 2)
                {
                    Block(actor.body, "Eye", new Vector3(side * .087f, 1.25f, .17f), new Vector3(.047f, .045f, .014f), C(39, 43, 44));
                    AddLeg(actor, new Vector3(side * .10f, .56f, 0), .52f, .15f, C(64, 79, 99));
                    AddLeg(actor, new Vector3(side * .25f, .99f, 0), .44f, .13f, coat);
                }
            }
            else
            {
                // h is body length along z, t is body thickness and head is head size. The switch
                // below overrides these defaults per body type.
                float h = body == Species.Chicken ? .44f : .83f, t = .36f, legLength = body == Species.Chicken ? .21f : .34f, head = .3f;
                bool flying = body == Species.Chicken, reptile = body == Species.Dinosaur, shelled = body == Species.Turtle;
                switch (body)
                {
                    case Species.Deer:
                        coat = C(153, 100, 65);
                        legLength = .53f;
                        break;
                    case Species.Wolf:
                        coat = C(112, 124, 133);
                        break;
                    case Species.Sheep:
                        coat = C(231, 228, 204);
                        t = .47f;
                        break;
                    case Species.Chicken:
                        coat = C(238, 229, 207);
                        h = .44f;
                        t = .33f;
                        legLength = .21f;
                        size = .85f;
                        break;
                    case Species.Rabbit:
                        coat = C(168, 148, 125);
                        h = .46f;
                        legLength = .18f;
                        size = .8f;
                        break;
                    case Species.Bear:
                        coat = C(106, 75, 52);
                        t = .52f;
                        h = 1.02f;
                        size = 1.3f;
                        break;
                    case Species.Boar:
                        coat = C(129, 94, 76);
                        t = .46f;
                        break;
                    case Species.Dinosaur:
                        coat = C(103, 146, 76);
                        h = .96f;
                        legLength = .52f;
                        size = 1.25f;
                        break;
                    case Species.Turtle:
                        coat = C(96, 132, 74);
                        t = .53f;
                        legLength = .13f;
                        size = .8f;
                        break;
                    case Species.Fox:
                        coat = C(208, 112, 60);
                        break;
                    case Species.Cow:
                        coat = C(216, 208, 184);
                        t = .46f;
                        h = 1.00f;
                        size = 1.12f;
                        break;
                }
                // The body is raised above the legs by roughly half its thickness; for example, a
                // sheep gives .34 + .47 × .49 ≈ .57.
                float bodyY = legLength + t * .49f;
                Block(actor.body, "Body", new Vector3(0, bodyY, 0), new Vector3(t, t, h), coat);
                // The neck is raised by .26 for chicken and dinosaur bodies and for deer, and by
                // .04 for all others.
                float neckY = bodyY + (flying || reptile || p.species == Species.Deer ? .26f : .04f);
                Block(actor.body, "Head", new Vector3(0, neckY, h * .55f), new Vector3(head, head, head), Dark(coat, .9f));
                for (int side = -1; side <= 1; side += 2)
                {
                    Block(actor.body, "Eye", new Vector3(side * head * .33f, neckY + .045f, h * .55f + head * .51f), new Vector3(.042f, .045f, .015f), C(29, 35, 39));
                    if (!flying && !reptile && !shelled)
                    {
                        float ear = p.species == Species.Rabbit ? .29f : .15f;
                        Block(actor.body, "Ear", new Vector3(side * .11f, neckY + head * .5f + ear * .4f, h * .53f), new Vector3(.075f, ear, .075f), Dark(coat, .84f));
                    }
                    // Chickens and dinosaurs get one leg per side at the body's center. All other
                    // animals get front and back legs at ±28% of body length, four legs in all.
                    AddLeg(actor, new Vector3(side * t * .34f, legLength, flying || reptile ? 0 : -h * .28f), legLength, .12f, Dark(coat, .68f));
                    if (!flying && !reptile) AddLeg(actor, new Vector3(side * t * .34f, legLength, h * .28f), legLength, .12f, Dark(coat, .68f));
                    if (flying) Block(actor.body, "Wing", new Vector3(side * t * .52f, bodyY, 0), new Vector3(.09f, .23f, .32f), Dark(coat, .85f));
                    if (p.species == Species.Deer || p.species == Species.Cow) Block(actor.body, "Horn", new Vector3(side * .11f, neckY + .26f, h * .52f), new Vector3(.06f, .21f, .06f), C(185, 167, 132));
                }
                // Chickens get a beak and comb, turtles a shell, and every other animal a muzzle
                // and tail. The dinosaur's tail is almost twice as long.
                if (flying)
                {
                    Block(actor.body, "Beak", new Vector3(0, neckY - .03f, h * .55f + head * .62f), new Vector3(.14f, .1f, .15f), C(223, 158, 59));
                    Block(actor.body, "Comb", new Vector3(0, neckY + .19f, h * .55f), new Vector3(.06f, .12f, .17f), C(184, 63, 51));
                }
                else if (shelled) Block(actor.body, "Shell", new Vector3(0, bodyY + .15f, 0), new Vector3(t * 1.1f, .25f, h * .87f), C(62, 91, 54));
                else
                {
                    Block(actor.body, "Muzzle", new Vector3(0, neckY - .065f, h * .55f + .19f), new Vector3(.19f, .13f, .22f), Dark(coat, .7f));
                    Block(actor.body, "Tail", new Vector3(0, bodyY, -h * .64f), new Vector3(.13f, .13f, reptile ? .52f : .28f), Dark(coat, .85f));
                }
                if (p.species == Species.Cow) Block(actor.body, "Patch", new Vector3(t * .505f, bodyY + .04f, -.1f), new Vector3(.017f, .24f, .32f), C(77, 65, 55));
            }
            // StyleFauna receives size by reference and may change it before any design scaling.
            StyleFauna(actor, p.species, ref size);
            // A draft design takes priority over the world's design. With a design, its size
            // multiplies the running size; without one, separate human and animal detailing passes
            // run.
            LifeDesign m = draft ?? world.Design(p);
            if (m != null) { StyleActor(actor, m); if (m.generated && p.species == Species.Human) StyleGeneratedHuman(actor, m, p); else StyleAnatomy(actor, m); ApplyGeneratedMesh(actor, m); size *= m.size; }
            else if (p.species == Species.Human) { StyleVillageHuman(actor, p); DetailVillageHuman(actor, p); } else { DetailVillageAnimal(actor, p); DistinctFauna(actor, p); SculptFauna(actor, p); RefineSpeciesShape(actor, p); }
            ConnectAnimalAnatomy(actor, p, m != null);
            // Animals without a design take their size from FaunaBodyScale, which replaces any
            // value set earlier.
            if (m == null && p.species != Species.Human) size = FaunaBodyScale(actor, p.species);
            RigMotionParts(actor);
            // The tools hang from legs[3], the right arm in the ordering above. All of them start
            // hidden.
            if (p.species == Species.Human && actor.legs.Count >= 4)
            {
                Transform hand = actor.legs[3];
                actor.heldAxe = new GameObject("Held axe");
                actor.heldAxe.transform.SetParent(hand, false);
                actor.heldAxe.transform.localPosition = new Vector3(0, -.39f, .08f);
                Block(actor.heldAxe.transform, "Handle", new Vector3(0, 0, .15f), new Vector3(.055f, .055f, .32f), C(130, 90, 53));
                Block(actor.heldAxe.transform, "Stone head", new Vector3(0, 0, .30f), new Vector3(.14f, .17f, .09f), C(145, 148, 144));
                actor.heldBucket = Block(hand, "Water vessel", new Vector3(0, -.51f, .06f), new Vector3(.21f, .22f, .19f), C(125, 89, 53));
                actor.heldWood = Block(hand, "Carried log", new Vector3(0, -.4f, .14f), new Vector3(.13f, .13f, .33f), C(143, 97, 54));
                actor.heldHammer = new GameObject("Held hammer");
                actor.heldHammer.transform.SetParent(hand, false);
                actor.heldHammer.transform.localPosition = new Vector3(0, -.39f, .08f);
                Block(actor.heldHammer.transform, "Handle", new Vector3(0, 0, .15f), new Vector3(.05f, .05f, .30f), C(130, 90, 53));
                Block(actor.heldHammer.transform, "Hammer head", new Vector3(0, 0, .29f), new Vector3(.23f, .13f, .12f), C(125, 132, 130));
                actor.heldHammer.SetActive(false); actor.heldAxe.SetActive(false); actor.heldBucket.SetActive(false); actor.heldWood.SetActive(false);
            }
            CreateActionProps(actor, p);
            // Records the masked military bits, the era and the role that this view was built
            // with.
            actor.renderedMilitary = p.sectorKnown & 0xF000;
            actor.renderedEra = p.themeEra; actor.renderedRole = p.themeRole;
            if (p.themeEra >= 3) StyleEraCitizen(actor, p);
            if (m != null) ApplyLifeParts(actor, m);
            // The body scale is applied last, after every styling pass has run.
            actor.body.localScale = Vector3.one * size;
            BindFunctionalPresentation061(actor, m);
            InitializeActorPresentation061(actor);
            // Preview actors return before a screen label is created.
            if(previewOnly)return actor;
            actor.label = Label(labels, p.name, 15, Color.white, TextAnchor.MiddleCenter);
            actor.label.raycastTarget = false;
            Outline labelOutline = actor.label.gameObject.AddComponent<Outline>();
            labelOutline.effectColor = new Color(0, 0, 0, .85f);
            labelOutline.effectDistance = new Vector2(1, -1);
            actor.label.rectTransform.sizeDelta = new Vector2(170, 39);
            return actor;
        }

        /// <summary>
        /// Builds and decorates the hut, then measures the combined renderer bounds and shrinks
        /// only the x and z scale so the model fits 94% of its footprint; it is never enlarged. For
        /// example, a footprint of 2 with bounds 2.5 wide gives a factor of 2 × .94 / 2.5 = .752.
        /// The .01 floor prevents division by zero.
        /// </summary>
        GameObject MakeHut(Hut h) { GameObject root=MakeHutRaw(h); DecorateArchitecture062(root,h); Renderer[] parts=root.GetComponentsInChildren<Renderer>(); if(parts.Length>0){Bounds bounds=parts[0].bounds;foreach(Renderer part in parts)bounds.Encapsulate(part.bounds);Vector3 scale=root.transform.localScale;scale.x*=Mathf.Min(1f,Mathf.Max(1,h.footprintWidth)*.94f/Mathf.Max(.01f,bounds.size.x));scale.z*=Mathf.Min(1f,Mathf.Max(1,h.footprintDepth)*.94f/Mathf.Max(.01f,bounds.size.z));root.transform.localScale=scale;} AddHouseBoundary(root,h);RegisterLivingBuilding062(root,h);return root; }
        /// <summary>
        /// The root is scaled to the footprint width and depth and to a height of 1.5, so the child
        /// block coordinates below are in unit-footprint terms.
        /// </summary>
        GameObject MakeHutRaw(Hut h)
        {
            GameObject go = new GameObject(h.name);
            go.transform.SetParent(buildings, false);
            go.transform.position = world.BuildingPosition(h);
            go.transform.localScale = new Vector3(Mathf.Max(1, h.footprintWidth), 1.5f, Mathf.Max(1, h.footprintDepth));
            // When a catalog structure is drawn, the default parts and the later styling passes
            // are all skipped.
            if (DrawCatalogStructure(go, h)) return go;
            Block(go.transform, "Foundation", new Vector3(0, .09f, 0), new Vector3(1.25f, .18f, 1.25f), C(122, 115, 101));
            Block(go.transform, "Walls", new Vector3(0, .6f, 0), new Vector3(1.05f, .95f, 1.05f), C(191, 155, 105));
            Block(go.transform, "Door", new Vector3(0, .36f, -.54f), new Vector3(.32f, .57f, .04f), C(94, 66, 45));
            for (int side = -1; side <= 1; side += 2)
            {
                // Two roof slabs, mirrored by side and tilted ±31° about z, meet in a gable over
                // the walls.
                Block(go.transform, "Roof", new Vector3(side * .32f, 1.14f, 0), new Vector3(.84f, .15f, 1.31f), C(137, 79, 52))
                    .transform.localRotation = Quaternion.Euler(0, 0, side * -31f);
                Block(go.transform, "Window", new Vector3(side * .34f, .76f, -.54f), new Vector3(.2f, .22f, .035f), C(75, 113, 137));
            }
            GameObject fire = new GameObject("Hearth glow");
            fire.transform.SetParent(go.transform, false);
            Block(fire.transform, "Stone hearth", new Vector3(.72f, .07f, 0), new Vector3(.35f, .14f, .35f), C(103, 106, 101));
            Block(fire.transform, "Embers", new Vector3(.72f, .18f, 0), new Vector3(.22f, .16f, .22f), C(245, 155, 63));
            // The hearth is shown only when the hut's hearth value is above zero.
            fire.SetActive(h.hearth > 0);
            GameObject pantry = new GameObject("Shared pantry");
            pantry.transform.SetParent(go.transform, false);
            Block(pantry.transform, "Crate", new Vector3(-.78f, .23f, .12f), new Vector3(.43f, .46f, .43f), C(142, 103, 62));
            Block(pantry.transform, "Band", new Vector3(-.78f, .24f, .12f), new Vector3(.45f, .07f, .45f), C(103, 77, 52));
            // The pantry, stall and goods are built inactive.
            pantry.SetActive(false);
            GameObject stall = new GameObject("Trading stall");
            stall.transform.SetParent(go.transform, false);
            Block(stall.transform, "Counter", new Vector3(1, .32f, .35f), new Vector3(.72f, .64f, .65f), C(132, 93, 55));
            Block(stall.transform, "Awning", new Vector3(1, 1.05f, .35f), new Vector3(.83f, .12f, .8f), C(102, 151, 118));
            foreach (float x in new[] { .7f, 1.3f })
                Block(stall.transform, "Post", new Vector3(x, .7f, .6f), new Vector3(.06f, .8f, .06f), C(95, 68, 47));
            GameObject goods = new GameObject("Goods");
            goods.transform.SetParent(stall.transform, false);
            Block(goods.transform, "Food basket", new Vector3(.84f, .76f, .35f), new Vector3(.22f, .24f, .28f), C(203, 167, 105));
            Block(goods.transform, "Timber stack", new Vector3(1.15f, .73f, .35f), new Vector3(.24f, .18f, .43f), C(118, 82, 46));
            Block(goods.transform, "Other supplies", new Vector3(1, .73f, .15f), new Vector3(.22f, .18f, .18f), C(156, 163, 154));
            stall.SetActive(false);
            // Huts of level 2 and above also get a chimney, a porch and two porch posts.
            if (h.level >= 2)
            {
                Block(go.transform, "Chimney", new Vector3(.28f, 1.36f, .25f), new Vector3(.21f, .55f, .22f), C(104, 105, 101));
                Block(go.transform, "Porch", new Vector3(0, .1f, -.76f), new Vector3(.72f, .18f, .45f), C(118, 85, 53));
                for (int side = -1; side <= 1; side += 2) Block(go.transform, "Timber post", new Vector3(side * .46f, .62f, -.55f), new Vector3(.1f, .95f, .09f), C(93, 63, 43));
            }
            HeritageHouse(go, h);
            EngineeringArt(go, h);
            StyleProceduralHouse(go,h);
            // The four bricks land on the corners: i = 0 to 3 gives (-.53,-.4), (.53,-.4),
            // (-.53,.4) and (.53,.4).
            if(h.brickReinforced)for(int i=0;i<4;i++)Block(go.transform,"Brick reinforcement",new Vector3(i%2==0?-.53f:.53f,.14f,i<2?-.4f:.4f),new Vector3(.22f,.28f,.38f),C(167,90,58));
            return go;
        }

        /// <summary>
        /// The profiler sample covers the core, transport and disaster sync and ends when the using
        /// block disposes it.
        /// </summary>
        void SyncScene()
        {
            using (SceneSample.Auto()) { SyncSceneCore(); SyncTransportVisuals(); SyncDisasterVisuals(); }
        }

        void SyncSceneCore()
        {
            // Terrain is rebuilt when its revision differs from the world's. On grids larger than
            // 240 it is rebuilt on every call.
            if (world.GridSize > 240 || terrainRevision != world.revision) RebuildTerrain();
            RefreshSceneryLod();
            DrawLifeOverview();
            SyncNestViews();
            SyncVisiblePopulation();
        }

        /// <summary>
        /// Creates a new Universe root and resets sun, planet and the orbital body list before
        /// filling them again.
        /// </summary>
        void BuildCosmos()
        {
            EnsureUniverse();
            cosmos = new GameObject("Universe").transform;
            sun = null;
            planet = null;
            orbitalBodies.Clear();
            for (int i = 0; i < universe.stars; i++)
            {
                // A lone star is drawn larger (3.8) than stars in a multi-star system (2.3). The
                // first star becomes the sun.
                Transform star = Sphere(cosmos, "Star " + (i + 1), StarPosition(i), universe.stars == 1 ? 3.8f : 2.3f, C(245, 177, 83)).transform;
                if (i == 0) sun = star;
            }
            for (int i = 0; i < universe.planets.Count; i++)
            {
                // The setup is validated before its radius, habitability and moon count are read.
                PlanetSetup s = universe.planets[i].setup; s.ValidateDynamics();
                // Diameter is 1.4 × radiusPercent / 100, so 150% gives 2.1. Habitable planets are
                // tinted green-grey. Every planet starts at the origin.
                Transform planetBody = Sphere(cosmos, s.name, Vector3.zero, 1.4f * s.radiusPercent / 100f, s.habitable ? C(94, 151, 129) : C(148, 132, 115)).transform;
                orbitalBodies.Add(planetBody);
                // planet remains null if universe.active matches no index.
                if (i == universe.active) planet = planetBody;
                for (int m = 0; m < s.moons; m++)
                {
                    Transform moon = Sphere(cosmos, "Moon " + (m + 1), Vector3.zero, .32f, C(162, 169, 175)).transform;
                    // Moons are parented to their planet first, so their local scale of .25 and
                    // their offsets of 1.1, 1.65, 2.2 and so on scale with the planet's size.
                    moon.SetParent(planetBody, true);
                    moon.localScale = Vector3.one * .25f;
                    moon.localPosition = new Vector3(1.1f + m * .55f, 0, 0);
                }
            }
            InitializeSpacePresentation061();
            // Called once with 0 after the bodies are created so their first layout is set before
            // play.
            AnimateCosmos(0);
        }
    }
}
