/*
 * Drives the faith screens and the start of world generation. Each Open method rebuilds its screen
 * from scratch. Buttons change fields such as faithDraft062, faithSelected062, faithCatalogPage062
 * or faithOverlay062 and then call an Open method again to redraw. The designer edits a
 * FaithDefinition062 draft, and the editor edits the JSON string faithDraftJson062, which the
 * designer can fill by export. Changes reach the world only through its methods, which return
 * success and a message that ExperienceResult061 shows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DorteRel.Reborn {
public partial class DorteRelGame {
void OpenFaithDesigner062() {
    // Without a draft, control passes to BeginFaithDesigner062 and nothing is drawn here.
    if (faithDraft062==null) {BeginFaithDesigner062(null);return;}
    RectTransform c=ExperiencePanel061("Design a faith",false);
    TextAt(c,"Shape its community, gathering place and traditions. Edited presets become a new custom profile.",
        18,dim,28,604,1044,44,TextAnchor.MiddleLeft);
    TextAt(c,"Name",17,dim,28,563,505,30,TextAnchor.MiddleLeft);
    // Text edits write straight into the draft. Names are capped at 64 characters and teachings at
    // 160.
    Edit(c,faithDraft062.name,28,515,505,44,value=>faithDraft062.name=value,64);
    TextAt(c,"Gathering place",17,dim,553,563,519,30,TextAnchor.MiddleLeft);
    Edit(c,faithDraft062.institutionName,553,515,519,44,value=>faithDraft062.institutionName=value,64);
    TextAt(c,"Guiding ideas",18,dim,28,474,1044,32,TextAnchor.MiddleLeft);
    Edit(c,faithDraft062.teaching1,28,426,1044,42,value=>faithDraft062.teaching1=value,160);
    Edit(c,faithDraft062.teaching2,28,377,1044,42,value=>faithDraft062.teaching2=value,160);
    Edit(c,faithDraft062.teaching3,28,328,1044,42,value=>faithDraft062.teaching3=value,160);
    B(c,"Architecture","Building: "+faithDraft062.architecture+" >",28,265,505,46,()=>{
        // The cast of (value+1) modulo the enum's count assumes values numbered 0 to n-1 with no
        // gaps. After the last value it wraps to the first.
        faithDraft062.architecture=(FaithArchitecture062)(((int)faithDraft062.architecture+1)%
            Enum.GetValues(typeof(FaithArchitecture062)).Length);OpenFaithDesigner062();},card,18);
    B(c,"Symbol","Symbol: "+faithDraft062.symbol+" >",553,265,519,46,()=>{
        faithDraft062.symbol=(FaithSymbol062)(((int)faithDraft062.symbol+1)%
            Enum.GetValues(typeof(FaithSymbol062)).Length);OpenFaithDesigner062();},card,18);
    B(c,"Community meals","Shared meals: "+(faithDraft062.sharedMeals?"On":"Off"),28,207,330,44,()=>{
        faithDraft062.sharedMeals=!faithDraft062.sharedMeals;OpenFaithDesigner062();},card,17);
    B(c,"Community study","Study: "+(faithDraft062.study?"On":"Off"),372,207,340,44,()=>{
        faithDraft062.study=!faithDraft062.study;OpenFaithDesigner062();},card,17);
    B(c,"Remembrance","Remembrance: "+(faithDraft062.remembrance?"On":"Off"),726,207,346,44,()=>{
        faithDraft062.remembrance=!faithDraft062.remembrance;OpenFaithDesigner062();},card,17);
    Text days=TextAt(c,"Gather every "+faithDraft062.gatheringDays+" days",17,dim,28,157,330,36,TextAnchor.MiddleLeft);
    // The slider runs from 1 to 30 and rounds to whole days. It rewrites the label already on
    // screen instead of reopening the panel.
    ThemedSliderAt(c,"Gathering interval",372,175,700,1,30,faithDraft062.gatheringDays,value=>{
        faithDraft062.gatheringDays=Mathf.RoundToInt(value);days.text="Gather every "+
        faithDraft062.gatheringDays+" days";},true);
    B(c,"Add custom faith","Add profile",28,89,330,48,()=>{string key,message;
        bool ok=world.TryAddFaithDefinition062(faithDraft062,out key,out message);
        // On success the new key becomes the selection before the studio opens. The mode hint is
        // added only on success while the world mode is neither Custom nor Mixed.
        if(ok){faithSelected062=key;OpenFaithStudio062();}
        ExperienceResult061(ok,message+(ok&&world.faith062.mode!=FaithMode062.Custom&&
            world.faith062.mode!=FaithMode062.Mixed?" Choose Custom or Mixed mode to enable this profile.":""));},accent,19);
    B(c,"Advanced faith settings","Calendar & advanced editor",372,89,340,48,()=>{
        // The draft is exported with all its current edits, so the editor starts from it.
        faithDraftJson062=FaithJson062.Export(faithDraft062);OpenFaithEditor062();},card,17);
    B(c,"Cancel faith designer","Back to studio",726,89,346,48,OpenFaithStudio062,card,18);
}
void OpenFaithStudio062() {
    // UpgradeFaith062 runs on every redraw, before the catalog is read.
    world.UpgradeFaith062();
    RectTransform c=ExperiencePanel061("Faith studio",false);
    List<FaithDefinition062> catalog=world.FaithCatalog062(false);
    B(c,"Faith mode","World: "+world.faith062.mode+"  >",28,604,325,45,()=>{
        // The mode steps through five values and wraps after the fifth. The world may refuse the
        // change, and the studio is redrawn either way before the result is reported.
        FaithMode062 m=(FaithMode062)(((int)world.faith062.mode+1)%5);string reason;
        bool ok=world.SetFaithMode062(m,out reason);OpenFaithStudio062();
        ExperienceResult061(ok,reason);},accent,19);
    B(c,"New faith","Create a faith",367,604,226,45,()=>BeginFaithDesigner062(null),card,18);
    B(c,"Import faith","Import / edit JSON",607,604,245,45,OpenFaithEditor062,card,17);
    B(c,"Faith overlay",faithOverlay062?"Map: On":"Map: Off",866,604,206,45,
        ()=>{faithOverlay062=!faithOverlay062;OpenFaithStudio062();},card,17);
    // Each page shows seven faiths. Clamping here lets the < and > buttons move the page freely.
    // With 15 faiths the last page is (15-1)/7 = 2, and an empty catalog stays on page 0.
    faithCatalogPage062=Mathf.Clamp(faithCatalogPage062,0,Mathf.Max(0,(catalog.Count-1)/7));
    for(int row=0;row<7;row++){
        int idx=faithCatalogPage062*7+row;if(idx>=catalog.Count)break;
        // key is copied for each row so that each button's closure selects its own faith.
        FaithDefinition062 f=catalog[idx];string key=f.key;
        B(c,"Faith "+key,f.name,28,529-row*58,330,50,()=>{
            faithSelected062=key;OpenFaithStudio062();},faithSelected062==key?accent:card,18);
    }
    // A reset or empty selection can remain valid in Inherit mode where no
    // default profile is exposed. Use the first visible faith instead.
    FaithDefinition062 selectedFaith=world.FindFaith062(faithSelected062);
    if(selectedFaith==null&&catalog.Count>0){selectedFaith=catalog[0];faithSelected062=selectedFaith.key;}
    string selectedText=selectedFaith==null?"No active faith profiles. Choose a world mode or create your own."
        :selectedFaith.name+"\n"+selectedFaith.kind+" · "+selectedFaith.institutionName+
        "\n\n"+selectedFaith.description+"\n\nTeachings\n"+selectedFaith.teaching1+"\n"+
        selectedFaith.teaching2+"\n"+selectedFaith.teaching3+"\n\nGatherings: every "+
        selectedFaith.gatheringDays+" days\nFestival: "+selectedFaith.festivalName+" · day "+
        selectedFaith.festivalDay+"\n\nReal tradition profiles are broad, editable game representations. They do not assign innate ability, personality or morality.";
    RectTransform details=At(c,"Faith details",382,204,690,380);
    AtlasArt(details,"P05_Inner_Recessed_Box");
    details.gameObject.AddComponent<RectMask2D>();
    ScrollRect faithScroll=details.gameObject.AddComponent<ScrollRect>();
    faithScroll.viewport=details;faithScroll.horizontal=false;faithScroll.vertical=true;faithScroll.scrollSensitivity=35;
    Text faithDetails=TextAt(details,selectedText,18,ink,18,0,654,600,TextAnchor.UpperLeft);
    faithDetails.rectTransform.anchorMin=faithDetails.rectTransform.anchorMax=new Vector2(0,1);
    faithDetails.rectTransform.pivot=new Vector2(0,1);
    faithDetails.rectTransform.anchoredPosition=new Vector2(18,-15);
    // The text is pinned to the top-left and sized to its wrapped height plus 30, never less than
    // 350, so long descriptions scroll vertically.
    faithDetails.rectTransform.sizeDelta=new Vector2(654,Mathf.Max(350,faithDetails.preferredHeight+30));
    faithScroll.content=faithDetails.rectTransform;
    B(c,"Previous faith page","<",28,130,76,45,()=>{faithCatalogPage062--;OpenFaithStudio062();},card,18);
    B(c,"Next faith page",">",118,130,76,45,()=>{faithCatalogPage062++;OpenFaithStudio062();},card,18);
    B(c,"Faith communities","Communities",208,130,150,45,OpenFaithCommunities062,accent,16);
    // Nothing happens when no faith is selected.
    B(c,"Edit faith","Edit a copy",382,137,200,45,()=>{if(selectedFaith!=null)BeginFaithDesigner062(selectedFaith);},card,18);
    B(c,"Export faith","Export profile",596,137,213,45,()=>ExportFaithProfile062(faithSelected062),card,18);
    B(c,"Dedicate building","Dedicate selected building",823,137,249,45,()=>{
        Hut h=world.HomeById(selectedHut);string reason;
        // Both the selected building and the selected faith are read at click time, and the
        // world's reason is reported as is.
        bool ok=world.DedicateFaithBuilding062(h,faithSelected062,out reason);
        ExperienceResult061(ok,reason);},accent,16);
    TextAt(c,"Choose a shrine or temple on the map, then dedicate it here. Residents may join, attend, decline or remain unaffiliated.",
        16,dim,382,68,690,58,TextAnchor.MiddleLeft);
}
void OpenFaithEditor062() {
    RectTransform c=ExperiencePanel061("Create or import a faith",false);
    TextAt(c,"Paste an exported definition or edit the generated profile. Import validates a separate definition before changing the world.",
        18,dim,28,596,1044,60,TextAnchor.MiddleLeft);
    RectTransform box=At(c,"Faith JSON editor",28,180,1044,397);
    Image boxImage=AtlasArt(box,"C08_Text_Input_Normal",true);
    box.gameObject.AddComponent<RectMask2D>();
    Text text=TextAt(box,"",16,ink,15,10,1014,377,TextAnchor.UpperLeft);
    text.horizontalOverflow=HorizontalWrapMode.Wrap;
    InputField input=box.gameObject.AddComponent<InputField>();
    input.targetGraphic=boxImage;input.textComponent=text;input.lineType=InputField.LineType.MultiLineNewline;
    // Setting the text without notification keeps the listener from firing during setup. After
    // that every edit is copied into faithDraftJson062, so the text survives a redraw. Input is
    // capped at 8192 characters.
    input.characterLimit=FaithJson062.MaxCharacters;input.SetTextWithoutNotify(faithDraftJson062);
    input.onValueChanged.AddListener(value=>faithDraftJson062=value);
    B(c,"Apply profile","Validate and add profile",28,104,360,48,()=>{string key,reason;
        bool ok=world.ImportFaithJson062(faithDraftJson062,out key,out reason);
        if(ok){faithSelected062=key;OpenFaithStudio062();}
        ExperienceResult061(ok,reason+(ok&&world.faith062.mode!=FaithMode062.Custom&&
            world.faith062.mode!=FaithMode062.Mixed?" Choose Custom or Mixed mode to enable this profile.":""));},accent,19);
    B(c,"Generate profile","Generate another",402,104,300,48,()=>{
        // With int bounds, Random.Range excludes the upper bound, so the seed lies between 1 and
        // int.MaxValue-1. The new preview replaces the JSON, and any edits not yet applied are
        // lost.
        faithDraftJson062=FaithJson062.Export(world.GenerateFaithPreview062(UnityEngine.Random.Range(1,int.MaxValue)));
        OpenFaithEditor062();},card,18);
    B(c,"Back to faiths","Back to studio",716,104,356,48,OpenFaithStudio062,card,19);
}
void ExportFaithProfile062(string key) {
    // Writes to a fixed file name under persistentDataPath and replaces any earlier export. Any
    // exception from building or writing the JSON is reported as a failure with its message.
    try{string json=world.ExportFaithJson062(key);string path=Path.Combine(Application.persistentDataPath,
        "DorteRel-faith-profile.json");File.WriteAllText(path,json);ExperienceResult061(true,"Profile exported to "+path);
    }catch(Exception ex){ExperienceResult061(false,ex.Message);}
}
void OpenFaithCommunities062() {
    RectTransform c=ExperiencePanel061("Faith and community life",true);
    B(c,"Faith studio","Open Faith studio",28,604,330,45,OpenFaithStudio062,accent,19);
    B(c,"Faith selected person","Inspect selected resident",372,604,340,45,
        OpenResidentFaith062,card,18);
    B(c,"Faith map",faithOverlay062?"Hide faith map":"Show faith map",726,604,346,45,
        ()=>{faithOverlay062=!faithOverlay062;OpenFaithCommunities062();},card,18);
    B(c,"Commission sanctuary","Fund a new shrine for the selected resident",28,542,1044,45,()=>{
        // The selected resident is looked up at click time and passed to the world as is.
        bool ok=world.RequestFaithInstitution062(world.FindLivingPerson(selectedPerson),Tool.StructureShrine,out string reason);
        ExperienceResult061(ok,reason);},card,18);
    ExperienceReportBox061(c,90,428,()=>world.FaithWorldSummary062());
}
void OpenResidentFaith062() {
    RectTransform c=ExperiencePanel061("Resident faith and belonging",false);
    Person p=world.FindLivingPerson(selectedPerson);
    // Only a living human can be edited. Anything else shows a prompt and no controls.
    if(p==null||p.species!=Species.Human) {
        TextAt(c,"Select a living resident on the map first.",22,dim,28,500,1044,100,TextAnchor.MiddleLeft);
        return;
    }
    TextAt(c,p.name,28,ink,28,596,1044,50,TextAnchor.MiddleLeft);
    ExperienceReportBox061(c,270,300,()=>world.FaithPersonSummary062(p));
    List<FaithDefinition062> catalog=world.FaithCatalog062(false);
    B(c,"Personal faith","Choose next affiliation",28,196,340,48,()=>{
        // FindIndex returns -1 when the affiliation is empty or not listed, so the first entry is
        // chosen. After the last entry the empty key means unaffiliated. With faiths A and B the
        // button cycles none, A, B, none. An empty catalog always gives none.
        int i=catalog.FindIndex(f=>f.key==p.faith062?.affiliation);
        string next=i+1<catalog.Count?catalog[i+1].key:"";
        bool ok=world.SetPersonalFaith062(p,next,out string reason);
        OpenResidentFaith062();ExperienceResult061(ok,reason);},card,18);
    B(c,"Unaffiliated","Remain unaffiliated",382,196,330,48,()=>{
        bool ok=world.SetPersonalFaith062(p,"",out string reason);OpenResidentFaith062();
        ExperienceResult061(ok,reason);},card,18);
    B(c,"Decline practice",p.faith062!=null&&p.faith062.decline?
        "Allow participation":"Decline participation",726,196,346,48,()=>{
        // Toggling decline keeps the current observance, or uses 0.5 when the resident has no
        // faith record.
        bool ok=world.SetFaithPractice062(p,p.faith062?.observance??.5f,
            !(p.faith062?.decline??false),out string reason);
        OpenResidentFaith062();ExperienceResult061(ok,reason);},card,18);
    TextAt(c,"Observance",18,dim,28,128,200,40,TextAnchor.MiddleLeft);
    // The slider spans 0 to 1 and applies every change immediately, keeping the decline flag,
    // without a redraw.
    ThemedSliderAt(c,"Observance",240,147,832,0,1,p.faith062?.observance??.5f,value=>{
        bool ok=world.SetFaithPractice062(p,value,p.faith062?.decline??false,out string msg);
        ExperienceResult061(ok,msg);},false);
    TextAt(c,"These are creator choices. Residents can otherwise make their own choices through community life.",
        16,dim,28,70,750,45,TextAnchor.MiddleLeft);
    B(c,"Autonomous faith choice","Let resident choose",812,70,260,44,()=>{
        // This path always reports success.
        world.SetFaithChoiceFixed062(p,false);ExperienceResult061(true,
            "Personal choices are autonomous again.");},accent,17);
}
void BeginUniverseGeneration(UniverseData requested,bool empty,Action after) {
    // Generation is refused while a save or load is running, or when CheckCreationMemory rejects
    // the requested data. Otherwise it starts as a coroutine that receives after.
    if (SaveBusy||loadingActive) {Say("Wait for the current save or load to finish.");return;}
    if (!CheckCreationMemory(requested)) return;
    StartCoroutine(GenerateUniverseRoutine(requested,empty,false,after));
}
}
}
