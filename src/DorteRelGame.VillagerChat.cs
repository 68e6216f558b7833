/*
 * Drives the villager chat panel and several world views in the game's main component. Sending a
 * message goes through a local village-request handler, then either an offline reply from
 * per-world conversation memory or a coroutine that posts the character context and recent turns
 * to the local model. Every async reply, and every accepted plan, is checked against a facts key
 * captured when the work began, so stale answers fall back to offline text. The rest builds shared
 * facet meshes, syncs egg-nest objects with the world's nest list, and pages the trait catalogue.
 * It also caches a placement preview keyed on tool, cell, design and next id, marks edited terrain
 * chunks on large maps, and gates undo mode and power animations.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Networking;

namespace DorteRel.Reborn {
 public partial class DorteRelGame : UnityEngine.MonoBehaviour {
  /// <summary>
  /// Rebuilds every card from scratch and stacks them with the running y offset. With no stored
  /// dialogue it shows a generated offline answer to a fixed opener instead of an empty panel.
  /// </summary>
  void RefreshConversation() {
   if(conversationPerson==null || conversationHistory063==null) return;
   // Destroy only takes effect at the end of the frame, so children are also deactivated to keep
   // old cards from overlapping the new ones in this frame.
   foreach(UnityEngine.Transform child in conversationHistory063){child.gameObject.SetActive(false); UnityEngine.Object.Destroy(child.gameObject);}
   float y=12f; var history=conversationPerson.dialogue;
   if(history==null||history.Count==0){ConversationFacts063 facts=conversationWorld.ConversationFacts(conversationPerson); AddConversationCard063(conversationPerson.name,PrimeConversationMemory063(conversationWorld,conversationPerson).Reply(facts,"How is your day?"),false,false,ref y);}
   else for(int i=UnityEngine.Mathf.Max(0,history.Count-ConversationRules063.MaxHistory);i<history.Count;i++){VillageMessage m=history[i]; if(m==null)continue; AddConversationCard063(m.role=="user"?"You":m.role=="system"?"Simulation":conversationPerson.name,m.content,m.role=="user",m.role=="system",ref y);}
   // Content height is at least the viewport height, so short histories still fill the scroll
   // area.
   conversationHistory063.sizeDelta=new UnityEngine.Vector2(conversationHistoryWidth063,UnityEngine.Mathf.Max(conversationScroll.viewport.rect.height,y+2f));
   UnityEngine.Canvas.ForceUpdateCanvases();
   // Zero is the bottom of a vertical scroll rect, so the newest message is shown. The forced
   // canvas update first makes the new size count.
   conversationScroll.verticalNormalizedPosition=0f;
  }
  public static string CharacterContext(WorldState state,Person person) {return ConversationContext063(state,person);}
  /// <summary>
  /// Stores at most 12 messages, trimming from the oldest. Player text is cut to 400 characters and
  /// replies to 280.
  /// </summary>
  void AppendConversation063(Person person,string message,string reply) {
   if(person.dialogue==null)person.dialogue=new List<VillageMessage>();
   person.dialogue.Add(new VillageMessage("user",ConversationRules063.Clean(message,400)));
   person.dialogue.Add(new VillageMessage("assistant",ConversationRules063.Clean(reply,ConversationRules063.ReplyLimit)));
   while(person.dialogue.Count>ConversationRules063.MaxHistory)person.dialogue.RemoveAt(0);
   // The input is cleared only if it still holds the sent text, so anything typed while waiting
   // for a reply is kept.
   if(conversationInput!=null&&conversationInput.text.Trim()==message)conversationInput.text="";
   RefreshConversation();
   if(conversationInput!=null)conversationInput.ActivateInputField();
  }
  void ReplyOffline063(string message,string status=null) {
   ClearConversationSuggestion063();
   string reply=PrimeConversationMemory063(conversationWorld,conversationPerson).Reply(conversationWorld.ConversationFacts(conversationPerson),message);
   AppendConversation063(conversationPerson,message,reply);
   if(conversationStatus!=null)conversationStatus.text=status??"Offline reply";
  }
  /// <summary>
  /// Pressing send while a model request is running cancels that request instead of sending, and
  /// the typed text stays in the box.
  /// </summary>
  void SendConversation() {
   // Ignores a second call in the same frame, so one press handled by two event paths sends once.
   if(conversationSendFrame063==UnityEngine.Time.frameCount)return;
   conversationSendFrame063=UnityEngine.Time.frameCount;
   if(!SpeechAllowed){if(conversationStatus!=null)conversationStatus.text="Return to 1x or pause to chat.";return;}
   if(conversationRequest!=null){CancelConversationRequest063();if(conversationStatus!=null)conversationStatus.text="Reply cancelled. Your message is still here.";return;}
   if(conversationPerson==null||conversationInput==null)return;
   if(world!=conversationWorld || !world.IsLiving(conversationPerson.id)){conversationStatus.text="This person is no longer available.";return;}
   string message=conversationInput.text.Trim(); if(message.Length==0)return;
   ClearConversationSuggestion063();
   // Village requests are handled locally first and never reach the model or offline reply.
   if(HandleVillageRequest(message))return;
   // Uses the offline reply when the local model is disabled or has been marked not ready.
   if(!localAIEnabled||!localAIReady){ReplyOffline063(message);return;}
   // The generation value lets the coroutine notice, after its wait, that it has been superseded.
   conversationRoutine=StartCoroutine(RequestConversation(message,conversationGeneration));
  }
  /// <summary>
  /// Clears the suggestion before any checks, so a plan is consumed even when it can no longer be
  /// applied.
  /// </summary>
  void AcceptConversationSuggestion() {
   StructuredVillageReply059 accepted=conversationSuggestion; string context=conversationSuggestionContext063; ClearConversationSuggestion063();
   if(accepted==null||world!=conversationWorld||conversationPerson==null||!world.IsLiving(conversationPerson.id))return;
   // The facts key recorded with the suggestion must still match. Any change to the person's
   // situation invalidates the plan.
   if(world.ConversationFacts(conversationPerson).Key!=context){conversationStatus.text="Their situation changed. Ask for a new plan.";return;}
   bool ok=world.TryRequestHumanGoal(conversationPerson,accepted.intent,accepted.targetPersonId,out string result);
   conversationPerson.dialogue.Add(new VillageMessage("system",(ok?"Plan accepted: ":"Plan unavailable: ")+result));
   while(conversationPerson.dialogue.Count>ConversationRules063.MaxHistory)conversationPerson.dialogue.RemoveAt(0);
   conversationStatus.text=result;RefreshConversation();
  }
  /// <summary>
  /// Returns null on transport failure, an empty body, unparseable JSON or no choices. Otherwise it
  /// returns the first choice's message content.
  /// </summary>
  static string ModelContent063(LocalModelRequest request) {
   if(request.result!=UnityEngine.Networking.UnityWebRequest.Result.Success||string.IsNullOrEmpty(request.responseText))return null;
   try{var parsed=UnityEngine.JsonUtility.FromJson<VillageChatResponse>(request.responseText);return parsed?.choices!=null&&parsed.choices.Length>0?parsed.choices[0]?.message?.content:null;}catch(Exception){return null;}
  }
  /// <summary>
  /// Rejects the reply if the person died or their facts key changed since the request. The raw
  /// text must parse under the reply protocol, and its speech must pass the 280-character speech
  /// check.
  /// </summary>
  public static bool ValidConversationReply063(WorldState state,Person person,ConversationFacts063 facts,string raw,out StructuredVillageReply059 reply) {
   reply=null;if(state==null||person==null||facts==null||!state.IsLiving(person.id)||state.ConversationFacts(person).Key!=facts.Key)return false;
   if(!VillageReplyProtocol059.TryParse(raw,out var parsed,out _)||!ConversationRules063.SafeModelSpeech(facts,parsed.speech,ConversationRules063.ReplyLimit))return false;
   // A named target must be another living human within 12 units, since the test compares squared
   // distance with 144. For example, dx=9 and dz=8 give 81+64=145, which is rejected.
   if(parsed.targetPersonId>=0){Person target=state.FindLivingPerson(parsed.targetPersonId);if(target==null||target==person||target.species!=Species.Human)return false;float dx=target.x-person.x,dz=target.z-person.z;if(dx*dx+dz*dz>144f)return false;}
   reply=parsed;return true;
  }
  System.Collections.IEnumerator RequestConversation(string message,int generation) {
   // Captures person and world now, because the player may switch conversation or world while the
   // request is pending.
   Person person=conversationPerson;WorldState state=conversationWorld;
   ConversationFacts063 facts=state.ConversationFacts(person);
   VillageChatRequest request063=new VillageChatRequest();request063.messages.Add(new VillageMessage("system",CharacterContext(state,person)));
   // Sends only the last two stored user or assistant turns, each cut to 240 characters. System
   // notes are left out.
   for(int i=UnityEngine.Mathf.Max(0,person.dialogue.Count-2);i<person.dialogue.Count;i++)if(person.dialogue[i]!=null&&(person.dialogue[i].role=="user"||person.dialogue[i].role=="assistant"))request063.messages.Add(new VillageMessage(person.dialogue[i].role,ConversationRules063.Clean(person.dialogue[i].content,240)));
   request063.messages.Add(new VillageMessage("user",message)); SetConversationBusy063(true); conversationStatus.text=person.name+" is thinking...";
   var request=new LocalModelRequest(LocalChatUrl,"POST");
   // The 20-second timeout bounds how long the panel can stay busy.
   conversationRequest=request;request.uploadHandler=new UploadHandlerRaw(Encoding.UTF8.GetBytes(UnityEngine.JsonUtility.ToJson(request063)));request.downloadHandler=new DownloadHandlerBuffer();request.SetRequestHeader("Content-Type","application/json");request.timeout=20;
   yield return request.SendWebRequest();
   // A newer generation means this reply was superseded. The request is disposed and the UI left
   // untouched.
   if(generation!=conversationGeneration){request.Dispose();yield break;}
   // Content is read before Dispose, which frees the download buffer. The shared request field is
   // cleared only if it still points at this request.
   string content=ModelContent063(request); bool failed=request.result!=UnityEngine.Networking.UnityWebRequest.Result.Success;request.Dispose();if(conversationRequest==request)conversationRequest=null;conversationRoutine=null;SetConversationBusy063(false);
   if(world!=state||conversationWorld!=state||conversationPerson!=person||!state.IsLiving(person.id)){if(conversationStatus!=null)conversationStatus.text="This person is no longer available.";yield break;}
   ConversationFacts063 current=state.ConversationFacts(person);
   // If the situation changed while waiting, an offline reply is made from the current facts
   // instead.
   if(current.Key!=facts.Key){ReplyOffline063(message,"Their situation changed; reply refreshed.");yield break;}
   // Only a failed transport marks the model not ready, so later sends skip straight to offline
   // replies. A reply that arrives but fails validation leaves it ready.
   if(!ValidConversationReply063(state,person,current,content,out StructuredVillageReply059 modelReply)){if(failed)localAIReady=false;ReplyOffline063(message,failed?"Local model unavailable; offline reply ready.":"Offline reply ready.");yield break;}
   string outcome=ConversationRules063.Clean(modelReply.speech,ConversationRules063.ReplyLimit);
   // A line this person used recently is replaced by an offline reply rather than repeated.
   if(PrimeConversationMemory063(state,person).RecentlyUsed(person.id,outcome)){ReplyOffline063(message);yield break;}
   ConversationMemoryFor063(state).NoteQuestion(person.id,message);
   ConversationMemoryFor063(state).Remember(person.id,outcome);
   // An intent of "none" offers no plan. The current facts key is stored so accepting can check
   // for staleness.
   conversationSuggestion=modelReply.intent=="none"?null:modelReply;conversationSuggestionContext063=current.Key;
   if(conversationAccept!=null)conversationAccept.interactable=conversationSuggestion!=null;
   if(conversationSuggestionText!=null)conversationSuggestionText.text=conversationSuggestion==null?"":"Proposed: "+modelReply.intent+(modelReply.targetPersonId>=0?" with "+ConversationRules063.Clean(state.PersonName(modelReply.targetPersonId),30):"");
   AppendConversation063(person,message,outcome);
   conversationStatus.text="Local model reply";
  }
  /// <summary>
  /// Borrows the mesh from a temporary cube primitive once, then destroys the primitive and keeps
  /// only the mesh reference.
  /// </summary>
  UnityEngine.Mesh SharedCube() {
   if(cubeShared==null){var primitive=UnityEngine.GameObject.CreatePrimitive(UnityEngine.PrimitiveType.Cube);primitive.SetActive(false);cubeShared=primitive.GetComponent<UnityEngine.MeshFilter>().sharedMesh;UnityEngine.Object.Destroy(primitive);}
   return cubeShared;
  }
  /// <summary>
  /// Exact, case-sensitive name match. Parts with any other name are not in this set.
  /// </summary>
  bool BevelPart(string n){return n=="Wool tuft"||n=="Hat crown"||n=="Hat brim"||n=="Hair back"||n=="Side swept hair"||n=="Woven sleeve"||n=="Nose"||n=="Trunk"||n=="Hair"||n=="Walls"||n=="Foundation"||n=="Crate"||n=="Head"||n=="Body"||n=="Torso"||n=="Muzzle"||n=="Limb"||n=="Foot"||n=="Stone head"||n=="Hammer head"||n=="Rock"||n=="Loose stone"||n=="Shell";}
  /// <summary>
  /// Builds a cube of half-size 0.5 with every edge chamfered to 0.405. It has 6 square faces, 12
  /// edge strips and 8 corner triangles, which makes 96 vertices and 44 triangles.
  /// </summary>
  UnityEngine.Mesh SharedBevel() {
   if(bevelShared!=null)return bevelShared;
   List<UnityEngine.Vector3> vertices=new List<UnityEngine.Vector3>();
   List<int> triangles=new List<int>();
   // Rotates coordinates cyclically so one face recipe serves the x, y and z axes.
   UnityEngine.Vector3 P(int axis,float x,float y,float z){return axis==0?new UnityEngine.Vector3(x,y,z):axis==1?new UnityEngine.Vector3(z,x,y):new UnityEngine.Vector3(y,z,x);}
   // Each facet gets its own vertices, so the normals recalculated later are flat per facet rather
   // than smoothed across edges.
   void Face(UnityEngine.Vector3[] pts){
    int start=vertices.Count;
    UnityEngine.Vector3 normal=UnityEngine.Vector3.Cross(pts[1]-pts[0],pts[2]-pts[0]);
    UnityEngine.Vector3 center=UnityEngine.Vector3.zero;foreach(UnityEngine.Vector3 p in pts)center+=p;
    // The shape is centred on the origin, so a facet's point sum points outward. Points are
    // reversed when the cross-product normal disagrees, which gives every facet the same outward
    // winding.
    if(UnityEngine.Vector3.Dot(normal,center)<0)Array.Reverse(pts);
    vertices.AddRange(pts);
    // Triangulates the convex polygon as a fan from its first point.
    for(int i=1;i<pts.Length-1;i++){triangles.Add(start);triangles.Add(start+i);triangles.Add(start+i+1);}
   }
   for(int axis=0;axis<3;axis++)for(int sign=-1;sign<=1;sign+=2)Face(new[]{P(axis,sign*0.5f,-0.405f,-0.405f),P(axis,sign*0.5f,0.405f,-0.405f),P(axis,sign*0.5f,0.405f,0.405f),P(axis,sign*0.5f,-0.405f,0.405f)});
   // Each strip runs along one axis and joins the edge of the face at a*0.5 to the edge of the
   // face at b*0.5.
   for(int axis=0;axis<3;axis++)for(int a=-1;a<=1;a+=2)for(int b=-1;b<=1;b+=2)Face(new[]{P(axis,-0.405f,a*0.5f,b*0.405f),P(axis,0.405f,a*0.5f,b*0.405f),P(axis,0.405f,a*0.405f,b*0.5f),P(axis,-0.405f,a*0.405f,b*0.5f)});
   // Each corner triangle connects the three neighbouring face corners at that octant.
   for(int x=-1;x<=1;x+=2)for(int y=-1;y<=1;y+=2)for(int z=-1;z<=1;z+=2)Face(new[]{new UnityEngine.Vector3(x*0.5f,y*0.405f,z*0.405f),new UnityEngine.Vector3(x*0.405f,y*0.5f,z*0.405f),new UnityEngine.Vector3(x*0.405f,y*0.405f,z*0.5f)});
   bevelShared=new UnityEngine.Mesh{name="Shared faceted anatomy"};bevelShared.SetVertices(vertices);bevelShared.SetTriangles(triangles,0);bevelShared.RecalculateNormals();bevelShared.RecalculateBounds();
   return bevelShared;
  }
  /// <summary>
  /// A destroyed Unity object compares equal to null, so SharedBevel builds a new mesh the next
  /// time it is asked.
  /// </summary>
  void ReleaseModelMeshes() {
   if(faunaVolume!=null)UnityEngine.Object.Destroy(faunaVolume);
   if(villageCrown!=null)UnityEngine.Object.Destroy(villageCrown);
   if(villagePine!=null)UnityEngine.Object.Destroy(villagePine);
   ReleaseMorphologyMeshes();
   if(bevelShared!=null)UnityEngine.Object.Destroy(bevelShared);
  }
  void SyncNestViews() {
   nestIds.Clear();
   foreach(var n in world.eggNests)nestIds.Add(n.id);
   staleNests.Clear();
   // Removals are collected first because a dictionary cannot change while it is being enumerated.
   foreach(var pair in nestViews)if(!nestIds.Contains(pair.Key)){UnityEngine.Object.Destroy(pair.Value);staleNests.Add(pair.Key);}
   foreach(int id in staleNests)nestViews.Remove(id);
   int shown=0;
   foreach(var n in world.eggNests){
    int x=world.GridX(n.cell),z=world.GridZ(n.cell);
    // Small maps of side 240 or less show every nest, while larger maps show only those in view.
    // Far life view hides them all.
    bool show=!FarLifeView && (world.GridSize<=240 || ActorInView(x,z));
    UnityEngine.GameObject g;
    if(!nestViews.TryGetValue(n.id,out g)){
     // At most three new nest views are built per call, and hidden nests get none. The rest appear
     // on later calls.
     if(!show || shown>=3)continue;
     shown++;
     g=new UnityEngine.GameObject("Nest "+n.id);g.transform.SetParent(buildings,false);Block(g.transform,"Nest bedding",new UnityEngine.Vector3(0,.055f,0),new UnityEngine.Vector3(.48f,.1f,.44f),C(115,83,49));
     // Up to six eggs, each turned 2.39996 radians from the last on a slightly flattened ring. Egg
     // 1 sits at about x=-0.103, z=0.088. The egg count is read only when the view is built.
     for(int e=0;e<UnityEngine.Mathf.Min(6,n.eggs);e++){float a=e*2.39996f;
      Block(g.transform,"Egg",new UnityEngine.Vector3(UnityEngine.Mathf.Cos(a)*.14f,.16f,UnityEngine.Mathf.Sin(a)*.13f),new UnityEngine.Vector3(.115f,.16f,.12f),C(237,224,187));}
     nestViews[n.id]=g;
    }
    g.SetActive(show);
    if(show)g.transform.position=new UnityEngine.Vector3(x,world.Height(n.cell),z);
   }
  }
  /// <summary>
  /// Ids 16–21 and 72–75 go to group 1 whatever their stat. Other traits are grouped by stat name,
  /// and unknown stats go to 6. The inspector treats group 0 as all traits.
  /// </summary>
  static int TraitGroup(int id) {
   if((id>=16&&id<=21)||(id>=72&&id<=75))return 1;
   switch(WorldState.Traits[id].stat){case"Speed":case"Attack":case"Damage":case"Fire damage":return 2;case"Hunger":case"Thirst":case"Fatigue":case"Rest recovery":case"Recovery":return 3;case"Lifespan":case"Maturity":case"Birth interval":return 4;case"Learning":case"Research":case"Stress":case"Teaching":case"Exploration":return 5;default:return 6;}
  }
  void DrawTraitInspector(Person p) {
   Heading("TRAITS AND PERKS");
   DynamicText("Traits",()=>world.TraitSummary(p),95);
   if(!world.IsLiving(p.id))return;
   InspectorAction063(inspectorTraitsOpen?"Hide trait catalogue":"Manage traits",inspectorTraitsOpen?UISymbolKind063.Up:UISymbolKind063.Down,()=>{inspectorTraitsOpen=!inspectorTraitsOpen;RebuildInspector063();});
   if(!inspectorTraitsOpen)return;
   // Clamps a stored index that may be out of range for the current group labels.
   inspectorTraitGroup=UnityEngine.Mathf.Clamp(inspectorTraitGroup,0,traitGroups.Length-1);
   // Cycling wraps back to the first group and resets to page 0, because the old page may not
   // exist in the new list.
   InspectorAction063(traitGroups[inspectorTraitGroup],UISymbolKind063.Right,()=>{inspectorTraitGroup=(inspectorTraitGroup+1)%traitGroups.Length;inspectorTraitPage=0;RebuildInspector063();});
   List<int> matching=new List<int>();
   for(int id=0;id<WorldState.Traits.Length;id++)if(inspectorTraitGroup==0||TraitGroup(id)==inspectorTraitGroup)matching.Add(id);
   // Eight traits per page. The page is clamped again because the list length depends on the
   // group.
   inspectorTraitPage=InspectorPresentation063.ClampPage(inspectorTraitPage,matching.Count,8);
   InspectorPager063(inspectorTraitPage,matching.Count,8,page=>{inspectorTraitPage=page;RebuildInspector063();});
   int start=InspectorPresentation063.PageStart(inspectorTraitPage,matching.Count,8),len=InspectorPresentation063.PageLength(inspectorTraitPage,matching.Count,8);
   // Each row's lambdas capture their own id. The living check runs again after CaptureEdit
   // because the person's state is read again before the trait flips. traitLive runs once now and
   // is registered, so later live updates refresh the row without a rebuild.
   for(int index=start;index<start+len;index++){int id=matching[index];var row=Section(78,"Trait "+id,card);SetupIcon(row,"Trait"+id.ToString("D3"),8,28,28);var title=TextAt(row,WorldState.Traits[id].name,16,ink,46,44,262,27,UnityEngine.TextAnchor.MiddleLeft);title.fontStyle=UnityEngine.FontStyle.Bold;FitLine(title,12,16);FitLine(TextAt(row,WorldState.TraitDescription(id),13,dim,46,7,262,38,UnityEngine.TextAnchor.MiddleLeft),11,13);var toggle=B(row,"Toggle "+WorldState.Traits[id].name,"",320,17,44,44,()=>{if(!world.IsLiving(p.id))return;CaptureEdit();if(!world.IsLiving(p.id))return;world.SetPersonalTrait(p,id,!world.HasTrait(p,id));RebuildInspector063();},card,16);var symbol=Icon063(toggle.transform,"Trait operation",UISymbolKind063.Plus,11,11,22,22,ink);Hint063((UnityEngine.RectTransform)toggle.transform,WorldState.Traits[id].name+": "+WorldState.TraitDescription(id)+". Add or remove this trait.");Action traitLive=()=>{bool present=world.HasTrait(p,id);AtlasSelect(toggle,present,false);symbol.Kind=present?UISymbolKind063.Minus:UISymbolKind063.Plus;};traitLive();liveInspectorUpdates.Add(traitLive);}
  }
  void ClearPlacementModel() {
   // A cell and design of -1 ensure the next update does not reuse the cache.
   if(placementModel!=null){placementModel.SetActive(false);UnityEngine.Object.Destroy(placementModel);}placementModel=null;placementCell=-1;placementDesign=-1;
  }
  void UpdatePlacementModel(int c) {
   bool life=WorldState.IsLifeTool(selected),structure=selected==Tool.Hut||WorldState.IsBuildingTool(selected);
   if(!life&&!structure){ClearPlacementModel();return;}
   if(world.PlacementIssue(selected,c,activeDesign)!=null){ClearPlacementModel();return;}
   // Fast path for creatures: same cell, tool and next id, plus the same design for custom life,
   // only reposition the cached model.
   if(life&&placementModel!=null&&placementCell==c&&placementTool==selected&&placementNextId==world.nextId&&(!life||selected!=Tool.CustomLife||placementDesign==activeDesign)){placementModel.SetActive(true);placementModel.transform.position=new UnityEngine.Vector3(world.GridX(c),world.Height(c),world.GridZ(c));return;}
   Hut existing=structure?world.BuildingAt(c):null;
   // The cache key is the design for custom life and 0 for other creatures. For structures it is
   // the existing building's visual key, or the shape a new house would take at this cell.
   int key=life?selected==Tool.CustomLife?activeDesign:0:existing!=null?WorldState.StructureVisualKey(existing):world.PreviewHouseShape(c,selected);
   // Previews of new structures can be moved to another cell and reused. A preview attached to an
   // existing building needs the same cell.
   if(placementModel!=null&&(life||existing==null||placementCell==c)&&placementTool==selected&&placementDesign==key&&placementNextId==world.nextId&&placementAttached==(existing!=null)){placementModel.SetActive(true);placementCell=c;placementModel.transform.position=structure?world.BuildingPosition(existing??world.PreviewStructure(c,selected,true)):new UnityEngine.Vector3(world.GridX(c),world.Height(c),world.GridZ(c));return;}
   // On maps larger than 240, rebuilds happen at most every 0.075 seconds of unscaled time, and
   // the stale preview is hidden meanwhile.
   if(world.GridSize>240&&UnityEngine.Time.unscaledTime<placementBuildAt){if(placementModel!=null)placementModel.SetActive(false);return;}
   placementBuildAt=UnityEngine.Time.unscaledTime+.075f;
   ClearPlacementModel();placementCell=c;placementTool=selected;placementDesign=key;placementNextId=world.nextId;placementAttached=existing!=null;
   // Preview creatures are adults, aged 18 for humans and one past maturity otherwise. A custom
   // tool with no design builds nothing.
   if(life){LifeDesign draft=selected==Tool.CustomLife?world.Design(activeDesign):world.FounderDraft(WorldState.SpeciesForTool(selected));if(selected==Tool.CustomLife&&draft==null)return;Species basis=draft!=null?draft.basis:WorldState.SpeciesForTool(selected);Person body=new Person{id=world.nextId,designId=draft!=null?draft.id:0,species=basis,name="Placement preview",x=world.GridX(c),z=world.GridZ(c),age=basis==Species.Human?18:WorldState.Profile(basis).maturity+1f};ActorView view=MakeActor(body,draft,true);if(view.label!=null){view.label.gameObject.SetActive(false);UnityEngine.Object.Destroy(view.label.gameObject);}HeritageClothes(view,body);placementModel=view.root;}
   else{Hut display=existing==null?world.PreviewStructure(c,selected,true):UnityEngine.JsonUtility.FromJson<Hut>(UnityEngine.JsonUtility.ToJson(existing));
    if(existing!=null){if(selected==Tool.ClayKiln)display.kiln=true;if(selected==Tool.TradingPost)display.market=true;}placementModel=MakeHut(display);var stall=placementModel.transform.Find("Trading stall");if(stall!=null&&display.market)stall.gameObject.SetActive(true);}
   placementModel.name="Placement preview";
   // Colliders are disabled and shadows turned off so the preview takes no part in physics queries
   // or lighting.
   foreach(var col in placementModel.GetComponentsInChildren<UnityEngine.Collider>(true))col.enabled=false;
   foreach(var ren in placementModel.GetComponentsInChildren<UnityEngine.Renderer>(true)){ren.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;ren.receiveShadows=false;}
  }
  // Small maps always capture full-world undo; larger maps only do so once the
  // player opts in. Terrain brush undo stays in all sizes.
  public static bool AutomaticUndo(int side,bool optIn)=>side<=160||optIn;
  /// <summary>
  /// The toggle only works above side 160. The label reflects one of three states: small map, large
  /// map opted in, or large map with brush-only undo.
  /// </summary>
  void RefreshLargeUndoButton() {
   if(largeUndoButton==null||world==null)return;
   largeUndoButton.interactable=world.GridSize>160;
   largeUndoButton.GetComponentInChildren<UnityEngine.UI.Text>().text=world.GridSize<=160?"Undo: terrain + full world":largeUndoOptIn?"Undo: terrain + full world (budgeted)":"Undo: terrain brushes (all map sizes)";
  }
  /// <summary>
  /// Ends the current stroke before switching. Both stacks are then cleared, so no entries captured
  /// under the previous mode remain.
  /// </summary>
  void ToggleLargeUndo() {
   if(world.GridSize<=160)return;
   EndStroke();
   largeUndoOptIn=!largeUndoOptIn;undo.Clear();redo.Clear();RefreshLargeUndoButton();
   Say(largeUndoOptIn?"Complex actions use full snapshots if they fit your memory budget. Large captures may pause.":"Terrain brush undo is active. Complex actions need a saved slot or full-world undo.");
  }
  /// <summary>
  /// Marks work only on maps larger than 240 and not in far life view. Coordinates are rounded down
  /// to chunk origins.
  /// </summary>
  void MarkEditedChunk(int cell) {
   if(world.GridSize<=240 || FarLifeView)return;
   int x=world.GridX(cell),z=world.GridZ(cell);
   // Include neighbor chunks because a height step can alter adjacent curtains.
   editChunks.Add(world.GridId(x/Chunk*Chunk,z/Chunk*Chunk));
   // Neighbours are clamped to the grid. If Chunk were 16, cell x=32 gives x0=31/16*16=16 and
   // x1=32, so chunks 16 and 32 are both marked.
   int x0=UnityEngine.Mathf.Max(0,x-1)/Chunk*Chunk,x1=UnityEngine.Mathf.Min(world.GridSize-1,x+1)/Chunk*Chunk;
   int z0=UnityEngine.Mathf.Max(0,z-1)/Chunk*Chunk,z1=UnityEngine.Mathf.Min(world.GridSize-1,z+1)/Chunk*Chunk;
   for(int zz=z0;zz<=z1;zz+=Chunk)for(int x2=x0;x2<=x1;x2+=Chunk)editChunks.Add(world.GridId(x2,zz));
  }
  void RequestPlacementRefresh() { brushRevision=-1; }
  /// <summary>
  /// The epoch goes up, so animations already running were started with an older value than the
  /// current one.
  /// </summary>
  void ResetPowerEffects() {
   effectEpoch++;activePowerEffects=0;
   foreach(var sprite in effectSprites.Values)if(sprite!=null)UnityEngine.Object.Destroy(sprite);
   effectSprites.Clear();
  }
  void PowerVisual(Tool tool,int cell) {
   if(WorldState.DisasterTool(tool))return;
   // At most 12 power effects run at once, and no effect runs without a landscape.
   if(landscape==null||activePowerEffects>=12)return;
   PowerDefinition definition=PowerCatalog.Get(tool);
   if(definition==null)return;
   StartCoroutine(AnimatePower(definition,cell,effectEpoch));
  }
 }
}
