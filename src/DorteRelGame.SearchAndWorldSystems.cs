/*
 * Two panels are built on this partial game class. The first is a search panel. It scans the
 * current world's people, buildings, civilizations, creation tools and planets in small batches,
 * and lets a result be opened or toggled as a favorite. The second is a four-tab report on the
 * world's systems, rebuilt on a timer. OpenGlobalSearch061 builds eight result rows and calls
 * BeginSearch061 to reset the search state. TickSearch061 then walks the world's lists in stages
 * and hands each entry to ConsiderSearch061, which keeps a ranked list of results. Both panels
 * remember the world they were opened for and stop updating if that world changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DorteRel.Reborn {
    public partial class DorteRelGame : MonoBehaviour {
        public void OpenGlobalSearch061()
        {
            // Nothing is built without a world. searchWorld061 records this world so TickSearch061
            // stops scanning if the player moves to another one.
            if(world==null)return;RectTransform p=ExperiencePanel061("Search & favorites",true);searchWorld061=world;
            // The edit field reports to BeginSearch061, so every edit restarts the search. The row
            // lists are cleared because reopening the panel builds fresh rows.
            Edit(p,searchQuery061,28,606,1044,48,BeginSearch061,64);searchButtons061.Clear();searchFavoriteButtons061.Clear();
            // Rows step down by 57 units from y 540. The loop index is copied into row so each
            // click handler keeps its own index rather than the final value of 8.
            for(int i=0;i<8;i++){int row=i;searchButtons061.Add(B(p,"Search result "+i,"",28,540-i*57,924,49,()=>SelectSearchResult061(row),card,17));
                searchFavoriteButtons061.Add(B(p,"Favorite "+i,"[+]",966,540-i*57,106,49,()=>FavoriteSearchResult061(row),card,18));}
            // Previous stops at page 0. Next has no upper limit here; RefreshSearchRows061 pulls
            // it back to the last page.
            B(p,"Previous results",L061("Previous"),28,74,250,46,()=>{searchPage061=Math.Max(0,searchPage061-1);RefreshSearchRows061();},card,17);
            B(p,"Next results",L061("Next"),292,74,250,46,()=>{searchPage061++;RefreshSearchRows061();},card,17);
            // Clearing the query and reopening makes BeginSearch061 see a query that is too short,
            // so it lists the saved favorites instead.
            B(p,"Show favorites",L061("Favorites"),556,74,516,46,()=>{searchQuery061="";OpenGlobalSearch061();},card,17);
            BeginSearch061(searchQuery061);
        }
        void BeginSearch061(string query)
        {
            // The query is cleaned and the results are emptied. Stage, cursor and page all restart
            // at 0 so the staged scan begins with people.
            searchQuery061=ExperienceRules061.Plain(query,64);searchResults061.Clear();searchStage061=searchCursor061=searchPage061=0;
            // A search needs at least two non-space characters. Below that, each saved favorite is
            // listed with a fixed score of 100.
            searchActive061=searchQuery061.Trim().Length>=2;
            if(!searchActive061&&world.favorites061!=null)foreach(FavoriteObject061 f in world.favorites061)searchResults061.Add(new SearchResult061{kind=f.kind,id=f.id,title=f.label,details="Saved favorite",score=100});
            RefreshSearchRows061();
        }
        void ConsiderSearch061(int kind,int id,string title,string details)
        {
            // A score of 0 means no match, and the entry is dropped.
            int score=ExperienceRules061.MatchScore(searchQuery061,title,details);
            if(score==0)return;searchResults061.Add(new SearchResult061{kind=kind,id=id,title=ExperienceRules061.Plain(title,100),details=ExperienceRules061.Plain(details,120),score=score});
            // Results are ordered by score, highest first, then by kind and then by id, so equal
            // scores keep a fixed order. The list is re-sorted after every insert, so removing the
            // last entry drops the lowest-ranked one. For example, an 81st result that scores
            // below all the others is added, sorted last and removed at once, so at most 80 are
            // kept.
            searchResults061.Sort((a,b)=>{int c=b.score.CompareTo(a.score);if(c!=0)return c;c=a.kind.CompareTo(b.kind);return c==0?a.id.CompareTo(b.id):c;});
            if(searchResults061.Count>80)searchResults061.RemoveAt(searchResults061.Count-1);
        }
        void TickSearch061()
        {
            // Scanning runs only while a search is active, a panel is open and the world has not
            // changed.
            if(!searchActive061||settingsRoot==null||searchWorld061!=world)return;
            // Each call makes at most 192 steps across the stages. Reaching the end of a list also
            // uses one step. Stage numbers 0 to 4 are stored as the result kind that
            // SelectSearchResult061 switches on.
            for(int i=0;i<192&&searchStage061<5;i++)switch(searchStage061){
                // People with hp of zero or less are skipped.
                case 0:if(searchCursor061>=world.life.Count){searchStage061++;searchCursor061=0;}else{Person p=world.life[searchCursor061++];if(p.hp>0)ConsiderSearch061(0,p.id,p.name,p.species+" · "+p.themeRole+" · "+p.action);}break;
                case 1:if(searchCursor061>=world.huts.Count){searchStage061++;searchCursor061=0;}else{Hut h=world.huts[searchCursor061++];ConsiderSearch061(1,h.id,h.name,WorldState.BuildingName((Tool)h.catalogTool)+" · building");}break;
                case 2:if(searchCursor061>=world.nations.Count){searchStage061++;searchCursor061=0;}else{Nation n=world.nations[searchCursor061++];ConsiderSearch061(2,n.id,n.name,"Civilization · "+WorldState.EraName(n));}break;
                // Tool.None is skipped. A tool result's id is the enum's integer value.
                case 3:if(searchCursor061>=searchTools061.Length){searchStage061++;searchCursor061=0;}else{Tool t=searchTools061[searchCursor061++];if(t!=Tool.None)ConsiderSearch061(3,(int)t,ToolName(t),"Creation tool · "+t);}break;
                // A planet's id is its index in the list, and its label shows that index plus 1.
                // Without a universe this stage simply ends.
                default:if(universe==null||searchCursor061>=universe.planets.Count){searchStage061++;searchCursor061=0;}else{int p=searchCursor061++;ConsiderSearch061(4,p,universe.planets[p].setup.name,"Planet · world "+(p+1));}break;
            }
            // Once stage 4 is finished the search goes inactive, and the guard at the top blocks
            // later ticks. The rows are refreshed on every tick, including the one that finishes.
            if(searchStage061>=5)searchActive061=false;RefreshSearchRows061();
        }
        void RefreshSearchRows061()
        {
            // The page is capped at the last page. With 17 results, (17-1)/8 gives 2, so pages 0
            // to 2 are valid. With no results the page is 0.
            searchPage061=Math.Min(searchPage061,Math.Max(0,(searchResults061.Count-1)/8));
            // Row i shows result page*8+i. Rows past the end of the results are hidden, and rows
            // whose button is gone are skipped.
            for(int i=0;i<searchButtons061.Count;i++){int n=searchPage061*8+i;bool active=n<searchResults061.Count;if(searchButtons061[i]==null||searchFavoriteButtons061[i]==null)continue;
                searchButtons061[i].gameObject.SetActive(active);searchFavoriteButtons061[i].gameObject.SetActive(active);
                if(active){SearchResult061 r=searchResults061[n];searchButtons061[i].GetComponentInChildren<Text>().text=r.title+"\n"+r.details;
                    // The favorite label shows [-] when the same kind and id pair is already
                    // saved, and [+] otherwise.
                    searchFavoriteButtons061[i].GetComponentInChildren<Text>().text=world.favorites061.Exists(f=>f.kind==r.kind&&f.id==r.id)?"[-]":"[+]";}}
            if(experienceStatus061!=null)experienceStatus061.text=searchQuery061.Length<2?"Type at least two characters to search this world. Favorites are saved with this planet.":
                (searchActive061?"Searching all entries… ":"Search complete. ")+searchResults061.Count+" best matches · page "+(searchPage061+1);
        }
        void FavoriteSearchResult061(int row)
        {
            // A row is mapped to a result with the same page arithmetic, and rows past the end do
            // nothing.
            int n=searchPage061*8+row;if(n>=searchResults061.Count)return;SearchResult061 r=searchResults061[n];
            // The button toggles the favorite. An existing entry is removed; otherwise AddFavorite
            // is tried, and if it refuses, the 32-favorite message is shown.
            int existing=world.favorites061.FindIndex(f=>f.kind==r.kind&&f.id==r.id);
            if(existing>=0)world.favorites061.RemoveAt(existing);
            else if(!ExperienceRules061.AddFavorite(world.favorites061,r.kind,r.id,r.title)){ExperienceResult061(false,"This planet already has 32 favorites. Remove one first.");return;}
            RefreshSearchRows061();
        }
        void SelectSearchResult061(int row)
        {
            // cell starts at -1. Only people and buildings go on to the camera focus at the end.
            // Civilizations, tools and planets open their own screen and return.
            int n=searchPage061*8+row;if(n>=searchResults061.Count)return;SearchResult061 r=searchResults061[n];int cell=-1;
            // People, buildings and civilizations are looked up again by id, because they may have
            // been removed since the search ran. A tool id is checked against the enum, and a
            // planet index against the planet count, before it is used.
            if(r.kind==0){Person p=world.InspectPerson(r.id);if(p==null){ExperienceResult061(false,"That person is no longer on this world.");return;}selectedPerson=p.id;selectedHut=-1;cell=world.GridCell(p.x,p.z);}
            else if(r.kind==1){Hut h=world.HomeById(r.id);if(h==null){ExperienceResult061(false,"That building no longer exists.");return;}selectedHut=h.id;selectedPerson=-1;cell=h.cell;}
            else if(r.kind==2){civilizationIndex061=world.nations.FindIndex(nation=>nation.id==r.id);if(civilizationIndex061<0){ExperienceResult061(false,"That civilization no longer exists.");return;}OpenCivilizations061();return;}
            else if(r.kind==3){if(!Enum.IsDefined(typeof(Tool),r.id))return;CloseVillageSettings();SelectTool((Tool)r.id);return;}
            else if(r.kind==4){if(universe==null||r.id>=universe.planets.Count)return;CloseVillageSettings();OpenPlanet(r.id);return;}
            // The inspect tool is selected and the surface view entered if needed. The camera then
            // centres on the cell's grid coordinates with zoom capped at 12.
            CloseVillageSettings();SelectTool(Tool.Inspect);if(!surface)Enter(true);selectedCell=cell;focus=new Vector3(world.GridX(cell),0,world.GridZ(cell));
            zoom=Mathf.Min(zoom,12);UpdateCamera();UpdateHUD();
        }

        void OpenWorldSystems059(int page=0)
        {
            // The report needs a world that has a planet.
            if(world==null||!world.hasPlanet){Say("Choose a planet to inspect its living systems.");return;}
            // worldSystemsWorld059 records the world, so refreshes stop if the player switches
            // worlds.
            CloseVillageSettings();EndStroke();HideGhost();ReleaseFreeLook();worldSystemsWorld059=world;
            // The page is clamped to 0 to 3 to match the four tabs.
            worldSystemsPage059=Mathf.Clamp(page,0,3);RectTransform p=Rect(ui,"World systems",Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero);
            settingsRoot=p.gameObject;experienceRunsBehind061=true;tutorialSystems061=true;AtlasArt(p,"A15_Screen_Dim_Overlay",true);
            RectTransform r=Rect(p,"World systems panel",new Vector2(.5f,.5f),new Vector2(.5f,.5f),new Vector2(-450,-340),new Vector2(450,340));AtlasArt(r,"P04_Decorative_Parchment_Panel",true);
            TextAt(r,"LIVING WORLD · "+world.title,27,ink,28,614,690,44,TextAnchor.MiddleLeft);B(r,"Close world systems","Done",744,614,128,44,CloseVillageSettings,accent,18);
            // Each tab rebuilds the whole panel for its page, and the current tab is drawn with
            // the accent colour.
            string[] names={"People & biology","Economy","Transport","Ecology"};for(int i=0;i<names.Length;i++){int tab=i;B(r,names[i],names[i],28+i*213,557,201,42,()=>OpenWorldSystems059(tab),tab==worldSystemsPage059?accent:card,17);}
            // The population tab gets a shorter report box, 338 high at y 202, to leave room for
            // the sliders below. The other tabs get 480 high at y 60.
            bool human=worldSystemsPage059==0;RectTransform box=At(r,"Systems report",28,human?202:60,844,human?338:480);AtlasArt(box,"P05_Inner_Recessed_Box",false);
            // The mask clips the text to the box, and scrolling is vertical only and clamped at
            // the ends.
            box.gameObject.AddComponent<RectMask2D>();ScrollRect scroll=box.gameObject.AddComponent<ScrollRect>();scroll.viewport=box;scroll.horizontal=false;scroll.scrollSensitivity=35;scroll.movementType=ScrollRect.MovementType.Clamped;
            // The text is anchored and pivoted at its top-left corner, so a taller text grows
            // downward into scrollable space. Rich text is off so names containing angle brackets
            // show as typed.
            worldSystemsText059=TextAt(box,"",18,ink,16,0,812,300,TextAnchor.UpperLeft);worldSystemsText059.supportRichText=false;worldSystemsText059.rectTransform.anchorMin=worldSystemsText059.rectTransform.anchorMax=new Vector2(0,1);worldSystemsText059.rectTransform.pivot=new Vector2(0,1);worldSystemsText059.rectTransform.anchoredPosition=new Vector2(16,-14);scroll.content=worldSystemsText059.rectTransform;
            if(human){
                // If biologicalPacing is null, both scales fall back to 1 before the sliders below
                // read its fields.
                world.SetBiologicalPacing(world.biologicalPacing?.ageScale??1,world.biologicalPacing?.reproductionScale??1);
                TextAt(r,"Ageing speed",18,ink,28,155,250,30,TextAnchor.MiddleLeft);
                // The slider runs from 0.1 to 64. Each change keeps the other scale as it is and
                // zeroes the refresh timer so the report updates at once. The number field shows
                // one decimal place.
                DorteRelSliderTheme.BindNumber(ThemedSliderAt(r,"Ageing multiplier",260,168,440,BiologicalPacing.Minimum,BiologicalPacing.Maximum,world.biologicalPacing.ageScale,v=>{world.SetBiologicalPacing(v,world.biologicalPacing.reproductionScale);worldSystemsRefresh059=0;},false),ThemedNumberField(r,"Ageing value",744,151,122,34),"0.0",1);
                TextAt(r,"Reproduction speed",18,ink,28,101,250,30,TextAnchor.MiddleLeft);
                DorteRelSliderTheme.BindNumber(ThemedSliderAt(r,"Reproduction multiplier",260,114,440,BiologicalPacing.Minimum,BiologicalPacing.Maximum,world.biologicalPacing.reproductionScale,v=>{world.SetBiologicalPacing(world.biologicalPacing.ageScale,v);worldSystemsRefresh059=0;},false),ThemedNumberField(r,"Reproduction value",744,97,122,34),"0.0",1);
                // Reset sets both scales to 1 and rebuilds the panel so the sliders show the new
                // values.
                B(r,"Normal biology","Reset to 1×",28,37,150,40,()=>{world.SetBiologicalPacing(1,1);OpenWorldSystems059();},card,16);
                TextAt(r,"Calendar speed is unchanged. Higher ageing shortens the time available to learn and raise young.\nThese multipliers belong to this planet and are kept in its save.",15,dim,194,28,678,54,TextAnchor.MiddleLeft);
            }else TextAt(r,"Live state · scroll for details · select a person or building for its individual record",15,dim,28,20,844,28,TextAnchor.MiddleLeft);
            // Zeroing the timer makes the first refresh happen immediately.
            worldSystemsRefresh059=0;RefreshWorldSystems059();
        }
        void RefreshWorldSystems059()
        {
            // The report refreshes only when the panel is open for this world and the timer has
            // run out. Time.unscaledTime keeps the timer going when game time is paused or scaled.
            if(worldSystemsText059==null||settingsRoot==null||worldSystemsWorld059!=world||Time.unscaledTime<worldSystemsRefresh059)return;
            // The next refresh comes at least 0.75 seconds later.
            worldSystemsRefresh059=Time.unscaledTime+.75f;var s=new System.Text.StringBuilder();
            if(worldSystemsPage059==0){
                // Only living people of species 0 are counted. A person counts as active when
                // their intent exists and its goal is not None, and as employed when
                // employmentBuilding is 0 or more.
                int people=0,active=0,employed=0;foreach(Person p in world.life)if(p.hp>0&&p.species==0){people++;if(p.humanIntent!=null&&p.humanIntent.goal!=HumanGoal.None)active++;if(p.employmentBuilding>=0)employed++;}
                s.Append(people).Append(" people · ").Append(active).Append(" active goals · ").Append(employed).Append(" employed\n").Append("Ageing ").Append(world.biologicalPacing.ageScale.ToString("0.0")).Append("× · reproduction ").Append(world.biologicalPacing.reproductionScale.ToString("0.0")).Append("×\n\n");
                // The plan and budget of the selected person are shown only when that person is
                // species 0.
                Person selected=world.InspectPerson(selectedPerson);if(selected!=null&&selected.species==0)s.Append(selected.name).Append('\n').Append(world.HumanPlanSummary(selected)).Append('\n').Append(world.HouseholdBudgetSummary(selected)).Append("\n\n");
                s.Append("People compare food, water, rest, shelter, family help, work, learning, social contact and exploration. Urgent needs can interrupt plans. Failed routes and empty resource sites are remembered.\n\n");
                // Only the first eight living people are listed. The loop still runs over everyone
                // but adds nothing more.
                int shown=0;foreach(Person p in world.life)if(p.hp>0&&p.species==0){if(shown++<8)s.Append(p.name).Append(" · ").Append(world.HumanPlanSummary(p)).Append("\n\n");}
            }else if(worldSystemsPage059==1){
                // A summary is shown for every village, followed by at most 12 living buildings
                // that are not residential.
                s.Append("JOBS, PRODUCTION & PUBLIC SERVICES\n\n");foreach(Village v in world.villages)s.Append(v.name).Append('\n').Append(world.SettlementEconomySummary(v.id)).Append("\n\n");
                int shown=0;foreach(Hut h in world.huts)if(h.hp>0&&!WorldState.IsResidential(h)){if(shown++<12)s.Append(h.name).Append(world.BusinessEconomySummary(h)).Append("\n\n");}
                // This text appears only when the world has no buildings at all, including
                // residential ones.
                if(world.huts.Count==0)s.Append("No buildings yet. Settlers need shelter, food, knowledge and materials before specialized workplaces can operate.\n");
                s.Append("Goods and cash are held in inventories and accounts. A paid shift reserves wages; deliveries reserve buyer funds until arrival. Currency names convert from one accounting unit.\n");
            } else if(worldSystemsPage059==2){
                s.Append(world.TransportServiceSummary059()).Append("\n\nFREIGHT\n").Append(world.FreightSummary()).Append("\nSETUP\nRoad freight needs a truck, connected source/destination roads, inventory, buyer funds and a rested employee beside the vehicle. Rail and ferry freight use their existing service terminals.\n\n");
                    // The vehicle list stops at 24 entries. Fatigue is shown only
                    // for vehicle kinds 4 and 7.
                    s.Append("Use the road tile inspector to designate flying-car pads. Aircraft wait for safe takeoff weather; invalid destinations still trigger diversion.\n\n");int shown=0;foreach(TransportVehicle v in world.vehicles){if(shown++>=24)break;s.Append('#').Append(v.id).Append(' ').Append(WorldState.VehicleNames[v.kind]).Append(" · ").Append(v.status).Append(" · fuel ").Append(v.fuel.ToString("0.0")).Append(" · passengers ").Append(v.passengers.Count);if(v.kind==4||v.kind==7)s.Append(" · fatigue ").Append(v.horseFatigue.ToString("0"));s.Append('\n');}
            }else{
                // The gene summary is shown for a selected person of any species. Capabilities are
                // added only when that person's design is found.
                s.Append(world.EcologySummary()).Append("\n\nINHERITANCE & ANATOMY\n").Append("Animal offspring inherit paired alleles from both parents, with bounded mutations and tradeoffs. Ecology responds to resource use, climate and recovery.\n\n").Append("Life Studio parts have explicit functional roles. Decorative parts remain visual. Locomotion, senses, feeding, defence and metabolic costs are evaluated from the functional design.\n\n");Person selected=world.InspectPerson(selectedPerson);if(selected!=null){s.Append(selected.name).Append('\n').Append(world.GeneSummary(selected)).Append('\n');LifeDesign d=world.Design(selected.designId);if(d!=null)s.Append(world.CapabilitySummary(d));}
            }
            // The text height is at least 300, or its preferred height plus 28 when that is
            // larger, which sets how far the report can scroll.
            worldSystemsText059.text=s.ToString();worldSystemsText059.rectTransform.sizeDelta=new Vector2(812,Mathf.Max(300,worldSystemsText059.preferredHeight+28));
        }
    }
}
