/*
 * Restyles human townspeople and buildings to suit their historical era, and builds the
 * recent-event card feed and the paged chronicle panel. EventRecords063 gathers records from the
 * chronicle, the news list or one person's memories. The feed and the chronicle filter those
 * records and bind them to card views made by MakeEventCard063. Signature strings built from world
 * counters let refreshes skip redraws when nothing changed. The chronicle shares its state through
 * storyPerson061, storyVillage061, chronicleFilter061, chroniclePage061 and eventMemoriesOnly063,
 * and every button that changes them reopens the panel.
 */
using System; using System.Collections.Generic; using UnityEngine; using UnityEngine.UI;
namespace DorteRel.Reborn
{
public partial class DorteRelGame:MonoBehaviour
{
/// <summary>
/// Only humans are restyled. The cloth colour is picked in priority order, then overridden for
/// medical and science careers, era 14 and alien invaders; the later override wins, so a modern
/// doctor in era 14 wears the era-14 colour.
/// </summary>
void StyleEraCitizen(ActorView a,Person p)
{
if(p.species!=Species.Human)return;
string career=WorldState.CareerFamily(p);bool monarch=p.themeRole=="King"||p.themeRole=="Queen",soldier=career=="Soldier",modern=p.themeEra>=10;
// In the modern palette the person's id picks the shade, so id 7 gives index 3, the purple shade;
// the choice is stable for each person.
Color32 cloth=monarch?C(137,48,64):soldier?C(79,99,93):modern?new[]{C(48,100,137),C(193,192,178),C(87,123,115),C(97,80,119)}[p.id%4]:p.themeEra>=9?C(86,91,104):C(176,130,82);
if(career=="Doctor"||career=="Medical specialist"||career=="Scientist")cloth=C(224,228,216);
if(p.themeEra==14)cloth=C(168,192,202);
// Alien invaders also get a new material on every renderer named Head or Ear, not only new cloth.
if(p.alienInvader){cloth=C(76,107,115);foreach(var r in a.body.GetComponentsInChildren<Renderer>())if(r.name=="Head"||r.name=="Ear")r.sharedMaterial=Mat(C(112,178,134));}
// Older-era accessories are deactivated rather than destroyed, so they stay in the hierarchy.
foreach(var t in a.body.GetComponentsInChildren<Transform>())if(t.name.StartsWith("Hat ")||t.name=="Woven sleeve"||t.name=="Village pouch"||t.name=="Satchel strap")t.gameObject.SetActive(false);
var torso=a.body.Find("Torso");if(torso!=null)torso.GetComponent<Renderer>().sharedMaterial=Mat(cloth);
// Even-indexed limbs get a dark trouser colour and odd-indexed limbs get skin plus a sleeve in the
// cloth colour; the sleeve is shorter on modern outfits, .25 against .3.
for(int i=0;i<a.legs.Count;i++){var limb=a.legs[i].Find("Limb");if(limb!=null)limb.GetComponent<Renderer>().sharedMaterial=Mat(i%2==0?C(58,67,82):a.skin);if(i%2==1)Block(a.legs[i],"Era sleeve",new Vector3(0,-0.12f,0),new Vector3(.16f,modern?.25f:.3f,.16f),cloth);}
// Modern outfits add a seam and a pocket in darker cloth, an ID badge for science, computing and
// engineering careers, and from era 13 a suit accent.
if(modern)
{Block(a.body,"Jacket seam",new Vector3(0,.8f,.125f),new Vector3(.018f,.38f,.015f),C(214,219,203));Block(a.body,"Pocket",new Vector3(-.1f,.86f,.13f),new Vector3(.09f,.09f,.02f),Dark(cloth,.8f));if(career=="Scientist"||career=="Computing specialist"||career=="Engineer")Block(a.body,"ID badge",new Vector3(.1f,.87f,.14f),new Vector3(.075f,.11f,.018f),C(113,199,202));if(p.themeEra>=13)Block(a.body,"Suit accent",new Vector3(0,1,.02f),new Vector3(.3f,.045f,.25f),C(91,201,180));}
// The crown gets three points at x -.14, 0 and .14 above the band.
if(monarch){Block(a.body,"Royal mantle",new Vector3(0,.79f,-.15f),new Vector3(.5f,.65f,.07f),C(127,43,58));Block(a.body,"Crown band",new Vector3(0,1.43f,0),new Vector3(.4f,.08f,.37f),C(221,179,64));for(int spike=-1;spike<=1;spike++)Block(a.body,"Crown point",new Vector3(spike*.14f,1.51f,.15f),new Vector3(.07f,.14f,.06f),C(238,197,84));}
// Limb 3 is used as the hand. The rifle and field pack need at least four limbs and either a
// modern era or a sector-3 level of at least 3; this is the exact complement of the spear and
// shield case below.
if(soldier&&a.legs.Count>3&&(modern||world.SectorLevel(p,3)>=3)){Transform hand=a.legs[3];Block(hand,"Service rifle stock",new Vector3(0,-.28f,.15f),new Vector3(.08f,.1f,.35f),C(111,83,51));Block(hand,"Service rifle barrel",new Vector3(0,-.25f,.43f),new Vector3(.045f,.045f,.34f),C(55,65,66));Block(a.body,"Field pack",new Vector3(0,.82f,-.2f),new Vector3(.3f,.35f,.15f),C(73,89,62));}
// Every soldier gets a helmet and breastplate, with modern colours when the era is modern.
if(soldier){Block(a.body,"Helmet",new Vector3(0,1.42f,0),new Vector3(.4f,.17f,.38f),modern?C(65,87,66):C(136,145,148));Block(a.body,"Breastplate",new Vector3(0,.82f,.12f),new Vector3(.38f,.37f,.07f),modern?C(58,77,60):C(141,151,155));if(a.legs.Count>3&&!modern&&world.SectorLevel(p,3)<3){Block(a.legs[1],"Guard shield",new Vector3(-.12f,-.23f,.06f),new Vector3(.08f,.45f,.31f),C(124,57,47));Block(a.legs[3],"Guard spear shaft",new Vector3(0,-.18f,.15f),new Vector3(.04f,1.05f,.04f),C(114,82,49));Block(a.legs[3],"Guard spear head",new Vector3(0,.39f,.15f),new Vector3(.09f,.15f,.07f),C(162,178,180));}}
}
/// <summary>
/// Returns true when it drew the building itself and false when the caller should draw the default.
/// Palaces come first, then the traditional-home helper, and only after those the modern-era
/// shapes.
/// </summary>
bool DrawEraStructure(Transform t,Hut h)
{
    if(h.themeRole=="Palace")
    {
        Color32 stone=C(207,190,155);
        StructureShell(t,.92f,.83f,.75f,0,stone,C(126,55,51),2);
        // Side takes only the values -1 and 1, so each tower and banner is mirrored across the
        // centre.
        for(int side=-1;side<=1;side+=2)
        {
            Block(t,"Palace tower",new Vector3(side*.39f,.65f,.25f),new Vector3(.27f,1.3f,.3f),stone);
            Block(t,"Tower roof",new Vector3(side*.39f,1.33f,.25f),new Vector3(.32f,.12f,.35f),C(125,52,47));
            Block(t,"Royal banner",new Vector3(side*.28f,.66f,-.45f),new Vector3(.15f,.35f,.02f),C(152,54,63));
        }
        // Five columns are placed at x -.3, -.15, 0, .15 and .3.
        for(int i=-2;i<=2;i++)StructurePart(t,"Palace columns",i*.15f,.38f,-.46f,.055f,.7f,.055f,C(231,216,182));
        StructurePart(t,"Grand stair",0,.05f,-.56f,.6f,.1f,.22f,stone);
        return true;
    }
    if(DrawTraditionalEraHome(t,h))return true;
    StructureDefinition d=StructureCatalog.Get((Tool)h.catalogTool);
    // Buildings from before era 10, buildings with no catalog definition and the listed groups
    // keep their default look.
    if(h.themeEra<10||d==null||d.group==7||d.group==11||d.group==8||d.group==5||d.group==9||d.group==3||d.group==10)return false;
    bool homesite=WorldState.IsResidential(h);
    bool factory=d.group==9;
    // A residential building with tool 113 gets 5 storeys, 109 gets 3 and any other gets 2. A
    // non-residential building with tool 157 gets 3 and any other gets 1.
    int storeys=homesite?h.catalogTool==113?5:h.catalogTool==109?3:2:h.catalogTool==157?3:1;
    // The id adds a small per-building variation. For example, residential tool 109 with id 5
    // gives .4+3*.3+2*.06=1.42.
    float height=.4f+storeys*.3f+h.id%3*.06f;
    Color32 body=h.themeEra==13?C(208,216,172):h.themeEra==14?C(161,188,201):C(191,189,177);
    StructureShell(t,.9f,.85f,height,0,body,C(77,99,109),0);
    for(int level=0;level<storeys;level++)for(int i=-1;i<=1;i++)
    {
        // Each storey gets three windows. The vertical step is (height-.15)/storeys, so for height
        // 1.42 and 3 storeys the windows sit at about .30, .72 and 1.15.
        StructurePart(t,"Glazed window",i*.26f,.3f+level*(height-.15f)/storeys,-.435f,.17f,.19f,.025f,C(90,164,185));
        StructurePart(t,"Window sill",i*.26f,.2f+level*(height-.15f)/storeys,-.45f,.2f,.025f,.05f,C(226,220,200));
    }
    if(factory)for(int i=0;i<2;i++)StructurePart(t,"Factory stack",-.28f+i*.3f,height+.35f,.2f,.13f,.8f,.13f,C(114,119,119));
    else if(h.themeEra>=12)
    {
        // Roof fittings are placed at offsets from height, so they follow the storey count.
        for(int i=-1;i<=1;i++)StructurePart(t,"Solar roof panel",i*.25f,height+.24f,0,.21f,.04f,.5f,C(41,89,117));
        StructurePart(t,"Antenna",.35f,height+.48f,.25f,.025f,.5f,.025f,C(132,155,163));
    }
    // Era-13 buildings get a roof garden on each side, a planter box topped with foliage.
    if(h.themeEra==13)
    {
        for(int side=-1;side<=1;side+=2)
        {
            StructurePart(t,"Roof garden box",side*.37f,height+.28f,.28f,.16f,.13f,.25f,C(130,98,59));
            AnimalMass(t,"Roof garden",new Vector3(side*.37f,height+.4f,.28f),new Vector3(.22f,.22f,.3f),C(110,161,77));
        }
    }
    if(!homesite)
    {
        // The facility sign is teal for group 6 and amber for every other group.
        StructurePart(t,"Facility sign",0,height*.75f,-.455f,.59f,.11f,.025f,d.group==6?C(91,159,140):C(191,142,62));
        // Tools 157 and 156 get a red cross made from two crossed bars.
        if(h.catalogTool==157||h.catalogTool==156)
        {
            StructurePart(t,"Medical cross upright",0,height+.4f,-.4f,.07f,.24f,.03f,C(158,65,55));
            StructurePart(t,"Medical cross arms",0,height+.4f,-.4f,.24f,.07f,.03f,C(158,65,55));
        }
        if(h.catalogTool==152)
        {
            StructurePart(t,"School clock",0,height+.27f,-.45f,.17f,.17f,.03f,C(235,222,180));
            StructurePart(t,"School play court",.25f,.02f,-.6f,.4f,.03f,.22f,C(121,151,93));
        }
    }
    return true;
}
/// <summary>
/// Picks the stripe colour for an event kind. Related kinds share a tint, and unknown kinds fall
/// back to a neutral olive.
/// </summary>
static Color EventTint063(ChronicleKind061 kind)
{
    switch(kind)
    {
        case ChronicleKind061.Birth:
        case ChronicleKind061.Family:return new Color32(165,193,158,255);
        case ChronicleKind061.Death:return new Color32(179,176,198,255);
        case ChronicleKind061.Conflict:
        case ChronicleKind061.Disaster:return new Color32(210,154,122,255);
        case ChronicleKind061.Discovery:
        case ChronicleKind061.Space:return new Color32(149,184,199,255);
        case ChronicleKind061.Achievement:return new Color32(216,190,119,255);
        case ChronicleKind061.Ecology:return new Color32(154,185,146,255);
        default:return new Color32(185,191,164,255);
    }
}
/// <summary>
/// Grouping window is a tenth of the day length, clamped to 1..30. For example, DayLength 120 gives
/// 12 and 400 gives 30; with no world it is 1.
/// </summary>
float EventGroupWindow063=>world==null?1:Mathf.Clamp(world.DayLength*.1f,1,30);
/// <summary>
/// Builds one card on a button, in either the compact feed layout or the larger chronicle layout.
/// The card stays blank until BindEventCard063 fills it.
/// </summary>
EventCardView063 MakeEventCard063(Transform parent,string name,float x,float y,float width,float height,bool compact)
{
    EventCardView063 view=new EventCardView063{compact=compact};
    // The click handler reads view.card when clicked, so rebinding the view changes what it opens,
    // and an unbound card does nothing.
    view.button=B(parent,name,"",x,y,width,height,()=>{if(view.card!=null)OpenEventDetail063(view.card,view.owner);},card,compact?14:18);
    view.root=(RectTransform)view.button.transform;
    var text=view.button.GetComponentInChildren<Text>();
    // The button's own label is hidden because the card draws its own category, title and context
    // texts.
    if(text!=null)text.gameObject.SetActive(false);
    view.stripe=Fill(At(view.root,"Category mark",0,7,4,height-14),accent);
    float iconSize=compact?34:40;
    var symbol=At(view.root,"Event symbol",compact?12:16,compact?25:78,iconSize,iconSize);
    view.icon=AtlasArt(symbol,"Dark_Ink/K09_Events");view.icon.preserveAspect=true;
    if(compact)
    {
        view.category=TextAt(view.root,"",11,dim,58,62,width-70,16,TextAnchor.MiddleLeft);
        view.title=TextAt(view.root,"",14,ink,58,18,width-72,42,TextAnchor.UpperLeft);
        view.context=TextAt(view.root,"",11,dim,58,2,width-72,16,TextAnchor.MiddleLeft);
    }
    else
    {
        view.category=TextAt(view.root,"",13,dim,72,112,width-144,20,TextAnchor.MiddleLeft);
        view.title=TextAt(view.root,"",18,ink,72,55,width-126,54,TextAnchor.UpperLeft);
        view.context=TextAt(view.root,"",13,dim,16,12,width-78,34,TextAnchor.UpperLeft);
        AtlasIcon(view.root,"Dark_Ink/N08_Next",width-43,18,22,22);
        // The portrait ignores raycasts so clicks on it still reach the card button.
        view.portrait=At(view.root,"Resident portrait",width-48,97,30,30).gameObject.AddComponent<RawImage>();
        view.portrait.raycastTarget=false;
    }
    FitLine(view.title,compact?12:15,compact?14:18);
    FitLine(view.category,10,compact?11:13);
    FitLine(view.context,10,compact?11:13);
    AtlasHoverHint hint=view.root.gameObject.AddComponent<AtlasHoverHint>();
    // The tooltip text is built on hover from the currently bound card's latest kind.
    hint.enter=()=>{if(view.card!=null)AtlasTooltip(name,"Open "+EventPresentationRules063.Category(view.card.latest.kind).ToLowerInvariant()+" event");};
    hint.exit=()=>AtlasHideTooltip(name);
    return view;
}
/// <summary>
/// A null card hides the view and stops there. Otherwise the view shows the group's latest record
/// and remembers the current world as its owner.
/// </summary>
void BindEventCard063(EventCardView063 view,EventCard063 data)
{
    view.card=data;view.owner=world;
    view.root.gameObject.SetActive(data!=null);if(data==null)return;
    EventRecord063 e=data.latest;
    FitEventCopy063(view.title,EventPresentationRules063.Headline(e,view.compact?56:88),view.compact?56:88);
    // A group of more than one record shows its size, so three grouped events read as "  x3".
    view.category.text=L061(EventPresentationRules063.Category(e.kind))+(data.Count>1?"  x"+data.Count:"");
    view.stripe.color=EventTint063(e.kind);
    view.icon.sprite=AtlasSprite("Dark_Ink/"+EventPresentationRules063.Icon(e.kind));
    view.context.text=EventPresentationRules063.TimeLabel(e,world.DayLength);
    if(e.source==EventSource063.EarlierNews)view.context.text+=" · Earlier news";
    if(!view.compact)
    {
        string detail=EventContext063(e);
        if(detail.Length>0)view.context.text+="\n"+EventPresentationRules063.Short(detail,68);
        // The portrait is the species tool icon of the record's actor. It is hidden when there is
        // no actor or no texture loads.
        Person actor=e.actor>=0?world.InspectPerson(e.actor):null;
        view.portrait.texture=actor==null?null:Resources.Load<Texture2D>("ToolIcons/"+WorldState.SpeciesTool(actor.species));
        view.portrait.gameObject.SetActive(view.portrait.texture!=null);
    }
    // Context is fitted last because the full layout may have appended a detail line.
    FitEventCopy063(view.context,view.context.text,view.compact?54:120);
}
/// <summary>
/// Shortens text until it fits the label's height. Measuring uses best-fit off, vertical overflow
/// and the smallest best-fit size, so the measured height is the true wrapped height. The full text
/// is tried first, then each pass asks for 4 fewer characters and stops once the limit reaches 8 or
/// below. For example, 56 steps through 52, 48 and on down to 8.
/// </summary>
void FitEventCopy063(Text label,string full,int maximum)
{
    string copy=full;
    Rect rect=label.rectTransform.rect;
    var settings=label.GetGenerationSettings(rect.size);
    settings.resizeTextForBestFit=false;
    settings.verticalOverflow=VerticalWrapMode.Overflow;
    settings.fontSize=label.resizeTextForBestFit?label.resizeTextMinSize:label.fontSize;
    // Dividing by pixelsPerUnit turns generator pixels into rect units; the .01 floor avoids
    // dividing by zero.
    float scale=Mathf.Max(.01f,label.pixelsPerUnit);
    while(maximum>8&&label.cachedTextGeneratorForLayout.GetPreferredHeight(copy,settings)/scale>rect.height+.1f)
    {maximum-=4;copy=EventPresentationRules063.Short(full,maximum);}
    label.text=copy;
}
/// <summary>
/// Gives "person · village", the village alone, the person alone, grid coordinates, or an empty
/// string, tried in that order.
/// </summary>
string EventContext063(EventRecord063 item)
{
    Person actor=item.actor>=0?world.InspectPerson(item.actor):null;
    Village village=item.village>=0?world.villages.Find(v=>v.id==item.village):null;
    string personal=actor?.name??"";
    if(village!=null)return personal.Length>0?personal+" · "+village.name:village.name;
    if(personal.Length>0)return personal;
    return world.GridValid(item.cell)?"Recorded place · "+world.GridX(item.cell)+", "+world.GridZ(item.cell):"";
}
/// <summary>
/// Rebuilds the feed from scratch. Clearing the signature and forcing a refresh makes the new cards
/// fill at once. The three compact cards stack at y 176, 90 and 4.
/// </summary>
void BuildEventFeed063(RectTransform parent)
{
    if(eventFeedRoot063!=null)Destroy(eventFeedRoot063.gameObject);
    eventFeedViews063.Clear();eventFeedSignature063=null;
    eventFeedRoot063=At(parent,"Visual event feed",14,12,320,262);
    for(int i=0;i<3;i++)eventFeedViews063.Add(MakeEventCard063(eventFeedRoot063,"Recent event "+i,0,176-i*86,320,82,true));
    eventFeedEmpty063=TextAt(eventFeedRoot063,"The world is quiet.\nNew events will appear here.",17,dim,24,66,272,94,TextAnchor.MiddleCenter);
    RefreshEventFeed063(true);
}
/// <summary>
/// Joins counters, the latest news entry, the text scale and the language into one string, so an
/// equal string means the shown cards need no redraw. The personal variant also covers the selected
/// person and village, the filter, memory mode, the person's story and partner.
/// </summary>
string EventSourceSignature063(bool personal)
{
    if(world==null)return"";
    Chronicle latest=world.news!=null&&world.news.Count>0?world.news[0]:null;
    string value=world.nextChronicleId061+":"+(world.chronicle061?.Count??0)+":"+(world.news?.Count??0)+":"+(latest!=null?latest.time:-1)+":"+(latest!=null?latest.message:null)+":"+ExperienceText061.Scale+":"+Locale061.Language;
    if(personal)
    {
        Person p=world.InspectPerson(storyPerson061);
        value+=":"+storyPerson061+":"+storyVillage061+":"+chronicleFilter061+":"+eventMemoriesOnly063+":"+(p?.story?.Count??0)+":"+(p!=null&&p.story!=null&&p.story.Count>0?p.story[0]:"")+":"+(p!=null?p.partner:-1);
    }
    return value;
}
/// <summary>
/// Returns null when nobody is selected, which means no family filter. Otherwise the set holds the
/// person, their parents, their current and former partner, and their children found among the
/// living and in the ancestry list.
/// </summary>
HashSet<int> EventFamily063()
{
    if(storyPerson061<0)return null;
    HashSet<int> family=new HashSet<int>{storyPerson061};
    Person selected=world.InspectPerson(storyPerson061);
    if(selected!=null)foreach(int id in new[]{selected.parent,selected.otherParent,selected.partner,selected.formerPartner})if(id>=0)family.Add(id);
    foreach(Person child in world.life)if(child.parent==storyPerson061||child.otherParent==storyPerson061)family.Add(child.id);
    if(world.ancestry!=null)foreach(var item in world.ancestry)if(item?.person!=null&&(item.person.parent==storyPerson061||item.person.otherParent==storyPerson061))family.Add(item.person.id);
    return family;
}
/// <summary>
/// Collects records from the chronicle and news, or only the given person's memories. The combined
/// list is sorted newest first; memories stay in story order.
/// </summary>
List<EventRecord063> EventRecords063(int category,HashSet<int> family,int village,bool memoriesOnly,int personId=-1)
{
    List<EventRecord063> result=new List<EventRecord063>();
    if(world==null)return result;
    HashSet<string> seen=new HashSet<string>(StringComparer.Ordinal);
    if(!memoriesOnly&&world.chronicle061!=null)
        for(int i=world.chronicle061.Count-1,checks=0;i>=0&&checks++<512;i--)
    {
        var record=EventRecord063.From(world.chronicle061[i]);if(record==null)continue;
        seen.Add(EventPresentationRules063.Identity(record));
        if(EventPresentationRules063.Matches(record,category,family,village))result.Add(record);
    }
    // News is only added when there is no family or village filter, at most 80 entries. The ids
    // -1, -2 and so on stay negative, apart from chronicle ids.
    if(!memoriesOnly&&family==null&&village<0&&world.news!=null)
        for(int i=0;i<world.news.Count&&i<80;i++)
    {
        var message=world.news[i];if(message==null||string.IsNullOrWhiteSpace(message.message))continue;
        // A news time counts only when it is finite and non-negative.
        var record=new EventRecord063{id=-1-i,text=EventPresentationRules063.SingleLine(message.message),source=EventSource063.EarlierNews,kind=ExperienceRules061.Classify(message.message),time=message.time,hasTime=ExperienceRules061.Finite(message.time)&&message.time>=0};
        // seen.Add returns false for an identity already present, so duplicate messages are
        // skipped.
        if(seen.Add(EventPresentationRules063.Identity(record))&&EventPresentationRules063.Matches(record,category,null,-1))result.Add(record);
    }
    if(memoriesOnly)
    {
        Person person=world.InspectPerson(personId);
        if(person?.story!=null)for(int i=0;i<person.story.Count&&i<128;i++)
        {
            // Memory ids start at -1001, and memories carry no time.
            var record=new EventRecord063{id=-1001-i,actor=person.id,text=EventPresentationRules063.SingleLine(person.story[i]),source=EventSource063.PersonalMemory,kind=ExperienceRules061.Classify(person.story[i]),hasTime=false};
            if(EventPresentationRules063.Matches(record,category,family,-1))result.Add(record);
        }
    }
    else result.Sort((a,b)=>{int order=b.time.CompareTo(a.time);return order==0?b.id.CompareTo(a.id):order;});
    return result;
}
void RefreshEventFeed063(bool force=false)
{
    if(world==null||eventFeedRoot063==null)return;
    // The notification mask is part of the signature, so changing the filters refreshes the feed.
    string signature=EventSourceSignature063(false)+":"+notificationMask061;
    if(!force&&signature==eventFeedSignature063)return;
    eventFeedSignature063=signature;
    var newest=EventRecords063(-1,null,-1,false);
    // Kinds turned off in the notification mask are removed before grouping, so they never reach a
    // card.
    newest.RemoveAll(e=>!EventPresentationRules063.Enabled(notificationMask061,e.kind));
    eventFeedCards063=EventPresentationRules063.Group(newest,EventGroupWindow063,720);
    // Views beyond the number of groups are bound to null, which hides them.
    for(int i=0;i<eventFeedViews063.Count;i++)BindEventCard063(eventFeedViews063[i],i<eventFeedCards063.Count?eventFeedCards063[i]:null);
    eventFeedEmpty063.gameObject.SetActive(eventFeedCards063.Count==0);
}
/// <summary>
/// Rebuilds the whole chronicle panel. The page and memory mode reset only when the person or
/// village changes, so reopening the same subject keeps the current page.
/// </summary>
void OpenVisualChronicle063(int person,int village)
{
    if(world==null)return;
    if(person!=storyPerson061||village!=storyVillage061){chroniclePage061=0;eventMemoriesOnly063=false;}
    storyPerson061=person;storyVillage061=village;tutorialHistory061=true;
    var panel=ExperiencePanel061("World chronicle",true);eventPanelRoot063=panel;
    eventHistorySignature063=null;eventPageViews063.Clear();
    // The filter cycles -1, 0, 1, … 12 and back to -1. For example, (12+2)%14-1 gives -1, meaning
    // all categories.
    B(panel,"Event category",chronicleFilter061<0?L061("All categories"):L061(EventPresentationRules063.Category((ChronicleKind061)chronicleFilter061)),28,608,250,46,
        ()=>{chronicleFilter061=(chronicleFilter061+2)%14-1;chroniclePage061=0;OpenVisualChronicle063(storyPerson061,storyVillage061);},card,17);
    // This button is enabled only when selectedPerson resolves to a living record.
    B(panel,"Selected person's history",L061("Selected person"),290,608,236,46,
        ()=>{eventMemoriesOnly063=false;OpenChronicle061(selectedPerson,-1);},card,17).interactable=world.InspectPerson(selectedPerson)!=null;
    B(panel,"World history",L061("Whole world"),538,608,210,46,
        ()=>{eventMemoriesOnly063=false;OpenChronicle061(-1,-1);},card,17);
    B(panel,"Export chronicle",L061("Export history"),760,608,312,46,ExportChronicle061,card,17);
    eventHistoryCount063=TextAt(panel,"",14,dim,28,578,1044,26,TextAnchor.MiddleLeft);
    // Six cards are laid out in two columns at x 28 and 558, with rows at y 430, 280 and 130.
    for(int i=0;i<EventPresentationRules063.PageSize;i++)eventPageViews063.Add(MakeEventCard063(panel,"History event "+i,28+(i%2)*530,430-(i/2)*150,514,140,false));
    eventHistoryEmpty063=TextAt(panel,L061("No matching events"),22,dim,210,290,680,80,TextAnchor.MiddleCenter);
    // The paging buttons only change chroniclePage061 and force a refresh, without rebuilding the
    // panel.
    eventNewer063=B(panel,"Newer events",L061("Newer"),28,72,180,44,()=>{chroniclePage061--;RefreshVisualChronicle063(true);},card,17);AtlasIconButton(eventNewer063,"N07_Back",false);
    eventOlder063=B(panel,"Older events",L061("Older"),220,72,180,44,()=>{chroniclePage061++;RefreshVisualChronicle063(true);},card,17);AtlasIconButton(eventOlder063,"N08_Next",false);
    // Toggling memory mode returns to the first page and reopens the panel so the label flips.
    eventMemoryButton063=B(panel,"Personal memories",eventMemoriesOnly063?"Recorded timeline":"Personal memories",414,72,302,44,
        ()=>{eventMemoriesOnly063=!eventMemoriesOnly063;chroniclePage061=0;OpenVisualChronicle063(storyPerson061,storyVillage061);},card,17);
    // Memories need a story person who can be found in the world.
    eventMemoryButton063.interactable=world.InspectPerson(storyPerson061)!=null;
    B(panel,"Notification filters",L061("Notification filters"),730,72,342,44,OpenNotificationFilters061,card,17);
    RefreshVisualChronicle063(true);
}
}
}
