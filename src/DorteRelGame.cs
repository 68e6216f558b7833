/*
 * Declares the state of one part of the game's main MonoBehaviour, then builds and animates the
 * hand-held props of human residents and starts short particle effects at action sites.
 * CreateActionProps must run on an actor before AnimateEmbodied, because it creates the spear that
 * AnimateEmbodied checks for and stores the rest limb scales it multiplies from. AnimateEmbodied
 * then runs repeatedly, reading the person's action, work and infant state to choose which props
 * are visible and how the arms and body are posed. TickActionEffects empties the world's queue of
 * action visuals on each call and starts a capped number of coroutine effects; RentWorkParticles
 * hands out chip groups, reusing pooled ones where it can.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace DorteRel.Reborn
{
    public partial class DorteRelGame : MonoBehaviour
    {
        /// <summary>
        /// TickActionEffects starts no new effect while activeActionEffects is 12 or more.
        /// </summary>
        int activeActionEffects, bodyPickerPage;
        MaterialPropertyBlock cachedLivingWindowProperties062;
        static readonly Dictionary<string, Vector4>
            AtlasBorders = new Dictionary<string, Vector4>
            {
                { "Logo", new Vector4(.15f, .22f,
                    .15f, .16f) },
                { "Card", new Vector4(.018f, .055f,
                    .018f, .024f) },
                { "Life", new Vector4(.075f, .12f,
                    .075f, .09f) },
                { "Menu", new Vector4(.30f, .30f,
                    .30f, .42f) }
            };
        Button atlasPlayButton;
        Text atlasTooltipText;
        GameObject atlasTooltipRoot;
        string atlasTooltipOwner;

        GameObject speciesBrowser;
        RectTransform speciesResults;
        ScrollRect speciesScroll;
        Text speciesCountLabel;
        int calendarPage;
        RectTransform dockArrow;
        bool dockCollapsed;
        Button dockToggle;
        Text dockToggleText;
        ConversationMemory063 conversationMemory063;
        WorldState conversationMemoryWorld063;

        int partTransformMode;

        int partPickerPage, buildingPage;
        /// <summary>
        /// Era labels in WorldState.ConfigureEra's order, one for each era it starts.
        /// </summary>
        static readonly string[] EraNames = { "Present-day wildlife", "Jurassic", "Herders", "Ice Age", "Early hunter-gatherers", "Hunter-gatherers", "Late hunter-gatherers", "First farms", "River villages", "Bronze Age towns", "Iron Age towns" };
        int lifePage;
        RectTransform eventFeedRoot063, eventPanelRoot063, eventAlertRoot063;
        EventCardView063 eventAlertView063;
        Text eventFeedEmpty063, eventHistoryEmpty063, eventHistoryCount063;
        Button eventOlder063, eventNewer063, eventMemoryButton063;
        WorldState eventViewWorld063;
        bool eventMemoriesOnly063;
        string eventFeedSignature063, eventHistorySignature063;
        float nextEventRefresh063, eventAlertUntil063;
        const string ExperiencePreference061 = "DorteRel.Experience061.";
        /// <summary>
        /// Parallel to ExperienceDefaultKeys061: entry i's default key is the key at the same index
        /// (Pause uses Space, Forward uses W). Both arrays hold 13 entries and must be changed
        /// together.
        /// </summary>
        static readonly string[] ExperienceActions061 = { "Pause", "Camera mode", "Forward", "Back", "Left", "Right", "Rise", "Descend", "Look", "Fast movement", "Fine camera", "Follow", "Vehicle controls" };
        static readonly KeyCode[] ExperienceDefaultKeys061 = { KeyCode.Space, KeyCode.O, KeyCode.W, KeyCode.S, KeyCode.A, KeyCode.D, KeyCode.E, KeyCode.Q, KeyCode.R, KeyCode.LeftShift, KeyCode.LeftAlt, KeyCode.F, KeyCode.LeftControl };
        int chroniclePage061, civilizationIndex061, destinationPlanet061;
        bool experienceReducedMotion061, experienceRunsBehind061;
        string pendingExperienceKey061;
        Text experienceBody061, experienceStatus061;
        Func<string> experienceReport061;
        float experienceRefreshAt061;
        float nextNotification061;
        FaithDefinition062 faithDraft062;
        int faithCatalogPage062;
        bool faithOverlay062;
        /// <summary>
        /// The scale of a creature's model in the world.
        /// </summary>
        const float InhabitantScale = .38f;
        Mesh faunaVolume;
        const double GenerationFrameBudgetMilliseconds = 6;
        bool saveBusy, persistenceLoading, persistenceReady;
        float nextAutosaveAt;
        int saveSlot;
        Task fileWrite;

        int powersPage;

        Text performanceReadout; float nextPerformanceReadout, frameSampleSeconds; int frameSampleCount; float frameSampleWorst; const int SoundVoiceLimit = 10, SoundActorBudget = 24;
        // A second AmbientNames, left out; DorteRelGame.Fields.cs holds the clip names the audio code loads: static readonly string[] AmbientNames = { "Wind and insects","Rain and rustling cover","Village voices","City chatter and traffic","Space station ambience", "Tropical forest voices","Desert wind","Arctic wind","Growing tree settlement","Civilized high-rise settlement" };
        Button soundButton; GameObject audioSettings; float audioPollAt, musicHoldUntil, nextCreatureCue, nextWorkCue, nextStepCue, nextMilestoneCue, nextDeathCue; int musicIndex, actorCursor, audioBirths, audioHomes, audioDeaths, audioResearch;
        WorldState audioWorld; bool audioSurface;
        Font font; GameObject menuRoot, top, bottom, inspectRoot, logRoot, ruleRoot, cosmicRoot;
        RectTransform ui, labels, toolRow, catRow;
        Text hudTitle, hudCount, hudTime, playText, infoTitle, infoText, toast, brushText, menuToast, spaceText;
        Button followButton;
        int detailsPage;
        ScrollRect inspectorScroll;
        Button borderButton; Text followText;
        bool showChronicle, graphicsVSync;
        float displayDeadline;
        int previousWidth, previousHeight;
        FullScreenMode previousMode;
        GameObject displayConfirm; Text displayCountdown;

        GameObject tutorialRoot061;
        Text tutorialTitle061, tutorialBody061;
        int tutorialStep061;
        bool tutorialPaused061, tutorialResumed061, tutorialSystems061, tutorialHistory061;
        Vector3 tutorialStartFocus061;
        float tutorialStartZoom061;
        /// <summary>
        /// Parallel to TutorialBodies061; both hold nine entries, one per tutorial step.
        /// </summary>
        static readonly string[] TutorialTitles061 = { "Follow a resident", "Control pace", "Move through the world", "Change your perspective", "Mark terrain", "Inspect the world", "Read the history", "Open any menu", "Use the complete program" };
        static readonly string[] TutorialBodies061 = { "The camera is on a resident who is already working. Watch the village above them, then choose Next.", "The world paused automatically. Play, pause, and the time controls change only the world clock.", "Use the four movement controls yourself until the lesson recognizes Forward, Back, Left, and Right.", "Briefly use Look with the right mouse button. Nothing is moved or changed.", "Select Erase, then drag across loose terrain. A highlight shows what your click will change.", "Choose Inspect and select a person or object. Details, conditions, relationships, and history are now available.", "Read the recent event, open the complete clickable history, then close it.", "Now try Power, Tasks, Civilization, Records, Identity, Settings, and Laws on your own.", "The complete program includes careers, villages, characters, civilization and identity records, history, comics, powers, settings, and optional local conversation." };
        GameObject quickMenu;

        float toastUntil;

        GameObject noticePlate;

        int themedPage;

        bool directHistorical;
        const string ImmersionPrefs061 = "DorteRel.Immersion061.";
        float immersionSaveAt061; bool immersionDirty061, immersionInitialized061, cameraReady061, cinematic061, photoMode061, photoWasPaused061, capturePending061, photoExitRequested061, reducedMotion061;
        WorldState immersionWorld061, photoWorld061;
        Canvas presentationCanvas061;
        GameObject photoControls061, cinemaTop061, cinemaBottom061;
        Text photoStatus061;
        RoamWorldSurface061 roamSurface061;
        Vector3 spaceCameraPosition061, spaceCameraTarget061;
        float spaceCameraSize061;
        bool spaceCameraOverride061;
        int retainedDeaths061;
        bool generatingScore061;
        static readonly string[] ScoreKeys061 = { "births", "deaths", "standingBuildings58", "cities", "researchLevel57", "edmValue", "faiths60", "lives" };
        static readonly string[] SoundEraNames061 = { "No recognized civilization", "Settlement Era", "Village Era", "World War I", "World War II", "Cold War to Commercial Service", "Modern Aviation", "Space Age" };
        int soundEra061;
        float nextEraTexture061;
        Transform transportBuildings061;
        int vehicleScan061;
        /// <summary>
        /// Builds each human actor's tool props once, all hidden. Actors that are not human, or
        /// that have fewer than four legs, get none, because legs[3] serves as the holding hand and
        /// legs[1] is posed later. The rest limb scales stored here let AnimateEmbodied shrink the
        /// limbs for infants without compounding the scale from frame to frame.
        /// </summary>
        void CreateActionProps(ActorView a, Person p)
        {
            if (p.species != Species.Human || a.legs.Count < 4) return;
            a.actionLimbScales = new Vector3[a.legs.Count];
            for (int i = 0; i < a.legs.Count; i++) a.actionLimbScales[i] = a.legs[i].localScale;
            // Props parented to this limb follow its rotation, so the arm poses in AnimateEmbodied
            // swing the tools with it.
            Transform hand = a.legs[3];
            // The spear is an empty root holding two blocks, so a single SetActive call on the
            // root shows or hides the shaft and the point together.
            a.spear = new GameObject("Hunting spear"); a.spear.transform.SetParent(hand, false); a.spear.transform.localPosition = new Vector3(0, -.4f, .05f);
            Block(a.spear.transform, "Spear shaft", new Vector3(0, 0, .34f), new Vector3(.045f, .045f, .9f), C(123, 87, 50));
            // Every prop starts inactive; AnimateEmbodied decides visibility on each call.
            Block(a.spear.transform, "Spear point", new Vector3(0, 0, .84f), new Vector3(.075f, .065f, .19f), C(165, 170, 164)); a.spear.SetActive(false);
            a.pick = new GameObject("Work pick"); a.pick.transform.SetParent(hand, false); a.pick.transform.localPosition = new Vector3(0, -.4f, .05f);
            Block(a.pick.transform, "Pick handle", new Vector3(0, 0, .18f), new Vector3(.05f, .05f, .4f), C(123, 87, 50));
            Block(a.pick.transform, "Pick head", new Vector3(0, 0, .38f), new Vector3(.32f, .06f, .08f), C(133, 145, 150)); a.pick.SetActive(false);
            // The bowl and the rod are single blocks, so the GameObject that Block returns is
            // itself the prop that gets toggled.
            a.bowl = Block(hand, "Food bowl", new Vector3(0, -.42f, .12f), new Vector3(.22f, .09f, .2f), C(167, 112, 71)); a.bowl.SetActive(false);
            a.rod = Block(hand, "Fishing rod", new Vector3(0, -.39f, .45f), new Vector3(.035f, .035f, 1.1f), C(146, 111, 66)); a.rod.SetActive(false);
            // The wrap is parented to the body rather than the hand, so it follows the sideways
            // infant pose set later.
            a.swaddle = Block(a.body, "Infant wrap", new Vector3(0, .65f, 0), new Vector3(.45f, .65f, .32f), C(222, 209, 170)); a.swaddle.SetActive(false);
        }

        /// <summary>
        /// Sets prop visibility, then writes poses in a fixed order where later sections overwrite
        /// earlier ones: the attack swing replaces the work pose, the care pose replaces both arms,
        /// and the infant pose replaces the body rotation. Returns early until CreateActionProps
        /// has created the spear.
        /// </summary>
        void AnimateEmbodied(ActorView a, Person p, bool moving)
        {
            if (p.species != Species.Human || a.legs.Count < 4 || a.spear == null) return;
            // A resident counts as working only while standing still and holding a work action or
            // remaining career or civic work.
            bool working = (!string.IsNullOrEmpty(p.workAction) || p.careerWorkRemaining > 0 || p.civicWorkRemaining061 > 0) && !moving;
            // Combat is active in the three seconds before militaryCombatAt. For example, at time
            // 10 a combat at 12 qualifies, while one at 14 does not.
            bool combat = p.militaryCombatAt > world.time && p.militaryCombatAt - world.time <= 3f;
            bool attacking = !moving && ((p.action == "Hunting" && p.attackVictim >= 0) || combat);
            WorkGesture gesture = a.cachedGesture061;
            // Civic work overrides the cached gesture: BuildProject gives Build, Study or
            // CourtReview gives Study, and any other civic task gives Trade.
            if (p.civicWorkRemaining061 > 0)
                gesture = p.civicTask061 == CivicTask061.BuildProject ? WorkGesture.Build :
                    (p.civicTask061 == CivicTask061.Study || p.civicTask061 == CivicTask061.CourtReview ? WorkGesture.Study : WorkGesture.Trade);
            // The per-actor phase offsets each actor's cycle so that nearby workers do not swing
            // in step. h stays within plus or minus intensity.
            float intensity = MotionIntensity061, cycle = a.presentationClock061 * 8 + a.phase, h = Mathf.Sin(cycle) * intensity;
            a.spear.SetActive((p.action == "Hunting" || combat) && p.spear > 0);
            a.pick.SetActive(gesture == WorkGesture.Mine && p.axe > 0);
            a.bowl.SetActive(gesture == WorkGesture.Eat && !moving);
            a.rod.SetActive(gesture == WorkGesture.Fish && WorldState.ItemCount(p, Supply.FishingRod) > 0);
            // The axe appears for chopping, or as the fallback weapon when hunting with no spear.
            if (a.heldAxe != null) a.heldAxe.SetActive(p.axe > 0 && (gesture == WorkGesture.Chop || (p.action == "Hunting" && p.spear <= 0)));
            // Held wood is only ever hidden here, never shown again.
            if (a.heldWood != null && working) a.heldWood.SetActive(false);
            if (a.heldHammer != null) a.heldHammer.SetActive(p.hammer > 0 && (gesture == WorkGesture.Build || gesture == WorkGesture.Craft));
            if (working)
            {
                // Default lift for gestures without a case below, such as Trade.
                float lift = -35f + h * 40f;
                switch (gesture)
                {
                    case WorkGesture.Chop:
                    case WorkGesture.Mine:
                    case WorkGesture.Build:
                    case WorkGesture.Craft:
                        // Heavy-tool gestures swing hardest. With intensity 1 and h = 0.5, lift =
                        // -65 + 32.5 = -32.5, and the body leans forward with a yaw wobble.
                        lift = -65f + h * 65f; a.body.localRotation = a.bodyRestRotation061 * Quaternion.Euler((8f + h * 5f) * intensity, h * 8f, 0); break;
                    case WorkGesture.Gather:
                    case WorkGesture.Farm:
                        // Gathering and farming bend the body further forward, about 24 degrees,
                        // with a smaller arm swing.
                        a.body.localRotation = a.bodyRestRotation061 * Quaternion.Euler((24f + h * 7f) * intensity, 0, 0); lift = -30f + h * 20f; break;
                    case WorkGesture.Eat:
                    case WorkGesture.Drink:
                        lift = -75f + h * 15f; break;
                    case WorkGesture.Fish:
                        // Fishing uses a quarter-speed sine that ignores h, so its bob is scaled
                        // by intensity only once, at the arm rotation below.
                        lift = -50f + Mathf.Sin(cycle * .25f) * 8f; break;
                    case WorkGesture.Care: lift = -65f + Mathf.Sin(cycle * .3f) * 6f; break;
                    // Study holds the arms still at a fixed angle.
                    case WorkGesture.Study: lift = -55f; break;
                }
                // The hand limb takes the full lift and legs[1] takes 70 percent of it, with
                // mirrored rolls. h already carries intensity and the lift is multiplied by
                // intensity again here, so swings shrink quickly as intensity drops.
                a.legs[3].localRotation = a.legRest[3] * Quaternion.Euler(lift * intensity, 0, -12f * intensity);
                a.legs[1].localRotation = a.legRest[1] * Quaternion.Euler(lift * .7f * intensity, 0, 12f * intensity);
                if (a.head != null) a.head.localRotation = a.headRest061 * Quaternion.Euler(18f * intensity, 0, 0);
            }
            if (attacking)
            {
                // In combat the swing completes 0.55 s into the three-second window: with combatAt
                // 12 and time 9.275, progress is 0.5. For hunting, progress is the fraction of
                // time from attackStarted to attackReady; the 0.01 floor avoids division by zero
                // when the two are equal.
                float progress = combat
                    ? Mathf.Clamp01((world.time - p.militaryCombatAt + 3f) / .55f)
                    : Mathf.Clamp01((world.time - p.attackStarted) / Mathf.Max(.01f, p.attackReady - p.attackStarted));
                // Squaring progress makes the strike accelerate. At progress 0.5 the angle is -115
                // + 150 × 0.25 = -77.5 degrees.
                a.legs[3].localRotation = a.legRest[3] * Quaternion.Euler(Mathf.Lerp(-115, 35, progress * progress) * intensity, 0, 0);
                a.body.localRotation = a.bodyRestRotation061 * Quaternion.Euler(progress * 12 * intensity, Mathf.Sin(progress * Mathf.PI) * 12 * intensity, 0);
            }
            // The care pose uses fixed angles that are not scaled by intensity, and it replaces
            // any work or attack arm rotation.
            if (p.careInfant >= 0 || p.action == "Nursing infant")
            {
                a.legs[1].localRotation = a.legRest[1] * Quaternion.Euler(-65, 0, 30); a.legs[3].localRotation = a.legRest[3] * Quaternion.Euler(-65, 0, -30);
            }
            bool infant = world.IsInfant(p);
            a.swaddle.SetActive(infant);
            // The cradle is created the first time the person is an infant and is kept afterwards;
            // only its visibility changes.
            if (infant && a.cradle == null)
            {
                a.cradle = new GameObject("Infant cradle"); a.cradle.transform.SetParent(a.root.transform, false);
                Block(a.cradle.transform, "Cradle mattress", new Vector3(-.68f, .1f, 0), new Vector3(1.55f, .16f, .65f), C(205, 180, 133));
                for (int i = -1; i <= 1; i += 2) Block(a.cradle.transform, "Cradle rail", new Vector3(-.68f, .24f, i * .37f), new Vector3(1.65f, .24f, .08f), C(128, 88, 52));
            }
            // The cradle shows only for an infant that nobody is carrying and whose action is
            // resting in the cradle.
            if (a.cradle != null) a.cradle.SetActive(infant && p.carriedBy < 0 && p.action == "Resting in cradle");
            if (infant)
            {
                // The infant lies on its side, and this assignment discards any lean set by the
                // work or attack sections.
                a.body.localRotation = Quaternion.Euler(0, 0, 75);
                a.body.localPosition = new Vector3(0, .18f, 0);
            }
            // Scales are recomputed from the stored rest values on every call, so switching
            // between infant and adult never compounds them.
            for (int i = 0; i < a.legs.Count; i++) a.legs[i].localScale = a.actionLimbScales[i] * (infant ? .55f : 1);
        }
        /// <summary>
        /// Returns an active group of four chips placed at pos under the landscape. Null pool
        /// entries are skipped, and in Unity a destroyed object also compares equal to null. A new
        /// group is built only when the pool yields nothing usable.
        /// </summary>
        Transform RentWorkParticles(Vector3 pos, Color32 color)
        {
            Transform p = null;
            while (workParticlePool.Count > 0 && p == null) p = workParticlePool.Dequeue();
            if (p == null)
            {
                p = new GameObject("Work particles").transform;
                for (int i = 0; i < 4; i++) Block(p, "Chip", Vector3.zero, Vector3.one * .045f, color);
            }
            p.SetParent(landscape, false); p.localPosition = pos; p.localRotation = Quaternion.identity; int n = 0;
            // The material is set again on every rent, so a pooled group can be reused with a
            // different color. Children are laid out in a row: n - 1.5 for n = 0 to 3 gives
            // offsets of -0.12, -0.04, 0.04 and 0.12.
            foreach (Transform c in p) { c.localPosition = new Vector3((n++ - 1.5f) * .08f, .18f, .1f); c.GetComponent<Renderer>().sharedMaterial = Mat(color); }
            p.gameObject.SetActive(true); return p;
        }

        /// <summary>
        /// Drains the entire queue on every call, so visuals that are not played are dropped, not
        /// deferred. Death visuals are always dropped. Every visual is also dropped while there is
        /// no surface, the menu is open, motion intensity is zero or less, or speed exceeds 2.
        /// </summary>
        void TickActionEffects()
        {
            // Because the check post-decrements, the values 4, 3, 2 and 1 pass and the fifth
            // candidate sees 0, so at most four effects start per call.
            int startsLeft = 4;
            while (world.actionVisuals.Count > 0)
            {
                WorldState.ActionVisual v = world.actionVisuals.Dequeue();
                if (v.kind == "Death" || !surface || menuRoot.activeSelf ||
                    MotionIntensity061 <= 0 || speed > 2) continue;
                // A started effect also requires fewer than 12 active effects and the action
                // cell's grid position to be in view.
                if (startsLeft-- <= 0 || activeActionEffects >= 12 ||
                    !ActorInView(world.GridX(v.cell), world.GridZ(v.cell))) continue;
                StartCoroutine(ActionEffectVisual(v));
            }
        }
    }
}
