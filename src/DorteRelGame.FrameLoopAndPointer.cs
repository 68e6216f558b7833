/*
 * Runs the sandbox's per-frame loop. Update checks which menus and dialogs are open, passes
 * unscaled frame time to the fixed-step simulation scheduler, and then handles shortcuts, the
 * camera, the pointer preview and lighting. Pointer input comes in through StartStroke,
 * MoveStroke, EndStroke or Drop. It goes through CellAt, which ray-picks a tile, and on to
 * UsePointer and ApplyPlacement, which brush the selected tool over nearby tiles and record them
 * for undo. The scheduler banks requested simulated time and works through queued worlds in slices
 * within a millisecond budget. ClearScene releases everything a scene built, so the next scene
 * starts from empty caches.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DorteRel.Reborn {
public partial class DorteRelGame:MonoBehaviour {
/// <summary>
/// Ends any stroke and resets the presentation layers before anything is destroyed. Generated
/// meshes are destroyed explicitly, because destroying the GameObjects that use them does not free
/// them.
/// </summary>
void ClearScene() {EndStroke();ResetLivingPresentation062();ResetFaithOverlay062();ResetRenderingCaches();ResetPowerEffects();HideGhost();if(labels!=null)foreach(Transform t in labels)Destroy(t.gameObject);foreach(Mesh m in generatedMeshes)if(m!=null)Destroy(m);generatedMeshes.Clear();
 // The next scene may use an entirely different set of world materials.
 // Leaving these colour/ground caches behind could hand a later scene a
 // destroyed `Material`, and its next frame can then disable rendering.
 palette.Clear();surfacePalette.Clear();
        // Each root is deactivated before Destroy because Destroy only takes effect at the end of
        // the frame, and deactivating hides the root at once.
        foreach(Transform t in new[]{landscape,props,actors,buildings,cosmos})
            if(t!=null){t.gameObject.SetActive(false);Destroy(t.gameObject);}
        if(marker!=null){marker.SetActive(false);Destroy(marker);}
        // Destroyed objects still compare non-null until the frame ends. Nulling the references
        // makes later checks in this frame treat the scene as gone.
        landscape=props=actors=buildings=cosmos=null;
        foreach(Material m in materials)
            if(m!=null)
                Destroy(m);
        materials.Clear();visuals.Clear();nestViews.Clear();homes.Clear();homeLevels.Clear();ClearLandscapeVisuals();flash=0;}
/// <summary>
/// canWork lets the simulation advance only when nothing is loading, the main menu is hidden, no
/// audio or workshop panel is open, and settings are either closed or allowed to run behind. The
/// scheduler is ticked before the loading return so its banked time is dropped while work is
/// blocked. After that, each open panel uses up the frame in priority order before world input is
/// read.
/// </summary>
void Update(){TickSaveMaintenance();TickPerformanceDisplay();bool canWork=!loadingActive&&menuRoot!=null&&!menuRoot.activeSelf&&(settingsRoot==null||experienceRunsBehind061)&&audioSettings==null&&workshopRoot==null;TickSimulationScheduler(Time.unscaledDeltaTime,canWork);if(loadingActive){TickLoadingScreen();return;}if(menuRoot==null)return;TickImmersion061();TickExperience061();TickLivingInterface062();if(quickMenu!=null&&quickMenu.activeSelf&&Input.GetKeyDown(KeyCode.Escape)){CloseQuickMenu();return;}RefreshExperience();TickVillageSettings();TickFreeRoam();TickVillageOrbitLook();if(settingsRoot != null){if(experienceRunsBehind061&&!menuRoot.activeSelf){if(surface)SyncScene();UpdateWorldLighting();UpdateLandscapeEffects();}return;}TickVillageVoices();TickVoiceLibrary();if(conversationRoot!=null&&conversationInput!=null&&conversationInput.isFocused&&(Input.GetKeyDown(KeyCode.Return)||Input.GetKeyDown(KeyCode.KeypadEnter)))SendConversation();if(conversationRoot != null&&Input.GetKeyDown(KeyCode.Escape)){CloseConversation();return;}TickAudio();if(audioSettings != null)return;UpdateNotice();
if(speciesBrowser!=null&&Input.GetKeyDown(KeyCode.Escape)){CloseSpeciesBrowser();return;}
if(menuRoot.activeSelf){AnimateMenu();return;}if(workshopRoot!=null){UpdateWorkshopPreview();return;}
// World shortcuts are read only when WorldKeysAllowed is true and photo mode is off. Right-click
// cancels only while a tool other than value 0 is selected. Ctrl+Z and Ctrl+Y share UndoEdit, with
// forward false for undo and true for redo.
float step=Time.unscaledDeltaTime;if(surface){bool shortcutSafe=WorldKeysAllowed() && !IsPhotoMode061;if(shortcutSafe&&VillageKey("Pause",false))TogglePause();if(shortcutSafe&&(Input.GetKeyDown(KeyCode.Escape)||(Input.GetMouseButtonDown(1)&&(int)selected!=0)))CancelPlacement();if(shortcutSafe&&Input.GetKey(KeyCode.LeftControl)&&Input.GetKeyDown(KeyCode.Z))UndoEdit(false);if(shortcutSafe&&Input.GetKey(KeyCode.LeftControl)&&Input.GetKeyDown(KeyCode.Y))UndoEdit(true);TickCameraTravel061(step);UpdateCamera();SyncScene();
 if(Input.mousePresent && Input.touchCount == 0)
  Preview(Input.mousePosition);
 if(Input.touchCount == 2){
  Touch t0 = Input.GetTouch(0), t1 = Input.GetTouch(1);
  // The previous finger positions are rebuilt by subtracting deltaPosition. Spreading the fingers
  // from 200 to 300 px gives a delta of -3, which zooms in. The 2 px guard skips near-zero
  // distances, and painting is cancelled so a pinch never paints.
  float previous = Vector2.Distance(t0.position - t0.deltaPosition, t1.position - t1.deltaPosition);
  float current = Vector2.Distance(t0.position, t1.position);
  if(previous > 2f && current > 2f) Zoom((previous - current) * 0.03f);
  painting = false;
 }
}else AnimateCosmos(step);
TickActionEffects();
    UpdateWorldLighting();
    UpdateLandscapeEffects();
// The HUD refreshes every PopulationViewInterval seconds. Each discovery message fires only for
// the first home or birth ever seen, because seenHomes and seenBirths start at zero and then
// follow the running totals.
displayTimer+=step;if(displayTimer>PopulationViewInterval){displayTimer=0;UpdateHUD();if(world.built>seenHomes){if(seenHomes==0)Say("Discovery: your first home! Watch a village grow.");seenHomes=world.built;}if(world.born>seenBirths){if(seenBirths==0)Say("Discovery: a new generation has arrived.");seenBirths=world.born;}}}
public void TogglePause(){paused=!paused;PlayEffect("pause",4,.6f,0,1,.08f);UpdateHUD();}
 /// <summary>
 /// In free roam the delta changes travel speed instead, clamped to 1..20. Otherwise the step
 /// scales with the current zoom, with a floor of 0.15, so distant views zoom faster. For example,
 /// zoom 48 with delta 1 and cameraZoom061 1 moves by 2. Zoom is limited to 0.85 up to 72.5% of the
 /// grid size.
 /// </summary>
 public void Zoom(float delta){if(!ImmersionMath061.Finite(delta))return;InitializeImmersion061();if(freeRoam){roamSpeed=Mathf.Clamp(roamSpeed-delta*cameraZoom061,1,20);DirtyImmersion061();Say("Free Roam travel speed: "+roamSpeed.ToString("0.0")+" m/s");return;}zoom=Mathf.Clamp(zoom+delta*cameraZoom061*Mathf.Max(.15f,zoom/24f),.85f,world.GridSize*.725f);UpdateCamera();}
 /// <summary>
 /// The screen drag is rotated by the orbit yaw so it moves along the view. A drag the full screen
 /// height covers 2.5 × zoom × cameraPan061 world units. Focus is clamped to the grid, and panning
 /// turns off follow.
 /// </summary>
 public void Pan(Vector2 delta){if(freeRoam||!ImmersionMath061.Finite(delta.x)||!ImmersionMath061.Finite(delta.y))return;InitializeImmersion061();follow=false;Vector3 move=Quaternion.Euler(0,orbitYaw,0)*new Vector3(-delta.x,0,-delta.y);focus+=move*zoom/Mathf.Max(1,Screen.height)*2.5f*cameraPan061;focus.x=Mathf.Clamp(focus.x,0,world.GridSize-1);focus.z=Mathf.Clamp(focus.z,0,world.GridSize-1);UpdateCamera();}
/// <summary>
/// Returns false with cell -1 whenever the pointer belongs to the interface: free look, loading, an
/// open dialog, outside the viewport, or over any visible panel.
/// </summary>
bool CellAt(Vector2 pos, out int cell){cell=-1;if(freeLooking||loadingActive||ImmersionOwnsPointer061)return false;if(settingsRoot!=null||conversationRoot!=null||audioSettings!=null||!surface||viewport==null||!RectTransformUtility.RectangleContainsScreenPoint(viewport,pos,null))return false;
 if(OverDockToggle(pos) || Blocking(experienceBar,pos) || Blocking(speciesBrowser,pos) || Blocking(researchRoot,pos) || Blocking(inspectRoot,pos) || Blocking(logRoot,pos) || OverlayBlocksPointer063(pos) || Blocking(ruleRoot,pos) || Blocking(workshopRoot,pos) || Blocking(quickMenu,pos) || menuRoot.activeSelf) return false;
 // Planes at heights 0 to 2.0 in steps of 0.4 are tested from the top down. A hit counts only
 // inside the grid and only if the tile there reaches that height, so the first match is the
 // topmost visible tile, by its top or by the side the ray meets. For example, hitting the plane
 // at y 0.8 over a tile of height 0.4 is skipped, and the search continues lower.
 Ray ray=cam.ScreenPointToRay(pos);for(int level=5;level>=0;level--){Plane plane=new Plane(Vector3.up,new Vector3(0,level*.4f,0));if(plane.Raycast(ray,out float d)){Vector3 hit=ray.GetPoint(d);if(hit.x<-.5f||hit.z<-.5f||hit.x>world.GridSize-.5f||hit.z>world.GridSize-.5f)continue;int c=world.GridCell(hit.x,hit.z);if(world.Height(c)<level*.4f-.01f)continue;cell=c;return true;}}
 return false;}
bool Blocking(GameObject obj,Vector2 p){return obj!=null&&obj.activeInHierarchy&&RectTransformUtility.RectangleContainsScreenPoint((RectTransform)obj.transform,p,null);}
/// <summary>
/// Hides the marker and placement model when no tile is picked or no placing tool is active. The
/// model is shown only while a drag ghost exists.
/// </summary>
public void Preview(Vector2 p){if(marker==null)return;if(!CellAt(p,out int c)||selected==Tool.None||(int)selected==0){marker.SetActive(false);ClearPlacementModel();return;}
 UpdateBrushMarker(c);if(dragGhost!=null) UpdatePlacementModel(c); else ClearPlacementModel();}
/// Returns to normal viewing; used by Escape and right-click.
public void CancelPlacement(){EndStroke();HideGhost();selected=Tool.None;RefreshTools();ClearPlacementModel();if(marker!=null)marker.SetActive(false);}
/// <summary>
/// Any nonzero tool clears the inspector selections and follow. Setting lastPaint to -1 lets the
/// next stroke paint its first tile even if that tile was the last one painted.
/// </summary>
public void SelectTool(Tool t){EndStroke();if((int)t!=0)ExpandDockForTool();if(selected!=t)PlayEffect("select",4,.45f,0,1,.08f);if(dragGhost!=null&&selected!=t)HideGhost();selected=t;painting=false;lastPaint=-1;RefreshTools();if((int)t!=0){selectedPerson=selectedHut=selectedCell=-1;follow=false;UpdateHUD();}}
/// <summary>
/// Ignored while a ghost is being dragged or during a pinch. BeginToolEdit opens the undo record
/// before the first tile changes, and lastPaintTime of -10 bypasses the drag rate limit.
/// </summary>
public void StartStroke(Vector2 p){if(dragGhost!=null||Input.touchCount>1||!CellAt(p,out int c))return;
 if(selected!=Tool.None&&(int)selected!=0) BeginToolEdit();
 powerStrokeCells.Clear();painting=true;lastPaint=-1;lastPaintTime=-10;UsePointer(p,true);}
public void MoveStroke(Vector2 p){if(dragGhost==null&&painting&&Input.touchCount<2)UsePointer(p,false);Preview(p);}
 /// <summary>
 /// Closes the terrain edit opened by BeginToolEdit. CancelPlacement, SelectTool and ClearScene all
 /// call this, so no stroke stays open across them.
 /// </summary>
 public void EndStroke(){painting=false;lastPaint=-1;powerStrokeCells.Clear();FinishTerrainEdit();}
/// <summary>
/// A drop counts only for the tool whose ghost is being dragged, and never on right-click. Tool 0
/// inspects. Any other tool applies once, wrapped in its own begin and finish of the edit.
/// </summary>
public void Drop(Tool t,Vector2 p){if(dragGhost==null)return;if(selected!=t||Input.GetMouseButtonDown(1)){HideGhost();EndStroke();return;}painting=false;lastPaint=-1;
 if(CellAt(p,out int c)){
  if((int)t==0)Inspect(p,c);
  else{BeginToolEdit();powerStrokeCells.Clear();Apply(c,true);powerStrokeCells.Clear();FinishTerrainEdit();}
 }else Say("Drop onto a visible world tile.");
 HideGhost();
}
void UsePointer(Vector2 p,bool first){if(!CellAt(p,out int c))return;
 // Inspection is still click-only: dragging across a tile should not open
 // a moving inspector.
 if((int)selected==0||selected==Tool.None){if(first)Inspect(p,c);return;}
 // While dragging, the one-shot powers listed here apply only on the press. Other tools skip a
 // repeat of the same tile and anything within 0.085 s of the last paint, which allows about 12
 // paints a second.
 if(!first && (selected==Tool.Meteor||selected==Tool.Tremor||selected==Tool.Rain||selected==Tool.Snowfall||selected==Tool.Sunshine||lastPaint==c||Time.unscaledTime-lastPaintTime<.085f))return;lastPaint=c;
 lastPaintTime=Time.unscaledTime;Apply(c,first);}
 /// <summary>
 /// Single-cell tools use radius 0 and others use brush-1. So brush 3 gives radius 2, and the disc
 /// dx²+dz²≤4 covers 13 tiles.
 /// </summary>
 void Apply(int c,bool announce){using(PlacementSample.Auto())ApplyPlacement(c,announce);}void ApplyPlacement(int c,bool announce){if(selected==Tool.None)return;bool applied=false;string blockReason=null;int brushRadius=SingleCellTool(selected)?0:brush-1;
  bool firstCenter=brushRadius==0;for(int dz=-brushRadius;dz<=brushRadius;dz++)for(int dx=-brushRadius;dx<=brushRadius;dx++){if(firstCenter&&(dx!=0||dz!=0))continue;if(dx*dx+dz*dz>brushRadius*brushRadius)continue;int nx=world.GridX(c)+dx,nz=world.GridZ(c)+dz;
  // Tiles outside the grid are skipped, not wrapped. For powers, powerStrokeCells holds the tiles
  // already hit in this stroke, so dragging back over them does not apply the power twice.
  if(nx<0||nz<0||nx>=world.GridSize||nz>=world.GridSize)continue;int cell=world.GridId(nx,nz); if(PowerCatalog.Get(selected)!=null && !powerStrokeCells.Add(cell)) continue;
   string issue=world.PlacementIssue(selected, cell, activeDesign);
   // Try every brushed tile independently: a valid neighbouring spot must
   // spend the effort even when this cursor sits on water, a hut, or another
   // blocking tile. Remember the first concern for the user if nothing changes.
   if(issue!=null){ if(blockReason==null || cell==c) blockReason=issue; continue; }
   // The tile is saved before and recorded after the change for undo. Its chunk is marked for
   // rebuilding only if the tool reported a change and the world revision actually moved.
   int beforeRevision=world.revision;RememberTerrainTile(cell);bool spentOnTile=selected==Tool.CustomLife?world.SpawnCustom(activeDesign,cell)!=null:world.Paint(selected,cell);RecordTerrainTile(cell);applied|=spentOnTile;
   if(spentOnTile&&beforeRevision!=world.revision)MarkEditedChunk(cell);}
  // Deaths are resolved once for the whole brush, and then a single effect and sound play at the
  // cursor tile.
  if(applied){world.ResolveDeaths();if(selected==Tool.Lightning)LightningEffect(c);else if(selected==Tool.Meteor)StartCoroutine(MeteorVisual(c));else if(PowerCatalog.Get(selected)!=null)PowerVisual(selected,c);else Pulse(c);PlayPlacementSound(selected,c);
   if(announce)Say(WorldState.IsLifeTool(selected)&&!world.PlanetSupportsLife(null)?"Life placed in hostile conditions; survival rules will damage it.":!world.rules.motion&&WorldState.IsLifeTool(selected)?"Life placed. Motion is off — enable it in Rules.":ToolName(selected)+" applied.");
   RequestPlacementRefresh();}
  else if(announce){PlayEffect("error",4,.7f,0,1,.08f);Say(blockReason??(selected==Tool.Fire?"Fire needs dry vegetation or a home; rain and ash prevent ignition.":selected==Tool.Raise||selected==Tool.Lower||selected==Tool.Smooth?"No elevation change here.":"No change: "+ToolName(selected)+" has no effect on this tile."));}}
 /// <summary>
 /// Picks the living person whose mid-body screen point is nearest the click, within 42 px scaled
 /// to a 900 px tall screen (56 px at 1200). The check s.z&gt;0 excludes people behind the camera.
 /// </summary>
 void Inspect(Vector2 p,int c){inspectorHistory.Clear();selectedPerson=selectedHut=-1;selectedCell=c;
 float best=42*Screen.height/900f;foreach(Person person in world.life){Vector3 s=cam.WorldToScreenPoint(new Vector3(person.x,world.Height(world.GridCell(person.x,person.z))+AdultVisualHeight(person.species)*.5f,person.z));float d=Vector2.Distance(new Vector2(s.x,s.y),p);if(person.hp>0&&s.z>0&&d<best){selectedPerson=person.id;best=d;}}
 // Huts are searched only when no person is close enough. If several huts contain the tile, the
 // last one in the list wins. The scroll view returns to the top.
 if(selectedPerson<0)foreach(Hut h in world.huts)if(world.BuildingContains(h, c))selectedHut=h.id;follow=false;detailsPage=0;UpdateHUD();if(inspectorScroll!=null)inspectorScroll.verticalNormalizedPosition=1;}
void CaptureEdit(){using(UndoSample.Auto())CaptureEditCore();}
 void CaptureEditCore(){CaptureBudgetedEdit();}
void UndoEdit(bool forward){RequestEditRestore(forward);}
void Save(){RequestUniverseSave(null,false);}
void Load(){BeginStoredLoad(false,false);}
void LoadImmediate(){BeginStoredLoad(false,false);}
 /// <summary>
 /// The slider's rect is 44 tall and centred on centerY. A listener is added only when a callback
 /// is given.
 /// </summary>
 ThemedSlider ThemedSliderAt(Transform parent,string title,float x,float centerY,float width,float min,float max,float value,System.Action<float>changed,bool wholeNumbers=false){ThemedSlider slider=DorteRelSliderTheme.Build(At(parent,title+" slider",x,centerY-22,width,44),AtlasSprite,min,max,value,wholeNumbers);if(changed!=null)slider.onValueChanged.AddListener(v=>changed(v));return slider;}
 /// <summary>
 /// RectMask2D clips typed text that overflows the field sideways, because horizontal wrapping is
 /// turned off.
 /// </summary>
 InputField ThemedNumberField(Transform parent,string title,float x,float y,float width,float height=34){RectTransform track=At(parent,title+" value",x,y,width,height);Image input=AtlasArt(track,"C08_Text_Input_Normal");track.gameObject.AddComponent<RectMask2D>();Text text=TextAt(track,"",17,ink,6,0,width-12,height,TextAnchor.MiddleCenter);text.horizontalOverflow=HorizontalWrapMode.Overflow;InputField field=track.gameObject.AddComponent<InputField>();field.targetGraphic=input;field.textComponent=text;AtlasState(field,"C08_Text_Input_Normal","C08_Text_Input_Focused","C08_Text_Input_Focused","C08_Text_Input_Focused","C08_Text_Input_Disabled");return field;}
 // Simulation and orbital timing stay in deterministic 0.2 s steps, so game
 // speed changes how many steps are processed, never their size. Frame rate
 // and engine time scale do not enter the simulation rate.
 public bool SimulationWorkPending=>simulationCycleActive||simulationQueue.Count>0;
/// <summary>
/// Discards queued world work and zeroes timing. It also clears simulationError, which otherwise
/// stops the scheduler from ever advancing.
/// </summary>
void ResetSimulationScheduler(){
 simulationQueue.Dispose();simulationCycleActive=false;accumulator=0;
 simulationReportWindow=simulationWindowProgress=achievedSimulationSpeed=0;
 requestedTimeThrottled=0;simulationError=null;
}
/// <summary>
/// Queues every planet for one step. With no universe or no planets, the single world is queued as
/// active with index -1. The active slot's runtime is set to the live world before the states are
/// read.
/// </summary>
void BeginSimulationCycle(){
 simulationCycleActive=true;BatchedWorldsThisCycle062=0;
 if(universe==null||universe.planets.Count==0){QueueWorld062(world,true,-1);return;}
 if(universe.active>=0&&universe.active<universe.planets.Count)
  universe.planets[universe.active].runtime=world;
 for(int offset=0;offset<universe.planets.Count;offset++){
  // Order starts at the active planet and wraps around: with 4 planets and active 2, the order is
  // 2, 3, 0, 1. A negative active value starts at 0.
  int index=(System.Math.Max(0,universe.active)+offset)%universe.planets.Count;
  WorldState candidate=universe.planets[index].State();
  if(candidate!=null){candidate.hasStar=universe.stars>0;QueueWorld062(candidate,index==universe.active,index);}
 }
}
void TickSimulationScheduler(float frameSeconds,bool canAdvance){
 if(world==null||float.IsNaN(frameSeconds)||frameSeconds<0)return;
 // runnable stays false after an error, because the catch below sets simulationError and pauses.
 bool runnable=canAdvance&&!paused&&!simulationSnapshotRequested&&simulationError==null;
 // Requested time is frame time multiplied by a speed of 0..100. The bank is capped at 12 steps,
 // and the excess is counted in requestedTimeThrottled rather than run later. At speed 100 with
 // 0.05 s frames, 5 s is requested, 2.4 s is kept and 2.6 s is throttled. When not runnable, the
 // bank is emptied.
 if(runnable){float requested=frameSeconds*Mathf.Clamp(speed,0,100);float combined=accumulator+requested;accumulator=Mathf.Min(combined,SimulationStepSeconds*12);requestedTimeThrottled+=Mathf.Max(0,combined-accumulator);}else accumulator=0;
 // The budget is 1..12 ms, reduced to 4 during a conversation request and to 3 while painting or
 // dragging. The first pass ignores the clock so some work is always done, and guard stops the
 // loop after 2048 passes.
 simulationWatch.Restart();float budget=Mathf.Clamp(simulationBudgetMilliseconds,1,12);if(conversationRequest!=null)budget=Mathf.Min(budget,4);if(painting||dragGhost!=null)budget=Mathf.Min(budget,3);int guard=0;try{while(guard++<2048&&(guard==1||simulationWatch.Elapsed.TotalMilliseconds<budget)){
  if(!simulationCycleActive){
   // A cycle starts only when a whole step is banked. The small epsilon absorbs float rounding
   // when 0.2 is built from many frame pieces.
   if(!runnable||accumulator+.000001f<SimulationStepSeconds)break;
   accumulator=Mathf.Max(0,accumulator-SimulationStepSeconds);BeginSimulationCycle();
  }
  double before=simulationWatch.Elapsed.TotalMilliseconds;
  // Each AdvanceOne does one slice of queued work. A false result ends the cycle, and only then
  // does the step count as completed.
  bool cycleActive;using(TickSample.Auto())cycleActive=simulationQueue.AdvanceOne();
  largestSimulationSlice=Mathf.Max(largestSimulationSlice,(float)(simulationWatch.Elapsed.TotalMilliseconds-before));
  if(!cycleActive){
   simulationCycleActive=false;completedSimulationTicks++;
   // Space and the clocks advance once per completed step, after every planet has run. The orbital
   // clock moves only when the live world's rules enable gravity.
   if(universe!=null)universe.TickSpace061(SimulationStepSeconds);
   simulationWindowProgress+=SimulationStepSeconds;if(universe!=null&&world.rules.gravity)universe.orbitalClock+=SimulationStepSeconds;
  }
 } }
 catch(System.Exception error){simulationQueue.Dispose();simulationCycleActive=false;simulationError=error.Message;paused=true;Debug.LogException(error);Say("Simulation paused after an error. Export diagnostics and load a backup; normal save slots are protected until recovery.");}
 simulationWatch.Stop();lastSimulationMilliseconds=(float)simulationWatch.Elapsed.TotalMilliseconds;
 // Actual speed is simulated time completed divided by real time over a window of at least 1 s.
 // For example, 4 s simulated in 1.0 s reads 4.0x.
 simulationReportWindow+=frameSeconds;if(simulationReportWindow>=1){achievedSimulationSpeed=simulationWindowProgress/simulationReportWindow;simulationReportWindow=simulationWindowProgress=0;}
}
string SimulationRateLabel=>paused?"Paused":speed.ToString("0")+"x / "+achievedSimulationSpeed.ToString("0.0")+"x actual";
/// <summary>
/// Falls back to a generic atlas icon when Resources has no texture under ToolIcons. The image
/// ignores raycasts so clicks reach the control beneath it.
/// </summary>
void SetupIcon(Transform parent,string key,float x,float y,float size){Texture2D icon=Resources.Load<Texture2D>("ToolIcons/"+key);if(icon==null){AtlasIcon(parent,"Dark_Ink/E13_Science",x,y,size,size);return;}RawImage image=At(parent,"Illustration",x,y,size,size).gameObject.AddComponent<RawImage>();image.texture=icon;image.raycastTarget=false;}
}}
