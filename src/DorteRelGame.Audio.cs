/*
 * Drives the game's sound layer and the audio settings panel, built from small uGUI helpers. A
 * per-frame TickAudio crossfades two music sources, fades looping ambience channels and rescales
 * playing effects by bus volume. About twice a second PollSoundscape samples the terrain around
 * the focus and a rotating slice of visible people. From that it sets the ambience targets, picks
 * a score and fires throttled milestone, creature, work and footstep cues. Effects are sent to
 * positional playback at a gain from LocalGain. The world's LocalAudioEvent is subscribed only
 * while the live surface is showing.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace DorteRel.Reborn
{
    public partial class DorteRelGame : MonoBehaviour
    {
        /// <summary>
        /// Acts as a toggle: when the panel is open it closes it. Otherwise it builds the overlay,
        /// title, mute button, one slider row per bus, and the preview and done buttons.
        /// </summary>
        void ToggleSound()
        {if(audioSettings!=null){CloseAudioSettings();return;}
            // A full-stretch child of ui with zero offsets meets the condition in Rect that
            // attaches the modal scope, so buttons behind the overlay stop responding.
            EndStroke(); HideGhost(); RectTransform r=Rect(ui,"Audio settings overlay",Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero);
            // The raycast-blocking dark fill catches clicks outside the panel, and
            // SetAsLastSibling draws the overlay above all other UI. The panel is 660 by 550,
            // centred.
            audioSettings=r.gameObject; Fill(r,new Color(0,0,0,.68f),true);r.SetAsLastSibling(); RectTransform p=Rect(r,"Audio settings",new Vector2(.5f,.5f),new Vector2(.5f,.5f),new Vector2(-330,-275),new Vector2(330,275)); Fill(p,panel,true);
            TextAt(p,"AUDIO SETTINGS",30,ink,30,475,600,48,TextAnchor.MiddleCenter);TextAt(p,"Adaptive score · Local soundscape",17,dim,30,438,600,32,TextAnchor.MiddleCenter);
            // Mute flips soundOn and saves it, then closes and rebuilds the panel so this button's
            // label shows the new state.
            B(p,"Mute",soundOn?"Sound enabled":"Sound muted",32,381,596,44,()=>{soundOn=!soundOn;SaveAudioPreferences();CloseAudioSettings();ToggleSound();},accent,20);
            // bus copies i so each slider's callback keeps its own index rather than the shared
            // loop variable. Rows step down 58 units from y 322, so bus 2 sits at 206.
            for(int i=0;i<audioVolumes.Length;i++){int bus=i; float y=322-i*58;TextAt(p,audioLabels[i],18,ink,34,y,225,38,TextAnchor.MiddleLeft);
            // The slider runs from 0 to 1 and writes both the live volume and its PlayerPrefs key
            // on every change.
            ThemedSlider slider=ThemedSliderAt(p,audioLabels[i],267,y+19,280,0,1,audioVolumes[i],v=>{audioVolumes[bus]=v;PlayerPrefs.SetFloat("dorterel.audio."+bus,v);},false);
                slider.keyboardStep=.01f;
                // The number field is bound with format "0" and factor 100, next to the "%" label.
                InputField value=ThemedNumberField(p,audioLabels[i],563,y+2,48,34); TextAt(p,"%",16,ink,613,y,15,38,TextAnchor.MiddleCenter); DorteRelSliderTheme.BindNumber(slider,value,"0",100f);}
            // Preview plays one effect on bus 3 and one on bus 4, so both volumes can be heard.
            B(p,"Preview","Test effects",32,26,280,42,()=>{PlayEffect("build",3,.85f);PlayEffect("click",4,.7f);},card,18); B(p,"Done","Done",348,26,280,42,CloseAudioSettings,accent,18);
        }
        /// <summary>
        /// Deactivating before Destroy hides the panel at once, because Destroy completes at the
        /// end of the frame. The null check makes repeat calls do nothing. It also saves
        /// preferences and relabels the sound button.
        /// </summary>
        void CloseAudioSettings(){if(audioSettings==null)return;audioSettings.SetActive(false);Destroy(audioSettings);audioSettings=null;SaveAudioPreferences();if(soundButton!=null)soundButton.GetComponentInChildren<Text>().text=soundOn?"Audio":"Muted";}

        /// <summary>
        /// The default cooldown of 0.08 s is passed on with every effect, together with the fixed
        /// trailing arguments.
        /// </summary>
        void PlayEffect(string key,int bus,float gain=1,float pan=0,float pitch=1,float cooldown=.08f){PlayImmersionEffect061(key,bus,gain,pan,pitch,cooldown,default,false);}
        /// <summary>
        /// The shorter 0.045 s cooldown lets clicks in quick succession still sound.
        /// </summary>
        void UISound(){PlayEffect("click",4,.65f,0,1,.045f);}
        void PlayCue(bool milestone){if(milestone)MilestoneSound("discovery");else PlayEffect("select",4,.6f);}
        /// <summary>
        /// A shared 2.5 s gate on unscaled time lets at most one milestone cue through per window,
        /// even while the game is paused or slowed.
        /// </summary>
        void MilestoneSound(string key){if(Time.unscaledTime<nextMilestoneCue)return;nextMilestoneCue=Time.unscaledTime+2.5f;PlayEffect(key,3,.8f,0,1,1);}
        /// <summary>
        /// Groups species into shared sound keys; any species not listed falls through to "small".
        /// </summary>
        public static string SpeciesSound(Species s){switch(s){case Species.Human:return"human";case Species.Sheep:case Species.Goat:return"sheep";case Species.Cow:case Species.Bison:return"cow";case Species.Horse:case Species.Zebra:return"horse";case Species.Wolf:case Species.Fox:case Species.Hyena:return"wolf";case Species.Boar:return"pig";case Species.Elephant:case Species.Mammoth:return"elephant";case Species.Duck:case Species.Goose:case Species.Pelican:return"duck";
case Species.Chicken:case Species.Ostrich:case Species.Eagle:case Species.Owl:case Species.Raven:case Species.Parrot:case Species.Archaeopteryx:case Species.Penguin:case Species.Flamingo:case Species.Peacock:case Species.Falcon:case Species.Woodpecker:return"bird";
case Species.Bear:case Species.Dinosaur:case Species.Lion:case Species.Tiger:case Species.Leopard:case Species.Smilodon:case Species.Triceratops:case Species.Stegosaurus:case Species.Brachiosaurus:case Species.Velociraptor:case Species.Allosaurus:case Species.Ankylosaurus:case Species.Tyrannosaurus:case Species.Cheetah:case Species.Jaguar:case Species.Diplodocus:case Species.Parasaurolophus:case Species.Pachycephalosaurus:case Species.Carnotaurus:case Species.Spinosaurus:case Species.Iguanodon:return"roar";default:return"small";}}
        /// <summary>
        /// Checks in a set order: life tools, then buildings, then a catalog power's own sound,
        /// then the fixed table, and finally "select".
        /// </summary>
        public static string PlacementSound(Tool tool,Species customBasis=Species.Human){
            // CustomLife has no fixed species, so it uses the supplied basis, which defaults to
            // Human.
            if(WorldState.IsLifeTool(tool))return SpeciesSound(tool==Tool.CustomLife?customBasis:WorldState.SpeciesForTool(tool));
            if(tool==Tool.Hut || WorldState.IsBuildingTool(tool))return"build";if(PowerCatalog.Get(tool)!=null)return PowerCatalog.Get(tool).sound;
            switch(tool){case Tool.Water:case Tool.RestoreNeeds:case Tool.Extinguish:return"water";case Tool.Forest:case Tool.Bloom:return"forest";case Tool.Grass:case Tool.Food:return"grass";case Tool.Sand:case Tool.Raise:case Tool.Lower:case Tool.Smooth:return"dig";case Tool.Stone:return"stone";case Tool.Snow:case Tool.Snowfall:return"snow";case Tool.Rain:return"rain";case Tool.Fire:return"fire";case Tool.Lightning:return"thunder";case Tool.Meteor:return"meteor";case Tool.Tremor:return"quake";case Tool.Erase:return"erase";case Tool.Repair:case Tool.GiftMaterials:return"wood";case Tool.Heal:case Tool.Sunshine:case Tool.Soothe:case Tool.Inspire:return"heal";default:return"select";}
        }
        void PlayPlacementSound(Tool tool,int cell){LifeDesign d=world.Design(activeDesign);
            // A missing active design counts as Human. Pitch varies randomly between 0.95 and
            // 1.05, so repeated placements differ slightly.
            PlaySpatialEffect061(PlacementSound(tool,d==null?Species.Human:d.basis),world.GridX(cell),world.GridZ(cell),.82f,.95f+(float)audioRandom.NextDouble()*.1f,.19f);}
        /// <summary>
        /// Maps viewport x (0 to 1) to pan around the centre with a gain of 1.6, limited to ±0.85.
        /// A point at viewport 0.9 gives 0.64. Without a camera, sound is centred.
        /// </summary>
        float LocalPan(float x,float z){if(cam==null)return 0; return Mathf.Clamp((cam.WorldToViewportPoint(new Vector3(x,0,z)).x-.5f)*1.6f,-.85f,.85f);}
        /// <summary>
        /// In free roam, gain falls off as 1/(1+0.06·d²), so 10 units away gives about 0.14.
        /// Otherwise gain falls linearly to zero at a radius of zoom·1.5, held between 8 and 32,
        /// and is scaled down once zoom passes 24. At zoom 20 the radius is 30, so a point 15 away
        /// gives 0.5. At zoom 40 the result is further multiplied by 0.6.
        /// </summary>
        float LocalGain(float x,float z){if(freeRoam){float d=Vector3.Distance(cam.transform.position,new Vector3(x,world.Height(world.GridCell(x,z))+1,z));return 1/(1+d*d*.06f);}float radius=Mathf.Clamp(zoom*1.5f,8,32),d2=Mathf.Sqrt((x-focus.x)*(x-focus.x)+(z-focus.z)*(z-focus.z));return Mathf.Clamp01(1-d2/radius)*Mathf.Clamp01(24/Mathf.Max(zoom,8));}
        /// <summary>
        /// Starts the new clip silent on the idle source of the pair, and TickAudio then
        /// crossfades. A repeated key is ignored. Non-immediate changes wait out an 18 s hold after
        /// the last switch, and a missing clip leaves the current score playing.
        /// </summary>
        void SelectScore(string key,bool immediate){if(key==scoreName)return;float now=Time.unscaledTime;if(!immediate&&now<musicHoldUntil)return;int fresh=1-musicIndex;var clip=AudioAsset("Music/"+key);if(clip==null)return;var source=musicSources[fresh];source.Stop();source.clip=clip;source.volume=0;source.Play();musicIndex=fresh;scoreName=key;musicHoldUntil=now+18;}
        /// <summary>
        /// Returns early until the menu root and the first music source exist.
        /// </summary>
        void TickAudio(){if(menuRoot==null||musicSources[0]==null)return;
            TickImmersionAudioCounters061();
            // Escape closes the settings panel and ends this frame's tick.
            float dt=Time.unscaledDeltaTime,now=Time.unscaledTime; if(audioSettings!=null&&Input.GetKeyDown(KeyCode.Escape)){CloseAudioSettings();return;}
            // Playing effects follow their bus volume every frame, and muting cuts off any effect
            // still sounding.
            for(int i=0;i<effectSources.Length;i++)if(effectSources[i].isPlaying){effectSources[i].volume=AudioGain(effectBus[i])*effectGain[i]; if(!soundOn)effectSources[i].Stop();}
            bool active=surface && !menuRoot.activeSelf && world!=null && world.tiles!=null && workshopRoot==null;
            // When the world or the surface state changes, the event is moved to the current world
            // and bus-3 effects stop. The counters are reset to the current totals so existing
            // births, buildings, deaths and research don't trigger cues. Cues are held back for
            // one second.
            bool changed=!ReferenceEquals(audioWorld,world)||audioSurface!=active; if(changed){if(audioWorld!=null)audioWorld.LocalAudioEvent-=WorldSoundEvent;audioWorld=world;if(active&&audioWorld!=null)audioWorld.LocalAudioEvent+=WorldSoundEvent;for(int i=0;i<effectSources.Length;i++)if(effectBus[i]==3)effectSources[i].Stop();audioSurface=active;actorCursor=0;audioBirths=world?.born??0;audioHomes=world?.built??0;audioDeaths=world?.lost??0;audioResearch=world?.researchLedger?.Count??0;audioPollAt=0;nextCreatureCue=nextWorkCue=nextStepCue=now+1;}
            if(now>=audioPollAt){audioPollAt=now+.45f;PollSoundscape(active,changed);}
            // Music moves toward its target at 0.19 per second, so fading in to 0.66 takes about
            // 3.5 s. During speech or a conversation the target is 0.38 instead. The
            // outgoing source stops once it is silent.
            for(int i=0;i<2;i++){AudioSource source=musicSources[i];float target=i==musicIndex?AudioGain(1)*(Time.unscaledTime<speechUntil||conversationRoot!=null?.38f:.66f):0; source.volume=Mathf.MoveTowards(source.volume,target,dt*.19f); if(i!=musicIndex&&source.volume<=.0001f&&source.isPlaying)source.Stop();}
            // Ambience clips load on first need and fade at 0.24 per second. A source stops only
            // when both its target and its volume are below 0.004.
            for(int i=0;i<ambientTargets.Length;i++){var source=ambienceSources[i];float target=ambientTargets[i]*AudioGain(2); if(target>.004f&&!source.isPlaying){if(source.clip==null)source.clip=AudioAsset("Ambience/"+AmbientNames[i]);if(source.clip!=null)source.Play();}source.volume=Mathf.MoveTowards(source.volume,target,dt*.24f); if(target<=.004f&&source.volume<=.004f&&source.isPlaying)source.Stop();}
        }

        /// <summary>
        /// Clearing first lets any channel that isn't set below fade out.
        /// </summary>
        void PollSoundscape(bool active,bool immediate){Array.Clear(ambientTargets,0,ambientTargets.Length);
            // Off the surface, only channel 8 plays, with "origin" on the menu and "cosmos"
            // elsewhere. Switching between those two, or having no score yet, skips the hold.
            if(!active){bool menu=menuRoot.activeSelf;SelectScore(menu?"origin":"cosmos",immediate||scoreName==""||(scoreName=="origin"&&!menu)||(scoreName=="cosmos"&&menu));ambientTargets[8]=menu?.06f:.22f;return;}
            int forest=0,grass=0,snow=0,burning=0,samples=0,fx=Mathf.RoundToInt(focus.x),fz=Mathf.RoundToInt(focus.z),spacing=zoom>30?3:1;
            // Samples a 7 by 7 grid around the focus, spaced 3 tiles apart above zoom 30. Off-grid
            // and null tiles are skipped, so denom counts only real samples.
            for(int dz=-3;dz<=3;dz++)for(int dx=-3;dx<=3;dx++){int x=fx+dx*spacing,z=fz+dz*spacing;if(x<0||z<0||x>=world.GridSize||z>=world.GridSize)continue;Tile tile=world.tiles[world.GridId(x,z)];if(tile==null)continue;samples++;if(tile.ground==Ground.Forest)forest++;if(tile.ground==Ground.Grass)grass++;if(tile.ground==Ground.Snow)snow++;if(tile.burn>0)burning++;}
            // Levels scale with the share of each ground type: 20 forest tiles out of 49 gives
            // about 0.2. Night is DayPhase above 0.78 or below 0.22. Fire adds 0.14 per burning
            // tile, reaching the 0.42 cap at three.
            float denom=1f/Mathf.Max(1,samples);bool night=world.DayPhase>.78f||world.DayPhase<.22f;ambientTargets[0]=.18f;ambientTargets[1]=forest*denom*.5f;ambientTargets[2]=grass*denom*.48f;ambientTargets[3]=world.weather==WeatherKind.Rain?.44f*Mathf.Lerp(.2f,1f,world.LocalPrecipitation061(world.GridCell(focus.x,focus.z))):0;ambientTargets[4]=world.weather==WeatherKind.Snow?.28f:snow*denom*.15f;ambientTargets[5]=night?.17f:0;ambientTargets[7]=Mathf.Min(.42f,burning*.14f);ambientTargets[6]=0;
            int settlers=0,era=0,candidates=visibleLifeCandidates.Count;
            Person loudest=null,worker=null,visibleStepper=null,speechPerson=null;float loudV=0,workV=0,stepGain=0;int actorBudget=Mathf.Min(SoundActorBudget,candidates);
            // Checks a round-robin window of up to SoundActorBudget people, starting at
            // actorCursor and wrapping. Dead or nearly inaudible people are skipped. It keeps the
            // loudest person, the loudest moving person, and the loudest person working who has a
            // known action sound.
            for(int step=0;step<actorBudget;step++){Person p=visibleLifeCandidates[(actorCursor+step)%candidates];if(p.hp<=0)continue;float d=LocalGain(p.x,p.z);if(d<=.025f)continue;if(p.species==Species.Human){settlers++;era=Mathf.Max(era,p.themeEra);speechPerson=p;}if(d>loudV){loudV=d;loudest=p;}if(p.route!=null&&p.route.Count>0&&d>stepGain){stepGain=d;visibleStepper=p;}string sound=ActionSound(p.action); if((!string.IsNullOrEmpty(p.workAction)||(p.wait>0&&p.target<0))&&sound!=null&&d>workV){worker=p;workV=d;}}
            // Moving the cursor on means successive polls cover the whole list a slice at a time.
            if(candidates>0)actorCursor=(actorCursor+SoundActorBudget)%candidates;
            // Each audible human adds 0.035, up to 0.24, so seven humans reach the cap.
            ambientTargets[6]=Mathf.Min(.24f,settlers*.035f);
            // Leaving a menu score switches at once instead of waiting out the hold.
            string target=ScoreForPlace061(era,burning>2,night);SelectScore(target,immediate||scoreName=="origin"||scoreName=="cosmos");
            // Only one milestone plays per poll, in the order research, building, birth. Deaths
            // have their own 8 s gate. Counters only update past the early return, so changes made
            // while paused or muted play once sound resumes.
            if(paused||audioSettings!=null||!soundOn)return;float now=Time.unscaledTime; if((world.researchLedger?.Count??0)>audioResearch)MilestoneSound("discovery");else if(world.built>audioHomes)MilestoneSound("discovery");else if(world.born>audioBirths)MilestoneSound("birth");if(world.lost>audioDeaths&&now>=nextDeathCue){PlayEffect("death",3,.3f,0,1,4);nextDeathCue=now+8;}audioResearch=world.researchLedger?.Count??0;audioHomes=world.built;audioBirths=world.born;audioDeaths=world.lost;
            EraTexture061(speechPerson,settlers);
            // Above speed 4, creature, work and footstep cues are skipped.
            if(speed>4)return;
            // Creature calls come every 3 to 8 s. Pitch is the inverse of body size, limited to
            // 0.7 to 1.35, so size 2 gives 0.7.
            if(loudest!=null&&loudest.species!=Species.Human&&now>=nextCreatureCue){nextCreatureCue=now+3+(float)audioRandom.NextDouble()*5f;LifeDesign body=world.Design(loudest);PlaySpatialEffect061(SpeciesSound(loudest.species),loudest.x,loudest.z,loudV*.33f,body==null?1:Mathf.Clamp(1/body.size,.7f,1.35f),1);}
            if(worker!=null&&now>=nextWorkCue){nextWorkCue=now+1.15f;PlaySpatialEffect061(ActionSound(worker.action),worker.x,worker.z,workV*.56f,1,.3f);}
            // Footsteps play only when zoomed in below 17, at most every 0.55 s.
            if(visibleStepper!=null&&zoom<17&&now>=nextStepCue){nextStepCue=now+.55f;PlaySpatialEffect061("step",visibleStepper.x,visibleStepper.z,stepGain*.18f,1,.25f);}
        }
        /// <summary>
        /// Tests run in order and the first match wins. A null result means no work sound, and it
        /// also keeps that person from being chosen as the worker.
        /// </summary>
        public static string ActionSound(string action){if(string.IsNullOrEmpty(action))return null;if(action=="Chopping tree"||action=="Delivering wood")return"wood";if(action.Contains("Crafting")||action.StartsWith("Metal:")||action.Contains("Smelting"))return"metal";if(action.Contains("Building")||action=="Facility: build")return"build";if(action.Contains("Digging")||action.Contains("Cultivat")||action.Contains("Harvest"))return"dig";if(action.Contains("water")||action=="Drinking")return"water";if(action.StartsWith("Picking up stone"))return"stone";
            if(action.Contains("Gathering")||action.Contains("Feeding"))return"grass";return null;}
        /// <summary>
        /// Ignores events unless the live surface is showing with no pause, settings panel or menu,
        /// and drops sounds at gain 0.04 or below.
        /// </summary>
        void WorldSoundEvent(string key,float x,float z){if(!audioSurface||paused||audioSettings!=null||menuRoot==null||menuRoot.activeSelf)return;float gain=LocalGain(x,z);if(gain>.04f)PlaySpatialEffect061(key,x,z,gain*.66f,1,.35f);}
        /// <summary>
        /// Unsubscribing here stops the world's event from calling into this destroyed component.
        /// </summary>
        void OnDestroy(){ShutdownPersistence();CloseRelease061();simulationQueue.Dispose();ReleaseCraftedSounds();ReleaseImmersion061();StopOwnedAI();CloseConversation();if(villagePanel!=null){Destroy(villagePanel.texture);Destroy(villagePanel);}if(audioWorld!=null)audioWorld.LocalAudioEvent-=WorldSoundEvent;ReleaseModelMeshes();ReleaseVehicleModels062();ResetLivingPresentation062();ResetFaithOverlay062();if(audioSettings!=null)Destroy(audioSettings);}


        /// <summary>
        /// Full-screen children of ui, other than "World labels", join the modal scope. Other rects
        /// are plain.
        /// </summary>
        private RectTransform Rect(Transform parent,string name,Vector2 min,Vector2 max,Vector2 offMin,Vector2 offMax){var r=new GameObject(name,typeof(RectTransform)).GetComponent<RectTransform>();r.SetParent(parent,false);r.anchorMin=min;r.anchorMax=max;r.offsetMin=offMin;r.offsetMax=offMax;if(parent==ui&&name!="World labels"&&min==Vector2.zero&&max==Vector2.one&&offMin==Vector2.zero&&offMax==Vector2.zero)UIModalScope063.Attach(r);return r;}
        /// <summary>
        /// Anchors to the parent's lower-left corner, with x and y as the offset of that corner and
        /// w and h as the size.
        /// </summary>
        private RectTransform At(Transform parent,string name,float x,float y,float w,float h){return Rect(parent,name,Vector2.zero,Vector2.zero,new Vector2(x,y),new Vector2(x+w,y+h));}
        private Image Fill(RectTransform r,Color color,bool ray=true){var image=r.gameObject.AddComponent<Image>();image.color=color;image.raycastTarget=ray;DecorateFill(image,color);return image;}
        /// <summary>
        /// Creates a centred, zero-size text that callers resize. The string passes through L061,
        /// wraps horizontally, truncates vertically and ignores raycasts.
        /// </summary>
        private Text Label(Transform parent,string text,int size,Color color,TextAnchor align=TextAnchor.MiddleLeft){var t=Rect(parent,"Text",new Vector2(.5f,.5f),new Vector2(.5f,.5f),Vector2.zero,Vector2.zero).gameObject.AddComponent<Text>();DorteRelTypography.Apply(t);t.text=L061(text);t.font=LivingInterfaceTheme062.Typeface(size);t.fontSize=size;t.color=color;t.alignment=align;t.raycastTarget=false;t.supportRichText=false;t.horizontalOverflow=HorizontalWrapMode.Wrap;t.verticalOverflow=VerticalWrapMode.Truncate;ExperienceText061.Configure(t,size,color);return t;}
        /// <summary>
        /// Shrinks single-line text only when the box is at most 1.8 times the font size. Size 30
        /// at height 48 shrinks, but size 18 at height 38 does not.
        /// </summary>
        private Text TextAt(Transform p,string text,int size,Color color,float x,float y,float w,float h,TextAnchor anchor=TextAnchor.MiddleLeft){var t=Label(p,text,size,color,anchor);var r=t.rectTransform;r.anchorMin=r.anchorMax=Vector2.zero;r.pivot=Vector2.zero;r.anchoredPosition=new Vector2(x,y);r.sizeDelta=new Vector2(w,h);if(h<=size*1.8f && (text==null||!text.Contains("\n")))FitLine(t,Mathf.Max(10,size-3),size);return t;}
        /// <summary>
        /// Clicks are ignored while loading or when the modal scope blocks this button; otherwise
        /// they play the click sound before the action. Colours other than the standard ones get a
        /// tinted swatch, and the standard ones use button art B04 for accent, B03 for wood and B02
        /// for the rest.
        /// </summary>
        private Button Btn(RectTransform r,string text,Action action,Color? color=null,int size=19){var image=Fill(r,color ?? card,true); var button=r.gameObject.AddComponent<Button>(); button.targetGraphic=image; var c=button.colors; c.normalColor=Color.white; c.highlightedColor=new Color(.96f,.95f,.88f); c.pressedColor=new Color(.83f,.84f,.71f); c.selectedColor=Color.white; button.colors=c; button.onClick.AddListener(()=>{if(loadingActive||!UIModalScope063.MayInteract(button.transform))return;UISound();action();}); var t=Label(r,text,size,ink,TextAnchor.MiddleCenter);t.fontStyle=FontStyle.Bold;t.rectTransform.anchorMin=Vector2.zero;t.rectTransform.anchorMax=Vector2.one;t.rectTransform.offsetMin=new Vector2(5,3);t.rectTransform.offsetMax=new Vector2(-5,-3); if(color!=null&&color!=card&&color!=panel&&color!=accent&&color!=wood){AtlasSkin(image,"A16_Colour_Swatch_Frame",null);AtlasArt(At(r,"Dye swatch",7,7,Mathf.Max(1,r.rect.width-14),Mathf.Max(1,r.rect.height-14)),"A16b_Colour_Swatch_Fill_Tintable",false,color);t.transform.SetAsLastSibling();} else AtlasButton(button,color==accent?"B04":color==wood?"B03":"B02",false,color==wood); FitLine(t,Mathf.Max(10,size-4),size);NavigationButton063(button,text);return button;}
        /// <summary>
        /// Combines At and Btn, so x and y are measured from the parent's lower-left corner.
        /// </summary>
        private Button B(Transform p,string name,string text,float x,float y,float w,float h,Action a,Color? col=null,int size=19)=>Btn(At(p,name,x,y,w,h),text,a,col,size);
    }
}
