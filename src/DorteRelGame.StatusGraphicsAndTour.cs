/*
 * Drives the on-screen game UI. Each refresh rewrites the status bar from the current world or
 * universe and opens the person or cell inspector. Graphics choices are read from and written to
 * PlayerPrefs and pushed into Unity's QualitySettings. Display changes go through a 15-second
 * confirmation dialog whose countdown is ticked every frame and which reverts once settingsRoot is
 * null. A guided tour advances when the player performs each step's action, and an exploration
 * menu dispatches to other panels. Heritage designs replace a hut's default model with primitive
 * blocks and add a row of furnishings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DorteRel.Reborn {
	public partial class DorteRelGame : MonoBehaviour {
		/// <summary>
		/// World systems and research are refreshed first, even while the menu is open or no world
		/// exists; only the label and inspector updates below are skipped in those cases.
		/// </summary>
		void UpdateHUD(){
			RefreshWorldSystems059();RefreshResearch();
			if (world == null || menuRoot.activeSelf) return;
			// On a surface the title shows the world name and grid size, so a 64-cell grid reads
			// "… · 64×64"; space view shows a fixed heading.
			hudTitle.text = surface ? world.title + " · " + world.GridSize + "×" + world.GridSize : "Your universe";
			// The nest count appears only when at least one nest exists. In space view the line
			// falls back to a tagline until a universe exists, then shows stars and planet count.
			hudCount.text = surface ? world.life.Count + " life" + (world.eggNests.Count > 0 ? " · " + world.eggNests.Count + " nests" : "") + " · " + world.huts.Count + "/" + world.StructureLimit + " structures" : (universe == null ? "A sandbox without boundaries" : universe.stars + " stars / " + universe.planets.Count + " worlds");
			// The Button is added to the time label only once. The null check keeps later
			// refreshes from stacking extra listeners, which would open the calendars several
			// times per click.
			if(hudTime.GetComponent<Button>()==null){hudTime.raycastTarget=true;hudTime.gameObject.AddComponent<Button>().onClick.AddListener(OpenCivilizationCalendars);}
			hudTime.text = "Year "+world.CalendarYear+" · Day "+world.CalendarDay+"\n"+world.Season+" · "+CalendarClock()+"\n"+SimulationRateLabel;
			playText.text = paused ? "Play" : "Pause";
			AtlasSelect(atlasPlayButton,paused,false);
			// Exactly one speed button is highlighted: the one whose key equals the current speed.
			foreach (var item in speedButtons) AtlasSelect(item.Value,item.Key == speed,false);
			brushText.text = "Brush " + brush;
			if (borderButton != null) {
				// The button looks selected only when borders are shown and the world's rules
				// enable nations, but its text follows showBorders alone.
				AtlasSelect(borderButton,showBorders && world.rules.nations,false);
				borderButton.GetComponentInChildren<Text>().text = showBorders ? "Borders on" : "Borders off";
			}
			// Space view shows planet labels, not the selected surface's people and huts.
			if (!surface) {
				UpdatePlanetSpaceLabels();
				inspectRoot.SetActive(false);
				return;
			}
			// A selected person takes priority over a hut or cell. The inspector stays open for a
			// valid cell even when no hut stands on it.
			Person inspectedPerson = world.InspectPerson(selectedPerson);
			Hut inspectedHut = world.huts.Find(a => a.id == selectedHut);
			if (inspectedPerson != null) {inspectRoot.SetActive(true);ShowVisualPerson(inspectedPerson);}
			else if (inspectedHut != null || world.GridValid(selectedCell)) {inspectRoot.SetActive(true);ShowWorldInspector(inspectedHut,selectedCell);}
			else {HideVisualPerson();inspectRoot.SetActive(false);}
		}
		/// <summary>
		/// Appends nation lines to infoText rather than replacing it, so the caller's base cell
		/// text stays above them. A cell without a nation leaves the text unchanged, and the genome
		/// and capability summaries are added only when present.
		/// </summary>
		void AddNationInfo(int cell) {
			var nation = world.NationAt(cell);
			if (nation == null) return;
			infoText.text+="\n"+nation.name+" / "+WorldState.EraName(nation)+"\nLeader: "+world.PersonName(nation.leader)+"\nCitizens: "+world.NationPopulation(nation)+"  Land: "+world.NationArea(nation)+"\nTreasury: "+nation.treasury.ToString("0.0")+"\n"+world.Diplomacy(nation)+(nation.socialGenome==null?"":"\n"+nation.socialGenome.Summary)+(nation.capabilities==null?"":"\n"+nation.capabilities.Summary);
		}
		/// <summary>
		/// Uses unscaled time so the four-second toast deadline keeps running while the game is
		/// paused or sped up. Both toast labels are optional.
		/// </summary>
		void Say(string text) { status = text; toastUntil = Time.unscaledTime + 4; if (toast != null) toast.text = text; if (menuToast != null) menuToast.text = text; }

		// ---------- Graphical options and display settings ----------
		void LoadGraphicsOptions(){
			LoadLivingGraphics062();
			// Each option falls back to a default and the levels are clamped: preset to 0–3,
			// shadows and detail to 0–2. Preset 3 is shown as custom in the options panel. The
			// default preset depends on economicalGraphics at load time.
			graphicsWind=PlayerPrefs.GetInt("DorteRel.Village.Wind",1)!=0;graphicsPreset=Mathf.Clamp(PlayerPrefs.GetInt("DorteRel.Village.Quality",economicalGraphics?0:1),0,3);graphicsShadows=Mathf.Clamp(PlayerPrefs.GetInt("DorteRel.Village.Shadows",2),0,2);graphicsDetail=Mathf.Clamp(PlayerPrefs.GetInt("DorteRel.Village.Detail",1),0,2);graphicsAA=PlayerPrefs.GetInt("DorteRel.Village.AA",4);graphicsClouds=PlayerPrefs.GetInt("DorteRel.Village.Clouds",1)!=0;graphicsFog=PlayerPrefs.GetInt("DorteRel.Village.Fog",1)!=0;graphicsVSync=PlayerPrefs.GetInt("DorteRel.Village.VSync",0)!=0;
		}
		void RestoreDisplayOptions(){
			// Editor launches and explicit screen command-line overrides keep their own display settings.
			if(UnityEngine.Application.isEditor)return;
			// Any argument starting with -screen- or -dorterel- skips the stored resolution
			// entirely.
			if(Array.Exists(Environment.GetCommandLineArgs(),a=>a.StartsWith("-screen-")||a.StartsWith("-dorterel-")))return;
			int width=PlayerPrefs.GetInt("DorteRel.Village.Width",Screen.width),height=PlayerPrefs.GetInt("DorteRel.Village.Height",Screen.height);
			// Stored sizes below 960×540 are ignored and the current resolution is kept. With
			// nothing stored, the defaults are the current screen size.
			if(width<960||height<540)return;
			// Fullscreen defaults to on and means a borderless FullScreenWindow rather than
			// exclusive mode.
			Screen.SetResolution(width,height,PlayerPrefs.GetInt("DorteRel.Village.Fullscreen",1)!=0?FullScreenMode.FullScreenWindow:FullScreenMode.Windowed);
		}
		/// <summary>
		/// Maps stored levels onto Unity settings. Detail 0 turns on economical graphics, and
		/// detail 2 raises shadow resolution, distance (65 instead of 35) and cascades (4 instead
		/// of 2). Shadows 0 disables shadows with distance 0, while levels 1 and 2 both enable all
		/// shadows. Example: detail 1 and shadows 2 give medium resolution, distance 35 and two
		/// cascades.
		/// </summary>
		void ApplyGraphicsOptions(){Shader.SetGlobalFloat("_SVWind",graphicsWind?1:0);economicalGraphics=graphicsDetail==0;QualitySettings.antiAliasing=graphicsAA;QualitySettings.vSyncCount=graphicsVSync?1:0;QualitySettings.shadows=graphicsShadows==0?ShadowQuality.Disable:UnityEngine.ShadowQuality.All;QualitySettings.shadowResolution=graphicsDetail==2?ShadowResolution.High:ShadowResolution.Medium;QualitySettings.shadowDistance=graphicsShadows==0?0:graphicsDetail==2?65:35;QualitySettings.shadowCascades=graphicsDetail==2?4:2;Application.targetFrameRate=frameLimit;}
		/// <summary>
		/// Every option is written before village preferences are saved and the settings reapplied,
		/// so a toggle takes effect immediately.
		/// </summary>
		void SaveGraphicsOptions(){PlayerPrefs.SetInt("DorteRel.Village.Wind",graphicsWind?1:0);PlayerPrefs.SetInt("DorteRel.Village.Quality",graphicsPreset);PlayerPrefs.SetInt("DorteRel.Village.Shadows",graphicsShadows);PlayerPrefs.SetInt("DorteRel.Village.Detail",graphicsDetail);PlayerPrefs.SetInt("DorteRel.Village.AA",graphicsAA);PlayerPrefs.SetInt("DorteRel.Village.Clouds",graphicsClouds?1:0);PlayerPrefs.SetInt("DorteRel.Village.Fog",graphicsFog?1:0);PlayerPrefs.SetInt("DorteRel.Village.VSync",graphicsVSync?1:0);SaveVillagePreferences();ApplyGraphicsOptions();}
		/// <summary>
		/// A preset sets detail equal to its index. Low (0) also turns off shadows, anti-aliasing
		/// and clouds, while Medium and High use full shadows and 4× anti-aliasing; fog is on for
		/// all three.
		/// </summary>
		void ChooseGraphicsPreset(int p){graphicsPreset=p;graphicsDetail=p;graphicsShadows=p==0?0:2;graphicsAA=p==0?0:4;graphicsClouds=p>0;graphicsFog=true;SaveGraphicsOptions();RebuildVillageActors();}
		string GraphicsOptionText(GraphicsToggleKind kind){switch(kind){case GraphicsToggleKind.Detail:return new[]{"Low","Medium","High"}[graphicsDetail];case GraphicsToggleKind.Shadows:return new[]{"Off","Hard","Soft"}[graphicsShadows];case GraphicsToggleKind.AntiAliasing:return graphicsAA==0?"Off":graphicsAA+"×";case GraphicsToggleKind.FrameLimit:return frameLimit>0?frameLimit+" fps":"Unlimited";case GraphicsToggleKind.Clouds:return graphicsClouds?"On":"Off";case GraphicsToggleKind.Fog:return graphicsFog?"On":"Off";case GraphicsToggleKind.VSync:return graphicsVSync?"On":"Off";default:return graphicsWind?"On":"Off";}}
		/// <summary>
		/// Steps one option to its next value (levels wrap to 0, anti-aliasing 0, 2, 4, 8, frame
		/// limit 30, 60, 120, unlimited) and marks the preset custom.
		/// </summary>
		void ToggleGraphicsOption(GraphicsToggleKind kind){switch(kind){case GraphicsToggleKind.Detail:graphicsDetail=(graphicsDetail+1)%3;break;case GraphicsToggleKind.Shadows:graphicsShadows=(graphicsShadows+1)%3;break;case GraphicsToggleKind.AntiAliasing:graphicsAA=graphicsAA==0?2:graphicsAA>=8?0:graphicsAA*2;break;case GraphicsToggleKind.FrameLimit:frameLimit=frameLimit<=0?30:frameLimit>=120?-1:frameLimit*2;break;case GraphicsToggleKind.Clouds:graphicsClouds=!graphicsClouds;break;case GraphicsToggleKind.Fog:graphicsFog=!graphicsFog;break;case GraphicsToggleKind.VSync:graphicsVSync=!graphicsVSync;break;default:graphicsWind=!graphicsWind;break;}graphicsPreset=3;SaveGraphicsOptions();if(kind==GraphicsToggleKind.Detail)RebuildVillageActors();}
		void OpenGraphicsOptions(){
			// Any open settings panel is closed first so that only one overlay owns settingsRoot.
			// A full-screen dark fill sits behind a centred 1020×700 panel.
			CloseVillageSettings();RectTransform overlay=Rect(ui,"Graphics overlay",Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero);settingsRoot=overlay.gameObject;Fill(overlay,new Color(0,0,0,.65f),true);RectTransform p=Rect(overlay,"Graphics and display",new Vector2(.5f,.5f),new Vector2(.5f,.5f),new Vector2(-510,-350),new Vector2(510,350));Fill(p,panel,true);
			TextAt(p,"GRAPHICS & DISPLAY",29,ink,30,625,820,45,TextAnchor.MiddleLeft).fontStyle=FontStyle.Bold;B(p,"Done","Done",870,630,120,42,CloseVillageSettings,accent,18);
			TextAt(p,graphicsPreset==3?"QUALITY PRESET / CUSTOM":"QUALITY PRESET",17,dim,30,578,930,28,TextAnchor.MiddleLeft);
			// Copying i into value gives each lambda its own index. Capturing the loop variable
			// directly would make every button choose preset 3. The panel is rebuilt after a
			// choice so the options and highlight show the preset's values.
			string[] names={"Low","Medium","High"};for(int i=0;i<3;i++){int value=i;Button preset=B(p,"Preset "+i,names[i],30+i*320,526,300,45,()=>{ChooseGraphicsPreset(value);OpenGraphicsOptions();},card,20);AtlasSelect(preset,graphicsPreset==i,false);}
			// Options are laid out in two columns 500 units apart, stepping 58 down per row. Each
			// label comes from a callback rather than a fixed string, so it can reflect the value
			// after toggling.
			var options=new System.Collections.Generic.List<(string label,GraphicsToggleKind kind)>{("Surface detail",GraphicsToggleKind.Detail),("Shadows",GraphicsToggleKind.Shadows),("Anti-aliasing",GraphicsToggleKind.AntiAliasing),("Clouds",GraphicsToggleKind.Clouds),("Distance fog",GraphicsToggleKind.Fog),("VSync",GraphicsToggleKind.VSync),("Frame limit",GraphicsToggleKind.FrameLimit),("Wind effects",GraphicsToggleKind.Wind)};for(int i=0;i<options.Count;i++){int col=i%2,row=i/2;var option=options[i];GraphicOption(p,option.label,30+col*500,452-row*58,()=>GraphicsOptionText(option.kind),()=>ToggleGraphicsOption(option.kind));}
			// The resolution list keeps unique modes at least 960 wide and always includes the
			// current size, so chosen is never -1. The resolution and mode buttons change only
			// captured local state; nothing reaches the screen until Apply display passes them to
			// ConfirmDisplay. With three choices and chosen at 2, the next click wraps to 0.
			TextAt(p,"DISPLAY",17,dim,30,222,930,30,TextAnchor.MiddleLeft);var choices=new System.Collections.Generic.List<Vector2Int>();foreach(Resolution r in Screen.resolutions){Vector2Int value=new Vector2Int(r.width,r.height);if(value.x>=960&&!choices.Contains(value))choices.Add(value);}Vector2Int current=new Vector2Int(Screen.width,Screen.height);if(!choices.Contains(current))choices.Add(current);int chosen=choices.IndexOf(current);bool fullscreen=Screen.fullScreen;Button resolutionButton=null;resolutionButton=B(p,"Resolution",current.x+" x "+current.y,30,166,300,44,()=>{chosen=(chosen+1)%Mathf.Max(1,choices.Count);resolutionButton.GetComponentInChildren<Text>().text=choices[chosen].x+" × "+choices[chosen].y;},card,19);Button modeButton=null;modeButton=B(p,"Window mode",fullscreen?"Borderless fullscreen":"Windowed",350,166,320,44,()=>{fullscreen=!fullscreen;modeButton.GetComponentInChildren<Text>().text=fullscreen?"Borderless fullscreen":"Windowed";},card,17);B(p,"Apply display","Apply display",690,166,300,44,()=>ConfirmDisplay(choices[chosen],fullscreen),accent,19);TextAt(p,"Display changes revert automatically unless confirmed within 15 seconds.",17,dim,30,104,940,42,TextAnchor.MiddleLeft);B(p,"Back","Back to settings",30,35,300,45,()=>{CloseVillageSettings();OpenVillageSettings();},card,18);B(p,"Living world effects","Smoke, lighting & resident names",350,35,640,45,OpenLivingWorld062,accent,18);
		}
		void ConfirmDisplay(Vector2Int size,bool fullscreen){
			// A second apply while a confirmation is open is ignored, so the saved previous size
			// and mode remain the ones to revert to. Those values are captured before switching,
			// and the 15-second deadline is measured in unscaled time.
			if(displayConfirm!=null)return;previousWidth=Screen.width;previousHeight=Screen.height;previousMode=Screen.fullScreenMode;Screen.SetResolution(size.x,size.y,fullscreen?FullScreenMode.FullScreenWindow:FullScreenMode.Windowed);displayDeadline=Time.unscaledTime+15;
			RectTransform p=Rect(settingsRoot.transform as RectTransform,"Keep display settings",new Vector2(.5f,.5f),new Vector2(.5f,.5f),new Vector2(-310,-110),new Vector2(310,110));displayConfirm=p.gameObject;Fill(p,panel,true);displayCountdown=TextAt(p,"",23,ink,24,116,572,70,TextAnchor.MiddleLeft);
			// Only Keep writes the new size and mode to PlayerPrefs, where RestoreDisplayOptions
			// reads them on the next launch. Setting displayConfirm to null lets the next tick
			// clear the deadline.
			B(p,"Keep display","Keep",24,28,270,50,()=>{PlayerPrefs.SetInt("DorteRel.Village.Fullscreen",fullscreen?1:0);PlayerPrefs.SetInt("DorteRel.Village.Width",size.x);PlayerPrefs.SetInt("DorteRel.Village.Height",size.y);PlayerPrefs.Save();UnityEngine.Object.Destroy(displayConfirm);displayConfirm=null;},accent,20);
			B(p,"Revert display","Revert",326,28,270,50,RevertDisplay,card,20);
		}
		/// <summary>
		/// Restores the size and mode captured in ConfirmDisplay. The deadline is left for
		/// TickDisplayConfirmation to clear.
		/// </summary>
		void RevertDisplay(){Screen.SetResolution(previousWidth,previousHeight,previousMode);if(displayConfirm!=null)UnityEngine.Object.Destroy(displayConfirm);displayConfirm=null;}
		/// <summary>
		/// Runs every frame. It does nothing without a deadline and drops the deadline once the
		/// dialog has been kept. It reverts when the settings overlay is gone, time runs out or
		/// Escape is pressed; otherwise the countdown rounds up, so 14.2 seconds left shows 15.
		/// </summary>
		void TickDisplayConfirmation(){if(displayDeadline<=0)return;if(displayConfirm==null){displayDeadline=0;return;}if(settingsRoot==null||Time.unscaledTime>=displayDeadline||Input.GetKeyDown(KeyCode.Escape)){RevertDisplay();displayDeadline=0;return;}displayCountdown.text="Keep these display settings?\nReverting in "+Mathf.CeilToInt(displayDeadline-Time.unscaledTime)+" seconds";}

		// ---------- Existing-world guided tutorial ----------
		void StartTutorial061(){
			// Restarting destroys any earlier tour panel and clears the step flags. The starting
			// focus and zoom are recorded so step 2 can measure camera movement from this point.
			CloseVillageSettings();if(tutorialRoot061!=null)Destroy(tutorialRoot061);tutorialStep061=0;tutorialPaused061=tutorialResumed061=tutorialSystems061=tutorialHistory061=false;tutorialStartFocus061=focus;tutorialStartZoom061=zoom;
			RectTransform p=Rect(ui,"Guided tour",new Vector2(0,0),new Vector2(0,0),new Vector2(16,190),new Vector2(490,472));tutorialRoot061=p.gameObject;AtlasArt(p,"P04_Decorative_Parchment_Panel");tutorialTitle061=TextAt(p,"",22,ink,20,212,430,48,TextAnchor.MiddleLeft);tutorialBody061=TextAt(p,"",17,dim,20,76,430,130,TextAnchor.UpperLeft);
			// Skip step reuses AdvanceTutorial061, so skipping a step and completing it behave the
			// same.
			B(p,"Skip tutorial step",L061("Skip step"),20,20,200,44,AdvanceTutorial061,card,17);B(p,"Close tutorial",L061("Close tour"),236,20,216,44,CloseTutorial061,card,17);RefreshTutorial061();
		}
		/// <summary>
		/// Closing by any route marks the tour as seen, so it never starts automatically again.
		/// </summary>
		void CloseTutorial061(){if(tutorialRoot061!=null)Destroy(tutorialRoot061);tutorialRoot061=null;PlayerPrefs.SetInt("DorteRel.Experience061.TourSeen",1);PlayerPrefs.Save();}
		/// <summary>
		/// Stepping past the last title closes the tour and shows a completion toast.
		/// </summary>
		void AdvanceTutorial061(){tutorialStep061++;if(tutorialStep061>=TutorialTitles061.Length){CloseTutorial061();Say("Tour complete. Search, history and world systems remain available from the game menu.");}else RefreshTutorial061();}
		/// <summary>
		/// Steps are shown 1-based: index 2 with six titles reads "3/6 · …".
		/// </summary>
		void RefreshTutorial061(){if(tutorialTitle061==null||tutorialBody061==null)return;tutorialTitle061.text=(tutorialStep061+1)+"/"+TutorialTitles061.Length+" · "+TutorialTitles061[tutorialStep061];tutorialBody061.text=TutorialBodies061[tutorialStep061];}
		/// <summary>
		/// Without a tour panel, the tour starts once when a session is on a surface with no menu,
		/// settings, loading or photo mode, and only if it was never seen; the seen flag is set
		/// first. With a panel, it hides in those states. Each step advances on its own condition:
		/// 0 being on a planet surface; 1 selecting a person or hut; 2 moving focus at least 3
		/// units (square distance 9) or zoom by 2; 3 a pause followed by play; 4 and 5 the systems
		/// and history flags.
		/// </summary>
		void TickTutorial061(){if(tutorialRoot061==null){if(sessionStarted&&surface&&!loadingActive&&menuRoot!=null&&!menuRoot.activeSelf&&settingsRoot==null&&PlayerPrefs.GetInt("DorteRel.Experience061.TourSeen",0)==0&&!IsPhotoMode061){PlayerPrefs.SetInt("DorteRel.Experience061.TourSeen",1);StartTutorial061();}return;}tutorialRoot061.SetActive(surface&&menuRoot!=null&&!menuRoot.activeSelf&&!IsPhotoMode061&&settingsRoot==null);if(paused)tutorialPaused061=true;if(tutorialPaused061&&!paused)tutorialResumed061=true;if(tutorialStep061==0?(surface&&world.hasPlanet):tutorialStep061==1?(selectedPerson>=0||selectedHut>=0):tutorialStep061==2?((focus-tutorialStartFocus061).sqrMagnitude>=9||Mathf.Abs(zoom-tutorialStartZoom061)>=2):tutorialStep061==3?tutorialResumed061:tutorialStep061==4?tutorialSystems061:tutorialStep061==5?tutorialHistory061:false)AdvanceTutorial061();}

		/// <summary>
		/// Labels and actions are parallel arrays matched by index, so an entry must be added to
		/// both at the same position. The grid holds three buttons per row, 352 apart horizontally
		/// and 108 vertically, and the first three use the accent colour.
		/// </summary>
		void OpenExperienceHub061(){RectTransform p=ExperiencePanel061("Explore DorteRel",false);string[] labels={"Faith studio","Transport studio","Living world & lights","Search & favorites","World chronicle","Civilizations & resilience","World objectives","Space programme","Camera, motion & audio","Accessibility & controls","Guided tour","Performance & diagnostics"};System.Action[] actions={OpenFaithStudio062,OpenVehicleStudio062,OpenLivingWorld062,OpenGlobalSearch061,()=>OpenChronicle061(),OpenCivilizations061,OpenObjectives062,OpenSpaceProgramme061,()=>{CloseVillageSettings();OpenImmersionSettings061();},OpenAccessibility061,StartTutorial061,OpenDiagnostics061};TextAt(p,"FAITH & LIVING WORLDS",18,dim,28,608,1044,36,TextAnchor.MiddleLeft);for(int i=0;i<labels.Length;i++){int at=i;B(p,labels[i],L061(labels[i]),28+(i%3)*352,493-(i/3)*108,340,90,()=>actions[at](),i<3?accent:card,20);}TextAt(p,"Follow a resident, shape a community, or explore how your world changes over time.",18,dim,28,91,1044,56,TextAnchor.MiddleLeft);}

		// ---------- Procedural inhabitant-culture and furnishing models ----------
		Color32 HeritageColor(HeritageDesign d){if(d==null)return C(167,144,93);int tint=(d.id%4)*9;if(d.hide>0)return C(124+tint,83+tint,52+tint);if(d.wool>0)return C(159+tint,166+tint,153+tint);if(d.stone>0&&d.wood==0)return C(112+tint,113+tint,105+tint);return C(153+tint,124+tint,68+tint);}
		/// <summary>
		/// Wraps Block and then rotates the block about its local z axis by tilt degrees, which is
		/// how slanted roof panels are made.
		/// </summary>
		void HeritageBlock(Transform t,string name,float x,float y,float z,float w,float h,float l,Color32 color,float tilt=0){GameObject block=Block(t,name,new Vector3(x,y,z),new Vector3(w,h,l),color);block.transform.localRotation=Quaternion.Euler(0,0,tilt);}
		/// <summary>
		/// A hut without a heritage design keeps its default model and only gains furnishings.
		/// Fixtures sit 0.53 apart starting at x = -0.53, so the fourth lands at 1.06.
		/// </summary>
		void HeritageHouse(GameObject o,Hut h){
			HeritageDesign design=WorldState.Heritage(h.heritage);
			if(design!=null){
				Transform root=o.transform;
				// The heritage design replaces the hut's default model; hearth, pantry
				// and trading stall stay visible.
				foreach(Transform child in root)if(child.name!="Hearth glow"&&child.name!="Shared pantry"&&child.name!="Trading stall")child.gameObject.SetActive(false);
				// The wall colour comes from HeritageColor. The base depends on the materials
				// (hide, wool, stone without wood, or other), and id modulo 4 times 9 is added to
				// each channel, so id 6 adds 18.
				Color32 wall=HeritageColor(design),dark=Dark(wall,.72f),timber=C(105,74,46),stone=C(132,135,128),copper=C(191,167,96);
				// The shape selects the model: 0 is a low block with a head rest and bindings; 1
				// is rocks, with a roof and walls only from tier 1; 2 and 3 are a two-panel
				// pitched roof; 4 is reed walls with thatch; any other value is a five-course
				// walled house.
				switch(design.shape){
				case 0:HeritageBlock(root,design.name,0,.07f,0,.65f,.14f,1.1f,wall);HeritageBlock(root,"Head rest",0,.14f,.4f,.5f,.14f,.22f,copper);for(int i=-2;i<=2;i++)HeritageBlock(root,"Binding",0,.15f,i*.2f,.64f,.03f,.035f,dark);break;
				case 1:for(int i=-1;i<=1;i++)HeritageBlock(root,"Rock",i*.4f,.25f,.4f,.42f,.5f+(i==0?.22f:0),.48f,stone);if(design.tier>0){HeritageBlock(root,"Rock roof",0,.72f,.05f,1.45f,.3f,1.1f,stone);for(int side=-1;side<=1;side+=2)HeritageBlock(root,"Stone wall",side*.52f,.29f,0,.31f,.58f,.95f,stone);}HeritageBlock(root,"Mat",0,.045f,-.2f,.6f,.09f,.8f,copper);break;
				// The two roof panels are tilted in opposite directions (side times -46) so they
				// meet at the ridge. Only shape 2 with an even id gets brush covers, and only id 8
				// gets a dome crown.
				case 2:case 3:for(int side=-1;side<=1;side+=2){HeritageBlock(root,"Roof panel",side*.33f,.57f,0,.91f,.09f,1.2f,wall,side*-46);HeritageBlock(root,"Support",side*.5f,.25f,.48f,.075f,.5f,.075f,timber);if(design.shape==2&&design.id%2==0)HeritageBlock(root,"Brush cover",side*.35f,.48f,.15f,.58f,.12f,1,Dark(wall,.85f),side*-46);}HeritageBlock(root,"Ridge pole",0,.91f,0,.08f,.08f,1.32f,timber);HeritageBlock(root,"Rear cover",0,.36f,.51f,.86f,.65f,.075f,dark);if(design.id==8)HeritageBlock(root,"Dome crown",0,.94f,0,.42f,.12f,.9f,wall);break;
				case 4:HeritageBlock(root,"Reed wall",0,.38f,.36f,1,.76f,.2f,wall);foreach(int side in new[]{-1,1}){HeritageBlock(root,"Side wall",side*.45f,.38f,0,.13f,.76f,.9f,wall);HeritageBlock(root,"Thatch",side*.28f,.83f,0,.79f,.2f,1.15f,copper,side*-32);}HeritageBlock(root,"Floor",0,.05f,0,1,.1f,1,dark);break;
				// Each of the five courses is raised by a fixed step. The front courses sit at
				// ±0.34 with width 0.33, which leaves an opening between about -0.175 and 0.175.
				default:HeritageBlock(root,"Foundation",0,.07f,0,1.22f,.14f,1.22f,stone);for(int course=0;course<5;course++){float y=.19f+course*.18f;HeritageBlock(root,"Rear course",0,y,.48f,1.05f,.17f,.15f,wall);foreach(int side in new[]{-1,1}){HeritageBlock(root,"Side course",side*.46f,y,0,.15f,.17f,.97f,wall);HeritageBlock(root,"Front course",side*.34f,y,-.48f,.33f,.17f,.15f,wall);}}foreach(int side in new[]{-1,1})HeritageBlock(root,"Roof",side*.32f,1.15f,0,.84f,.15f,1.31f,dark,side*-31);break;
				}
			}
			// Furnishings are drawn as fixtures in a row in front of the hut.
			for(int f=0;f<h.furnishings.Count;f++){HeritageDesign fixture=WorldState.Heritage(h.furnishings[f]);if(fixture==null)continue;Transform fixtureRoot=new GameObject(fixture.name).transform;fixtureRoot.SetParent(o.transform,false);fixtureRoot.localPosition=new Vector3(-.53f+f*.53f,0,-.86f);DrawFixture(fixtureRoot,fixture);}
		}
		/// <summary>
		/// Fixtures use the same colour rule as houses, with Dark(primary, .65f) for feet, rims,
		/// uprights, posts and legs. Shape 4 adds an oven crown only from tier 3, and unknown
		/// shapes fall back to a top on two legs.
		/// </summary>
		void DrawFixture(Transform t,HeritageDesign d){Color32 primary=HeritageColor(d),dark=Dark(primary,.65f);switch(d.shape){case 0:HeritageBlock(t,d.name,0,.13f,0,.38f,.12f,.3f,primary);foreach(int x in new[]{-1,1})HeritageBlock(t,"Foot",x*.12f,.05f,0,.08f,.1f,.18f,dark);break;case 1:HeritageBlock(t,"Container",0,.15f,0,.3f,.3f,.3f,primary);HeritageBlock(t,"Rim",0,.3f,0,.33f,.055f,.33f,dark);break;case 2:HeritageBlock(t,d.name,0,.055f,0,.35f,.11f,.48f,primary);HeritageBlock(t,"Fold",0,.11f,.13f,.34f,.04f,.13f,dark);break;case 3:foreach(int x in new[]{-1,1})HeritageBlock(t,"Upright",x*.17f,.28f,0,.055f,.56f,.055f,dark);HeritageBlock(t,"Rail",0,.49f,0,.4f,.06f,.07f,primary);break;case 4:foreach(int x in new[]{-1,1})foreach(int z in new[]{-1,1})HeritageBlock(t,"Stone",x*.12f,.07f,z*.12f,.16f,.14f,.16f,primary);if(d.tier>=3)HeritageBlock(t,"Oven crown",0,.25f,.08f,.32f,.2f,.22f,primary);break;case 5:foreach(int x in new[]{-1,1})HeritageBlock(t,"Post",x*.17f,.25f,0,.055f,.5f,.055f,dark);HeritageBlock(t,"Panel",0,.25f,0,.32f,.36f,.055f,primary);break;default:HeritageBlock(t,"Top",0,.31f,0,.42f,.12f,.32f,primary);foreach(int x in new[]{-1,1})HeritageBlock(t,"Leg",x*.14f,.14f,0,.09f,.28f,.25f,dark);break;}}
	}
}
