/*
 * Declares, with no methods, the instance state the partial DorteRelGame MonoBehaviour keeps
 * between frames. Field initialisers run when Unity constructs the component, so every collection
 * and array exists before any Awake or Update call. Many fields come in index-aligned groups, such
 * as sound sources with their bus and gain arrays, or part names with part sizes, and each group
 * must keep the same length and order. Several integer selections and revisions start at -1 or at
 * their type's minimum rather than at the default 0. The Debug alias picks UnityEngine.Debug
 * because System.Diagnostics, imported for Stopwatch, also defines a Debug class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace DorteRel.Reborn
{
    public partial class DorteRelGame : MonoBehaviour
    {
        /// <summary>
        /// Static, so one array is shared by every instance; its ten entries set the length of
        /// ambienceSources and ambientTargets, so adding a name here grows both arrays and keeps
        /// their indexes in step, e.g. index 0 is wind and each array has a slot 0 for it.
        /// </summary>
        static readonly string[] AmbientNames = { "wind", "insects", "rain", "storm", "crowd", "work", "fire", "fishing", "harvest", "construction" };
        readonly Queue<Transform> workParticlePool = new Queue<Transform>();
        /// <summary>
        /// readonly fixes only the reference to the dictionary; entries can still be added and
        /// removed, which holds for every readonly collection in this class.
        /// </summary>
        readonly Dictionary<int, LivingBuildingView062> livingBuildingViews062 = new Dictionary<int, LivingBuildingView062>();
        readonly List<int> livingViewRemoval062 = new List<int>();
        readonly Dictionary<string, Sprite> atlasSprites = new Dictionary<string, Sprite>();
        readonly Dictionary<string, Texture2D> atlasTextures = new Dictionary<string, Texture2D>();
        readonly List<Action> atlasCompositionUpdates = new List<Action>();
        int browserLifeGroup = -1;
        string browserQuery = "";
        readonly List<Button> browserFilters = new List<Button>();
        bool batchBackground062 = true;
        int partSelected = -1, lifeGroup = -1, buildingGroup = -1;
        readonly EventAlertQueue063 eventAlerts063 = new EventAlertQueue063();
        readonly List<EventCardView063> eventFeedViews063 = new List<EventCardView063>();
        readonly List<EventCardView063> eventPageViews063 = new List<EventCardView063>();
        List<EventCard063> eventFeedCards063 = new List<EventCard063>();
        List<EventCard063> eventHistoryCards063 = new List<EventCard063>();
        float eventAlertTextScale063 = -1f;
        readonly Dictionary<string, KeyCode> experienceKeys061 = new Dictionary<string, KeyCode>();
        /// <summary>
        /// (1 &lt;&lt; 13) - 1 is 8191, binary 1111111111111, with the lowest 13 bits set, so each
        /// of those 13 flags starts on and any flag at bit 13 or higher starts off.
        /// </summary>
        int notificationMask061 = (1 << 13) - 1;
        int chronicleFilter061 = -1, storyPerson061 = -1, storyVillage061 = -1;
        FrameHistory061 frameHistory061 = new FrameHistory061(600);
        string faithSelected062 = "", faithDraftJson062 = "";
        int autosaveMinutes = 5; string lastSaveMessage = "No save this session.";
        readonly HashSet<int> powerStrokeCells = new HashSet<int>();
        int powerGroup = -1, undoMemoryMiB = 64;
        readonly Dictionary<string, AudioClip> soundClips = new Dictionary<string, AudioClip>();
        readonly Dictionary<string, float> soundCooldowns = new Dictionary<string, float>();
        /// <summary>
        /// Fully qualified because UnityEngine also defines a Random class; this is a separate
        /// instance, so its sequence is independent of UnityEngine.Random.
        /// </summary>
        readonly System.Random audioRandom = new System.Random();
        readonly AudioSource[] musicSources = new AudioSource[2];
        readonly AudioSource[] ambienceSources = new AudioSource[AmbientNames.Length];
        /// <summary>
        /// Ten slots, the same count as effectBus, effectGain, voiceState061, voicePriority061 and
        /// voiceStarted061; each is sized with its own literal 10, so changing the count means
        /// changing all six declarations together.
        /// </summary>
        readonly AudioSource[] effectSources = new AudioSource[10];
        readonly int[] effectBus = new int[10]; readonly float[] effectGain = new float[10];
        readonly float[] ambientTargets = new float[AmbientNames.Length];
        /// <summary>
        /// Read by index with audioLabels: Master starts at .85, Background music and Environment
        /// at .48, World effects at .65 and Interface at .6; both arrays hold five entries and must
        /// keep the same order.
        /// </summary>
        readonly float[] audioVolumes = { .85f, .48f, .48f, .65f, .6f };
        readonly string[] audioLabels = { "Master", "Background music", "Environment", "World effects", "Interface" };
        bool soundOn = true; string scoreName = "";
        /// <summary>
        /// All but accent copy their values from LivingInterfaceTheme062 when the component is
        /// constructed; accent is a literal Color32 that converts implicitly to Color.
        /// </summary>
        readonly Color ink = LivingInterfaceTheme062.Ink, dim = LivingInterfaceTheme062.Muted, panel = LivingInterfaceTheme062.Parchment, card = LivingInterfaceTheme062.Paper, accent = new Color32(210, 223, 190, 255), gold = LivingInterfaceTheme062.Gold;
        bool showBorders = true, namesToggle = true;
        readonly Dictionary<Tool, Button> toolButtons = new Dictionary<Tool, Button>();
        readonly Dictionary<string, Button> categoryButtons = new Dictionary<string, Button>();
        /// <summary>
        /// Keyed by float, so a lookup finds a button only when the key equals the stored value
        /// exactly, with no tolerance for rounding.
        /// </summary>
        readonly Dictionary<float, Button> speedButtons = new Dictionary<float, Button>();
        int graphicsPreset = 1, graphicsShadows = 1, graphicsDetail = 1, graphicsAA = 2;
        bool graphicsWind = true, graphicsClouds = true, graphicsFog = true;
        readonly Color cream = new Color32(249, 244, 228, 255), wood = LivingInterfaceTheme062.Forest;
        readonly Dictionary<string, Sprite> heritageSprites = new Dictionary<string, Sprite>();
        int creationMapSize = 100;
        /// <summary>
        /// Five slots fixed for the life of the component, since the field is readonly and arrays
        /// never resize.
        /// </summary>
        readonly CameraBookmark061[] cameraBookmarks061 = new CameraBookmark061[5];
        float cameraPan061 = 1f, cameraZoom061 = 1f, cameraLook061 = 1f, cameraSmoothing061 = .55f, motionAmount061 = 1f, cinematicSpeed061 = 4f;
        bool groundRoam061 = true;
        int cameraFrame061 = -1; string lastPhoto061 = "", photoNotice061 = "";
        bool proceduralMusic061 = true, spatialAudio061 = true;
        readonly AudioClip[] proceduralScores061 = new AudioClip[8];
        readonly ImmersionVoice061[] voiceState061 = new ImmersionVoice061[10];
        readonly int[] voicePriority061 = new int[10];
        readonly float[] voiceStarted061 = new float[10];
        readonly Dictionary<int, PresentedVehicle061> presentedVehicles061 = new Dictionary<int, PresentedVehicle061>();
        readonly List<int> removePresentedVehicles061 = new List<int>();
        int vehicleCycle061 = 1;
        readonly SurfaceMesh weatherGeometry061 = new SurfaceMesh();
        readonly Dictionary<string, Mesh> importedScenery = new Dictionary<string, Mesh>();
        readonly Dictionary<int, TerrainChunk> chunks = new Dictionary<int, TerrainChunk>();
        int brushCell = -1, brushSize = -1, brushRevision = -1, brushDesign = -1;
        readonly List<int> visualDead = new List<int>();
        readonly HashSet<int> liveIds = new HashSet<int>();
        readonly HashSet<int> homeIds = new HashSet<int>();
        readonly List<int> streamWanted = new List<int>();
        readonly List<int> streamRemove = new List<int>();
        /// <summary>
        /// Add on a HashSet stores nothing and returns false for an id already present, unlike the
        /// List fields just above, which keep duplicates.
        /// </summary>
        readonly HashSet<int> streamSet = new HashSet<int>();
        int overviewRevision = int.MinValue, streamFrame = -1;
        readonly List<Material> studioMaterials = new List<Material>();
        float studioZoom = 1, studioPitch = 18, studioFit = 1;
        readonly List<RectTransform> studioHandles = new List<RectTransform>();
        readonly List<RectTransform> studioAxisLines = new List<RectTransform>();
        string studioCatalogueSearch = "";
        readonly string[] studioPartNames = { "Round body", "Block body", "Long body", "Head", "Eye", "Ear", "Horn", "Leg", "Foot", "Tail", "Wing", "Fin", "Claw", "Antenna", "Muzzle", "Decoration" };
        /// <summary>
        /// Index-aligned with studioPartNames: sixteen sizes for sixteen names, e.g. entry 4 pairs
        /// Eye with (.07, .07, .04) and entry 9 pairs Tail with (.1, .6, .1); a new part has to be
        /// inserted at the same position in both arrays.
        /// </summary>
        readonly Vector3[] studioPartSizes = { new Vector3(.5f,.5f,.7f), new Vector3(.5f,.4f,.7f), new Vector3(.3f,.65f,.3f), new Vector3(.35f,.35f,.35f), new Vector3(.07f,.07f,.04f), new Vector3(.13f,.28f,.07f), new Vector3(.13f,.4f,.13f), new Vector3(.13f,.45f,.13f), new Vector3(.18f,.1f,.25f), new Vector3(.1f,.6f,.1f), new Vector3(.45f,.08f,.3f), new Vector3(.08f,.3f,.25f), new Vector3(.07f,.18f,.07f), new Vector3(.04f,.35f,.04f), new Vector3(.2f,.14f,.2f), new Vector3(.2f,.2f,.2f) };
        bool studioUniform = true;
        string studioFilter = "", studioSaved = "";
        readonly List<string> studioHistory = new List<string>();
        readonly List<StudioPiece> studioPieces = new List<StudioPiece>();
        readonly List<Color> studioRecent = new List<Color>();
        float studioListScroll = 1;
        Color studioPaint = new Color(.45f, .65f, .32f), studioLine = new Color32(176, 151, 106, 255), studioPaper = new Color32(244, 230, 195, 255);
        bool spinPreview = true;
        readonly List<Texture2D> workshopIcons = new List<Texture2D>();
        bool smokeEnabled062 = true;
        bool localLights062 = true;
        /// <summary>
        /// Capacities such as 8 here, and 1024, 640 and 56 below, only preallocate storage; a List
        /// still grows past them when more items are added.
        /// </summary>
        readonly List<Light> localLightPool062 = new List<Light>(8);
        readonly List<StreetLamp062> nearbyLamps062 = new List<StreetLamp062>(1024);
        readonly SurfaceMesh lampGeometryData062 = new SurfaceMesh();
        readonly SoftQuadBatch062 lightGlowData062 = new SoftQuadBatch062();
        readonly SoftQuadBatch062 smokeData062 = new SoftQuadBatch062();
        readonly List<LocalLightCandidate062> localLightCandidates062 = new List<LocalLightCandidate062>(640);
        int coastRevision = -1;
        readonly SoftQuadBatch062 cloudBatch062 = new SoftQuadBatch062();
        readonly List<CloudPuff062> cloudPuffs062 = new List<CloudPuff062>(56);
        readonly List<LineRenderer> windTrails = new List<LineRenderer>();
        readonly Dictionary<int, GameObject> faithMarkers062 = new Dictionary<int, GameObject>();
        readonly List<int> expiredFaithMarkers062 = new List<int>();
        readonly List<Renderer> faithMarkerRenderers062 = new List<Renderer>();
        readonly HashSet<string> faithLegendKeys062 = new HashSet<string>();
        readonly Text[] faithLegendNames062 = new Text[8];
        readonly Image[] faithLegendSwatches062 = new Image[8];
        float loadingProgress = -1f;
        string localAIStatus = "Local AI is not connected.";
        int conversationSendFrame063 = -1;
        readonly Dictionary<int, GameObject> nestViews = new Dictionary<int, GameObject>();
        readonly HashSet<int> nestIds = new HashSet<int>();
        readonly List<int> staleNests = new List<int>();
        int placementCell = -1, placementDesign = -1, placementNextId = -1;
        readonly HashSet<int> editChunks = new HashSet<int>();
        readonly Dictionary<Tool, Sprite> effectSprites = new Dictionary<Tool, Sprite>();
        readonly Dictionary<int, Mesh> morphologyMeshes = new Dictionary<int, Mesh>();
        /// <summary>
        /// A Queue is first-in first-out, so Dequeue always returns the oldest error string still
        /// held.
        /// </summary>
        readonly Queue<string> recentErrors061 = new Queue<string>();
        readonly List<Action> researchUpdates = new List<Action>();
        readonly NameLayoutRules062 nameLayout062 = new NameLayoutRules062();
        /// <summary>
        /// Public, so Unity serializes both fields, and a value saved on the component in a scene
        /// or prefab replaces these initialisers when it loads.
        /// </summary>
        public int brush = 1; public float speed = 1;
        int selectedPerson = -1, selectedHut = -1, selectedCell = -1;
        string category = "Life";
        readonly Dictionary<int, ActorView> visuals = new Dictionary<int, ActorView>();
        readonly Dictionary<int, GameObject> homes = new Dictionary<int, GameObject>();
        readonly List<Material> materials = new List<Material>();
        int terrainRevision = -1;
        Vector3 focus = new Vector3(19.5f, 0, 19.5f);
        float zoom = 24; int lastPaint = -1;
        /// <summary>
        /// undo and redo share one declaration and one element type, so a checkpoint taken from one
        /// list can be added to the other without conversion.
        /// </summary>
        readonly List<WorldEditCheckpoint> undo = new List<WorldEditCheckpoint>(), redo = new List<WorldEditCheckpoint>();
        string status = "";
        readonly CooperativeWorkQueue simulationQueue = new CooperativeWorkQueue();
        readonly Stopwatch simulationWatch = new Stopwatch();
        /// <summary>
        /// Kept in milliseconds, the same unit Stopwatch.ElapsedMilliseconds reports for
        /// simulationWatch, so the two compare without conversion.
        /// </summary>
        float simulationBudgetMilliseconds = 6f;
        bool staggerDecisions = true;
        SocietySetup creationSociety = new SocietySetup();
        readonly Dictionary<int, Transform> missionViews061 = new Dictionary<int, Transform>();
        readonly Dictionary<int, Transform> stationViews061 = new Dictionary<int, Transform>();
        readonly List<int> oldSpaceViews061 = new List<int>();
        readonly Dictionary<Mesh, SceneryGeometry> sceneryGeometry = new Dictionary<Mesh, SceneryGeometry>();
        readonly Dictionary<string, Material> surfacePalette = new Dictionary<string, Material>();
        readonly Dictionary<int, GameObject> transportViews = new Dictionary<int, GameObject>();
        readonly HashSet<int> transportLiveIds = new HashSet<int>();
        readonly List<int> transportRemoved = new List<int>();
        readonly Dictionary<int, CachedVehicleModel062> vehicleMeshCache062 = new Dictionary<int, CachedVehicleModel062>();
        /// <summary>
        /// The vertex and colour slots are four for each puff slot, and the two vertex-long arrays
        /// share indexes.
        /// </summary>
        readonly TrainPuff062[] trainPuffs062 = new TrainPuff062[TrainPuffLimit062];
        readonly Vector3[] trainPuffVertices062 = new Vector3[TrainPuffLimit062 * 4];
        readonly Color32[] trainPuffColors062 = new Color32[TrainPuffLimit062 * 4];
        readonly List<Texture2D> menuTextures = new List<Texture2D>();
        readonly List<RectTransform> menuStars = new List<RectTransform>();
        readonly List<Text> planetSpaceLabels = new List<Text>();
        readonly List<Transform> orbitalBodies = new List<Transform>();
        float orbitPitch = 34;
        float orbitLookSensitivity = .48f, roamLookSensitivity = .48f, roamSpeed = 4;
        bool localAIEnabled = true;
        int frameLimit = 60;
        readonly Dictionary<string, KeyCode> villageKeys = new Dictionary<string, KeyCode>();
        readonly Dictionary<string, Text> bindingLabels = new Dictionary<string, Text>();
        readonly List<AudioClip> craftedSounds = new List<AudioClip>();
        int speechPerson = -1;
        readonly List<Button> visualTabButtons = new List<Button>();
        readonly List<Action> liveInspectorUpdates = new List<Action>();
        readonly List<int> inspectorHistory = new List<int>();
        int displayedPage = -1;
        string familySignature = "";
        string expandedResearch063 = "";
        bool cachedFastVoices = true;
        bool backgroundVoiceLibrary = true;
        readonly Dictionary<Color32, Material> palette = new Dictionary<Color32, Material>();
        readonly List<Mesh> generatedMeshes = new List<Mesh>();
        readonly Dictionary<int, Transform> disasterViews = new Dictionary<int, Transform>();
        readonly Dictionary<int, int> homeLevels = new Dictionary<int, int>();
        string objectInspectorKey = "";
        string objectInspectorIdentity063 = "";
        readonly List<Button> objectTabButtons063 = new List<Button>();
        readonly List<Person> visibleLifeCandidates = new List<Person>();
        readonly List<Person> detailedLifeCandidates = new List<Person>();
        readonly List<Hut> visibleHomeCandidates = new List<Hut>();
        readonly List<Hut> detailedHomeCandidates = new List<Hut>();
        /// <summary>
        /// Each line declares two sets of int ids, one for actors and one for homes, so the wanted
        /// and rendered pairs stay side by side.
        /// </summary>
        readonly HashSet<int> wantedActorDetails = new HashSet<int>(), wantedHomeDetails = new HashSet<int>();
        readonly HashSet<int> renderedActorDetails = new HashSet<int>(), renderedHomeDetails = new HashSet<int>();
        readonly Dictionary<int, float> actorLastVisible = new Dictionary<int, float>();
        readonly Dictionary<int, float> homeLastVisible = new Dictionary<int, float>();
        readonly Dictionary<int, List<Hut>> renderingHomeSectors = new Dictionary<int, List<Hut>>();
        readonly Dictionary<int, Hut> renderingHomesById = new Dictionary<int, Hut>();
        readonly HashSet<int> queriedHomeIds = new HashSet<int>();
        readonly List<int> renderingRemove = new List<int>();
        /// <summary>
        /// Six planes is the length Unity's GeometryUtility.CalculateFrustumPlanes requires of an
        /// array it fills, and a view frustum has eight corner points.
        /// </summary>
        readonly Plane[] populationFrustum = new Plane[6];
        readonly Vector3[] populationFrustumCorners = new Vector3[8];
        readonly SurfaceMesh populationProxyGeometry = new SurfaceMesh();
        readonly Dictionary<int, HomeViewParts> homeViewParts = new Dictionary<int, HomeViewParts>();
        /// <summary>
        /// float.MinValue is the most negative finite float, so any real time value compares as
        /// later than this starting value.
        /// </summary>
        float populationWorldTime = float.MinValue;
        int populationLifeCount = -1, populationHomeCount = -1, populationRevision = -1;
        int indexedRenderingHomes = -1, indexedRenderingHomeRevision = -1, populationSelection = -1, populationHomeSelection = -1;
        readonly List<SearchResult061> searchResults061 = new List<SearchResult061>();
        readonly List<Button> searchButtons061 = new List<Button>(), searchFavoriteButtons061 = new List<Button>();
        /// <summary>
        /// Enum.GetValues returns every Tool constant sorted by underlying value, and the cast
        /// succeeds because the returned array's runtime type is Tool[]; the array is built once
        /// per component instance.
        /// </summary>
        readonly Tool[] searchTools061 = (Tool[])Enum.GetValues(typeof(Tool));
        string searchQuery061 = "";
    }
}
