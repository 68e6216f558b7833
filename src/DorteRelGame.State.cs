/*
 * Declares, with no methods, the rest of the state the partial DorteRelGame MonoBehaviour keeps
 * between frames: the world and universe being shown, the scene roots and camera, the menu, wizard,
 * workshop and studio pages, the conversation and loading screens, and the timers of the
 * incremental rebuilds. Fields hold their type's default until the game sets them; a null root
 * or panel means that view is closed. Lists that are indexed in pairs (KeyActions with
 * DefaultKeys) must keep the same length and order.
 */
using System.Collections.Generic;
using Unity.Profiling;
using UnityEngine;
using UnityEngine.UI;

namespace DorteRel.Reborn
{
    public partial class DorteRelGame : MonoBehaviour
    {
        const string LocalChatUrl = "http://127.0.0.1:8080/v1/chat/completions", PreferencePrefix = "DorteRel.Village.Key.", ProceduralMusicKey061 = ImmersionPrefs061 + "ProceduralMusic";
        /// <summary>
        /// One simulation step is the world's own step; the population view and the HUD refresh
        /// every .18 s.
        /// </summary>
        const float PopulationViewInterval = .18f, SimulationStepSeconds = WorldState.SimulationStepSeconds;
        /// <summary>
        /// HomeSectorSize is the side of a home-index sector in cells; TrainPuffLimit062 sizes the
        /// puff pool (four vertices a puff); VoiceFileLimit063 caps the voice library file in bytes.
        /// </summary>
        const int HomeSectorSize = 16, TrainPuffLimit062 = 64, VehicleMeshCacheLimit062 = 256, VoiceFileLimit063 = 1 << 20;
        static readonly ProfilerMarker TickSample = new ProfilerMarker("DorteRel.SimulationTick"), UndoSample = new ProfilerMarker("DorteRel.CaptureEdit"), SceneSample = new ProfilerMarker("DorteRel.SyncScene"), PlacementSample = new ProfilerMarker("DorteRel.ApplyPlacement");
        /// <summary>
        /// Parallel to DefaultKeys: action i starts bound to key i. Bindings are saved by action
        /// name, so the order is the order of the rows in the controls list.
        /// </summary>
        static readonly string[] KeyActions = { "Move forward", "Move back", "Move left", "Move right", "Orbit left", "Orbit right", "Mouse look", "Pause", "Camera", "Talk", "Settings" };
        static readonly KeyCode[] DefaultKeys = { KeyCode.W, KeyCode.S, KeyCode.A, KeyCode.D, KeyCode.Q, KeyCode.E, KeyCode.L, KeyCode.Space, KeyCode.C, KeyCode.T, KeyCode.F10 };
        /// <summary>
        /// Parallel to KeyActions: the Accessibility shortcut (ExperienceActions061) whose key also
        /// counts as that village key, so a rebound shortcut acts where the village key is read;
        /// the orbit keys descend and rise in flight. Null where there is none.
        /// </summary>
        static readonly string[] KeyShortcuts061 = { "Forward", "Back", "Left", "Right", "Descend", "Rise", "Look", "Pause", "Camera mode", null, null };
        /// <summary>
        /// Index i is scenario i of Scenario(i) and preset i of Preset(i).
        /// </summary>
        static readonly string[] ScenarioNames = { "Mixed village", "Forest wildlife", "Pasture herds", "Island settlement", "Frozen frontier", "Ancient continent", "Farming valley", "Deep woodland", "Desert oasis", "Twin worlds", "Three worlds", "Empty world" };
        static readonly string[] SystemNames = { "Single world", "Twin living worlds", "Binary stars", "Five planets", "Four-star cluster", "Empty system" };
        /// <summary>
        /// traitGroups follows TraitGroup's numbering and FunctionalRoleNames the order of
        /// LifePartFunction.
        /// </summary>
        static readonly string[] traitGroups = { "All traits", "Activity & habitat", "Movement & combat", "Needs & recovery", "Life cycle", "Mind & learning", "Other" };
        static readonly string[] FunctionalRoleNames = { "Decorative", "Leg", "Eye", "Ear", "Plant mouth", "Meat jaw", "Wing", "Armour", "Weapon", "Digestive organ", "Omnivore mouth" };
        /// <summary>
        /// groundColors is indexed by Ground, faithMapColors062 by faith palette 0–7. dye entry 0
        /// is the Default swatch and is never used as a colour.
        /// </summary>
        static readonly Color32[] groundColors = { C(51, 104, 147), C(208, 186, 129), C(119, 161, 89), C(53, 112, 64), C(126, 130, 135), C(222, 234, 240) };
        static readonly Color32[] faithMapColors062 = { C(178, 191, 186), C(112, 159, 137), C(192, 112, 78), C(137, 115, 79), C(105, 140, 174), C(208, 177, 104), C(198, 189, 167), C(169, 140, 178) };
        static readonly Color32[] dye = { C(143, 114, 78), C(150, 62, 48), C(196, 150, 62), C(58, 74, 122), C(96, 122, 64), C(92, 66, 46), C(226, 220, 204) };
        static readonly Color[] studioPalette = { new Color(.89f, .86f, .8f), new Color(.56f, .45f, .31f), new Color(.35f, .26f, .18f), new Color(.59f, .24f, .19f), new Color(.77f, .59f, .24f), new Color(.38f, .48f, .25f), new Color(.23f, .29f, .48f), new Color(.16f, .16f, .17f) };

        /// <summary>
        /// Internal because FlamePulse and the roaming surface read the game's world.
        /// </summary>
        internal WorldState world;
        UniverseData universe, universeDraft;
        bool sessionStarted, loadingActive, paused, surface, showPerformanceStats;
        Camera cam;
        Canvas canvas;
        Light worldSun;
        Transform landscape, buildings, actors, props, cosmos, planet, sun, livingWeather, atmosphereClouds;
        GameObject settingsRoot, workshopRoot, researchRoot, conversationRoot, experienceBar;
        RectTransform menuFrame, menuBody, starBackdrop, viewport, dragGhost;
        Texture2D dockCustomIcon;
        Sprite villagePanel;

        Tool selected, placementTool, brushTool;
        GameObject marker, placementModel;
        bool painting, placementAttached, follow, largeUndoOptIn;
        float lastPaintTime, placementBuildAt, brushRefreshAt;
        Button largeUndoButton;
        int activeDesign, effectEpoch, activePowerEffects;
        WorldEditCheckpoint activeTerrainEdit;
        bool terrainUndoOverflow;

        float accumulator, displayTimer, largestSimulationSlice, simulationReportWindow, achievedSimulationSpeed, simulationWindowProgress, requestedTimeThrottled, lastSimulationMilliseconds;
        bool simulationCycleActive, simulationSnapshotRequested;
        string simulationError;
        long completedSimulationTicks;
        int seenBirths, seenHomes;

        bool villageCamera, freeRoam, freeLooking, orbitLooking, holdFreeLook, menuWasPaused;
        float orbitYaw, roamYaw, roamPitch;
        Vector3 roamPosition;
        Text cameraModeText;

        int wizardPage, wizardPlanet;
        Text wizardNotice, planetStatus, saveManagerStatus;
        float nextWizardStatus;
        ProbabilitySettings creationProbability;
        bool probabilityCustom, societyPerks;
        int societyTraitPage, societyGroup;

        LifeDesign draft;
        ActorView previewActor;
        Camera previewCamera;
        RenderTexture previewTexture;
        RawImage previewImage, studioPadImage;
        float previewYaw, previewClock;
        bool workshopModelDirty, editingAdvanced, studioSnap, studioWalk, studioEyedropper, studioLinked, studioDragging;
        int libraryPage, studioMode, anatomyPage, preyPage, traitWorkshopPage, studioPaintScope, studioLifeSection, studioHistoryAt, studioLastSavedId;
        RectTransform studioRoot, studioList, studioInspector, studioViewport, studioGizmoLayer, studioSelectionBox, studioPadCursor;
        Text workshopStatus, studioHex, studioSelectionText;
        Texture2D studioColourPad, studioHueStrip;
        Image studioSwatch;
        float studioHue, studioNextBuild, studioDragUnit;
        Transform studioSelectedTransform;
        LifePart studioAttachPending;
        Vector3 studioPan, studioCentre, studioDragValue;
        Vector2 studioDragDirection, studioDragStart;

        Person conversationPerson;
        WorldState conversationWorld;
        int conversationGeneration;
        Text conversationStatus, conversationSuggestionText;
        InputField conversationInput;
        RectTransform conversationHistory063;
        float conversationHistoryWidth063;
        ScrollRect conversationScroll;
        Button conversationAccept, conversationSend;
        StructuredVillageReply059 conversationSuggestion;
        string conversationSuggestionContext063;
        Coroutine conversationRoutine;
        LocalModelRequest conversationRequest;
        bool localAIReady, localAIStarting;
        System.Diagnostics.Process ownedAI, aiInstaller;
        float nextVoiceConnect;

        GameObject loadingCanvas;
        RectTransform loadingPulse;
        Text loadingStage, loadingHint, loadingPercent;
        Button loadingCancelButton;
        bool loadingCancellable, loadingCancellationRequested;

        bool villageVoices = true, voicesWereFast, comicCached;
        float speechUntil, nextVillageVoice, nextCachedVoice, nextLibraryRequest, comicReplyAt;
        GameObject speechRoot;
        Text speechText, speechName063, voiceToggleText, bindingNotice;
        WorldState speechWorld063, comicWorld;
        string waitingBinding, comicPrevious;
        Person comicSpeaker, comicListener;
        VillageVoiceLibrary voiceLibrary;
        int voiceCursor, cachedLineCursor, libraryCursor;
        /// <summary>
        /// Sources the Spatial sound button re-weights; the first ambientSources061.Count are
        /// ambient.
        /// </summary>
        readonly List<AudioSource> audioSources061 = new List<AudioSource>(), ambientSources061 = new List<AudioSource>();

        RectTransform visualContent, visualTabs, objectTabs063;
        Person displayedPerson;
        WorldState personInspectorWorld063, objectInspectorWorld;
        Tile objectInspectorTile;
        float inspectorY, nextInspectorSignature063, nextObjectSignature063;
        bool inspectorTraitsOpen;
        int inspectorTraitGroup, inspectorTraitPage, personDetails063, researchPage063, familyPage063, inventoryPage063, objectInspectorPage063, objectResourcePage063;

        ResearchViewState[] researchStates;
        float researchRefreshAt;
        Text crowdedNames062, worldSystemsText059;
        int hiddenNameCount062, worldSystemsPage059, searchCursor061, searchPage061, searchStage061;
        bool searchActive061;
        float worldSystemsRefresh059;
        WorldState searchWorld061, worldSystemsWorld059;

        Mesh bevelShared, cubeShared, villageCrown, villagePine;
        Material terrainMat, waterMat, sceneryMaterial, weatherMat, cloudMaterial061;
        int smallTerrainCursor, smallTerrainRevision, streamCursor, overviewStamp;
        float smallTerrainNext, chunkCheckAt, overviewNext, sceneryLodAt;
        GameObject overview, borderOcean, lifeOverview, faithLegend062;
        Mesh brushMesh, overviewMesh, lifeOverviewMesh, softCloudMesh062;
        bool overviewBorders, overviewNationRules;
        float lifeOverviewNext, lifeOverviewZoom, nextFaithOverlay062, nextCloudFrame062;
        Text faithLegendSummary062;
        ResidentNameMode062 residentNames062;
        WorldState cloudWorld, disasterWorld, transportWorld;

        Texture2D coastMask;
        Color32[] coastPixels061;
        int coastBuildCursor061, coastBuildRevision061;
        WorldState coastBuildWorld061, coastWorld;
        float nextCoastRefresh, environmentClock061, flash, weatherFrame;
        Mesh weatherMesh;
        GameObject weatherObject;

        GameObject livingEffectsRoot062, lampGeometryObject062, lightGlowObject062, chimneySmokeObject062;
        Mesh lampGeometry062, lightGlowMesh062, chimneySmokeMesh062;
        Material glowMaterial062, smokeMaterial062;
        Vector3 livingVisualCenter062, windTravel062;
        float nextLivingVisual062;
        WorldState livingPresentationWorld062;
        bool livingGraphicsLoaded062;

        GameObject trainSmokeObject062;
        Mesh trainSmokeMesh062;
        Material vehicleMaterial062, trainSmokeMaterial062;
        long vehicleCacheClock062;
        int nextTrainPuff062, vehicleVariant062, vehicleDepotPage062, vehicleFamily062, vehicleGeneration062;

        bool economicalGraphics, populationFar, populationEconomical, populationOrthographic;
        Mesh populationProxyMesh;
        GameObject populationProxyObject;
        WorldState renderingWorld;
        Vector3 renderingDistanceOrigin, populationCameraPosition;
        Quaternion populationCameraRotation;
        float populationViewEarliest, populationViewNext, populationHomeIndexNext, populationAspect, populationFarClip, populationFieldOfView, populationZoom;
        System.Comparison<Hut> homeRenderComparison;
        System.Comparison<Person> lifeRenderComparison;

        System.IO.FileStream sessionLease061;
        string sessionMarker061, releaseStorageIssue061;
        bool releaseInitialized061, previousSessionInterrupted061;
    }
}
