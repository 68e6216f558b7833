/*
 * Builds the uGUI pages and scene work for setting up and running a universe of planets. The map
 * and ecosystem pages edit a PlanetSetup, and every button rebuilds the page through Wizard(),
 * which keeps the page in step with the setup. ReviewPage lists the draft, LaunchDraft normalizes
 * and validates every planet before generation starts, and OpenPlanet saves the outgoing world
 * with CapturePlanet before swapping the active world. The same file also covers the vehicle
 * studio and fleet depot, the extra body parts that give each villager a look derived from its id,
 * and the timing of short replies between two nearby villagers.
 */
using System; using System.Collections; using System.Collections.Generic; using System.Text; using UnityEngine; using UnityEngine.UI;
namespace DorteRel.Reborn{public partial class DorteRelGame:MonoBehaviour{
#region Era and world setup menu flow
/// <summary>
/// The map grid is four columns wide: map 5 lands at x=5%4*318=318 and y=1108-1*181=927. Reroll
/// draws a seed from 1 to 999998 because the integer Range excludes its maximum. Above a GridSize
/// of 240 the water figure is labelled as an estimate.
/// </summary>
void MapPage(PlanetSetup p){RectTransform panel=ScrollPage(1450f);TextAt(panel,"Choose a map and size. Preview samples the generated terrain.",20,dim,0,1394,1250,48,TextAnchor.MiddleLeft);B(panel,"Random","Random map / skip",0,1330,420,54,delegate{p.map=-1;Wizard();},p.map<0?accent:card,21);B(panel,"Reroll","Reroll seed",435,1330,220,54,delegate{p.seed=UnityEngine.Random.Range(1,999999);Wizard();},card,20);B(panel,"Map size",MapSizeLabel(p.GridSize),670,1330,300,54,delegate{MapSizeMenu(p.GridSize,delegate(int n){p.mapSize=n;},Wizard);},accent,19);TextAt(panel,(p.GridSize>240?"Water estimate ":"Water ")+PlanetMaps.WaterPercent(p)+"%",20,ink,985,1330,275,54,TextAnchor.MiddleLeft);for(int m=0;m<PlanetMaps.Names.Length;m++){int idx=m;float x=m%4*318,y=1108-m/4*181;RectTransform slot=At(panel,"Map "+m,x,y,303,169);Button b=Btn(slot,"",delegate{p.map=idx;Wizard();},p.map==m?accent:card,19);AtlasLargeCard(b,p.map==m);RectTransform previewTransform=At(slot,"Preview",91,37,121,121);RawImage image=previewTransform.gameObject.AddComponent<RawImage>();image.texture=MapTexture(p,m);image.raycastTarget=false;TextAt(slot,PlanetMaps.Names[m],19,ink,5,2,293,34,TextAnchor.MiddleCenter);}}
/// <summary>
/// Population is normalized before anything is drawn, so the totals shown match the stored counts.
/// The page height is 480 plus 115 per row of four species: ceil(59/4)=15 rows gives 2205. Each
/// species field is capped at LifeLimitFor(GridSize). A change to a species count rewrites
/// countLabel in place instead of rebuilding the page. The Era button commits the planet before it
/// opens the era page. The faith button cycles through five modes, wrapping from the last back to
/// the first.
/// </summary>
void EcosystemPage(PlanetSetup p){p.NormalizePopulation();int rowCount=Mathf.CeilToInt(59f/4f);float contentHeight=480+rowCount*115;RectTransform panel=ScrollPage(contentHeight);bool compatible=p.Compatible(PlanetMaps.WaterPercent(p));TextAt(panel,compatible?"LIFE COMPATIBLE":"WARNING — LIFE WILL TAKE DAMAGE",25,compatible?ink:gold,0,contentHeight-50,1250,48,TextAnchor.MiddleLeft);TextAt(panel,p.CompatibilityReport(PlanetMaps.WaterPercent(p)),18,compatible?dim:gold,0,contentHeight-165,1250,110);Text countLabel=TextAt(panel,"Starting population: "+p.Total+"   ·   Starting era: "+EraNames[Mathf.Clamp(p.eraPreset,0,EraNames.Length-1)],21,ink,0,contentHeight-215,1250,44,TextAnchor.MiddleLeft);float y=contentHeight-275f;B(panel,"Era","Choose era >",0,y,420,50,delegate{CommitPlanet();OpenPlanetEra(p);},accent,20);B(panel,"People settings","People, nations & traits",430,y,400,50,delegate{if(p.society==null)p.society=new SocietySetup();SocietyMenu(p.society,Wizard);},card,20);B(panel,"Balanced","Balanced ecosystem",840,y,400,50,delegate{ApplyEra(p,6);Wizard();},card,20);y-=55;B(panel,"World faith mode","Faith: "+p.faithMode062+"  >",0,y,1240,44,delegate{p.faithMode062=(FaithMode062)(((int)p.faithMode062+1)%5);Wizard();},card,18);for(int i=0;i<59;i++){int idx=i;float x=i%4*318;y=contentHeight-445f-i/4*115;RectTransform species=At(panel,"Species",x,y,302,107);Fill(species,card,true);Texture2D icon=Resources.Load<Texture2D>("ToolIcons/"+WorldState.SpeciesTool((Species)i));if(icon!=null){RawImage image=At(species,"Portrait",8,21,62,62).gameObject.AddComponent<RawImage>();image.texture=icon;image.raycastTarget=false;}Number(species,((Species)i).ToString(),p.population[i],0,WorldState.LifeLimitFor(p.GridSize),82,17,205,delegate(int n){p.population[idx]=n;countLabel.text="Starting population: "+p.Total+"   ·   Starting era: "+EraNames[Mathf.Clamp(p.eraPreset,0,EraNames.Length-1)];});}TextAt(panel,"Hostile conditions are warnings, not launch blockers.",18,dim,0,4,1250,40,TextAnchor.MiddleLeft);}
#endregion
#region Universe: draft review, launch, enter/leave surface
/// <summary>
/// Rows are 165 apart, and the page is never shorter than 548. With three planets the height is
/// max(548,130+495)=625, and the first row sits at 625-232=393. Edit sends the wizard back to page
/// 1 for that planet.
/// </summary>
void ReviewPage(){RectTransform panel=ScrollPage(Mathf.Max(548,130+universeDraft.planets.Count*165));float contentHeight=panel.sizeDelta.y;TextAt(panel,universeDraft.name+"  ·  "+universeDraft.stars+" stars  /  "+universeDraft.planets.Count+" planets",28,ink,0,contentHeight-66,1250,58,TextAnchor.MiddleLeft);for(int i=0;i<universeDraft.planets.Count;i++){int idx=i;PlanetSetup p=universeDraft.planets[i].setup;int water=PlanetMaps.WaterPercent(p);bool ok=p.Compatible(water);float y=contentHeight-232-i*165;RectTransform slot=At(panel,"Planet review",0,y,1260,156);AtlasArt(slot,i%2==0?"A07_Table_Row_Normal":"A07b_Table_Row_Alternate",true);RawImage image=At(slot,"Map",8,8,80,80).gameObject.AddComponent<RawImage>();image.texture=MapTexture(p,p.map);image.raycastTarget=false;TextAt(slot,p.name+"  ·  "+PlanetMaps.Names[PlanetMaps.Resolve(p)]+"  ·  "+p.GridSize+"×"+p.GridSize,23,ink,103,111,925,40,TextAnchor.MiddleLeft);TextAt(slot,(ok?"Compatible":"Not compatible")+"  •  "+p.Total+" creatures  •  O2 "+p.gases[0]+"%  •  "+(p.GridSize>240?"Water estimate ":"Water ")+water+"%  •  "+p.temperature+" °C",18,ok?dim:gold,103,75,925,36,TextAnchor.MiddleLeft);TextAt(slot,p.CompatibilityReport(water),18,ok?dim:gold,103,6,925,68);B(slot,"Edit","Edit",1080,20,160,56,delegate{wizardPlanet=idx;wizardPage=1;Wizard();},card,20);}}
/// <summary>
/// Gases and minerals are normalized and requirements validated for every planet before generation.
/// The universe therefore starts only from consistent setups, and never as an empty universe. As on
/// the scenario and era pages, a planet with life is a living start, so its founders settle in
/// groups that take the society setup.
/// </summary>
void LaunchDraft(){foreach(PlanetSlot slot in universeDraft.planets){PlanetSetup p=slot.setup;PlanetSetup.Normalize(p.gases);PlanetSetup.Normalize(p.minerals);p.requirements.Validate();p.autoLivingStart=p.Total>0;}StartUniverse(universeDraft,false);}
void StartUniverse(UniverseData u,bool empty,Action after=null){BeginUniverseGeneration(u,empty,after);}
// Shared by new worlds and every entry after the per-world autosave is loaded.
// It deliberately does not apply the launch-time setup or publish an initial autosave.
void ResetUniverseView(bool onSurface){largeUndoOptIn=false;sessionStarted=true;selected=Tool.Inspect;selectedPerson=selectedHut=selectedCell=-1;activeDesign=0;undo.Clear();redo.Clear();seenBirths=world.born;seenHomes=world.built;accumulator=0;paused=false;speed=1;Enter(onSurface);}
/// <summary>
/// Writes the live world back into the active slot, so switching planets keeps its progress. The
/// snapshot is cleared because the runtime object now holds the state. With no planet active, only
/// the rules are kept, in emptyRules.
/// </summary>
void CapturePlanet(){if(universe==null)return;if(universe.active<0){universe.emptyRules=world.rules;return;}if(universe.active>=universe.planets.Count)return;PlanetSlot slot=universe.planets[universe.active];slot.runtime=world;slot.snapshot="";if(world.configuredPlanet&&world.planetConditions!=null)slot.setup=world.planetConditions;}
/// <summary>
/// Wraps a lone world in a universe the first time one is needed. It gets one star if the world has
/// a star, and the world becomes planet 0 if it has a planet. If the planet has no configured
/// conditions, a setup is rebuilt from the world's title, seed and size.
/// </summary>
void EnsureUniverse(){if(universe!=null)return;universe=new UniverseData{probability=world.probability,stars=world.hasStar?1:0,active=world.hasPlanet?0:-1,name="Your universe"};if(world.hasPlanet){PlanetSetup existing=world.configuredPlanet&&world.planetConditions!=null?world.planetConditions:new PlanetSetup{name=world.title,seed=world.seed,mapSize=world.GridSize};universe.planets.Add(new PlanetSlot{setup=existing,runtime=world});}}
/// <summary>
/// Refused while a save or load is running. The index is checked only after EnsureUniverse, because
/// before that no planet list may exist. CapturePlanet must run before active changes, or the
/// outgoing world would be stored in the wrong slot. ResetUniverseView clears pause, speed and
/// accumulator, so all three are saved first and restored afterwards. Switching planets therefore
/// leaves the flow of time unchanged.
/// </summary>
void OpenPlanet(int i){if(SaveBusy||loadingActive){Say("Wait for the current operation to finish.");return;}EndStroke();HideGhost();EnsureUniverse();if(i<0||i>=universe.planets.Count)return;CapturePlanet();universe.active=i;world=universe.planets[i].State();world.hasStar=universe.stars>0;bool wasPaused=paused;float savedSpeed=speed,savedAccumulator=accumulator;ResetUniverseView(true);paused=wasPaused;speed=savedSpeed;accumulator=savedAccumulator;UpdateHUD();}
/// <summary>
/// Stars are capped at four. After a star is added, the view returns to space with Enter(false).
/// </summary>
void AddUniverseStar(){if(SaveBusy||loadingActive){Say("Wait for the current operation to finish.");return;}EnsureUniverse();if(universe.stars>=4){Say("Star limit reached.");return;}universe.stars++;world.hasStar=true;Enter(false);Say("Star created.");}
void AddUniversePlanet(){BeginPlanetGeneration();}
/// <summary>
/// Rebuilds only in the space view. Old children are deactivated before Destroy because Destroy
/// waits until the end of the frame, and until then they would still show and take clicks. Planet
/// buttons sit 156 apart from x=12, and their labels go into planetSpaceLabels in planet order. The
/// local named world hides the field inside the loop.
/// </summary>
void RefreshSpacePanel(){if(cosmicRoot==null||surface)return;EnsureUniverse();planetSpaceLabels.Clear();RectTransform r=(RectTransform)cosmicRoot.transform;foreach(Transform t in r){t.gameObject.SetActive(false);Destroy(t.gameObject);}TextAt(r,universe.name+"  ·  "+universe.stars+" stars  /  "+universe.planets.Count+" planets",23,ink,12,116,1256,39,TextAnchor.MiddleCenter);B(r,"Star","+ Star",12,60,155,48,AddUniverseStar,card,18);B(r,"Planet","+ Planet",178,60,155,48,AddUniversePlanet,accent,18);TextAt(r,"Select a world to enter. All worlds advance together. Select a planet to observe it.",17,dim,348,60,905,48,TextAnchor.MiddleLeft);for(int i=0;i<universe.planets.Count;i++){int idx=i;PlanetSetup p=universe.planets[i].setup;Button world=B(r,"World",p.name,12+i*156,8,149,44,delegate{OpenPlanet(idx);},i==universe.active?accent:card,15);planetSpaceLabels.Add(world.GetComponentInChildren<Text>());}}
#endregion
#region Save file integration
void WriteUniverseSave(){WriteUniverseSaveSafely();}
/// <summary>
/// Returns false for JSON without a root "planets" field, which leaves that text to other readers.
/// Anything else is validated against the world memory budget and then installed.
/// </summary>
bool ReadUniverseSave(string json){if(!SaveStorage.HasRootField(json,"planets"))return false;InstallLoadedUniverse(SaveValidation.ReadUniverse(json,WorldMemoryBudget()));return true;}
#endregion
#region Detailed versioned vehicle studio
/// <summary>
/// Every control rebuilds the page. Family wraps at the number of VehicleNames, generation at 4 and
/// variant at 20. Previous model adds 19 modulo 20, so variant 0 becomes 19 and never goes
/// negative. The preview stage is placed at y=-1000, and layer 29 is removed from the culling masks
/// of the main camera and worldSun.
/// </summary>
void OpenVehicleStudio062(){RectTransform page=ExperiencePanel061("Transport studio",false);TextAt(page,"Explore the fleet across four generations",19,dim,28,613,1044,35,TextAnchor.MiddleLeft);B(page,"Vehicle family",VehicleCatalog062.FamilyName(vehicleFamily062)+"  >",28,554,330,45,delegate{vehicleFamily062=(vehicleFamily062+1)%WorldState.VehicleNames.Length;OpenVehicleStudio062();},accent,19);B(page,"Generation",VehicleCatalog062.GenerationName(vehicleFamily062,vehicleGeneration062)+"  >",372,554,360,45,delegate{vehicleGeneration062=(vehicleGeneration062+1)%VehicleCatalog062.GenerationCount;OpenVehicleStudio062();},card,18);B(page,"Variation","Model "+(vehicleVariant062+1)+" / "+VehicleCatalog062.VariantsPerGeneration+"  >",746,554,326,45,delegate{vehicleVariant062=(vehicleVariant062+1)%VehicleCatalog062.VariantsPerGeneration;OpenVehicleStudio062();},card,18);RawImage image=At(page,"Model viewport",28,201,600,330).gameObject.AddComponent<RawImage>();image.raycastTarget=false;GameObject stage=new GameObject("Vehicle catalogue stage");stage.transform.position=new Vector3(0,-1000,0);GameObject prototype=CreateVehiclePreview062(vehicleFamily062,vehicleGeneration062,vehicleVariant062,stage.transform);image.gameObject.AddComponent<VehiclePreviewRig062>().Initialize(prototype,image,!experienceReducedMotion061);cam.cullingMask&=~(1<<29);if(worldSun!=null)worldSun.cullingMask&=~(1<<29);TextAt(page,VehicleCatalog062.ModelName(vehicleFamily062,vehicleGeneration062,vehicleVariant062),26,ink,650,455,422,70,TextAnchor.MiddleLeft);TextAt(page,VehicleCatalog062.Description(vehicleFamily062,vehicleGeneration062,vehicleVariant062),18,dim,650,290,422,155);TextAt(page,"Vehicles keep their built generation. New vehicles use available local technology; depot upgrades consume actual materials.",17,dim,650,205,422,80);B(page,"Previous model","< Previous model",28,134,282,45,delegate{vehicleVariant062=(vehicleVariant062+VehicleCatalog062.VariantsPerGeneration-1)%VehicleCatalog062.VariantsPerGeneration;OpenVehicleStudio062();},card,18);B(page,"Next model","Next model >",324,134,304,45,delegate{vehicleVariant062=(vehicleVariant062+1)%VehicleCatalog062.VariantsPerGeneration;OpenVehicleStudio062();},card,18);B(page,"Fleet depot","Manage this world's fleet",650,134,422,45,delegate{OpenFleetDepot062();},accent,19);TextAt(page,"The preview uses the game's vehicle geometry. Flying cars require their flight infrastructure; ordinary cars remain road vehicles.",16,dim,28,66,1044,52,TextAnchor.MiddleLeft);}
/// <summary>
/// Six vehicles per page, and the page index is clamped to (count-1)/6: with 13 vehicles, pages 0
/// to 2 are valid. Next only increments, and the clamp on reopening keeps the index in range. With
/// no vehicles, (−1)/6 is 0 and the page is 0. After an upgrade the page is rebuilt before the
/// result is shown, so the row displays the new model.
/// </summary>
void OpenFleetDepot062(){RectTransform page=ExperiencePanel061("Fleet depot",false);int count=world?.vehicles?.Count??0;vehicleDepotPage062=Mathf.Clamp(vehicleDepotPage062,0,Mathf.Max(0,(count-1)/6));TextAt(page,count+" vehicles · inspect condition and generation before upgrading",18,dim,28,611,1044,40,TextAnchor.MiddleLeft);for(int row=0;row<6;row++){int slot=vehicleDepotPage062*6+row;if(slot>=count)break;var vehicle=world.vehicles[slot];float y=522-row*68;AtlasArt(At(page,"Fleet row",28,y,1044,62),"A07_Table_Row_Normal");TextAt(page,"#"+vehicle.id+" · "+VehicleCatalog062.ModelName(vehicle.kind,vehicle.visualGeneration062,vehicle.visualVariant062)+"\n"+VehicleRefitCostLabel062(vehicle),16,ink,42,y+5,800,52,TextAnchor.MiddleLeft);B(page,"Upgrade "+vehicle.id,"Upgrade",862,y+10,192,42,delegate{bool upgraded=world.TryUpgradeVehicleModel062(vehicle.id,out string detail);OpenFleetDepot062();ExperienceResult061(upgraded,detail);},card,17);}B(page,"Previous fleet page","< Previous",28,88,245,44,delegate{vehicleDepotPage062=Mathf.Max(0,vehicleDepotPage062-1);OpenFleetDepot062();},card,18);B(page,"Next fleet page","Next >",286,88,245,44,delegate{vehicleDepotPage062=vehicleDepotPage062+1;OpenFleetDepot062();},card,18);B(page,"Open catalogue","View vehicle catalogue",546,88,526,44,OpenVehicleStudio062,accent,18);}
/// <summary>
/// When no newer generation is available, the vehicle's status is shown instead of a cost. "Refit
/// materials: " is 17 characters, so a comma goes in only after the first listed good. Goods with
/// zero cost are skipped; if every cost is zero, only the prefix is returned.
/// </summary>
string VehicleRefitCostLabel062(TransportVehicle vehicle){int available=world.AvailableVehicleGeneration062(vehicle.kind);if(available<=vehicle.visualGeneration062)return "Latest available design · "+vehicle.status;float[] cost=WorldState.VehicleUpgradeCost062(vehicle.kind,vehicle.visualGeneration062,available);var text=new StringBuilder("Refit materials: ");for(int index=0;index<cost.Length;index++)if(cost[index]>0){if(text.Length>17)text.Append(", ");text.Append(cost[index].ToString("0.#")).Append(' ').Append((MarketGood)index);}return text.ToString();}
#endregion
/// <summary>
/// Skipped under economical graphics. Each call adds new blocks and shifts each Eye forward by a
/// further 0.02, so it is meant to run once per actor. The hair sweep falls left for even ids and
/// right for odd ids. The satchel strap is tilted by -23 degrees.
/// </summary>
void StyleVillageHuman(ActorView actor,Person person){if(economicalGraphics)return;Transform head=actor.body.Find("Head"),hair=actor.body.Find("Hair");if(head!=null)head.localScale=new Vector3(.38f,.36f,.35f);if(hair!=null){hair.localScale=new Vector3(.4f,.1f,.37f);hair.localPosition=new Vector3(0,1.39f,-.025f);}foreach(Transform feature in actor.body)if(feature.name=="Eye")feature.localPosition+=new Vector3(0,0,.02f);Color linen=C(232,219,180),leather=C(133,87,54);Block(actor.body,"Linen collar",new Vector3(0,1.005f,.02f),new Vector3(.24f,.055f,.235f),linen);Transform strap=Block(actor.body,"Satchel strap",new Vector3(0,.81f,.125f),new Vector3(.048f,.4f,.025f),leather).transform;strap.localRotation=Quaternion.Euler(0,0,-23);Block(actor.body,"Village pouch",new Vector3(.2f,.6f,.045f),new Vector3(.13f,.16f,.16f),leather);Block(actor.body,"Pouch clasp",new Vector3(.2f,.62f,.13f),new Vector3(.035f,.035f,.018f),linen);Block(actor.body,"Hair sweep",new Vector3(person.id%2==0?-.1f:.1f,1.32f,.155f),new Vector3(.17f,.09f,.045f),C(67,49,37));}
/// <summary>
/// Looks at up to 32 people, starting at voiceCursor modulo count, so repeated calls rotate through
/// the population. With count 100 and voiceCursor 250, the scan covers 50 to 81. A candidate must
/// be in front of the camera and inside the viewport band, whose right edge falls to 0.67 while the
/// inspect panel is open. It pairs with a following person whose squared distance is at most 16,
/// that is, within 4 units. On a match the cursor moves just past the candidate; otherwise it moves
/// on by the number inspected.
/// </summary>
bool FindComicPair(out Person first,out Person second){first=second=null;if(world==null||world.life==null)return false;int count=world.life.Count;if(count<2)return false;int inspect=Mathf.Min(32,count),tests=Mathf.Min(64,count);int offset=(int)((uint)voiceCursor%(uint)count);for(int step=0;step<inspect;step++){Person candidate=world.life[(offset+step)%count];if(!world.CanAmbientTalk063(candidate))continue;Vector3 screen=cam.WorldToViewportPoint(new Vector3(candidate.x,world.Height(world.GridCell(candidate.x,candidate.z))+1.5f,candidate.z));if(screen.z<=0||screen.x<.12f||screen.x>(inspectRoot!=null&&inspectRoot.activeSelf?.67f:.88f)||screen.y<.28f||screen.y>.78f)continue;for(int other=1;other<tests;other++){Person target=world.life[(offset+step+other)%count];if(target==null||target.id==candidate.id||!world.CanAmbientTalk063(target))continue;float dx=candidate.x-target.x,dz=candidate.z-target.z;if(dx*dx+dz*dz<=16){first=candidate;second=target;voiceCursor=(offset+step+1)%count;return true;}}}voiceCursor=(offset+inspect)%count;return false;}
/// <summary>
/// Speaker and listener are swapped, so the reply comes from the person who was just addressed. The
/// delay is 0.045 s per character, kept between 4 and 8 s: 100 characters wait 4.5 s, and 40
/// characters wait the 4 s minimum.
/// </summary>
void QueueComicReply(Person speaker,Person listener,string line,bool cached){comicSpeaker=listener;comicListener=speaker;comicWorld=world;comicPrevious=ConversationRules063.Clean(line,ConversationRules063.BubbleLimit);comicCached=cached;comicReplyAt=Time.unscaledTime+Mathf.Clamp(line.Length*.045f,4f,8f);}
void ClearComicReply063(){comicSpeaker=null;comicListener=null;comicWorld=null;comicPrevious=null;}
/// <summary>
/// A pending reply is dropped whenever the surface is hidden or a menu, settings or research panel
/// is open. Local AI start is retried at most once a minute. The pending state is copied and
/// cleared before any checks, so a reply is tried only once. It fails if the world changed, either
/// person died or can no longer talk, or they are now more than 7 units apart (49 squared). Cached
/// replies, or replies without a ready local AI, use the offline exchange. Both voice cooldowns are
/// then set to 7 seconds.
/// </summary>
void TickComicReply(){if(!villageVoices||!surface||menuRoot.activeSelf||settingsRoot!=null||researchRoot!=null){ClearComicReply063();return;}if(SpeechAllowed&&localAIEnabled&&!localAIReady&&!localAIStarting&&Time.unscaledTime>nextVoiceConnect){nextVoiceConnect=Time.unscaledTime+60;StartLocalAI(false);}if(comicSpeaker==null||conversationRoot!=null||conversationRequest!=null||Time.unscaledTime<comicReplyAt)return;Person speaker=comicSpeaker,listener=comicListener;WorldState sourceWorld=comicWorld;string previous=comicPrevious;bool cached=comicCached;ClearComicReply063();if(world!=sourceWorld||!sourceWorld.CanAmbientTalk063(speaker)||!sourceWorld.CanAmbientTalk063(listener)||!sourceWorld.IsLiving(speaker.id)||!sourceWorld.IsLiving(listener.id))return;float dx=speaker.x-listener.x,dz=speaker.z-listener.z;if(dx*dx+dz*dz>49||(!SpeechAllowed&&!cachedFastVoices))return;if(cached||!SpeechAllowed||!localAIEnabled||!localAIReady)ShowOfflineExchange063(speaker,listener,true);else conversationRoutine=StartCoroutine(RequestVillageVoice(speaker,listener,world,conversationGeneration,previous,true));nextVillageVoice=Time.unscaledTime+7;nextCachedVoice=Time.unscaledTime+7;}
// Identity comes from the person's restored stable id, not a moving list position.
void DetailVillageHuman(ActorView a,Person p){if(economicalGraphics)return;
 // The skin tone uses id%4 and the hair colour uses id%5. For example, id 7 gets tone 3 and hair
 // colour 2.
 Color tone=new[]{C(216,172,129),C(180,126,87),C(139,93,65),C(231,188,146)}[p.id%4];Color hair=new[]{C(64,43,32),C(112,68,36),C(170,127,64),C(52,48,43),C(174,169,152)}[p.id%5];
 // "Hair sweep" comes from StyleVillageHuman, so that method has to run first for the sweep to be
 // recoloured.
 foreach(Transform feature in a.body){if(feature.name=="Head")feature.GetComponent<Renderer>().sharedMaterial=Mat(tone);if(feature.name=="Hair"||feature.name=="Hair sweep")feature.GetComponent<Renderer>().sharedMaterial=Mat(hair);}
 Block(a.body,"Nose",new Vector3(0,1.205f,.185f),new Vector3(.065f,.06f,.055f),Dark(tone,.92f));
 // side takes the values -1 and 1, which mirrors the ear and brow pair across the face.
 for(int side=-1;side<=1;side+=2){Block(a.body,"Ear",new Vector3(side*.2f,1.22f,0),new Vector3(.055f,.1f,.09f),tone);Block(a.body,"Brow",new Vector3(side*.087f,1.295f,.185f),new Vector3(.066f,.022f,.025f),hair);}
 Block(a.body,"Waist belt",new Vector3(0,.6f,0),new Vector3(.39f,.06f,.24f),C(96,66,43));Block(a.body,"Belt buckle",new Vector3(0,.6f,.13f),new Vector3(.065f,.055f,.023f),C(207,171,91));
 // Odd-indexed entries in legs get a skin-toned Limb and Foot and a woven sleeve. Even-indexed
 // entries get a larger dark brown Foot. A missing Foot or Limb child is skipped.
 for(int i=0;i<a.legs.Count;i++){Transform foot=a.legs[i].Find("Foot"),limb=a.legs[i].Find("Limb");if(i%2==1){if(limb!=null)limb.GetComponent<Renderer>().sharedMaterial=Mat(tone);if(foot!=null){foot.localScale=new Vector3(.14f,.13f,.14f);foot.GetComponent<Renderer>().sharedMaterial=Mat(tone);}Block(a.legs[i],"Woven sleeve",new Vector3(0,-.1f,0),new Vector3(.16f,.23f,.16f),C(162,151,112));}else if(foot!=null){foot.GetComponent<Renderer>().sharedMaterial=Mat(C(89,65,48));foot.localScale=new Vector3(.17f,.15f,.23f);}}
 // This uses the same modulus as the skin tone, so each tone always comes with the same style. For
 // example, ids 0, 4 and 8 get tone 0 and the hat. Style 3 matches no branch and adds nothing.
 int style=p.id%4;
 if(style==0){Block(a.body,"Hat brim",new Vector3(0,1.43f,0),new Vector3(.63f,.055f,.54f),C(197,159,85));Block(a.body,"Hat crown",new Vector3(0,1.52f,0),new Vector3(.38f,.16f,.33f),C(215,180,102));Block(a.body,"Hat band",new Vector3(0,1.46f,0),new Vector3(.39f,.045f,.34f),C(103,71,45));}
 else if(style==1){Block(a.body,"Hair back",new Vector3(0,1.22f,-.18f),new Vector3(.3f,.3f,.1f),hair);}
 else if(style==2){Block(a.body,"Side swept hair",new Vector3(.1f,1.43f,.02f),new Vector3(.22f,.13f,.33f),hair);}
}
}}
