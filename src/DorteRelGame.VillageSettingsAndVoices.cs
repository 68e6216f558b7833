/*
 * Builds the village settings panel, whose toggles save at once and whose key rebinding is
 * captured a frame at a time by TickVillageSettings. It also synthesizes short procedural sound
 * clips and runs ambient villager chatter. TickVillageVoices gates speech on game speed and open
 * panels and picks a speaker pair at most every ten seconds. It then starts the
 * RequestVillageVoice coroutine when local AI is ready, or shows an offline exchange instead. The
 * coroutine compares a generation counter and the pair's current facts before showing a reply. The
 * inspector part builds person tabs and keeps a back stack of visited relatives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
namespace DorteRel.Reborn {
    public partial class DorteRelGame:MonoBehaviour {
        /// <summary>
        /// Acts as a toggle, so a second call while the panel exists closes it. Otherwise it first
        /// closes any conversation, ends the current stroke and hides the ghost.
        /// </summary>
        void OpenVillageSettings(){
            if(settingsRoot!=null){CloseVillageSettings();return;}CloseConversation();EndStroke();HideGhost();
            // settingsRoot holds the overlay. TickVillageSettings and the speech bubble test
            // settingsRoot != null to know the panel is open.
            var overlay=Rect(ui,"Settings overlay",Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero);settingsRoot=overlay.gameObject;Fill(overlay,new Color(.04f,.09f,.08f,.72f),true);
            var p=Rect(overlay,"Settings",new Vector2(.5f,.5f),new Vector2(.5f,.5f),new Vector2(-510,-350),new Vector2(510,350));Fill(p,panel,true);
            TextAt(p,"MAKE YOURSELF AT HOME",29,ink,30,624,820,48,TextAnchor.MiddleLeft).fontStyle=FontStyle.Bold;B(p,"Close settings","Done",870,630,120,44,CloseVillageSettings,accent,18);
            TextAt(p,"PLAY & PERFORMANCE",17,dim,30,565,430,36,TextAnchor.MiddleLeft);
            // Turning local AI off also closes the chat, stops owned AI work and zeroes
            // speechUntil, so the current bubble fails its visibility test on the next tick. Every
            // toggle saves preferences immediately.
            SettingToggle(p,"Optional local AI",512,()=>localAIEnabled?"On":"Off",()=>{localAIEnabled=!localAIEnabled;if(!localAIEnabled){CloseConversation();StopOwnedAI();speechUntil=0;}SaveVillagePreferences();});
            // Besides flipping the flag, this keeps the toolbar label in step and delays the next
            // ambient line by five seconds.
            SettingToggle(p,"Nearby village voices",458,()=>villageVoices?"On":"Off",()=>{villageVoices=!villageVoices;voiceToggleText.text=villageVoices?"Voices: on":"Voices: off";nextVillageVoice=Time.unscaledTime+5;SaveVillagePreferences();});
            B(p,"Graphics settings","Graphics & display...",30,350,430,43,()=>{CloseVillageSettings();OpenGraphicsOptions();},accent,18);TextAt(p,"Resolution, quality, shadows, clouds and frame rate",17,dim,30,260,430,70,TextAnchor.MiddleLeft);
            SettingToggle(p,"Fast speed: brief voices",404,()=>cachedFastVoices?"On":"Off",()=>{cachedFastVoices=!cachedFastVoices;speechUntil=0;SaveVillagePreferences();});
            SettingToggle(p,"Cache model phrases",188,()=>backgroundVoiceLibrary?"On":"Off",()=>{backgroundVoiceLibrary=!backgroundVoiceLibrary;SaveVillagePreferences();});
            B(p,"Audio settings","Music, ambience & volume",30,126,430,48,()=>{CloseVillageSettings();ToggleSound();},card,18);
            // The voice library is loaded just before its entry count is read, so the figure shown
            // reflects the cache at opening time.
            LoadVoiceLibrary();TextAt(p,$"Voice cache: {voiceLibrary.entries.Count} / 320. Era-aware conversations work offline. Nearby village voices controls ambient chat. Optional local AI adds live replies at 1x or paused.",16,dim,30,22,430,88,TextAnchor.UpperLeft);
            TextAt(p,"CONTROLS",17,dim,530,565,450,36,TextAnchor.MiddleLeft);
            // Rows start at y 520 and step down 38 units, so index 3 sits at 406. Clicking sets
            // waitingBinding, which TickVillageSettings consumes on a later frame. Each button's
            // Text is stored in bindingLabels so RefreshBindingLabels can rewrite it. The lambda
            // captures the per-iteration action copy, so every button binds its own action.
            for(int i=0;i<KeyActions.Length;i++){string action=KeyActions[i];float y=520-i*38;TextAt(p,action=="Orbit left"?"Orbit left / descend":(action=="Orbit right"?"Orbit right / rise":action),18,ink,530,y,245,36,TextAnchor.MiddleLeft);var button=B(p,"Bind "+action,villageKeys[action].ToString(),782,y,198,35,()=>{waitingBinding=action;RefreshBindingLabels();bindingLabels[action].text="Press any key";bindingNotice.text="Press a key for "+action+". Escape cancels.";},card,16);bindingLabels[action]=button.GetComponentInChildren<Text>();}
            bindingNotice=TextAt(p,"Click a control to change its key. Escape closes panels.",15,dim,530,93,450,48,TextAnchor.MiddleLeft);
            // Restores DefaultKeys by index, so DefaultKeys must be ordered like KeyActions. It
            // also drops any capture in progress.
            B(p,"Reset controls","Restore default keys",530,32,450,45,()=>{for(int i=0;i<KeyActions.Length;i++)villageKeys[KeyActions[i]]=DefaultKeys[i];waitingBinding=null;RefreshBindingLabels();SaveVillagePreferences();bindingNotice.text="Default controls restored.";},card,17);
        }
        /// <summary>
        /// button is declared before it is assigned so the click handler can refer to it. After
        /// running the action, the handler rewrites the label from the value getter.
        /// </summary>
        void SettingToggle(RectTransform p,string label,float y,Func<string> value,Action action)=>GraphicOption(p,label,30,y,value,action);
        void GraphicOption(RectTransform p,string label,float x,float y,Func<string> value,Action action){TextAt(p,label,19,ink,x,y,268,43,TextAnchor.MiddleLeft);Button button=null;button=B(p,label,value(),x+274,y,156,43,()=>{action();button.GetComponentInChildren<Text>().text=value();},card,17);}
        void RefreshBindingLabels(){foreach(var entry in bindingLabels)entry.Value.text=villageKeys[entry.Key].ToString();}
        void TickVillageSettings(){
            // Photo mode suppresses every settings shortcut.
            if(IsPhotoMode061)return;TickDisplayConfirmation();
            // While a key capture is pending, this branch takes all input and returns early, so
            // neither the settings key nor world keys fire.
            if(waitingBinding!=null){
                if(Input.GetKeyDown(KeyCode.Escape)){waitingBinding=null;RefreshBindingLabels();bindingNotice.text="Key change cancelled.";return;}
                // Takes the first KeyCode pressed this frame, skipping None, Escape and codes at
                // or above 323. Keys already held in experienceKeys061 are refused. Any other
                // action holding the new key receives the waiting action's old key, so bindings
                // swap instead of duplicating. For example, with Camera on C and Talk on T,
                // binding Talk to C moves Camera to T.
                foreach(KeyCode key in Enum.GetValues(typeof(KeyCode))){if(key==KeyCode.None||key==KeyCode.Escape||(int)key>=323||!Input.GetKeyDown(key))continue;if(experienceKeys061.ContainsValue(key)){bindingNotice.text="This key is assigned in Accessibility & controls. Change that shortcut first.";return;}KeyCode previous=villageKeys[waitingBinding];foreach(string action in KeyActions)if(action!=waitingBinding&&villageKeys[action]==key)villageKeys[action]=previous;villageKeys[waitingBinding]=key;waitingBinding=null;RefreshBindingLabels();SaveVillagePreferences();bindingNotice.text="Key saved. Conflicting controls exchange keys.";break;}
                return;
            }
            // While the panel is open, Escape closes it and nothing below runs.
            if(settingsRoot!=null){if(Input.GetKeyDown(KeyCode.Escape))CloseVillageSettings();return;}
            // The settings key opens the panel only when no InputField has focus and neither a
            // conversation nor the audio settings panel is open.
            if(!(EventSystem.current!=null&&EventSystem.current.currentSelectedGameObject!=null&&EventSystem.current.currentSelectedGameObject.GetComponent<InputField>()!=null)&&conversationRoot==null&&audioSettings==null&&VillageKey("Settings",false))OpenVillageSettings();
            // Camera and talk keys work only on the surface, with the menu hidden and
            // WorldKeysAllowed true.
            if(surface&&!menuRoot.activeSelf&&WorldKeysAllowed()){
                if(VillageKey("Camera",false))ToggleVillageCamera();
                if(VillageKey("Talk",false))OpenConversation();
            }
        }
        /// <summary>
        /// Returns a new clip for paths shaped "SFX/&lt;name&gt;_&lt;variant&gt;" with a known
        /// name, and null otherwise. For example, "SFX/stone_2" gives name "stone" and variant 2. A
        /// non-numeric suffix leaves variant at 0, because TryParse fails.
        /// </summary>
        AudioClip CraftedSound(string path){
            // The split uses the last underscore, so everything before it becomes the name checked
            // below.
            if(!path.StartsWith("SFX/"))return null;string name=path.Substring(4);int cut=name.LastIndexOf('_');if(cut<0)return null;int variant;int.TryParse(name.Substring(cut+1),out variant);name=name.Substring(0,cut);
            if(name!="step"&&name!="wood"&&name!="stone"&&name!="metal"&&name!="click"&&name!="select"&&name!="human"&&name!="build"&&name!="bell"&&name!="engine"&&name!="future")return null;
            // Durations are 1.25 s for bell, .85 for engine, 1.15 for future, .48 for human, .4
            // for metal, .36 for build and .18 otherwise, sampled at 22050 Hz (build gives 7938
            // samples). The seed depends only on variant and name length, so the same path always
            // yields the same clip; stone variant 2 seeds 713+194+155=1062. low is a one-pole
            // low-pass of white noise. env rises over 4 ms, then decays, more slowly for metal. f
            // rises 6.5% per variant, so stone variant 2 plays at 380*1.13=429.4 Hz.
            const float duration=.18f;const float duskBellDuration=1.25f;const float engineDuration=.85f;const float futureDuration=1.15f;const float peopleDuration=.48f;float d=name=="bell"?duskBellDuration:name=="engine"?engineDuration:name=="future"?futureDuration:name=="human"?peopleDuration:name=="metal"?.4f:name=="build"?.36f:duration;float[] s=new float[(int)(22050*d)];System.Random r=new System.Random(713+variant*97+name.Length*31);float low=0;for(int i=0;i<s.Length;i++){float t=i/22050f;float noise=(float)r.NextDouble()*2-1;low+=.15f*(noise-low);float env=Mathf.Min(1,t/.004f)*Mathf.Exp(-t*(name=="metal"?13:25));float base_=0;float f=(name=="wood"||name=="build"?155:name=="stone"?380:name=="step"?75:720)*(1+variant*.065f);
                // Bell sums two partials with its own decay instead of env. Engine, future and
                // human are shaped by sin(πt/d), a half-sine swell over the whole clip. Human is
                // also gated on and off by the sign of sin(31t). The remaining names mix two sines
                // with filtered noise under env, and step gets the most noise.
                if(name=="bell"){float f2=360+variant*45;base_=(Mathf.Sin(Mathf.PI*2*f2*t)+.4f*Mathf.Sin(Mathf.PI*2*f2*2.76f*t))*Mathf.Exp(-t*4)*.22f;}
                else if(name=="engine"){float hum=55+variant*9;base_=(Mathf.Sin(Mathf.PI*2*hum*t)*.18f+low*.12f)*Mathf.Sin(Mathf.PI*t/d);}
                else if(name=="future"){float tone=260+variant*52;base_=(Mathf.Sin(Mathf.PI*2*tone*t+Mathf.Sin(t*11))*.14f+Mathf.Sin(Mathf.PI*2*tone*1.5f*t)*.06f)*Mathf.Sin(Mathf.PI*t/d);}
                else if(name=="human"){float gate=Mathf.Sin(t*31f)>0?1:.15f;float voice=155+variant*24+Mathf.Sin(t*17)*18;base_=(Mathf.Sin(Mathf.PI*2*voice*t)*.35f+Mathf.Sin(Mathf.PI*2*voice*2*t)*.12f)*gate*Mathf.Sin(Mathf.PI*t/d)*.35f;}
                else{base_=(Mathf.Sin(Mathf.PI*2*f*t)*.45f+Mathf.Sin(Mathf.PI*2*f*2.71f*t)*.16f+low*(name=="step"?2f:.55f))*env*.55f;if(name=="metal")base_+=Mathf.Sin(11498.2295f*t)*Mathf.Exp(-t*12)*.1f;if(name=="build"&&t>.08f)base_+=low*Mathf.Exp(-(t-.08f)*16)*.3f;}
                // Clamps each sample to ±0.75 and fades the final 15 ms linearly to silence; 7.5
                // ms before the end the factor is .5.
                s[i]=Mathf.Clamp(base_,-.75f,.75f)*Mathf.Clamp01((d-t)/.015f);}
                // The clip is mono and not streamed. Adding it to craftedSounds lets
                // ReleaseCraftedSounds destroy it later.
                var clip=AudioClip.Create("DorteRel crafted "+path,s.Length,1,22050,false);clip.SetData(s,0);craftedSounds.Add(clip);return clip;
        }
        /// <summary>
        /// Destroys every generated clip still alive and empties the list, so clips in use must not
        /// be played after this.
        /// </summary>
        void ReleaseCraftedSounds(){foreach(var c in craftedSounds)if(c!=null)Destroy(c);craftedSounds.Clear();}
        /// <summary>
        /// Speech is allowed when paused at any speed, or when running at a finite multiplier in
        /// (0, 1]. So 0.5 passes, while 2, 0 or NaN fail unless paused.
        /// </summary>
        public static bool CanSpeakAtSpeed(bool isPaused,float multiplier)
        {return isPaused||(!float.IsNaN(multiplier)&&!float.IsInfinity(multiplier)&&multiplier>0f&&multiplier<=1f);}
        bool SpeechAllowed=>CanSpeakAtSpeed(paused,speed);
        /// <summary>
        /// Turning voices off clears the pending comic reply and the bubble. It cancels the model
        /// request only when no conversation panel is open.
        /// </summary>
        void SetupVillageVoices(RectTransform bar)
        {var b=B(bar,"Village voices","Voices: off",532,7,138,41,()=>{villageVoices=!villageVoices;SaveVillagePreferences();voiceToggleText.text=villageVoices?"Voices: on":"Voices: off";nextVillageVoice=Time.unscaledTime+2;if(!villageVoices){ClearComicReply063();speechUntil=0f;if(conversationRoot==null)CancelConversationRequest063();}Say(villageVoices?"Nearby conversations enabled. Offline dialogue is ready.":"Ambient conversations paused.");},card,15);voiceToggleText=b.GetComponentInChildren<Text>();voiceToggleText.text=villageVoices?"Voices: on":"Voices: off";}
        /// <summary>
        /// While speech is disallowed, this runs every frame. It cancels any in-flight request,
        /// pushes the next voice five seconds ahead, and either plays brief cached lines or clears
        /// speech. speechUntil is zeroed only on the first such frame, before voicesWereFast is
        /// set. The else branch runs once on returning to an allowed speed and restores the labels.
        /// </summary>
        void TickVillageVoices()
        {if(!villageVoices&&conversationRoot==null&&conversationRequest!=null)CancelConversationRequest063();if(!SpeechAllowed){if(conversationRequest!=null)CancelConversationRequest063();if(!voicesWereFast)speechUntil=0f;if(conversationRoot!=null&&conversationPerson!=null){SetConversationBusy063(false);if(conversationStatus!=null)conversationStatus.text="Use 1x or pause to chat.";}if(voiceToggleText!=null)voiceToggleText.text=villageVoices?(cachedFastVoices?"Voices: brief":"Voices: waiting"):"Voices: off";voicesWereFast=true;nextVillageVoice=Time.unscaledTime+5;if(cachedFastVoices)TickCachedVillageSpeech();else{speechUntil=0f;ClearComicReply063();}}
            else if(voicesWereFast){voicesWereFast=false;speechUntil=0f;if(voiceToggleText!=null)voiceToggleText.text=villageVoices?"Voices: on":"Voices: off";if(conversationRoot!=null&&conversationPerson!=null){SetConversationBusy063(false);conversationStatus.text=ConversationReady063();}}
            TickComicReply();
            // The bubble shows only while speechUntil has not passed, the speaker is alive in the
            // same world, voices are on and no panel is open. It anchors 0.85 above the ground at
            // the person's cell and hides when behind the camera or off screen. It is clamped half
            // its width plus 12 from the edges, with up to 360 (at most 30% of the width) reserved
            // on the right while the inspector shows. Vertically it stays 180 above the bottom and
            // its height plus 85 below the top. The Max calls keep each lower bound from exceeding
            // the upper on small screens.
            if(speechRoot!=null){var p=world==speechWorld063?world.FindLivingPerson(speechPerson):null;bool visible=villageVoices&&surface&&!menuRoot.activeSelf&&settingsRoot==null&&researchRoot==null&&conversationRoot==null&&p!=null&&(Time.unscaledTime<speechUntil&&world.CanAmbientTalk063(p));if(visible){Vector3 screen=cam.WorldToScreenPoint(new Vector3(p.x,world.Height(world.GridCell(p.x,p.z))+.85f,p.z));visible=screen.z>0&&screen.x>0&&screen.x<Screen.width&&screen.y>0&&screen.y<Screen.height;Vector2 o;RectTransformUtility.ScreenPointToLocalPointInRectangle(labels,new Vector2(screen.x,screen.y),null,out o);var rt=(RectTransform)speechRoot.transform;Rect bounds=labels.rect;float halfWidth=rt.rect.width*.5f+12f,maxX=bounds.xMax-halfWidth;if(inspectRoot!=null&&inspectRoot.activeSelf)maxX-=Mathf.Min(360,bounds.width*.3f);o.x=Mathf.Clamp(o.x,bounds.xMin+halfWidth,Mathf.Max(bounds.xMin+halfWidth,maxX));o.y=Mathf.Clamp(o.y,bounds.yMin+180,Mathf.Max(bounds.yMin+180,bounds.yMax-rt.rect.height-85));rt.anchoredPosition=o;}speechRoot.SetActive(visible);}
             // nextVillageVoice is advanced before FindComicPair, so a failed pair search still
             // waits ten seconds.
             if(!SpeechAllowed||comicSpeaker!=null||!villageVoices||!surface||paused||menuRoot.activeSelf||settingsRoot!=null||researchRoot!=null||conversationRoot!=null||conversationRequest!=null||workshopRoot!=null||Time.unscaledTime<nextVillageVoice)return;nextVillageVoice=Time.unscaledTime+10;if(!FindComicPair(out Person speaker,out Person listener))return;
            // The generation passed here lets the coroutine drop a reply that arrives after a
            // newer conversation began.
            if(localAIEnabled&&localAIReady){conversationRoutine=StartCoroutine(RequestVillageVoice(speaker,listener,world,conversationGeneration));return;}
            ShowOfflineExchange063(speaker,listener,false);
        }
        /// <summary>
        /// Only an opening line queues a reply, so each exchange is at most two lines.
        /// </summary>
        void ShowOfflineExchange063(Person speaker,Person listener,bool answering){
            var speakerFacts=world.ConversationFacts(speaker);var listenerFacts=world.ConversationFacts(listener);var line=PrimeConversationMemory063(world,speaker).Ambient(speakerFacts,listenerFacts,answering);ShowVillageLine(speaker,listener,line,true);
            if(!answering)QueueComicReply(speaker,listener,line,true);
        }
        /// <summary>
        /// The speaker's facts and the listener's key are captured before the request, so changes
        /// during the wait can be detected. The answering message adds the previous line, cleaned
        /// to 156 characters.
        /// </summary>
        IEnumerator RequestVillageVoice(Person speaker,Person listener,WorldState state,int generation,string previous=null,bool answering=false)
        {var speakerFacts=state.ConversationFacts(speaker);var listenerKey=state.ConversationFacts(listener).Key;VillageChatRequest req=new VillageChatRequest{max_tokens=120};req.messages.Add(new VillageMessage("system",CharacterContext(state,speaker)));req.messages.Add(new VillageMessage("user","You meet "+ConversationRules063.Clean(listener.name,48)+" nearby. Their visible activity is "+ConversationRules063.Clean(listener.action,70)+". Give one brief natural remark, at most 24 words and 156 characters. Use intent none and targetPersonId -1. No stage directions, private facts about others or completed actions."));if(answering)req.messages.Add(new VillageMessage("user","They just said: "+ConversationRules063.Clean(previous,ConversationRules063.BubbleLimit)+". Acknowledge that, then answer from your own present situation. Do not repeat the same sentence."));
            // The request is kept in conversationRequest so the cancel paths can reach it. It
            // times out after 14 seconds.
            var request=new LocalModelRequest(LocalChatUrl,"POST");conversationRequest=request;request.uploadHandler=new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(req)));request.downloadHandler=new DownloadHandlerBuffer();request.SetRequestHeader("Content-Type","application/json");request.timeout=14;yield return request.SendWebRequest();
            // A newer generation means the result is discarded without showing anything.
            if(generation!=conversationGeneration){request.Dispose();yield break;}
            // The body and status are read before Dispose.
            string reply=ModelContent063(request);bool failed=request.result!=UnityWebRequest.Result.Success;
            // conversationRequest is cleared only if it still points to this request. The line is
            // abandoned if the world changed, either person can no longer talk or has died, or
            // they are more than 6 units apart on x-z.
            request.Dispose();if(conversationRequest==request)conversationRequest=null;conversationRoutine=null;if(world!=state||!state.CanAmbientTalk063(speaker)||!state.CanAmbientTalk063(listener)||!state.IsLiving(speaker.id)||!state.IsLiving(listener.id)||Vector2.Distance(new Vector2(speaker.x,speaker.z),new Vector2(listener.x,listener.z))>6)yield break;
            var currentFacts=state.ConversationFacts(speaker);string spoken=null;StructuredVillageReply059 parsed;
            // A reply is spoken only if both fact keys are unchanged and it parses as valid with
            // intent "none". It must also be at most 156 characters and not recently used by the
            // speaker.
            if(currentFacts.Key==speakerFacts.Key&&state.ConversationFacts(listener).Key==listenerKey&&ValidConversationReply063(state,speaker,currentFacts,reply,out parsed)&&parsed.intent=="none"&&parsed.speech.Length<=ConversationRules063.BubbleLimit&&!PrimeConversationMemory063(state,speaker).RecentlyUsed(speaker.id,parsed.speech))spoken=parsed.speech;
            // A failed transport marks localAIReady false, so later ticks go straight to offline
            // lines. Any rejected reply falls back to an offline exchange.
            if(spoken==null){if(failed)localAIReady=false;ShowOfflineExchange063(speaker,listener,answering);yield break;}
            // Remembering the line lets RecentlyUsed reject it next time.
            ConversationMemoryFor063(state).Remember(speaker.id,spoken);ShowVillageLine(speaker,listener,spoken,false);if(!answering)QueueComicReply(speaker,listener,spoken,false);
        }
        /// <summary>
        /// Keeps only the last four heard lines, each cleaned to 240 characters, dropping the
        /// oldest first.
        /// </summary>
        static void RememberVillageLine(Person person,string line){if(person.heardDialogue==null)person.heardDialogue=new List<string>();person.heardDialogue.Add(ConversationRules063.Clean(line,240));while(person.heardDialogue.Count>4)person.heardDialogue.RemoveAt(0);}
        /// <summary>
        /// Six tabs share one builder. index is copied per iteration so each click sets its own
        /// detailsPage before forcing a rebuild. The strip starts hidden.
        /// </summary>
        void SetupVisualInspector(RectTransform r){
            visualTabs=Rect(r,"Creature tabs",new Vector2(0,1),Vector2.one,new Vector2(24,-115),new Vector2(-24,-63));
            string[] names={"Life","Items","Family","Mind","Study","Details"},icons={"I01_Stats","I02_Inventory","I03_Family","I04_Mind","E13_Science","U03_Information"};
            string[] hints={"Overview: needs and current activity","Carried items and equipment","Family and ancestry","Feelings, goals and recent experiences","Personal discoveries and requirements","Full life, work, culture and research details"};
            for(int i=0;i<names.Length;i++){int index=i;var b=B(visualTabs,"Person tab "+names[i],"",0,0,62,52,()=>{detailsPage=index;RebuildInspector063();},card,13);AtlasIcon(b.transform,"Dark_Ink/"+icons[i],21,25,20,20);FitLine(TextAt(b.transform,names[i],13,ink,3,3,56,22,TextAnchor.MiddleCenter),11,13);Hint063((RectTransform)b.transform,hints[i]);visualTabButtons.Add(b);}visualTabs.gameObject.SetActive(false);
            SetupObjectTabs063(r);
        }
        /// <summary>
        /// Clearing the cached page, key and signature makes the next UpdateHUD rebuild regardless
        /// of what was shown.
        /// </summary>
        void RebuildInspector063(){displayedPage=-1;objectInspectorKey="";nextInspectorSignature063=0;UpdateHUD();}
        /// <summary>
        /// Returns the inspector to plain text view and clears the relative history and live
        /// updates.
        /// </summary>
        void HideVisualPerson(){if(visualTabs!=null)visualTabs.gameObject.SetActive(false);if(objectTabs063!=null)objectTabs063.gameObject.SetActive(false);if(visualContent!=null)visualContent.gameObject.SetActive(false);if(infoText!=null)infoText.gameObject.SetActive(true);if(inspectorScroll!=null&&infoText!=null)inspectorScroll.content=infoText.rectTransform;displayedPerson=null;displayedPage=-1;objectInspectorKey="";objectInspectorIdentity063="";inspectorHistory.Clear();liveInspectorUpdates.Clear();}
        /// <summary>
        /// Unknown ids are ignored, and reselecting the current person does not push history.
        /// History holds at most 32 entries, dropping the oldest.
        /// </summary>
        void InspectRelative(int id){if(world.InspectPerson(id)==null)return;if(selectedPerson>=0&&selectedPerson!=id){inspectorHistory.Add(selectedPerson);if(inspectorHistory.Count>32)inspectorHistory.RemoveAt(0);}FocusRelative(id);}
        /// <summary>
        /// Opens the family page (index 2) and stops following. The camera moves only for living
        /// people.
        /// </summary>
        void FocusRelative(int id){var p=world.InspectPerson(id);if(p==null)return;selectedPerson=id;selectedCell=selectedHut=-1;follow=false;detailsPage=2;displayedPage=-1;if(world.IsLiving(id)){focus=new Vector3(p.x,0,p.z);UpdateCamera();}UpdateHUD();}
        /// <summary>
        /// Pops entries until one is still inspectable, discarding the rest. An empty history does
        /// nothing.
        /// </summary>
        void BackRelative(){while(inspectorHistory.Count>0){int last=inspectorHistory.Count-1;int former=inspectorHistory[last];inspectorHistory.RemoveAt(last);if(world.InspectPerson(former)!=null){FocusRelative(former);return;}}}
        /// <summary>
        /// The string changes whenever a family link, the children list with each child's alive
        /// flag, or the living state of parents or partner changes.
        /// </summary>
        string FamilySignature(Person p){return p.parent+":"+p.otherParent+":"+p.partner+":"+p.formerPartner+":"+p.tameOwner+":"+string.Join(",",world.ChildrenOf(p.id).Select(x=>x.id+"/"+(x.hp>0)))+":"+world.IsLiving(p.parent)+":"+world.IsLiving(p.otherParent)+":"+world.IsLiving(p.partner);}
    }
}
