/*
 * Builds the start menus for a life-simulation game: a grid of ready-made scenarios, and a
 * five-step wizard that edits a draft star system planet by planet. Scenario and Preset build
 * complete UniverseData values from fixed tables. The wizard keeps its state in universeDraft,
 * wizardPage and wizardPlanet, and Wizard() tears down and rebuilds the whole menu on every
 * change. Every navigation button calls CommitPlanet first, so percentages, requirements and
 * dynamics are normalized before another planet or page is shown. Nested ScrollPage content holds
 * the longer pages.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
namespace DorteRel.Reborn
{
    public partial class DorteRelGame : MonoBehaviour
    {
        /// <summary>
        /// x is At's horizontal argument, so cards sit side by side 434
        /// units apart: i=0 at 18, i=1 at 452 and i=2 at 886, each 416 wide. Index 1 gets the
        /// planet icon, index 0 the void icon, and any other index the science icon.
        /// </summary>
        void MenuChoice(int i,string heading,string desc,Action a){float x=18+i*434;RectTransform shell=At(menuBody,heading,x,219,416,360);Button button=Btn(shell,"",a,card);AtlasLargeCard(button);AtlasIcon(shell,"Dark_Ink/"+(i==1?"E11_Planet":i==0?"E18_Void":"E13_Science"),148,204,120,120);AtlasIcon(shell,"D06_Ornamental_Divider",78,175,260,28);TextAt(shell,heading,26,ink,22,116,372,56,TextAnchor.MiddleLeft);TextAt(shell,desc,19,dim,22,40,372,78,TextAnchor.UpperLeft);TextAt(shell,"SELECT  >",17,gold,22,4,372,35,TextAnchor.MiddleLeft);}
        /// <summary>
        /// Fresh planets follow the slot index. For i=3 with 2 stars, the planet is named "World
        /// 4", orbits star 1 at 25 tenths, and has 0 moons. With no stars, star is -1. The seed
        /// comes from Random.Range over ints, so it falls between 1 and 99998.
        /// </summary>
        PlanetSetup NewSetup(int i,int stars){PlanetSetup p=new PlanetSetup{name="World "+(i+1),mapSize=creationMapSize,seed=UnityEngine.Random.Range(1,99999),star=stars==0?-1:i%stars,orbitTenths=10+i*5,moons=i%3};p.RandomChemistry(0);return p;}
        UniverseData Preset(int index) {
            // The two tables are indexed in parallel by preset. The last entry has no stars and no
            // planets, so active becomes -1 for that empty system. An index outside 0–5 throws.
            int[] stars={1,1,2,1,4,0};int[] planets={1,2,3,5,8,0};
            var u=new UniverseData{stars=stars[index],name=SystemNames[index],active=planets[index]>0?0:-1};
            // The first planet is always habitable, and in preset 1 every planet is. The others
            // get map 23 and a second RandomChemistry(0) call after their habitability is known.
            for(int i=0;i<planets[index];i++){var p=NewSetup(i,u.stars);p.habitable=(i==0||index==1);p.map=p.habitable?0:23;if(!p.habitable)p.RandomChemistry(0);u.planets.Add(new PlanetSlot{setup=p});}
            ApplyProbability(u);
            return u;
        }
        UniverseData Scenario(int index){
            // Scenarios 9 and 10 start from the two- and three-planet presets. All other scenarios
            // start from the single-planet preset 0.
            int archetype=index==10?2:index==9?1:0;var u=Preset(archetype);u.name=ScenarioNames[index];
            // There is one terrain entry per scenario index 0–11. A larger index throws here.
            int[] terrain={0,7,12,3,9,11,5,7,10,2,1,0};
            // The society is copied by a JSON round trip, so each planet gets its own instance
            // rather than a shared reference to creationSociety. habitable is assigned again after
            // MatchLife, so the scenario's choice stands, and index 11 stays uninhabited. Every
            // planet gets the same fresh population array, even planets in multi-world scenarios.
            foreach(var slot in u.planets){var p=slot.setup;p.society=JsonUtility.FromJson<SocietySetup>(JsonUtility.ToJson(creationSociety));p.map=terrain[index];p.mapSize=creationMapSize;p.habitable=index!=11;p.requirements.waterMin=5;p.MatchLife();p.habitable=index!=11;p.population=new int[(int)Species.Count];
                if(index==0){p.population[0]=8;p.population[1]=12;p.population[3]=10;p.population[4]=8;p.population[2]=2;}
                else if(index==1){p.population[1]=25;p.population[2]=5;p.population[5]=24;p.population[10]=4;}
                else if(index==2){p.population[3]=24;p.population[11]=20;p.population[4]=18;}
                else if(index==3){p.population[0]=12;p.population[4]=12;p.population[5]=12;}
                else if(index==4){p.temperature=-8;p.requirements.tempMin=-25;p.population[0]=8;p.population[1]=12;p.population[6]=2;}
                else if(index==5){p.map=1;WorldState.ConfigureEra(p,2);}
                else if(index==6){p.population[0]=18;p.population[11]=14;p.population[4]=12;}
                else if(index==7){p.population[1]=18;p.population[5]=18;p.population[7]=12;p.population[6]=3;p.population[10]=3;}
                else if(index==8){p.temperature=38;p.population[0]=8;p.population[5]=12;p.population[9]=8;}
                else if(index==9||index==10){p.population[0]=8;p.population[1]=10;p.population[3]=10;}
                // A habitable planet whose chosen terrain gives less than the 5% water minimum
                // falls back to map 0. The living start turns on only when some population was
                // set.
                if(p.habitable&&PlanetMaps.WaterPercent(p)<p.requirements.waterMin)p.map=0;p.autoLivingStart=p.Total>0;
                // Counts are rescaled to the planet's grid size only after the map and size are
                // final.
                if(p.autoLivingStart)p.population=WorldState.ScaleStartingPopulation(p.population,p.GridSize);
            }return u;
        }
        void ScenarioMenu(){
            ResetMenuBody();TextAt(menuBody,"LET LIFE BEGIN",42,ink,20,900-175,900,72,TextAnchor.MiddleLeft);
            B(menuBody,"People settings","People & traits",1280-270,900-159,290,48,()=>SocietyMenu(creationSociety,ScenarioMenu),card,20);
            TextAt(menuBody,"Choose an ecosystem, era or historical start. Population and habitat regions scale with map size. Every map uses a fresh seed.",20,dim,20,900-223,1280,45,TextAnchor.MiddleLeft);
            for(int i=0;i<ScenarioNames.Length;i++){
                // Cards fill three columns 433 apart and up to four rows from the top down. Row 0
                // sits at y 535 and row 3 at y 145. Copying i into n gives each button's closure
                // its own index.
                int n=i;int col=i%3,row=i/3;RectTransform shell=At(menuBody,"Scenario",20+col*(413+20),145+(3-row)*130,413,115);
                // The scenario is built at click time, so every start draws new seeds.
                Button button=Btn(shell,"",()=>StartUniverse(Scenario(n),false),card);AtlasLargeCard(button);
                AtlasIcon(shell,"Dark_Ink/"+(i==9||i==10?"E10_Star":i==11?"E18_Void":i==4?"E05_Winter":"K01_Life"),18,31,52,52);
                TextAt(shell,ScenarioNames[i],23,ink,82,53,316,47,TextAnchor.MiddleLeft);
                TextAt(shell,i==9||i==10?"Multiple worlds":i==11?"Uninhabited world":"Ready-to-play ecosystem",16,dim,82,12,316,39,TextAnchor.MiddleLeft);
            }
            // The size picker writes back into creationMapSize and then returns to this menu.
            B(menuBody,"Back","< Foundations",20,48,230,65,ProbabilityMenu,card,21);B(menuBody,"Size",MapSizeLabel(creationMapSize),260,48,270,65,()=>MapSizeMenu(creationMapSize,n=>creationMapSize=n,ScenarioMenu),card,19);
            B(menuBody,"Historical","THEMED STARTS >",540,48,375,65,HistoricalMenu,accent,21);
            B(menuBody,"Eras","STARTING ERAS >",925,48,375,65,EraMenu,accent,21);
        }
        /// <summary>
        /// The null check lets callers post a notice even when no wizard label exists yet.
        /// </summary>
        void Notice(string t){ if(wizardNotice!=null) wizardNotice.text=t; }
        void Number(Transform r,string title,int value,int min,int max,float x,float y,float w,Action<int> set) {
            TextAt(r,title,18,dim,x,y+38,w,29,TextAnchor.MiddleLeft);
            // Input that does not parse is ignored and the old value stays. Parsed input is
            // clamped, so typing 500 into a 0–3 field stores 3.
            Edit(r,value.ToString(),x,y,w,38,s=>{if(int.TryParse(s,out int n))set(Mathf.Clamp(n,min,max));},9);
        }
        RectTransform ScrollPage(float height){
            // Pages 1–3 share the bottom strip with planet navigation, so their viewport is 450
            // tall instead of 548.
            float h=wizardPage>0&&wizardPage<4?450:548;
            RectTransform view=At(menuBody,"Scroll viewport",20,112,1280,h);Fill(view,new Color(0,0,0,0),true);view.gameObject.AddComponent<RectMask2D>();
            ScrollRect scroll=view.gameObject.AddComponent<ScrollRect>();scroll.viewport=view;scroll.horizontal=false;scroll.vertical=true;scroll.movementType=ScrollRect.MovementType.Clamped;scroll.scrollSensitivity=55;
            // The content is anchored and pivoted to the top with a fixed height. Scrolling
            // therefore begins at the top and stops at both ends.
            RectTransform content=Rect(view,"Scroll content",new Vector2(0,1),new Vector2(1,1),Vector2.zero,Vector2.zero);content.pivot=new Vector2(.5f,1);content.anchoredPosition=Vector2.zero;content.sizeDelta=new Vector2(0,height);scroll.content=content;
            RectTransform bar=At(menuBody,"Wizard scroll bar",1304,112,10,h);Image track=Fill(bar,wood,true);Scrollbar slider=bar.gameObject.AddComponent<Scrollbar>();slider.direction=Scrollbar.Direction.BottomToTop;
            RectTransform handle=Rect(bar,"Handle",Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero);slider.targetGraphic=Fill(handle,accent,true);slider.handleRect=handle;AtlasScrollbar(slider,track);
            scroll.verticalScrollbar=slider;scroll.verticalScrollbarVisibility=ScrollRect.ScrollbarVisibility.AutoHide;return content;
        }
        void ResizeDraft(int count){
            while(universeDraft.planets.Count<count)universeDraft.planets.Add(new PlanetSlot{setup=NewSetup(universeDraft.planets.Count,universeDraft.stars)});
            while(universeDraft.planets.Count>count)universeDraft.planets.RemoveAt(universeDraft.planets.Count-1);
            // The clamp keeps wizardPlanet valid after shrinking. With zero planets it becomes 0,
            // which the wizard guards before indexing.
            ApplyProbability(universeDraft);wizardPlanet=Mathf.Clamp(wizardPlanet,0,Mathf.Max(0,count-1));
        }
        /// <summary>
        /// When the star count drops from 3 to 2, a planet on star 2 moves to star 1. A planet at
        /// -1 from a starless system moves to star 0 once a star is added.
        /// </summary>
        void FixStars(){ foreach(var slot in universeDraft.planets)slot.setup.star=universeDraft.stars==0?-1:Mathf.Clamp(slot.setup.star,0,universeDraft.stars-1); }
        void Wizard(){
            ResetMenuBody();string[] steps={"SYSTEM","COMPOSITION","MAP","ECOSYSTEM","REVIEW"};string[] stepIcons={"E10_Star","E13_Science","E11_Planet","K01_Life","U03_Information"};
            TextAt(menuBody,"CUSTOM START",37,ink,20,752,1280,56,TextAnchor.MiddleLeft);
            for(int i=0;i<5;i++){int step=i;
                // Steps 1–3 need a planet to edit. The current planet is committed before
                // switching.
                B(menuBody,"Step",(i+1)+"  "+steps[i],20+i*258,691,248,47,()=>{if(step>0&&step<4&&universeDraft.planets.Count==0){Notice("Add a planet first.");return;}CommitPlanet();wizardPage=step;Wizard();},i==wizardPage?accent:card,18);
                AtlasIcon(menuBody,"Dark_Ink/"+stepIcons[i],28+i*258,699,27,27);
            }
            wizardNotice=TextAt(menuBody,"",18,gold,20,75,1280,32,TextAnchor.MiddleLeft);
            // Going back onto a planet page with no planets falls through to the system page.
            B(menuBody,"Back","< Back",20,13,180,57,()=>{CommitPlanet();if(wizardPage==0){MainMenu();return;}wizardPage--;if(wizardPage>0&&universeDraft.planets.Count==0)wizardPage=0;Wizard();},card,20);
            B(menuBody,"Next",wizardPage==4?"Create universe":"Next >",1060,13,240,57,()=>{CommitPlanet();if(wizardPage==4){LaunchDraft();return;}
                // With no planets, Next jumps straight to review. From the ecosystem page it moves
                // to the next planet's composition page, so pages 1–3 repeat for each world before
                // review.
                if(wizardPage==0&&universeDraft.planets.Count==0)wizardPage=4;else if(wizardPage==3&&wizardPlanet+1<universeDraft.planets.Count){wizardPlanet++;wizardPage=1;}else wizardPage++;Wizard();},accent,20);
            if(wizardPage==0){SystemPage();return;}
            if(wizardPage==4){ReviewPage();return;}
            // This guards pages 1–3 being reached directly without a planet. It redraws as the
            // system page.
            if(universeDraft.planets.Count==0){wizardPage=0;Wizard();return;}
            var p=universeDraft.planets[wizardPlanet].setup;PlanetSelector();
            TextAt(menuBody,"EDITING: "+p.name,19,ink,230,16,550,50,TextAnchor.MiddleLeft);
            // Adding count-1 before the modulo keeps the index non-negative: with 3 planets,
            // planet 0 wraps to 2.
            B(menuBody,"Previous planet","< Planet",785,13,126,57,()=>{CommitPlanet();wizardPlanet=(wizardPlanet+universeDraft.planets.Count-1)%universeDraft.planets.Count;Wizard();},card,16);
            B(menuBody,"Next planet","Planet >",920,13,126,57,()=>{CommitPlanet();wizardPlanet=(wizardPlanet+1)%universeDraft.planets.Count;Wizard();},card,16);
            if(wizardPage==1)CompositionPage(p);else if(wizardPage==2)MapPage(p);else EcosystemPage(p);
        }
        void CommitPlanet(){
            // Without a draft or a planet there is nothing to normalize.
            if(universeDraft==null||universeDraft.planets.Count==0)return;
            // The clamp keeps a stale wizardPlanet from indexing past the list.
            var p=universeDraft.planets[Mathf.Clamp(wizardPlanet,0,universeDraft.planets.Count-1)].setup;
            PlanetSetup.Normalize(p.gases);PlanetSetup.Normalize(p.minerals);p.requirements.Validate();p.ValidateDynamics();
            if(string.IsNullOrWhiteSpace(p.name))p.name="World "+(wizardPlanet+1);
        }
        void SystemPage(){
            TextAt(menuBody,"Universe name",20,dim,20,900-284,550,40);Edit(menuBody,universeDraft.name,20,900-332,650,48,s=>universeDraft.name=s,40);
            // The star count stays between 0 and 4. FixStars then brings every planet's host star
            // back into range.
            TextAt(menuBody,"Stars: "+universeDraft.stars,25,ink,20,900-412,280,58);B(menuBody,"Less stars","−",310,900-409,60,50,()=>{universeDraft.stars=Mathf.Max(0,universeDraft.stars-1);FixStars();Wizard();});B(menuBody,"More stars","+",380,900-409,60,50,()=>{universeDraft.stars=Mathf.Min(4,universeDraft.stars+1);FixStars();Wizard();});
            // The planet count stays between 0 and 8.
            TextAt(menuBody,"Planets: "+universeDraft.planets.Count,25,ink,20,900-479,280,58);B(menuBody,"Less planets","−",310,900-476,60,50,()=>{ResizeDraft(Mathf.Max(0,universeDraft.planets.Count-1));Wizard();});B(menuBody,"More planets","+",380,900-476,60,50,()=>{ResizeDraft(Mathf.Min(8,universeDraft.planets.Count+1));Wizard();});
            // A preset replaces the whole draft, including any planets edited so far.
            TextAt(menuBody,"SYSTEM CATALOGUE",19,dim,700,900-284,580,40);for(int i=0;i<SystemNames.Length;i++){int n=i;B(menuBody,"Preset",SystemNames[i],700+(i%2)*300,900-345-(i/2)*76,285,65,()=>{universeDraft=Preset(n);wizardPlanet=0;Wizard();},card,20);}
            TextAt(menuBody,"Up to 4 stars and 8 independent worlds. Each planet has its own map, population and atmosphere. A starless system is allowed.",22,dim,20,215,630,165,TextAnchor.UpperLeft);
            TextAt(menuBody,"Choose a preset or configure the counts yourself. Changing the planet count removes only the last draft planet, not a saved world.",20,dim,700,215,590,165,TextAnchor.UpperLeft);
        }
        void CompositionPage(PlanetSetup p){
            // The 1450-tall content holds this 1000-tall block at y 450. The strip below it is
            // left for DynamicsPanel.
            var scroll=ScrollPage(1450);var copy=At(scroll,"Composition settings",0,450,1280,1000);
            TextAt(copy,"Planet identity",26,ink,0,946,600,48);
            Edit(copy,p.name,0,886,400,48,s=>p.name=s,36);
            Number(copy,"Seed",p.seed,1,999999,420,886,180,n=>p.seed=n);
            Number(copy,"Temperature °C",p.temperature,-150,150,620,886,210,n=>p.temperature=n);
            // Turning habitability on pulls the planet's conditions toward its life profile
            // through MatchLife.
            B(copy,"Habitable",p.habitable?"Habitable: ON":"Habitable: OFF",850,886,410,48,()=>{p.habitable=!p.habitable;if(p.habitable)p.MatchLife();Wizard();},p.habitable?accent:card,21);
            TextAt(copy,"ATMOSPHERE  •  % by gas",22,ink,0,820,620,50);
            TextAt(copy,"CRUST  •  % by element",22,ink,650,820,620,50);
            BuildAtlasComposition(copy,p.gases,0,812,600);BuildAtlasComposition(copy,p.minerals,650,812,600);
            // Seven gases and seven minerals fill two-column grids 302 apart and 78 apart
            // vertically.
            for(int i=0;i<7;i++){int j=i;Number(copy,GasLabel(p,i),p.gases[i],0,100,(i%2)*(285+17),735-(i/2)*78,285,n=>p.gases[j]=n);Number(copy,MineralLabel(p,i),p.minerals[i],0,100,650+(i%2)*(285+17),735-(i/2)*78,285,n=>p.minerals[j]=n);}
            // The eighth mineral takes the fourth-row, second-column slot: 650+302=952 and
            // 735-3×78=501.
            Number(copy,MineralLabel(p,7),p.minerals[7],0,100,952,501,285,n=>p.minerals[7]=n);
            // Normalizing reuses CommitPlanet, the same step that runs whenever the page is left.
            B(copy,"Normalize","Normalize percentages to 100%",0,420,600,50,()=>{CommitPlanet();Wizard();},card);B(copy,"Random chemistry","Randomize composition",650,420,600,50,()=>{p.RandomChemistry(UnityEngine.Random.Range(1,999999));Wizard();},card);
            TextAt(copy,"LIFE REQUIREMENTS  •  configurable environmental profile",22,ink,0,356,1240,50);
            Number(copy,p.probability!=null&&p.probability.randomElements?"Min. respiration gas %":"Minimum oxygen %",p.requirements.oxygenMin,0,100,0,270,235,n=>p.requirements.oxygenMin=n);
            Number(copy,p.probability!=null&&p.probability.randomElements?"Max. waste gas %":"Maximum CO2 %",p.requirements.carbonMax,0,100,250,270,235,n=>p.requirements.carbonMax=n);Number(copy,"Minimum water coverage %",p.requirements.waterMin,0,99,500,270,235,n=>p.requirements.waterMin=n);
            Number(copy,"Minimum temperature °C",p.requirements.tempMin,-150,150,750,270,235,n=>p.requirements.tempMin=n);Number(copy,"Maximum temperature °C",p.requirements.tempMax,-150,150,1000,270,235,n=>p.requirements.tempMax=n);
            // The host-star cycle appears only when stars exist, which also keeps the modulo from
            // dividing by zero.
            B(copy,"Match","Adjust atmosphere and temperature to life",0,112,620,54,()=>{p.MatchLife();Wizard();},accent);if(universeDraft.stars>0)B(copy,"Host star","Host star "+(p.star+1)+"  >",650,112,600,54,()=>{p.star=(p.star+1)%universeDraft.stars;Wizard();},card);
            // The required gas cycles through the seven gas slots 0–6.
            B(copy,"Required gas","Additional required gas: "+GasLabel(p,p.requirements.requiredGas),0,193,620,54,()=>{p.requirements.requiredGas=(p.requirements.requiredGas+1)%7;Wizard();},card);Number(copy,"Minimum additional gas %",p.requirements.requiredGasMin,0,100,650,193,600,n=>p.requirements.requiredGasMin=n);
            TextAt(copy,"Percentages are normalized on leaving this panel. The selected profile controls survival, not creator placement. Water coverage comes from the next map selection. Copper, silicon and aluminium influence ore and clay deposits; other elements are descriptive.",17,dim,0,8,1250,95,TextAnchor.UpperLeft);
            // The panel is drawn on the scroll content rather than on copy, so its coordinates
            // under 450 land below the composition block.
            DynamicsPanel(copy.parent.GetComponent<RectTransform>(),p);
        }
        Color MapColor(Ground g,int e) {
            // Any ground type not listed falls back to a pale near-white.
            Color c=g switch{Ground.Stone=>new Color32(126,130,135,255),Ground.Forest=>new Color32(53,112,64,255),Ground.Grass=>new Color32(119,161,89,255),Ground.Sand=>new Color32(208,186,129,255),Ground.Water=>new Color32(51,104,147,255),_=>new Color32(222,234,240,255)};
            // Each elevation step darkens the color by 4.7%: e=10 gives 47%. From about e=22,
            // Lerp's clamp makes the color black.
            return Color.Lerp(c,Color.black,e*.047f);
        }
        Texture2D MapTexture(PlanetSetup p,int map) {
            // The JSON copy lets a preview try another map without changing the real setup.
            var q=JsonUtility.FromJson<PlanetSetup>(JsonUtility.ToJson(p));q.map=map;var t=new Texture2D(40,40,TextureFormat.RGBA32,false);
            // Each of the 40×40 pixels samples the grid cell under its center. For a grid of 200,
            // x=0 samples cell 2 and x=39 samples cell 197. Min keeps the index below GridSize.
            for(int y=0;y<40;y++)for(int x=0;x<40;x++){int elevation;t.SetPixel(x,y,MapColor(PlanetMaps.Sample(q,Mathf.Min(q.GridSize-1,(int)((x+.5f)*q.GridSize/40)),Mathf.Min(q.GridSize-1,(int)((y+.5f)*q.GridSize/40)),out elevation),elevation));}
            // Point filtering keeps the enlarged preview cells sharp. The texture is kept in
            // menuTextures.
            t.Apply();t.filterMode=FilterMode.Point;menuTextures.Add(t);return t;
        }
        void DynamicsPanel(RectTransform r,PlanetSetup p) {
            TextAt(r,"PLANETARY DYNAMICS",25,ink,0,900-507,1250,48);
            Number(r,"Radius (% of Earth)",p.radiusPercent,30,250,0,900-582,285,n=>p.radiusPercent=n);Number(r,"Surface gravity (%)",p.gravityPercent,20,300,315,900-582,285,n=>p.gravityPercent=n);Number(r,"Pressure (kPa)",p.pressureKpa,0,1000,630,900-582,285,n=>p.pressureKpa=n);Number(r,"Moons (0–3)",p.moons,0,3,945,900-582,285,n=>p.moons=n);
            // Toggling freshwater redraws the wizard so the button label and color update.
            Number(r,"Orbit distance (0.1 AU)",p.orbitTenths,3,50,0,900-662,285,n=>p.orbitTenths=n);Number(r,"Day (sim seconds)",p.daySeconds,20,240,315,900-662,285,n=>p.daySeconds=n);TextAt(r,"Calendar: 365 days / year\n4 seasons per year",17,ink,630,900-675,285,60);B(r,"Freshwater",p.freshwaterOnly?"Freshwater only: ON":"Freshwater only: OFF",945,900-662,285,39,()=>{p.freshwaterOnly=!p.freshwaterOnly;Wizard();},p.freshwaterOnly?accent:card,17);
            // These bounds form the life profile's pressure window, which is checked against
            // pressureKpa.
            Number(r,"Life min pressure (kPa)",p.requirements.pressureMin,0,1000,0,151,285,n=>p.requirements.pressureMin=n);Number(r,"Life max pressure (kPa)",p.requirements.pressureMax,0,1000,315,151,285,n=>p.requirements.pressureMax=n);
            TextAt(r,"Radius changes space appearance; surface map dimensions are chosen separately. Gravity changes walking speed. Pressure is checked against the life profile. Freshwater only uses inland water and scattered coastal springs. Orbital motion is stylized, not an N-body simulation.",18,dim,0,12,1250,125,TextAnchor.UpperLeft);
        }
    }
}
