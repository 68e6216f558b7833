/*
 * Builds the village event history from the world chronicle: records are grouped into cards, shown
 * six per page, opened into a detail panel that can jump to the recorded place or resident, and
 * exported as text. A per-frame tick watches for a world change and new chronicle entries,
 * throttles list refreshes, and raises one timed pop-up alert at a time when no other screen is
 * open. The same partial class also hosts the shared panel builder, the throttled scrolling report
 * box and the stored accessibility, language, notification-mask and shortcut-key options. Those
 * options are loaded into fields and applied again whenever they are saved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
namespace DorteRel.Reborn {
public partial class DorteRelGame : MonoBehaviour {

    /// <summary>
    /// Rebuilds cards only when the source signature changes or force is set, so the 0.6 s tick
    /// stays cheap. It then re-binds the page, for example page 2 showing cards 12 to 17, and binds
    /// null to views past the end.
    /// </summary>
    void RefreshVisualChronicle063(bool force=false){
        // A null panel root means the history panel is closed, so nothing is bound.
        if(world==null||eventPanelRoot063==null)return;
        string signature=EventSourceSignature063(true);
        if(!force&&signature==eventHistorySignature063)return;
        if(force||signature!=eventHistorySignature063){
            var records=EventRecords063(chronicleFilter061,EventFamily063(),storyVillage061,eventMemoriesOnly063,storyPerson061);
            eventHistoryCards063=EventPresentationRules063.Group(records,EventGroupWindow063,720); eventHistorySignature063=signature;}
        chroniclePage061=EventPresentationRules063.ClampPage(chroniclePage061,eventHistoryCards063.Count);
        int first=chroniclePage061*EventPresentationRules063.PageSize;
        for(int i=0;i<eventPageViews063.Count;i++)BindEventCard063(eventPageViews063[i],first+i<eventHistoryCards063.Count?eventHistoryCards063[first+i]:null);
        eventHistoryEmpty063.gameObject.SetActive(eventHistoryCards063.Count==0);
        Person story=world.InspectPerson(storyPerson061);var village=world.villages.Find(v=>v.id==storyVillage061);
        // The scope label names the selected resident (with memories or family), else the selected
        // village, else the world title.
        string scope=story!=null?EventPresentationRules063.Short(story.name,38)+(eventMemoriesOnly063?" · memories":" and family"):village?.name??world.title;
        // Pages are shown one-based, for example "1 / 3" when LastPage returns 2.
        eventHistoryCount063.text=EventPresentationRules063.Short(scope,64)+"  ·  "+eventHistoryCards063.Count+" cards  ·  "+(chroniclePage061+1)+" / "+(EventPresentationRules063.LastPage(eventHistoryCards063.Count)+1);
        eventNewer063.interactable=chroniclePage061>0;eventOlder063.interactable=chroniclePage061<EventPresentationRules063.LastPage(eventHistoryCards063.Count);
        if(experienceStatus061!=null)experienceStatus061.text=eventMemoriesOnly063?"Personal memories keep their original words; dates and places are unrecorded.":"Select a card for the full record or its recorded place.";}
    /// <summary>
    /// Dropping these references makes the refresh stop at its null check instead of binding
    /// widgets that belong to a closed panel.
    /// </summary>
    void CloseEventHistoryPanel063(){eventPanelRoot063=null;eventHistoryCount063=eventHistoryEmpty063=null;eventPageViews063.Clear();eventOlder063=eventNewer063=null;eventMemoryButton063=null;}
    /// <summary>
    /// Ignores a card that has no latest record or that was built for a world that is no longer
    /// loaded. Opening details also hides any pop-up alert.
    /// </summary>
    void OpenEventDetail063(EventCard063 data,WorldState owner){
        if(data?.latest==null||world!=owner)return;
        eventAlertUntil063=0;if(eventAlertRoot063!=null)eventAlertRoot063.gameObject.SetActive(false);
        var item=data.latest;var p=ExperiencePanel061("Event details",false);
        AtlasIcon(p,"Dark_Ink/"+EventPresentationRules063.Icon(item.kind),32,554,64,64);
        TextAt(p,L061(EventPresentationRules063.Category(item.kind)),28,ink,116,588,906,44,TextAnchor.MiddleLeft);
        TextAt(p,EventPresentationRules063.TimeLabel(item,world.DayLength)+(data.Count>1?" · "+data.Count+" matching occurrences":""),18,dim,116,548,906,38,TextAnchor.MiddleLeft);
        // The report is a closure re-run on each throttled refresh. First and latest times are
        // added only for grouped, timed cards, and a note is added for earlier-news or memory
        // sources.
        ExperienceReportBox061(p,224,300,()=>item.text+(data.Count>1&&item.hasTime?"\n\nFirst recorded at "+data.FirstTime.ToString("0.0",System.Globalization.CultureInfo.InvariantCulture)+"s; latest at "+item.time.ToString("0.0",System.Globalization.CultureInfo.InvariantCulture)+"s.":"")+(item.source==EventSource063.EarlierNews?"\n\nPreserved from earlier text news. No actor or location is inferred.":item.source==EventSource063.PersonalMemory?"\n\nAn undated personal memory. Its original wording is preserved.":""));
        string context=EventContext063(item);TextAt(p,context,18,dim,28,174,1044,38,TextAnchor.MiddleLeft);
        // The place button stays visible but is disabled when the recorded cell is not a valid
        // grid cell.
        var place=B(p,"Show event place",world.GridValid(item.cell)?"Show recorded place":"No recorded place",28,108,332,48,()=>FocusEventPlace063(item,owner),card,18);AtlasIconButton(place,"K12_Map");place.interactable=world.GridValid(item.cell);
        // Falls back to the related person when the actor cannot be inspected.
        var actor=world.InspectPerson(item.actor)??world.InspectPerson(item.related);
        var resident=B(p,"Inspect event resident",actor==null?"No linked resident":"Inspect "+EventPresentationRules063.Short(actor.name,24),374,108,332,48,()=>InspectEventResident063(actor?.id??-1,owner),card,17);AtlasIconButton(resident,"I14_Identity");resident.interactable=actor!=null;
        // Returns to the same resident or village scope only if the world is unchanged; otherwise
        // it opens the unscoped history.
        B(p,"Back to event history","Back to history",720,108,352,48,()=>{if(world==owner)OpenChronicle061(storyPerson061,storyVillage061);else OpenChronicle061();},accent,18);}
    /// <summary>
    /// Switches to the surface view and inspect tool, clears other selections, centres on the cell
    /// and keeps zoom at 12 or below.
    /// </summary>
    void FocusEventPlace063(EventRecord063 item,WorldState owner){if(world!=owner||!world.GridValid(item.cell))return;CloseVillageSettings();if(!surface)Enter(true);SelectTool(Tool.Inspect);selectedPerson=selectedHut=-1;selectedCell=item.cell;follow=false;focus=new Vector3(world.GridX(item.cell),0,world.GridZ(item.cell));zoom=Mathf.Min(zoom,12);UpdateCamera();UpdateHUD();}
    /// <summary>
    /// Dead residents are still selected for details, but the camera only moves for a living
    /// resident.
    /// </summary>
    void InspectEventResident063(int id,WorldState owner){if(world!=owner)return;Person selected=world.InspectPerson(id);if(selected==null)return;CloseVillageSettings();if(!surface)Enter(true);SelectTool(Tool.Inspect);selectedPerson=id;selectedHut=selectedCell=-1;detailsPage=0;follow=false;if(world.IsLiving(id)){focus=new Vector3(selected.x,0,selected.z);zoom=Mathf.Min(zoom,12);UpdateCamera();}UpdateHUD();}
    /// <summary>
    /// Uses the cached cards, so the text follows the current filters, page-independent, with one
    /// entry per card taken from its latest record.
    /// </summary>
    string EventHistoryText063(){var list=new System.Text.StringBuilder();foreach(var card in eventHistoryCards063)list.Append(EventPresentationRules063.Category(card.latest.kind)).Append(" · ").Append(EventPresentationRules063.TimeLabel(card.latest,world.DayLength)).Append("\n").Append(card.latest.text).Append("\n\n");return list.Length==0?L061("No matching events"):list.ToString();}
    /// <summary>
    /// Lists every retained record with no filter and no grouping. Times use invariant formatting
    /// so the file reads the same in every locale.
    /// </summary>
    string EventExportText063(){var list=new System.Text.StringBuilder(world.title+"\nRecorded world history\n\n");foreach(var item in EventRecords063(-1,null,-1,false,-1))list.Append(item.hasTime?item.time.ToString("0.0",System.Globalization.CultureInfo.InvariantCulture)+"s":"Undated").Append(" | ").Append(item.kind).Append(" | ").Append(item.source).Append(" | ").Append(item.text).Append('\n');return list.ToString();}

    /// <summary>
    /// Built lazily once: a 476 by 92 strip anchored top-centre, holding one card view and a
    /// dismiss button, and starting hidden.
    /// </summary>
    void EnsureEventAlert063(){if(eventAlertRoot063!=null||ui==null)return;eventAlertRoot063=Rect(ui,"Visual event alert",new Vector2(.5f,1),new Vector2(.5f,1),new Vector2(-238,-250),new Vector2(238,-158));Fill(eventAlertRoot063,panel,true);eventAlertView063=MakeEventCard063(eventAlertRoot063,"Open recent important event",0,5,420,82,true);
        var dismiss=B(eventAlertRoot063,"Dismiss event alert","",426,24,44,44,()=>{eventAlertUntil063=0;eventAlertRoot063.gameObject.SetActive(false);},card,17);AtlasIcon(dismiss.transform,"Dark_Ink/N05_Close",12,12,20,20);var hint=dismiss.gameObject.AddComponent<AtlasHoverHint>();hint.enter=()=>AtlasTooltip("Dismiss event","Dismiss event alert");hint.exit=()=>AtlasHideTooltip("Dismiss event");
        eventAlertRoot063.gameObject.SetActive(false);}
    /// <summary>
    /// Order matters: the world-change reset runs before Observe so the alert tracker never reads
    /// the old chronicle.
    /// </summary>
    void TickEventPresentation063(){
        // Story scope is cleared only when switching from one world to another, not on the first
        // world. Clearing the signatures forces the next refresh to rebuild.
        if(eventViewWorld063!=world){if(eventViewWorld063!=null){storyPerson061=storyVillage061=-1;chroniclePage061=0;eventMemoriesOnly063=false;}eventViewWorld063=world;eventAlerts063.Reset(world?.chronicle061);eventFeedSignature063=eventHistorySignature063=null;eventAlertUntil063=0;nextNotification061=0;nextEventRefresh063=0;if(eventAlertRoot063!=null)eventAlertRoot063.gameObject.SetActive(false);}
        if(world==null)return;eventAlerts063.Observe(world.chronicle061,notificationMask061,EventGroupWindow063);
        float now=Time.unscaledTime;
        // Feed and history refresh at most every 0.6 s of unscaled time, so paused games still
        // update.
        if(now>=nextEventRefresh063){nextEventRefresh063=now+.6f;if(logRoot!=null&&logRoot.activeInHierarchy)RefreshEventFeed063();RefreshVisualChronicle063();}
        // Alerts appear only on the surface view with no menu, panel, painting or photo mode open;
        // otherwise the strip is hidden.
        if(menuRoot!=null&&!menuRoot.activeSelf&&surface&&!loadingActive&&settingsRoot==null&&conversationRoot==null&&workshopRoot==null&&audioSettings==null&&(quickMenu==null||!quickMenu.activeSelf)&&(ruleRoot==null||!ruleRoot.activeSelf)&&(researchRoot==null||!researchRoot.activeSelf)&&!painting&&!IsPhotoMode061){
            // Filtering out the shown alert's kind expires it at once.
            if(eventAlertView063?.card!=null&&!EventPresentationRules063.Enabled(notificationMask061,eventAlertView063.card.latest.kind))eventAlertUntil063=0;
            // Rebinds the visible alert when the text scale changes so its layout matches.
            if(eventAlertUntil063>now&&eventAlertTextScale063!=ExperienceText061.Scale){BindEventCard063(eventAlertView063,eventAlertView063.card);eventAlertTextScale063=ExperienceText061.Scale;}
            if(eventAlertRoot063!=null)eventAlertRoot063.gameObject.SetActive(eventAlertUntil063>now);
            // Each alert lasts 5 s and the next may start at 6 s, leaving at least a 1 s gap. Take
            // returns null when nothing passes the mask.
            if(now<nextNotification061||eventAlertUntil063>now)return;var due=eventAlerts063.Take(notificationMask061);if(due==null)return;EnsureEventAlert063();if(eventAlertRoot063==null)return;BindEventCard063(eventAlertView063,due);eventAlertRoot063.gameObject.SetActive(true);eventAlertRoot063.SetAsLastSibling();eventAlertTextScale063=ExperienceText061.Scale;eventAlertUntil063=now+5;nextNotification061=now+6;
        }else if(eventAlertRoot063!=null)eventAlertRoot063.gameObject.SetActive(false);
    }

    /// <summary>
    /// ExperienceTyping061 is true while an input field has focus, which blocks shortcut keys
    /// during typing.
    /// </summary>
    string L061(string value){return Locale061.Text(value);} bool ExperienceTyping061=>EventSystem.current!=null&&EventSystem.current.currentSelectedGameObject!=null&&EventSystem.current.currentSelectedGameObject.GetComponent<InputField>()!=null;
    /// <summary>
    /// Text scale is clamped to 0.9–1.25 and the mask is cut to 13 bits, defaulting to all kinds
    /// on. A saved key is kept only if it is a defined keyboard code above zero, below Mouse0 and
    /// not Escape.
    /// </summary>
    void LoadExperience061(){ExperienceText061.Scale=ImmersionMath061.Clamp(PlayerPrefs.GetFloat("DorteRel.Experience061.TextScale",1),.9f,1.25f,1f);ExperienceText061.HighContrast=PlayerPrefs.GetInt("DorteRel.Experience061.Contrast",0)!=0;experienceReducedMotion061=PlayerPrefs.GetInt("DorteRel.Experience061.ReducedMotion",0)!=0;notificationMask061=PlayerPrefs.GetInt("DorteRel.Experience061.Notifications",(1<<13)-1)&((1<<13)-1);Locale061.Load(PlayerPrefs.GetString("DorteRel.Experience061.Language","en"));var used=new HashSet<KeyCode>();for(int i=0;i<ExperienceActions061.Length;i++){int saved=PlayerPrefs.GetInt("DorteRel.Experience061.Key."+ExperienceActions061[i],(int)ExperienceDefaultKeys061[i]);KeyCode key=Enum.IsDefined(typeof(KeyCode),saved)&&saved>0&&saved<(int)KeyCode.Mouse0&&saved!=(int)KeyCode.Escape?(KeyCode)saved:ExperienceDefaultKeys061[i];if(used.Contains(key)||villageKeys.ContainsValue(key)){
    // A key already taken by an earlier action or a village control is replaced by the first free
    // key from this list, in order. If every one is taken, the duplicate stays.
    foreach(var alt in new[]{KeyCode.F1,KeyCode.F2,KeyCode.F3,KeyCode.F4,KeyCode.F5,KeyCode.F6,KeyCode.F7,KeyCode.F8,KeyCode.F9,KeyCode.F11,KeyCode.F12,KeyCode.J,KeyCode.K,KeyCode.N,KeyCode.U,KeyCode.I,KeyCode.O,KeyCode.P,KeyCode.H,KeyCode.G,KeyCode.B,KeyCode.M,KeyCode.C,KeyCode.R,KeyCode.Y})if(!used.Contains(alt)&&!villageKeys.ContainsValue(alt)){key=alt;break;}}used.Add(key);experienceKeys061[ExperienceActions061[i]]=key;}}
    /// <summary>
    /// Saving also applies the options at once: text is refreshed and reduced motion is set.
    /// </summary>
    void SaveExperience061(){PlayerPrefs.SetFloat("DorteRel.Experience061.TextScale",ExperienceText061.Scale);PlayerPrefs.SetInt("DorteRel.Experience061.Contrast",ExperienceText061.HighContrast?1:0);PlayerPrefs.SetInt("DorteRel.Experience061.ReducedMotion",experienceReducedMotion061?1:0);PlayerPrefs.SetInt("DorteRel.Experience061.Notifications",notificationMask061);PlayerPrefs.SetString("DorteRel.Experience061.Language",Locale061.Language);foreach(var pair in experienceKeys061)PlayerPrefs.SetInt("DorteRel.Experience061.Key."+pair.Key,(int)pair.Value);PlayerPrefs.Save();ExperienceText061.RefreshAll();SetReducedMotion061(experienceReducedMotion061);}
    /// <summary>
    /// Also cancels any pending key capture and releases the history panel references.
    /// </summary>
    void CloseExperiencePanel061(){experienceReport061=null;experienceBody061=experienceStatus061=null;experienceRunsBehind061=false;pendingExperienceKey061=null;searchActive061=false;CloseEventHistoryPanel063();}
    /// <summary>
    /// Closes other interactions first and registers the root as settingsRoot, which the alert gate
    /// treats as an open screen. The panel is 1100 by 740, centred, and its refresh timer is reset.
    /// </summary>
    RectTransform ExperiencePanel061(string title,bool live=true){CloseVillageSettings();CloseConversation();EndStroke();HideGhost();ReleaseFreeLook();var root=Rect(ui,"Experience panel",Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero);settingsRoot=root.gameObject;experienceRunsBehind061=live;AtlasArt(root,"A15_Screen_Dim_Overlay",true);var p=Rect(root,title,new Vector2(.5f,.5f),new Vector2(.5f,.5f),new Vector2(-550,-370),new Vector2(550,370));AtlasArt(p,"P04_Decorative_Parchment_Panel",true);TextAt(p,L061(title),28,ink,28,668,850,48,TextAnchor.MiddleLeft).fontStyle=FontStyle.Bold;B(p,"Close panel",L061("Done"),930,670,142,46,CloseVillageSettings,accent,18);experienceStatus061=TextAt(p,"",16,dim,28,18,1044,42,TextAnchor.MiddleLeft);experienceRefreshAt061=0;return p;}
    /// <summary>
    /// A clipped vertical scroll view whose top-left-anchored body text is the content. The report
    /// is stored and rendered immediately.
    /// </summary>
    void ExperienceReportBox061(RectTransform panelRect,float y,float height,Func<string>report){var view=At(panelRect,"Report",28,y,1044,height);AtlasArt(view,"P05_Inner_Recessed_Box");view.gameObject.AddComponent<RectMask2D>();var scroll=view.gameObject.AddComponent<ScrollRect>();scroll.viewport=view;scroll.horizontal=false;scroll.vertical=true;scroll.movementType=ScrollRect.MovementType.Clamped;scroll.scrollSensitivity=42;experienceBody061=TextAt(view,"",18,ink,16,0,1006,400,TextAnchor.UpperLeft);var content=experienceBody061.rectTransform;content.anchorMin=content.anchorMax=new Vector2(0,1);content.pivot=new Vector2(0,1);content.anchoredPosition=new Vector2(16,-14);scroll.content=content;experienceReport061=report;RefreshExperiencePanel061(true);}
    /// <summary>
    /// Throttled to every 0.75 s unless forced. The body grows to the text height plus 28, at least
    /// 200, so scrolling covers all lines.
    /// </summary>
    void RefreshExperiencePanel061(bool force=false){if(experienceBody061==null||experienceReport061==null||!force&&Time.unscaledTime<experienceRefreshAt061)return;experienceRefreshAt061=Time.unscaledTime+.75f;experienceBody061.text=experienceReport061();experienceBody061.rectTransform.sizeDelta=new Vector2(1006,Mathf.Max(200,experienceBody061.preferredHeight+28));}
    /// <summary>
    /// Clearing the timer lets the report refresh on the next tick after the status changes.
    /// </summary>
    void ExperienceResult061(bool success,string message){if(experienceStatus061!=null)experienceStatus061.text=(success?L061("Completed"):L061("Unavailable"))+": "+message;experienceRefreshAt061=0;}
    /// <summary>
    /// Frame times are recorded only during a running, loaded session outside the main menu.
    /// </summary>
    void TickExperience061(){if(sessionStarted&&!loadingActive&&menuRoot!=null&&!menuRoot.activeSelf)frameHistory061.Add(Time.unscaledDeltaTime);RefreshExperiencePanel061();RefreshWorldSystems059();TickSearch061();TickTutorial061();
        // While a key is being captured, Escape cancels it, and the first keyboard key pressed
        // this frame is taken. Keys used by village controls are refused.
        if(pendingExperienceKey061!=null){if(Input.GetKeyDown(KeyCode.Escape)){pendingExperienceKey061=null;return;}foreach(KeyCode key in Enum.GetValues(typeof(KeyCode))){if(key==KeyCode.None||key==KeyCode.Escape||(int)key>=(int)KeyCode.Mouse0||!Input.GetKeyDown(key))continue;if(villageKeys.ContainsValue(key)){ExperienceResult061(false,"That key is assigned to a movement/game control. Change it in the existing Controls page first.");return;}
                    // An action that already held the new key receives the old key, so no two
                    // actions share one. The early returns skip shortcuts and the event tick while
                    // capture is pending.
                    KeyCode previous=experienceKeys061[pendingExperienceKey061];foreach(string action in ExperienceActions061)if(action!=pendingExperienceKey061&&experienceKeys061[action]==key)experienceKeys061[action]=previous;experienceKeys061[pendingExperienceKey061]=key;pendingExperienceKey061=null;SaveExperience061();OpenAccessibility061();return;}return;}
        // Only the first pressed shortcut fires. Photo mode toggles even inside photo mode, but
        // other actions are suppressed there.
        if((quickMenu==null||!quickMenu.activeSelf)&&!ExperienceTyping061&&menuRoot!=null&&!menuRoot.activeSelf&&!loadingActive&&conversationRoot==null&&workshopRoot==null&&audioSettings==null)foreach(string action in ExperienceActions061)if(experienceKeys061.TryGetValue(action,out KeyCode key)&&Input.GetKeyDown(key)){if(action=="Photo mode"){CloseVillageSettings();TogglePhotoMode061();break;}if(!IsPhotoMode061)DispatchExperienceAction061(action);break;}TickEventPresentation063();}
    void DispatchExperienceAction061(string action){switch(action){case "Chronicle":OpenChronicle061();break;case "Civilizations":OpenCivilizations061();break;case "Space programme":OpenSpaceProgramme061();break;case "Guided tour":StartTutorial061();break;case "Camera bookmarks":OpenImmersionSettings061();break;case "Accessibility":OpenAccessibility061();break;case "Faith studio":OpenFaithStudio062();break;case "Transport studio":OpenVehicleStudio062();break;case "Living world & lights":OpenLivingWorld062();break;case "Search":OpenGlobalSearch061();break;case "Follow":if(followButton!=null&&followButton.gameObject.activeInHierarchy)followButton.onClick.Invoke();break;}}
    /// <summary>
    /// Walks newest-first and keeps up to five entries whose kind bit is set in the mask. The day
    /// is 1 + time/DayLength truncated, for example time 1250 with DayLength 600 gives day 3.
    /// </summary>
    string RecentChronicle061(){if(world.chronicle061==null)return "";StringBuilder text=new StringBuilder();int count=0;for(int i=world.chronicle061.Count-1;i>=0&&count<5;i--){var item=world.chronicle061[i];if((notificationMask061&(1<<(int)item.kind))==0)continue;if(count++>0)text.Append("\n\n");text.Append(item.kind).Append(" · Day ").Append(1+(int)(item.time/world.DayLength)).Append('\n').Append(ExperienceRules061.Plain(item.text,170));}return count>0?text.ToString():L061("No matching events");}
    void OpenChronicle061(int person=-1,int village=-1){OpenVisualChronicle063(person,village);}
    string ChronicleReport061(){return EventHistoryText063();}
    /// <summary>
    /// Writes to an Exports folder under persistent data, named with a UTC timestamp to
    /// milliseconds. Failures are reported in the status line instead of thrown.
    /// </summary>
    void ExportChronicle061(){try{string folder=Path.Combine(Application.persistentDataPath,"Exports");Directory.CreateDirectory(folder);string path=Path.Combine(folder,"DorteRel-chronicle-"+DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fff")+".txt");File.WriteAllText(path,EventExportText063());ExperienceResult061(true,path);}catch(Exception exception){ExperienceResult061(false,"Could not export history: "+exception.Message);}}
    /// <summary>
    /// Thirteen toggles in two columns at x = 28 + (i%2)·526 and y = 594 − (i/2)·70, so i = 5 lands
    /// at 554, 454. A click flips the bit, saves, and rebuilds the panel to show the new state.
    /// </summary>
    void OpenNotificationFilters061(){var p=ExperiencePanel061("Notification filters",false);for(int i=0;i<13;i++){int kind=i;bool on=(notificationMask061&(1<<i))!=0;var filter=B(p,"Filter "+i,EventPresentationRules063.Category((ChronicleKind061)i)+(on?" · On":" · Off"),28+i%2*526,594-i/2*70,510,54,()=>{notificationMask061^=1<<kind;SaveExperience061();OpenNotificationFilters061();},on?accent:card,18);AtlasIconButton(filter,EventPresentationRules063.Icon((ChronicleKind061)i));}var back=B(p,"Back to event history","Back to history",730,92,342,48,()=>OpenChronicle061(storyPerson061,storyVillage061),card,18);AtlasIconButton(back,"N07_Back");experienceStatus061.text="Filters affect the live event feed and alerts. Every retained event remains available in the chronicle.";}
}}
