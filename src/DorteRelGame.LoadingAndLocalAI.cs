/*
 * Builds the screen-space interface for a loading overlay and a resident chat panel, and manages
 * an optional local model server behind that chat. The loading screen goes through
 * MakeLoadingScreen, then SetLoadingProgress or per-frame TickLoadingScreen, then an optional
 * cancel or lock, and finally FinishLoadingScreen, with all of them sharing the loading fields.
 * For the local server, ConnectLocalAI probes the port, then starts an installed server or the
 * setup script and polls until the server is ready, fails or times out. It reports each step
 * through AIStatus into whichever chat or options panel is open. The chat and options panels both
 * go through ConversationPanel, which closes any earlier panel first, so only one overlay and at
 * most one pending request exist at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
namespace DorteRel.Reborn {
public partial class DorteRelGame : MonoBehaviour {
 void MakeLoadingScreen(string stage,bool cancellable=false){
  // A progress of -1 means no known fraction, which makes TickLoadingScreen slide the pulse back
  // and forth until SetLoadingProgress supplies a real value.
  loadingActive=true; loadingCancellable=cancellable; loadingCancellationRequested=false; loadingProgress=-1f;
  ReleaseFreeLook();
  if(UnityEngine.EventSystems.EventSystem.current!=null)
   UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
  // Calling this again replaces the old canvas rather than stacking a second overlay.
  if(loadingCanvas!=null)
   Destroy(loadingCanvas);
  loadingCanvas=new GameObject(
   "Loading screen",typeof(RectTransform),typeof(Canvas),
   typeof(CanvasScaler),typeof(GraphicRaycaster)
  );
  Canvas canvas=loadingCanvas.GetComponent<Canvas>();
  canvas.renderMode=RenderMode.ScreenSpaceOverlay;
  // A high sorting order keeps the overlay above other overlay canvases.
  canvas.sortingOrder=1000;
  CanvasScaler scaler=loadingCanvas.GetComponent<CanvasScaler>();
  scaler.uiScaleMode=CanvasScaler.ScaleMode.ScaleWithScreenSize;
  scaler.referenceResolution=new Vector2(1600,900);

  GameObject backdrop=new GameObject(
   "Backdrop",typeof(RectTransform),typeof(Image)
  );
  backdrop.transform.SetParent(loadingCanvas.transform,false);
  RectTransform backdropRect=backdrop.GetComponent<RectTransform>();
  backdropRect.anchorMin=Vector2.zero;
  backdropRect.anchorMax=Vector2.one;
  backdropRect.offsetMin=backdropRect.offsetMax=Vector2.zero;
  backdrop.GetComponent<Image>().color=new Color32(30,49,43,255);

  // Every text line is centred on the canvas, offset vertically by y, and ignores raycasts so
  // clicks reach the cancel button.
  Text Line(string name,string value,float y,int size,Color color){
   GameObject go=new GameObject(name,typeof(RectTransform),typeof(Text));
   go.transform.SetParent(loadingCanvas.transform,false);
   RectTransform r=go.GetComponent<RectTransform>();
   r.sizeDelta=new Vector2(1100,80);
   r.anchoredPosition=new Vector2(0,y);
   Text text=go.GetComponent<Text>();
   DorteRelTypography.Apply(text);
   text.text=value;
   text.fontSize=size;
   text.alignment=TextAnchor.MiddleCenter;
   text.color=color;
   text.raycastTarget=false;
   return text;
  }
  Line("Brand","DORTEREL",150,62,new Color32(244,214,157,255));
  Line("Subtitle","A world of lives and stories",80,24,new Color32(188,204,180,255));
  loadingStage=Line("Stage",stage,-30,26,Color.white);
  loadingPercent=Line("Progress","",-140,18,
   new Color32(244,214,157,255));
  loadingHint=Line("Hint",cancellable
   ?"Press Esc or Cancel to stop creation."
   :"Preparing your world. Please wait.",
   -190,18,new Color32(188,204,180,255));

  GameObject loadingBar=new GameObject(
   "Loading progress",typeof(RectTransform),typeof(Image)
  );
  loadingBar.transform.SetParent(loadingCanvas.transform,false);
  RectTransform barRect=loadingBar.GetComponent<RectTransform>();
  barRect.sizeDelta=new Vector2(460,8);
  barRect.anchoredPosition=new Vector2(0,-100);
  loadingBar.GetComponent<Image>().color=new Color32(73,92,71,255);
  loadingBar.GetComponent<Image>().raycastTarget=false;

  GameObject pulse=new GameObject(
   "Activity",typeof(RectTransform),typeof(Image)
  );
  pulse.transform.SetParent(loadingBar.transform,false);
  loadingPulse=pulse.GetComponent<RectTransform>();
  // The pulse is anchored and pivoted at the bar's left edge, so its anchored x is the distance
  // from that edge.
  loadingPulse.anchorMin=loadingPulse.anchorMax=new Vector2(0,.5f);
  loadingPulse.pivot=new Vector2(0,.5f);
  loadingPulse.sizeDelta=new Vector2(100,8);
  pulse.GetComponent<Image>().color=new Color32(225,185,104,255);
  pulse.GetComponent<Image>().raycastTarget=false;
  if(cancellable){
   GameObject cancel=new GameObject(
    "Cancel creation",typeof(RectTransform),typeof(Image),
    typeof(Button)
   );
   cancel.transform.SetParent(loadingCanvas.transform,false);
   RectTransform cancelRect=cancel.GetComponent<RectTransform>();
   cancelRect.sizeDelta=new Vector2(220,48);
   cancelRect.anchoredPosition=new Vector2(0,-255);
   cancel.GetComponent<Image>().color=new Color32(73,92,71,255);
   loadingCancelButton=cancel.GetComponent<Button>();
   loadingCancelButton.targetGraphic=cancel.GetComponent<Image>();
   loadingCancelButton.onClick.AddListener(RequestLoadingCancellation);
   // The label is created on the canvas by Line and then reparented into the button, recentred and
   // sized to fill it.
   Text label=Line("Cancel label","Cancel",-255,20,
    new Color32(244,214,157,255));
   label.transform.SetParent(cancel.transform,false);
   label.rectTransform.anchoredPosition=Vector2.zero;
   label.rectTransform.sizeDelta=cancelRect.sizeDelta;
   // Selecting the button lets keyboard or gamepad submit reach it without a mouse.
   if(UnityEngine.EventSystems.EventSystem.current!=null)
    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(cancel);
  }
  // Forces the layout now so the screen is correct before the caller blocks on work.
  Canvas.ForceUpdateCanvases();
 }
 void SetLoadingProgress(float fraction,string stage){
  // Once a fraction is set, the pulse stops sliding and becomes a left-aligned fill bar. For
  // example, 0.42 shows "42%" and a 193.2 unit bar out of 460.
  loadingProgress=Mathf.Clamp01(fraction);
  if(loadingStage!=null)loadingStage.text=stage;
  if(loadingPercent!=null)
   loadingPercent.text=Mathf.RoundToInt(loadingProgress*100).ToString()+"%";
  if(loadingPulse!=null){
   loadingPulse.anchoredPosition=Vector2.zero;
   loadingPulse.sizeDelta=new Vector2(460*loadingProgress,8);
  }
 }
 /// <summary>
 /// This only raises a flag; it stops no work itself. Clearing loadingCancellable makes a second
 /// Esc or click do nothing.
 /// </summary>
 void RequestLoadingCancellation(){
  if(!loadingCancellable)return;
  loadingCancellationRequested=true;
  loadingCancellable=false;
  if(loadingCancelButton!=null)
   loadingCancelButton.interactable=false;
  if(loadingHint!=null)
   loadingHint.text="Cancelling after the current generation step...";
 }
 /// <summary>
 /// Called when the work can no longer be undone: it disables Esc cancelling, drops the selection
 /// and hides the button.
 /// </summary>
 void LockLoadingCompletion(){
  loadingCancellable=false;
  if(UnityEngine.EventSystems.EventSystem.current!=null)
   UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
  if(loadingCancelButton!=null)
   loadingCancelButton.gameObject.SetActive(false);
  if(loadingHint!=null)
   loadingHint.text="Finishing your world. Please wait.";
 }
 void TickLoadingScreen(){
  if(loadingCancellable&&Input.GetKeyDown(KeyCode.Escape))
   RequestLoadingCancellation();
  // Sin gives -1..1, so the offset runs from 0 to 360; with a 100 wide pulse on a 460 wide bar,
  // the pulse travels exactly edge to edge.
  if(loadingPulse!=null&&loadingProgress<0){
   loadingPulse.anchoredPosition=new Vector2(
    (Mathf.Sin(Time.unscaledTime*1.7f)+1)*180,0);
  }
 }
 /// <summary>
 /// Resets every loading field so that a later TickLoadingScreen or SetLoadingProgress call finds
 /// nothing to update.
 /// </summary>
 void FinishLoadingScreen(){
  loadingActive=loadingCancellable=loadingCancellationRequested=false;
  if(loadingCanvas!=null)Destroy(loadingCanvas);
  loadingCanvas=null;
  loadingStage=loadingPercent=loadingHint=null;
  loadingPulse=null;loadingCancelButton=null;
  loadingProgress=-1;
 }
 IEnumerator<object> BootstrapGame(){
  MakeLoadingScreen("Loading game resources");
  // Waiting a frame and then to the end of a frame lets the overlay render before the blocking
  // initialisation starts.
  yield return null; yield return new WaitForEndOfFrame();
  InitializeGame(); loadingStage.text="Preparing the main menu";
  yield return null; yield return new WaitForEndOfFrame();
  FinishLoadingScreen();
 }
 /// <summary>
 /// The message is always stored. The panel text is left alone while a reply request is pending. On
 /// the options panel, where no person is set, the raw message is shown; in a chat it is condensed
 /// to a short readiness line.
 /// </summary>
 void AIStatus(string message){
  localAIStatus=message;
  if(conversationStatus==null||conversationRequest!=null)return;
  if(conversationPerson==null){conversationStatus.text=message;return;}
  if(!SpeechAllowed){conversationStatus.text="Use 1x or pause to chat.";return;}
  conversationStatus.text=localAIReady
   ?"Local model ready":"Offline dialogue ready";
 }
 string AIToolsDirectory=>Path.GetFullPath(
  Path.Combine(Application.dataPath,"../Tools"));
 /// <summary>
 /// Returns the first candidate folder that holds both the server executable and the model file, or
 /// null when neither does.
 /// </summary>
 string InstalledAI(){
  string[] places={Path.Combine(Application.dataPath,"../LocalAI"),
   Path.Combine(Application.dataPath,"../../../DorteRel/LocalAI")};
  foreach(string place in places){
   string v=Path.GetFullPath(place);
   if(File.Exists(Path.Combine(v,"runtime/llama-server.exe"))&&
    File.Exists(Path.Combine(v,"Qwen3-0.6B-Q4_0.gguf")))return v;
  }return null;
 }
 void StartLocalAI(bool install=false){
  if(!localAIEnabled){AIStatus("Turn on Local AI in Settings first.");return;}
  // Prevents two connection coroutines from starting and polling at once.
  if(localAIStarting)return;
  // A finished installer is released so the next attempt's exit code check cannot read an old
  // failure.
  if(aiInstaller!=null&&aiInstaller.HasExited){
   aiInstaller.Dispose();aiInstaller=null;
  }
  StartCoroutine(ConnectLocalAI(install));
 }
 IEnumerator<object> ConnectLocalAI(bool install){
  localAIStarting=true;localAIReady=false;AIStatus("Connecting to local AI...");
  // A server already answering on the port with the expected alias counts as ready, so nothing new
  // is launched.
  yield return ProbeLocalAI();
  if(localAIReady){localAIStarting=false;yield break;}
  string dir=InstalledAI();string error=null;
  // C# forbids yield inside a try that has a catch, so failures are stored in error and handled
  // after the block.
  try{
   if(dir!=null){
    // A new server is launched only if none owned by the game is still running.
    if(ownedAI==null||ownedAI.HasExited){
     string model=Path.Combine(dir,"Qwen3-0.6B-Q4_0.gguf");
     ownedAI=Process.Start(new ProcessStartInfo{
      FileName=Path.Combine(dir,"runtime/llama-server.exe"),
      Arguments="-m \""+model+"\" --host 127.0.0.1 --port 8080 --alias dorterel-local "
       +"-c 2048 -t 2 -tb 2 --poll 0 --poll-batch 0 -np 1 --jinja --reasoning-budget 0",
      WorkingDirectory=Path.Combine(dir,"runtime"),UseShellExecute=false,
      CreateNoWindow=true,WindowStyle=ProcessWindowStyle.Hidden});
    }if(ownedAI!=null&&!ownedAI.HasExited)
     ownedAI.PriorityClass=ProcessPriorityClass.BelowNormal;
    AIStatus("Loading the local model...");
   }else if(install){
    string script=Path.Combine(AIToolsDirectory,"Start-LocalAI.ps1");
    if(!File.Exists(script))
     throw new FileNotFoundException("Extract the complete game ZIP, including its Tools folder.");
    aiInstaller=Process.Start(new ProcessStartInfo{
     FileName="powershell.exe",
     Arguments="-NoProfile -File \""+script+"\"",
     WorkingDirectory=AIToolsDirectory,UseShellExecute=false,
     CreateNoWindow=true,WindowStyle=ProcessWindowStyle.Hidden});
    AIStatus("Downloading and loading local AI (about 455 MB). Please wait...");
   }else{
    error="Optional model not installed. Conversation Options has setup (about 455 MB). Offline dialogue is ready.";
   }
  }catch(Exception e){error="AI startup failed: "+e.Message;}
  if(error!=null){localAIStarting=false;AIStatus(error);
   if(conversationPerson!=null&&conversationStatus!=null)
    conversationStatus.text="Offline dialogue ready / model not connected";yield break;}
  // Installing gets a much longer window than a plain start. For example, a start at 100 seconds
  // with no install polls until about 145, probing once per second.
  float deadline=Time.realtimeSinceStartup+(install?900:45);
  // The loop also ends early if Local AI is turned off in the meantime.
  while(localAIEnabled&&Time.realtimeSinceStartup<deadline){
   yield return new WaitForSecondsRealtime(1);
   yield return ProbeLocalAI();
   if(localAIReady){localAIStarting=false;yield break;}
   // A setup script that exited with a non-zero code, or an owned server that died, ends waiting
   // at once instead of running out the clock.
   if(aiInstaller!=null&&aiInstaller.HasExited&&aiInstaller.ExitCode!=0){
    AIStatus("Setup failed. Open the Tools folder and run Start-LocalAI.ps1 to see the download or PowerShell error.");localAIStarting=false;yield break;}
   if(ownedAI!=null&&ownedAI.HasExited){
    AIStatus("AI server could not start. Port 8080 may be occupied, or runtime files may be missing. Open AI setup.");localAIStarting=false;yield break;}
  }AIStatus(localAIEnabled?"AI is not ready yet. Check setup, then choose Retry AI.":"Local AI is turned off.");localAIStarting=false;
 }
 IEnumerator<object> ProbeLocalAI(){
  using(LocalModelRequest request=LocalModelRequest.Get("http://127.0.0.1:8080/v1/models")){
   request.timeout=2;yield return request.SendWebRequest();
   // Ready requires the setting to be on, a successful reply and the alias in the response text,
   // so some other service on the same port is not mistaken for the model.
   localAIReady=localAIEnabled&&request.result==UnityWebRequest.Result.Success
    &&request.responseText.Contains("dorterel-local");
   if(localAIReady)AIStatus("Local AI ready. Write a message and press Send.");
  }}
 /// <summary>
 /// Only a process this game launched is killed. A server found already running is left alone,
 /// though it is no longer marked ready. Errors from Kill, such as the process exiting first, are
 /// ignored.
 /// </summary>
 void StopOwnedAI(){
  localAIReady=false;
  if(ownedAI!=null){try{if(!ownedAI.HasExited)ownedAI.Kill();}catch(Exception){} ownedAI.Dispose();ownedAI=null;}}

 void CancelConversationRequest063(){
  conversationGeneration++;
  // The field is cleared before the abort, which also lets AIStatus write to the status text
  // again.
  LocalModelRequest request=conversationRequest;
  conversationRequest=null;
  if(request!=null){request.Abort();request.Dispose();}
  // The coroutine is stopped too, so a reply already received cannot be shown after cancelling.
  if(conversationRoutine!=null){StopCoroutine(conversationRoutine);conversationRoutine=null;}
  SetConversationBusy063(false);
 }
 void ClearConversationSuggestion063(){
  conversationSuggestion=null;conversationSuggestionContext063=null;
  if(conversationAccept!=null)conversationAccept.interactable=false;
  if(conversationSuggestionText!=null)conversationSuggestionText.text="";
 }
 void CloseConversation(){
  CancelConversationRequest063();
  ClearComicReply063();
  ClearConversationSuggestion063();
  if(conversationRoot!=null){conversationRoot.SetActive(false);Destroy(conversationRoot);}
  conversationRoot=null;conversationPerson=null;conversationWorld=null;conversationStatus=null;
  conversationInput=null;conversationSend=null;conversationScroll=null;conversationHistory063=null;
  conversationAccept=null;conversationSuggestionText=null;
 }
 void SetConversationBusy063(bool busy){
  if(conversationSend!=null){
   // Interactability follows SpeechAllowed, not busy, so the same button stays clickable as Cancel
   // while a reply is pending.
   conversationSend.interactable=SpeechAllowed;
   Text text=conversationSend.GetComponentInChildren<Text>();
   if(text!=null)text.text=busy?"Cancel":"Send";
  }
  if(conversationInput!=null)conversationInput.interactable=SpeechAllowed;
 }
 string ConversationReady063(){
  if(!localAIEnabled||!localAIReady)return "Offline dialogue ready";
  return "Local model ready";
 }
 RectTransform ConversationPanel(string title){
  // Closing first cancels any pending reply and destroys the previous overlay, so the new panel
  // starts from a clean state.
  CloseConversation();EndStroke();HideGhost();RectTransform screen=Rect(
   ui,"Conversation overlay",Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero);
  conversationRoot=screen.gameObject;
  Fill(screen,new Color(.04f,.09f,.08f,.65f),true);
  // The panel is the UI size minus a 24 margin, clamped. For example, a 1000 wide UI gives 976,
  // clamped to 840, and a 300 wide UI gives 360.
  float width=Mathf.Clamp(ui.rect.width-24,360,840),height=Mathf.Clamp(ui.rect.height-24,440,650);
  RectTransform panelRt=Rect(screen,"Village conversation",new Vector2(.5f,.5f),new Vector2(.5f,.5f),
   new Vector2(-width/2,-height/2),new Vector2(width/2,height/2));
  Fill(panelRt,panel,true);
  Text title2=TextAt(panelRt,ConversationRules063.Clean(title,48),26,ink,
   24,height-66,width-142,42,TextAnchor.MiddleLeft);
  title2.fontStyle=FontStyle.Bold;title2.supportRichText=false;
  B(panelRt,"Close chat","Close",width-100,height-61,76,36,
   CloseConversation,card,16);
  return panelRt;
 }
 void OpenAIHelp(){
  RectTransform panelRt=ConversationPanel("Conversation options");
  float width=panelRt.rect.width,height=panelRt.rect.height;
  RectTransform viewport=At(panelRt,"Conversation help scroll",24,124,width-48,height-212);
  viewport.gameObject.AddComponent<RectMask2D>();
  ScrollRect scroll=viewport.gameObject.AddComponent<ScrollRect>();
  scroll.viewport=viewport;scroll.horizontal=false;scroll.movementType=ScrollRect.MovementType.Clamped;scroll.scrollSensitivity=35;
  RectTransform content=Rect(viewport,"Conversation help content",
   new Vector2(0,1),new Vector2(0,1),Vector2.zero,Vector2.zero);
  content.pivot=new Vector2(0,1);
  // At least 420 tall, because the lowest help text sits 396 below the top of the content.
  float contentHeight=Mathf.Max(420,viewport.rect.height);
  content.sizeDelta=new Vector2(width-48,contentHeight);
  scroll.content=content;
  TextAt(content,"Talk immediately",22,ink,0,contentHeight-42,width-48,36,
   TextAnchor.MiddleLeft).fontStyle=FontStyle.Bold;
  TextAt(content,"Offline dialogue follows this person's needs, work, family, beliefs and era. No download is needed.",
   18,dim,0,contentHeight-136,width-48,84,TextAnchor.UpperLeft);
  TextAt(content,"Optional local AI",22,ink,0,contentHeight-184,width-48,36,
   TextAnchor.MiddleLeft).fontStyle=FontStyle.Bold;
  TextAt(content,"Windows only. Enable Local AI in Settings, then download the optional model (about 455 MB). Later runs stay on your PC.\n\nPlans need your acceptance and a simulation check. Close chat or press Cancel to stop a pending reply.",
   17,dim,0,contentHeight-396,width-48,198,TextAnchor.UpperLeft);
  // No person is set on this panel, so AIStatus shows its full messages here.
  conversationStatus=TextAt(panelRt,localAIStatus,15,dim,24,73,width-48,44,
   TextAnchor.MiddleLeft);
  conversationStatus.supportRichText=false;
  float buttonW=(width-60)/2;
  B(panelRt,"Install optional AI","Download / start",24,24,buttonW,40,
   ()=>StartLocalAI(true),accent,16);
  B(panelRt,"Open AI tools","Setup folder",36+buttonW,24,buttonW,40,
   ()=>Application.OpenURL(new Uri(AIToolsDirectory).AbsoluteUri),card,16);
 }
 void OpenConversation(){
  if(!SpeechAllowed){Say("Use 1x speed or pause to talk.");return;}
  Person selected=world.life.Find(p=>p.id==selectedPerson&&p.hp>0&&p.species==Species.Human);
  if(selected==null){Say("Select a living human, then choose Talk.");return;}
  RectTransform panelRt=ConversationPanel(selected.name);
  float width=panelRt.rect.width,height=panelRt.rect.height;
  conversationPerson=selected;conversationWorld=world;
  if(selected.dialogue==null)selected.dialogue=new List<VillageMessage>();
  ConversationFacts063 facts=world.ConversationFacts(selected);
  TextAt(panelRt,facts.occupation+"  /  "+ConversationRules063.EraNames[(int)facts.era],16,
   dim,24,height-96,width-48,26,TextAnchor.MiddleLeft).supportRichText=false;
  string[] topics={"Today","Work","Family","Beliefs","Plans"};
  string[] prompts={"How is your day?","What is your work like?","Tell me about your family.","What do you believe?","What are your plans?"};
  // Five buttons with 6 gaps fill the row. For example, an 840 wide panel gives 153.6 per button
  // and 792 in total.
  float buttonWidth=(width-48-24)/5;
  for(int i=0;i<topics.Length;i++){
   // Copied per iteration because the loop variable is shared by all iterations, and each closure
   // needs its own prompt.
   string prompt=prompts[i];
   B(panelRt,"Talk about "+topics[i],topics[i],24+i*(buttonWidth+6),height-135,buttonWidth,32,
    ()=>{
     // A slow reply should not keep a second request riding,
     // nor should its old text appear after a new question.
     if(conversationRequest!=null)CancelConversationRequest063();
     if(conversationInput!=null){conversationInput.text=prompt;SendConversation();}
    },card,14);
  }
  // This first holds the scroll viewport. Then the same field is reassigned to the content child
  // that AddConversationCard063 fills.
  conversationHistory063=At(panelRt,"Conversation history",24,164,width-48,
   Mathf.Max(116,height-313));
  Fill(conversationHistory063,card,true);
  conversationHistory063.gameObject.AddComponent<RectMask2D>();
  conversationScroll=conversationHistory063.gameObject.AddComponent<ScrollRect>();
  conversationScroll.viewport=conversationHistory063;
  conversationScroll.horizontal=false;
  conversationScroll.movementType=ScrollRect.MovementType.Clamped;
  conversationScroll.scrollSensitivity=35;
  conversationHistoryWidth063=width-48;
  conversationHistory063=Rect(conversationHistory063,"Message cards",
   new Vector2(0,1),new Vector2(0,1),Vector2.zero,Vector2.zero);
  conversationHistory063.pivot=new Vector2(0,1);
  conversationHistory063.sizeDelta=new Vector2(conversationHistoryWidth063,
   conversationScroll.viewport.rect.height);
  conversationScroll.content=conversationHistory063;
  conversationSuggestionText=TextAt(panelRt,"",15,
   dim,24,118,width-174,38,TextAnchor.MiddleLeft);
  conversationSuggestionText.supportRichText=false;
  conversationAccept=B(panelRt,"Accept suggested goal","Accept plan",
   width-138,118,114,36,AcceptConversationSuggestion,accent,15);
  conversationAccept.interactable=false;
  conversationStatus=TextAt(panelRt,ConversationReady063(),
   14,dim,24,84,width-48,26,TextAnchor.MiddleLeft);
  conversationStatus.supportRichText=false;
  RectTransform inputRt=At(panelRt,"Your message",24,34,width-166,44);
  Fill(inputRt,card,true);
  Text typed=TextAt(inputRt,"",18,ink,12,4,width-190,36,TextAnchor.MiddleLeft);
  typed.horizontalOverflow=HorizontalWrapMode.Overflow;typed.supportRichText=false;
  conversationInput=inputRt.gameObject.AddComponent<InputField>();
  conversationInput.textComponent=typed;conversationInput.targetGraphic=inputRt.GetComponent<Image>();
  conversationInput.characterLimit=400;conversationInput.lineType=InputField.LineType.SingleLine;
  // End edit also fires when focus is lost, so sending only happens when Enter was pressed this
  // frame.
  conversationInput.onEndEdit.AddListener(_=>{
   if(Input.GetKeyDown(KeyCode.Return)||Input.GetKeyDown(KeyCode.KeypadEnter))SendConversation();});
  Text placeholder=TextAt(inputRt,"Ask a question...",17,dim,12,4,width-190,36,TextAnchor.MiddleLeft);
  conversationInput.placeholder=placeholder;
  conversationSend=B(panelRt,"Send or cancel message","Send",width-130,34,106,44,
   SendConversation,accent,17);
  B(panelRt,"Conversation help","Options",24,5,96,24,OpenAIHelp,card,13);
  TextAt(panelRt,"Recent chat is kept with your world save.",
   12,dim,130,4,width-154,24,TextAnchor.MiddleRight);
  RefreshConversation();conversationInput.ActivateInputField();
  // Connecting starts automatically only when enabled and not already ready or connecting. It
  // never installs from here.
  if(localAIEnabled&&!localAIReady&&!localAIStarting)StartLocalAI(false);
 }
 /// <summary>
 /// Lays out one message card at y, measured down from the content top, and advances y past it, so
 /// the caller can stack cards by passing the same variable each time.
 /// </summary>
 void AddConversationCard063(string speaker,string content,bool player,bool system,ref float y){
  // Player cards sit further right and are narrower. For example, history width 792 gives a 722
  // wide player card and a 750 wide resident card.
  float x=player?58:12,room=conversationHistoryWidth063-(player?70:42);
  RectTransform row=Rect(conversationHistory063,system?"Simulation reply":player?"Your message":"Resident reply",
   new Vector2(0,1),new Vector2(0,1),Vector2.zero,Vector2.zero);
  row.pivot=new Vector2(0,1);row.anchoredPosition=new Vector2(x,-y);
  Fill(row,player?Color.Lerp(card,accent,.12f):panel,true);
  Text body=TextAt(row,ConversationRules063.Clean(content,player?400:320),
   system?16:18,system?dim:ink,12,12,room-24,40,TextAnchor.UpperLeft);
  body.supportRichText=false;
  // The card grows to fit its wrapped text. For example, a body 52 high gives a 96 high card and
  // moves y down by 106, including the 10 gap.
  float bodyHeight=Mathf.Max(26,body.preferredHeight),cardHeight=bodyHeight+44;
  row.sizeDelta=new Vector2(room,cardHeight);
  body.rectTransform.sizeDelta=new Vector2(room-24,bodyHeight);
  // The speaker name goes near the top edge, above the body text.
  Text who=TextAt(row,ConversationRules063.Clean(speaker,48),12,dim,
   12,cardHeight-28,room-24,18,TextAnchor.MiddleLeft);
  who.fontStyle=FontStyle.Bold;who.supportRichText=false;
  y+=cardHeight+10;
 }
}
}
