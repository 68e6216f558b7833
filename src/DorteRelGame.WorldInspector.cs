/*
 * Builds the world inspector for a selected building or land tile, plus a short lightning-bolt
 * effect, the world objectives panel and the per-frame choice of how people and buildings are
 * drawn. ShowWorldInspector turns the selection into an identity and a signature string, and
 * rebuilds the scrolling content only when that signature changes. Each card is built from label
 * and value closures. Each card also registers an update delegate in liveInspectorUpdates, so
 * unchanged content only has its values refreshed. SyncVisiblePopulation runs every frame: a far
 * view hides every detailed model, and otherwise it refreshes candidates, proxies and caches only
 * when PopulationViewNeedsRefresh reports a real change.
 */
using System; using System.Collections; using System.Collections.Generic; using System.Linq; using System.Reflection; using UnityEngine; using UnityEngine.UI; namespace DorteRel.Reborn { public partial class DorteRelGame : MonoBehaviour {
/// <summary>
/// Coroutine that stacks 7 box segments upward from the tile, each rising 0.72, so the tip ends 0.1
/// + 7 × 0.72 = 5.14 above the ground. The sin and cos offsets depend only on the index, so every
/// bolt has the same zigzag. Each block sits at the midpoint of its segment, is stretched to the
/// segment length and is rotated from up onto the segment direction. The wait uses real time, so
/// the flash still clears while the game is paused.
/// </summary>
private IEnumerator Bolt(int cell) { var root = new GameObject("Lightning bolt"); if (landscape != null) root.transform.SetParent(landscape, false); var start = new Vector3(world.GridX(cell), world.Height(cell) + 0.1f, world.GridZ(cell)); for (int i = 0; i < 7; i++) { var end = new Vector3(start.x + Mathf.Sin(i * 13.7f) * 0.45f, world.Height(cell) + 0.1f + (i + 1) * 0.72f, start.z + Mathf.Cos(i * 9.3f) * 0.3f); Block(root.transform, "Flash segment", (start + end) * 0.5f, new Vector3(0.09f, Vector3.Distance(start, end), 0.09f), C(255, 250, 195)).transform.rotation = Quaternion.FromToRotation(Vector3.up, end - start); start = end; } yield return new WaitForSecondsRealtime(0.18f); if (root != null) Destroy(root); }

/// <summary>
/// `page` copies `i` so each click delegate keeps its own tab index rather than reading the loop
/// variable after the loop ends. Buttons are 126 wide at a 132 stride, which leaves a 6-pixel gap.
/// The label is inset 31 on the left to make room for the icon. The strip starts hidden and is
/// shown only when a world object is inspected.
/// </summary>
private void SetupObjectTabs063(RectTransform r) { objectTabs063 = Rect(r, "Object tabs", new Vector2(0, 1), Vector2.one, new Vector2(24, -115), new Vector2(-24, -63)); var names = new[] { "Overview", "Resources", "Details" }; var icons = new[] { UISymbolKind063.Home, UISymbolKind063.Grid, UISymbolKind063.Details }; for (int i = 0; i < names.Length; i++) { int page = i; var button = B(objectTabs063, "Object tab " + names[i], names[i], i * 132, 0, 126, 52, delegate { objectInspectorPage063 = page; RebuildInspector063(); }, card, 14); var _label = button.GetComponentInChildren<Text>(); _label.rectTransform.offsetMin = new Vector2(31, 3); _label.rectTransform.offsetMax = new Vector2(-6, -3); FitLine(_label, 11, 14); Icon063(button.transform, names[i] + " icon", icons[i], 8, 16, 21, 21, ink); Hint063((RectTransform)button.transform, names[i] == "Details" ? "Complete operation, environment and community information" : names[i]); objectTabButtons063.Add(button); } objectTabs063.gameObject.SetActive(false); }

/// <summary>
/// When no texture exists at the resource path, a Grid symbol of the same size stands in. The raw
/// image ignores raycasts so clicks reach the card button underneath.
/// </summary>
private void InspectorIcon(Transform parent, string path, float x, float y, float size) { var texture = Resources.Load<Texture2D>(path); if (texture == null) { Icon063(parent, "Item silhouette", UISymbolKind063.Grid, x, y, size, size, ink); return; } var image = At(parent, "Illustration", x, y, size, size).gameObject.AddComponent<RawImage>(); image.texture = texture; image.raycastTarget = false; }

/// <summary>
/// Both cards share one 79-high row; 183-wide cards at x 0 and 191 leave an 8-pixel gap.
/// </summary>
private void ObjectPair(string first, Func<string> firstValue, string firstIcon, string second, Func<string> secondValue, string secondIcon) { var row = Section(79, first + " / " + second); ObjectCard(row, 0, first, firstValue, firstIcon); ObjectCard(row, 191, second, secondValue, secondIcon); }
/// <summary>
/// The local `card` shadows the field, so `this.card` is the style passed to the button, which has
/// an empty click action. The value closure runs once at build time. It then runs again on every
/// live refresh through the delegate added to liveInspectorUpdates, and also whenever the hover
/// hint is produced.
/// </summary>
private void ObjectCard(RectTransform row, float x, string label, Func<string> value, string icon) { var card = (RectTransform)B(row, label, "", x, 0, 183, 79, delegate { }, this.card, 15).transform; if (!string.IsNullOrEmpty(icon)) InspectorIcon(card, icon, 10, 36, 28); FitLine(TextAt(card, label, 14, dim, 47, 40, 126, 28, TextAnchor.MiddleLeft), 11, 14); var number = TextAt(card, "", 23, ink, 10, 9, 163, 31, TextAnchor.MiddleRight); number.fontStyle = FontStyle.Bold; FitLine(number, 13, 23); InspectorHint063(card, delegate { return label + ": " + value(); }); Action update = delegate { number.text = value(); }; update(); liveInspectorUpdates.Add(update); }
/// <summary>
/// The Check symbol is only a placeholder: the first update call replaces it with Leaf when
/// `good` is true and with Bell otherwise. The value text is cut to a single line of at most 74
/// characters.
/// </summary>
private void ObjectStatus(string label, Func<string> value, Func<bool> good) { var row = Section(62, label); var status = (RectTransform)B(row, label + " status", "", 0, 0, 374, 62, delegate { }, card, 15).transform; var icon = Icon063(status, "Status symbol", UISymbolKind063.Check, 12, 19, 25, 25, ink); FitLine(TextAt(status, label, 12, dim, 50, 37, 310, 21, TextAnchor.MiddleLeft), 10, 12); var item = TextAt(status, "", 16, ink, 50, 6, 310, 33, TextAnchor.MiddleLeft); FitLine(item, 12, 16); InspectorHint063(status, delegate { return label + ": " + value(); }); Action update = delegate { bool ok = good(); icon.Kind = ok ? UISymbolKind063.Leaf : UISymbolKind063.Bell; item.text = InspectorPresentation063.SingleLine(value(), 74); }; update(); liveInspectorUpdates.Add(update); }
/// <summary>
/// Uses the building's cell when a building is given, else the selected tile, and hides the
/// inspector when that cell has no valid tile. A new world, identity or tile object counts as a
/// change: it resets both page indexes and the signature timer. Otherwise the signature is rebuilt
/// at most every 0.75 s, and in between it equals objectInspectorKey, so only the live updates run.
/// Clearing objectInspectorKey forces a rebuild. For example, building 12 on page 0 starts
/// "building:12:0:", so switching tabs alters the signature. Layout is forced before the scroll
/// position is restored, so the old position applies to the new height, while a new object starts
/// at the top (1).
/// </summary>
private void ShowWorldInspector(Hut h, int selectedTile) { int cell = h != null ? h.cell : selectedTile; if (world == null || !world.GridValid(cell) || world.tiles == null || cell >= world.tiles.Length || world.tiles[cell] == null) { HideVisualPerson(); return; } var tile = world.tiles[cell]; string identity = h != null ? "building:" + h.id : "tile:" + cell; bool changedObject = objectInspectorWorld != world || objectInspectorIdentity063 != identity || !ReferenceEquals(objectInspectorTile, tile); if (changedObject) { objectInspectorPage063 = objectResourcePage063 = 0; nextObjectSignature063 = 0f; } visualTabs.gameObject.SetActive(false); objectTabs063.gameObject.SetActive(true); infoText.gameObject.SetActive(false); followButton.gameObject.SetActive(false); displayedPerson = null; displayedPage = -1; InspectorViewport063(false); infoTitle.text = h != null ? h.name : tile.farm ? "Farm plot" : tile.ground.ToString(); FitLine(infoTitle, 16, 26); for (int i = 0; i < objectTabButtons063.Count; i++) AtlasSelect(objectTabButtons063[i], objectInspectorPage063 == i, true); string signature = objectInspectorKey; if (changedObject || signature.Length == 0 || Time.unscaledTime >= nextObjectSignature063) { signature = identity + ":" + objectInspectorPage063 + ":" + tile.ground + ":" + tile.farm + ":" + tile.cropKind + ":" + tile.transport + ":" + tile.flyingPad; if (h != null) signature += ":" + h.catalogTool + ":" + h.kiln + ":" + h.market + ":" + h.furnishings.Count + ":" + world.IsFaithInstitution062(h); if (objectInspectorPage063 == 1) signature += ":" + string.Join("|", InspectorStocks063(h, cell).Select(item => item.name)); if (objectInspectorPage063 == 0) signature += ":" + string.Join(",", InspectorVehicles063(h, cell).Select(v => v.id + "/" + v.visualGeneration062 + "/" + v.visualVariant062)); nextObjectSignature063 = Time.unscaledTime + 0.75f; } if (!changedObject && objectInspectorKey == signature && visualContent != null) { visualContent.gameObject.SetActive(true); inspectorScroll.content = visualContent; foreach (var update in liveInspectorUpdates) update(); return; } float position = changedObject || objectInspectorKey.Length == 0 ? 1 : inspectorScroll.verticalNormalizedPosition; objectInspectorWorld = world; objectInspectorTile = tile; objectInspectorKey = signature; objectInspectorIdentity063 = identity; BeginInspectorContent063("World details"); ObjectHero063(h, cell); if (objectInspectorPage063 == 0) { if (h != null) BuildingOverview063(h); else TerrainOverview063(cell); InspectorVehiclesCards063(h, cell); } else if (objectInspectorPage063 == 1) ObjectResources063(h, cell); else { if (h != null) { BuildingCards(h); Heading("LIGHTING AND OCCUPANCY"); DynamicText("Lighting", () => world.BuildingLightingSummary062(h), 72); if (world.IsFaithInstitution062(h)) { Heading("FAITH INSTITUTION"); DynamicText("Faith building", () => world.FaithBuildingSummary062(h), 160); } } else TerrainCards(cell); var nation = world.NationAt(cell); if (nation != null) { Heading("NATION"); DynamicText("Nation", () => nation.name + " · " + WorldState.EraName(nation), 56); ObjectPair("Citizens", () => world.NationPopulation(nation).ToString(), "ToolIcons/Human", "Treasury", () => InspectorPresentation063.Count(nation.treasury), "InventoryIcons/Trade_credits"); } } LayoutRebuilder.ForceRebuildLayoutImmediate(visualContent); Canvas.ForceUpdateCanvases(); inspectorScroll.StopMovement(); inspectorScroll.verticalNormalizedPosition = position; }
/// <summary>
/// Water facilities show stored water; every other role shows batches made.
/// </summary>
private void BuildingCards(Hut h) { Heading("CONDITION"); Meter("Health", () => h.hp, new Color32(111, 173, 126, 255)); var role = WorldState.Role(h); if (role != FacilityRole.None) { DynamicText("Service", () => world.FacilityOperationalSummary059(h), 80); ObjectPair("Visits", () => h.facilityUses.ToString(), "ToolIcons/Human", role == FacilityRole.Water ? "Water stored" : "Batches made", () => Qty(role == FacilityRole.Water ? h.facilityWater : h.facilityProduced), role == FacilityRole.Water ? "InventoryIcons/Water" : "InventoryIcons/Bricks"); }
// Residents counts only living people (hp above 0) whose home id matches this building. Food adds
// the household and facility stores together.
if (WorldState.IsResidential(h) || role == FacilityRole.Storage || h.market) { Heading("HOUSEHOLD & STORAGE"); ObjectPair("Residents", () => world.life.Count(p => p.hp > 0 && p.home == h.id).ToString(), "ToolIcons/Human", "Food", () => Qty(h.food + h.facilityFood), "InventoryIcons/Food"); ObjectPair("Preserved", () => Qty(h.preserved), "InventoryIcons/Dried_ration", "Timber", () => Qty(h.wood), "InventoryIcons/Timber"); }
if (h.market) { Heading("MARKET STOCK"); ObjectPair("Food", () => Qty(h.marketFood), "InventoryIcons/Food", "Timber", () => Qty(h.marketWood), "InventoryIcons/Timber"); ObjectPair("Stone", () => Qty(h.marketStone), "InventoryIcons/Stone", "Trades", () => h.marketTrades.ToString(), "InventoryIcons/Trade_credits"); }
if (h.kiln) { Heading("WORKSHOP OUTPUT"); ObjectPair("Copper", () => h.copperProduced.ToString(), "InventoryIcons/Copper", "Bronze", () => h.bronzeProduced.ToString(), "InventoryIcons/Bronze"); ObjectPair("Iron", () => h.ironProduced.ToString(), "InventoryIcons/Iron", "Bricks", () => h.bricksProduced.ToString(), "InventoryIcons/Bricks"); }
// An airport gets the launch-site and runway statuses and the space programme button. Runway
// readiness is queried again on each update, so it follows changes to attached tiles.
if (h.catalogTool == (int)Tool.StructureAirport) { Heading("AIRPORT"); ObjectStatus("Launch site", () => h.launchSite061 ? "Designated" : "Not designated", () => h.launchSite061); var programmeRow = Section(48, "Space programme"); B(programmeRow, "Space programme", "Open space programme", 0, 1, 374, 44, OpenSpaceProgramme061, card, 17); ObjectStatus("Runway", () => world.AirportReady(h.cell) ? "Ready" : "Needs an attached straight runway", () => world.AirportReady(h.cell)); }
// Shown for any building holding fuel, and always for an airport even when empty. Vehicles counts
// world vehicles whose ownerHome is this building.
if (h.transportFuel > 0 || h.catalogTool == (int)Tool.StructureAirport) ObjectPair("Fuel reserve", () => Qty(h.transportFuel), "ToolIcons/TransportFuel", "Vehicles", () => world.vehicles.Count(v => v.ownerHome == h.id).ToString(), "ToolIcons/Car");
// `furniture` is declared inside the loop, so each text closure returns its own name. That name is
// resolved when the panel is built, not on each update.
if (h.furnishings.Count > 0) { Heading("FURNISHINGS"); foreach (var id in h.furnishings) { string furniture = WorldState.HeritageName(id, "Furnishing"); DynamicText(furniture, () => furniture, 56); } }
// A building whose village id matches no village shows "Independent structure".
Heading("BUSINESS & SERVICES"); DynamicText("Operations", () => world.BusinessEconomySummary(h), 160); Heading("COMMUNITY"); DynamicText("Village", () => world.villages.Find(v => v.id == h.village)?.name ?? "Independent structure", 56); }
/// <summary>
/// `t` is the tile object itself, so every closure reads its current fields on each live update.
/// Sea tiles show only fish and food, while land shows surface and mineral stocks. The pad section
/// appears only when bit 0 of `transport` is set. A successful pad toggle clears objectInspectorKey
/// so the next pass rebuilds the cards. CaptureEdit runs before either edit. Growth, moisture and
/// fertility are multiplied by 100 before reaching the meters. The gas cards read slots 0 and 2 of
/// `gases`.
/// </summary>
private void TerrainCards(int c) { var t = world.tiles[c]; Heading("CLIMATE & BIOME"); DynamicText("Local climate", () => world.ClimateSummary061(c), 160); Heading("LAND & WATER"); ObjectPair("Elevation", () => t.elevation + " / 5", "ToolIcons/Raise", "Weather", () => world.weather.ToString(), "ToolIcons/Rain"); ObjectStatus("Water", () => world.WaterDescription(c), () => world.DrinkingSource(c) || world.WaterDescription(c).StartsWith("Freshwater")); Heading(t.ground == Ground.Water ? "AQUATIC RESOURCES" : "NATURAL RESOURCES"); if (t.ground == Ground.Water) ObjectPair("Fish", () => Qty(t.fishStock), "InventoryIcons/Fish", "Food", () => Qty(t.food), "InventoryIcons/Food"); else { ObjectPair("Food", () => Qty(t.food), "InventoryIcons/Food", "Timber", () => Qty(t.wood), "InventoryIcons/Timber"); ObjectPair("Stone", () => Qty(t.stones), "InventoryIcons/Stone", "Sticks", () => Qty(t.sticks), "InventoryIcons/Sticks"); ObjectPair("Fibre", () => Qty(t.fibre), "InventoryIcons/Fibre", "Seeds", () => Qty(t.seedStock), "InventoryIcons/Seeds"); ObjectPair("Meat", () => Qty(t.meat), "InventoryIcons/Raw_meat", "Hide", () => Qty(t.hideStock), "InventoryIcons/Hide"); Heading("MINERAL DEPOSITS"); ObjectPair("Clay", () => Qty(t.clayStock), "InventoryIcons/Clay", "Copper ore", () => Qty(t.oreStock), "InventoryIcons/Copper_ore"); ObjectPair("Iron ore", () => Qty(t.ironStock), "InventoryIcons/Iron_ore", "Tin ore", () => Qty(t.tinStock), "InventoryIcons/Tin_ore"); } if ((t.transport & 1) != 0) { Heading("FLYING-CAR PAD"); ObjectStatus("Pad", () => world.FlyingPadReady(c) ? "Designated" : "Not designated", () => world.FlyingPadReady(c)); var padRow = Section(46, "Designate pad"); B(padRow, "Toggle flying pad", "Toggle flying-car pad", 0, 1, 374, 44, () => { CaptureEdit(); if (world.SetFlyingPad(c, !t.flyingPad, out var result)) objectInspectorKey = ""; Say(result); }, card, 17); } if (t.farm) { Heading("CROP CONDITION"); DynamicText("Crop", () => world.CropName059(c), 56); var cropRow=Section(46,"Choose crop"); B(cropRow,"Rotate crop","Change next crop",0,1,374,44,()=>{CaptureEdit();if(world.CycleCropKind059(c,out var result))Say("Next crop: "+world.CropName059(c));else Say(result);},card,17); Meter("Growth", () => t.crop * 100, accent); Meter("Moisture", () => t.moisture * 100, new Color32(107, 168, 191, 255)); Meter("Fertility", () => t.fertility * 100, accent); } if (world.configuredPlanet && world.planetConditions != null) { var planet = world.planetConditions; Heading("PLANET ENVIRONMENT"); ObjectStatus("Life", () => world.PlanetSupportsLife(null) ? "Compatible" : "Hostile", () => world.PlanetSupportsLife(null)); ObjectPair("Temperature", () => planet.temperature + " °C", "ToolIcons/Sunshine", "Pressure", () => planet.pressureKpa + " kPa", "ToolIcons/Rain"); ObjectPair("Gravity", () => planet.gravityPercent + "%", "ToolIcons/Stone", "Surface water", () => world.SurfaceWaterPercent() + "%", "ToolIcons/Water"); ObjectPair("Oxygen", () => planet.gases[0] + "%", "ToolIcons/Forest", "Carbon dioxide", () => planet.gases[2] + "%", "ToolIcons/Forest"); } }
/// <summary>
/// Toggling calls this method again, which rebuilds the panel so the button label shows the new
/// On/Off state.
/// </summary>
private void OpenObjectives062() { var panel = ExperiencePanel061("World objectives", true); world.UpgradeCombinedUpdate062(); B(panel, "Optional objectives", world.objectives062.enabled ? "Objectives: On" : "Objectives: Off", 28, 604, 420, 45, () => { world.objectives062.enabled = !world.objectives062.enabled; OpenObjectives062(); }, accent, 18); ExperienceReportBox061(panel, 90, 490, () => world.ObjectivesSummary062()); }
/// <summary>
/// CachedActorModels and CachedStructureModels count the entries in the visuals and homes
/// dictionaries, not only the visible ones.
/// </summary>
public int DetailedVisibleLife { get; private set; } public int ProxyVisibleLife { get; private set; } public int ProxyVisibleStructures { get; private set; } public int CachedActorModels => visuals.Count; public int CachedStructureModels => homes.Count; public int RenderingCandidateRefreshes { get; private set; }
/// <summary>
/// The proxy mesh is removed from generatedMeshes before it is destroyed, so that list no longer
/// holds it. Zero timers and -1 counts can never match a live world, so the next
/// PopulationViewNeedsRefresh call returns true at once. Rendering counters return to zero.
/// </summary>
private void ResetRenderingCaches() { if (populationProxyObject != null) { populationProxyObject.SetActive(false); DestroyRenderingResource(populationProxyObject); } if (populationProxyMesh != null) { generatedMeshes.Remove(populationProxyMesh); DestroyRenderingResource(populationProxyMesh); } populationProxyObject = null; populationProxyMesh = null; renderingWorld = null; visibleLifeCandidates.Clear(); detailedLifeCandidates.Clear(); visibleHomeCandidates.Clear(); detailedHomeCandidates.Clear(); wantedActorDetails.Clear(); wantedHomeDetails.Clear(); renderedActorDetails.Clear(); renderedHomeDetails.Clear(); actorLastVisible.Clear(); homeLastVisible.Clear(); renderingHomeSectors.Clear(); renderingHomesById.Clear(); queriedHomeIds.Clear(); renderingRemove.Clear(); homeViewParts.Clear(); ClearPopulationProxyGeometry(); populationViewNext = populationViewEarliest = populationHomeIndexNext = 0; populationLifeCount = populationHomeCount = populationRevision = indexedRenderingHomes = indexedRenderingHomeRevision = -1; populationSelection = populationHomeSelection = -1; populationFar = false; populationWorldTime = float.MinValue; DetailedVisibleLife = ProxyVisibleLife = ProxyVisibleStructures = RenderingCandidateRefreshes = 0; }
/// <summary>
/// Switching worlds clears every cache before anything is drawn. In the far view, models are hidden
/// once on entering it, and later frames return straight away. Leaving the far view forces a full
/// refresh. Candidates are recomputed before details are built. Proxies, detailed homes and cache
/// pruning follow the details and run only on refresh frames, while animation runs every frame.
/// </summary>
private void SyncVisiblePopulation() { AnimatedActorsThisFrame061 = 0; if (world == null || cam == null || actors == null || buildings == null) return; if (!ReferenceEquals(renderingWorld, world)) { ResetRenderingCaches(); renderingWorld = world; } RetainQueuedDeaths061(); if (FarLifeView) { if (!populationFar) { foreach (var v in visuals.Values) HideActorView(v); foreach (var h in homes.Values) if (h != null) h.SetActive(false); if (populationProxyObject != null) populationProxyObject.SetActive(false); renderedActorDetails.Clear(); renderedHomeDetails.Clear(); DetailedVisibleLife = ProxyVisibleLife = ProxyVisibleStructures = 0; } populationFar = true; return; } bool refreshed = populationFar || PopulationViewNeedsRefresh(); populationFar = false; if (refreshed) RefreshPopulationCandidates(); BuildPopulationDetails(); if (refreshed) { RebuildPopulationProxies(); RefreshDetailedHomes(); PruneRenderingCaches(); } AnimateDetailedPopulation(refreshed); }
/// <summary>
/// An elapsed timer or a change in selection or graphics mode refreshes at once. Any other change
/// is ignored until populationViewEarliest has passed. After that, a change in population, hut
/// count or world revision triggers a refresh, and so does camera movement over the thresholds. For
/// example, a 0.4-unit move gives 0.16, below 0.25, so it does not count, while 0.6 gives 0.36 and
/// does.
/// </summary>
private bool PopulationViewNeedsRefresh() { float now = Time.unscaledTime; if (now >= populationViewNext || selectedPerson != populationSelection || selectedHut != populationHomeSelection || economicalGraphics != populationEconomical) return true; if (now < populationViewEarliest) return false; if (world.life.Count != populationLifeCount || world.huts.Count != populationHomeCount || world.revision != populationRevision) return true; return (cam.transform.position - populationCameraPosition).sqrMagnitude > .25f || Quaternion.Angle(cam.transform.rotation, populationCameraRotation) > 1f || Mathf.Abs(cam.orthographicSize - populationZoom) > .15f || Mathf.Abs(cam.aspect - populationAspect) > .005f || cam.orthographic != populationOrthographic || Mathf.Abs(cam.fieldOfView - populationFieldOfView) > .1f || Mathf.Abs(cam.farClipPlane - populationFarClip) > 1f; }
}
}
