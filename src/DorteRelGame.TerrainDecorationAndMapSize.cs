/*
 * Draws and refreshes what sits on and over the terrain, and runs the world-size and
 * creature-behaviour menus. Decorate calls HabitatDetails and, on forest tiles, LandscapeTree (via
 * ForestForm and TreeParts) to turn one tile's state into named blocks; fixed per-tile hashes of
 * coordinates and world.seed keep placement stable across rebuilds. The brush outline, the
 * far-view overview mesh and streamed terrain chunks each rebuild only when cached keys change,
 * and StreamLargeTerrain builds at most one chunk per frame. CheckMapMemory and MapSizeMenu share
 * one per-tile memory estimate and one device budget, so both screens accept and refuse the same
 * sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
namespace DorteRel.Reborn
{
    public partial class DorteRelGame : MonoBehaviour
    {
        /// <summary>
        /// Because &amp; binds looser than +, h is (x*17+z*31+seed)&amp;255, always 0..255; for
        /// x=2, z=1, seed 0 it is 65, which fails both h%9 and h%7, so that tile gets no tuft and
        /// no rock. Habitat details are added first. A burning tile shows only flames and returns.
        /// Meat and hide still appear on ash before the ash return. Farms take their own path.
        /// Otherwise at most one ground feature is picked, by ground type and h.
        /// </summary>
        private void Decorate(Transform root,int x,int z,float y,Tile tile){int h=x*17+z*31+world.seed&255;Vector3 pos=new Vector3(x,y,z);HabitatDetails(x,z,y,tile,delegate(Vector3 p,Vector3 s,Color32 c,string n){Block(root,n,p,s,c);});if(tile.burn>0){GameObject f=Block(root,"Flame",pos+new Vector3(0,.38f,0),new Vector3(.38f,.76f,.38f),C(238,105,37));GameObject cr=Block(root,"Flame core",pos+new Vector3(.09f,.22f,.1f),new Vector3(.28f,.42f,.28f),C(255,203,73));f.AddComponent<FlamePulse>().game=this;cr.AddComponent<FlamePulse>().game=this;return;}if(tile.meat>.1f)Block(root,"Meat",pos+new Vector3(.18f,.1f,.15f),new Vector3(.32f,.2f,.27f),C(144,69,55));if(tile.hideStock>=1f)Block(root,"Animal hide",pos+new Vector3(-.22f,.045f,.18f),new Vector3(.32f,.07f,.27f),C(150,105,67));if(tile.ash>0)return;if(tile.farm){FarmDecoration(root,pos,tile);return;}if(tile.channel)Block(root,"Water channel",pos+Vector3.up*.022f,new Vector3(.85f,.025f,.18f),tile.wet>0?C(86,149,180):C(122,100,73));if(tile.stump>0)Block(root,"Stump",pos+Vector3.up*.12f,new Vector3(.27f,.24f,.27f),C(137,97,62));if(tile.sticks>=1f)Block(root,"Asset FallenLog",pos+new Vector3(-.24f,.065f,.23f),new Vector3(.34f,.13f,.14f),C(135,96,55));if(tile.fibre>=1f&&h%3==0)Block(root,"Plant fibre",pos+new Vector3(.22f,.09f,.28f),new Vector3(.1f,.18f,.1f),C(133,159,83));if(tile.ground==Ground.Forest&&tile.wood>0)LandscapeTree(root,x,z,pos);else if(tile.ground==Ground.Stone&&h%7==0)Block(root,"Rock",pos+Vector3.up*.16f,new Vector3(.57f,.32f,.47f),C(112,120,122));else if(tile.ground==Ground.Grass&&h%9==0){Block(root,"Grass tuft",pos+new Vector3(.17f,.12f,0),new Vector3(.1f,.24f,.08f),C(78,130,63));if(h%2==0)Block(root,"Flower",pos+new Vector3(.17f,.26f,0),new Vector3(.16f,.08f,.15f),h%4==0?C(245,211,101):C(224,157,177));}else if(tile.ground==Ground.Sand&&h%17==0)Block(root,"Pebble",pos+Vector3.up*.04f,new Vector3(.19f,.08f,.14f),C(184,165,125));}
        /// <summary>
        /// The mesh is marked dynamic and shared with the filter, so UpdateBrushMarker can refill
        /// it in place. The marker stays hidden until the first update.
        /// </summary>
        private void CreateBrushMarker(){marker=new GameObject("Brush outline");brushMesh=new Mesh();brushMesh.MarkDynamic();marker.AddComponent<MeshFilter>().sharedMesh=brushMesh;marker.AddComponent<MeshRenderer>().sharedMaterial=LandscapeMaterial(false);marker.SetActive(false);}
        /// <summary>
        /// The rebuild is skipped when cell, size, tool and design match and the revision key
        /// (world revision plus counts of life and huts) is unchanged; on grids over 240 a changed
        /// key is also ignored for 0.1 s. Radius is brush-1 (0 for single-cell tools) over a disc:
        /// brush 3 gives r=2 and 13 cells. Each in-bounds cell gets four 0.07-wide strips framing a
        /// 0.96 square just above the ground, green when PlacementIssue returns null, red
        /// otherwise.
        /// </summary>
        private void UpdateBrushMarker(int cell){marker.SetActive(true);int revision=world.revision+world.life.Count*17+world.huts.Count*31;if(brushCell==cell&&brushSize==brush&&brushTool==selected&&brushDesign==activeDesign&&(brushRevision==revision||(world.GridSize>240&&Time.unscaledTime<brushRefreshAt)))return;brushRefreshAt=Time.unscaledTime+.1f;brushDesign=activeDesign;brushCell=cell;brushSize=brush;brushRevision=revision;brushTool=selected;SurfaceMesh m=new SurfaceMesh();int r=brush-1;if(SingleCellTool(selected))r=0;for(int dz=-r;dz<=r;dz++)for(int dx=-r;dx<=r;dx++)if(dx*dx+dz*dz<=r*r){int x=world.GridX(cell)+dx,z=world.GridZ(cell)+dz;if(x>=0&&z>=0&&x<world.GridSize&&z<world.GridSize){int id=world.GridId(x,z);Color32 c=world.PlacementIssue(selected,id,activeDesign)==null?C(167,240,122):C(242,86,67);float y=world.Height(id)+.055f,l=x-.48f,h=x+.48f,b=z-.48f,f=z+.48f;BrushQuad(m,l,b,h,b+.07f,y,c);BrushQuad(m,l,f-.07f,h,f,y,c);BrushQuad(m,l,b,l+.07f,f,y,c);BrushQuad(m,h-.07f,b,h,f,y,c);}}
        // Clear runs before the new arrays are set so the new triangle indices never point past an
        // old, shorter vertex list.
        brushMesh.Clear();brushMesh.SetVertices(m.v);brushMesh.SetColors(m.colors);brushMesh.SetTriangles(m.tri,0);brushMesh.RecalculateNormals();brushMesh.RecalculateBounds();}
        /// <summary>
        /// Lays one flat quad at height y spanning l..r in x and b..f in z, corners passed in a
        /// fixed order.
        /// </summary>
        private void BrushQuad(SurfaceMesh m,float l,float b,float r,float f,float y,Color32 colour){m.Quad(new Vector3(l,y,b),new Vector3(l,y,f),new Vector3(r,y,f),new Vector3(r,y,b),colour);}
        private void UpdateLandscapeEffects(){UpdateWeatherPresentation061();}
        /// <summary>
        /// x/6 and z/6 make each 6×6 block share one form, and Abs keeps idx in 0..5, matching the
        /// name table in LandscapeTree (1 and 5 are the narrow forms). Tiles without climate data
        /// use idx as is. Taiga and alpine only get 1 or 5, rainforest 4 or 0, birch groves 2, and
        /// other biomes turn 1 and 5 into 0. For x=7, z=3, seed 0, idx is 71%6=5.
        /// </summary>
        private int ForestForm(int x,int z){int idx=Mathf.Abs((x/6*71+z/6*139+world.seed)%6);if(!world.tiles[world.GridId(x,z)].climateReady061)return idx;RegionalBiome b=BiomeAt(x,z);if(b==RegionalBiome.Taiga||b==RegionalBiome.Alpine)return idx%2!=0?5:1;if(b==RegionalBiome.Rainforest)return idx%2!=0?4:0;if(b==RegionalBiome.BirchGrove)return 2;return(idx==1||idx==5)?0:idx;}
        /// <summary>
        /// v reuses Decorate's hash modulo 7, so it runs 0..6. Base height is 1.52 plus 0..7 steps
        /// of 0.045 (up to 1.835); variants 1, 2, 3 and 6 then rescale it. Example: x=1, z=0, seed
        /// 0 gives step 7 and v=17%7=3, so height 1.835×0.9 and width 1.2×1.15. The single part is
        /// centred at half height so its base meets the ground.
        /// </summary>
        private void TreeParts(int x,int z,Action<Vector3,Vector3,Color32,string> part){int idx=ForestForm(x,z),v=(x*17+z*31+world.seed&255)%7;bool narrow=idx==1||idx==5;float h=1.52f+Mathf.Abs((x*7+z*13)&7)*.045f,w=narrow?1.02f:1.2f;if(v==1){h*=1.15f;w*=.88f;}if(v==2)w*=1.15f;if(v==3){w*=1.15f;h*=.9f;}if(v==6){h*=.66f;w*=.66f;}part(new Vector3(0,h*.5f,0),new Vector3(w,h,w),C(255,255,255),"Asset "+(narrow?"Pine":"Broadleaf")+v);}
        /// <summary>
        /// The tree node is parented without keeping world position, so the parts from TreeParts
        /// sit in its local space around the tile position.
        /// </summary>
        private Transform LandscapeTree(Transform root,int x,int z,Vector3 position){Transform tree=new GameObject("Tree - "+new[]{"Oak","Fir","Birch","Golden broadleaf","Cedar","Blue spruce"}[ForestForm(x,z)]).transform;tree.SetParent(root,false);tree.localPosition=position;TreeParts(x,z,delegate(Vector3 p,Vector3 s,Color32 c,string n){Block(tree,n,p,s,c);});return tree;}
        /// <summary>
        /// A second hash (47, 97) keeps these details independent of Decorate's choices. Burning,
        /// ash, farm and water tiles get nothing. Stone asset height grows 0.075 per elevation
        /// step. Iron, copper and tin switch to their "1" asset once stock reaches 4. Shrub,
        /// wildflowers and grass are tried in that order, so a tile gets at most one of them.
        /// </summary>
        private void HabitatDetails(int x,int z,float y,Tile tile,Action<Vector3,Vector3,Color32,string> part){int h=x*47+z*97+world.seed&255;Vector3 pos=new Vector3(x,y,z);if(tile.burn>0||tile.ash>0||tile.farm||tile.ground==Ground.Water)return;RegionalBiome b=BiomeAt(x,z);if(b==RegionalBiome.Dunes&&h%23==0)part(pos+new Vector3(.12f,.4f,.12f),new Vector3(.49f,.8f,.33f),C(255,255,255),"Asset Cactus");Color32 m=C(255,255,255);if(b==RegionalBiome.Wetland&&h%5==0)for(var n=0;n<3;n++)part(pos+new Vector3(.18f+n*.08f,.25f,.22f),new Vector3(.035f,.5f,.035f),C(110,137,75),"Reed");if(b==RegionalBiome.Savannah&&h%7==0)part(pos+new Vector3(.25f,.13f,.25f),new Vector3(.24f,.26f,.2f),C(177,163,91),"Dry grass tuft");if(tile.ground==Ground.Stone&&h%3==0){float q=.4f+tile.elevation*.075f;part(pos+new Vector3(0,q*.5f,0),new Vector3(.65f,q,.6f),m,"Asset Stone"+h%6);}if(tile.ironStock>=1)part(pos+new Vector3(.2f,.19f,-.18f),new Vector3(.46f,.38f,.42f),m,"Asset Iron"+(tile.ironStock>=4?1:0));if(tile.oreStock>=1)part(pos+new Vector3(-.2f,.19f,-.1f),new Vector3(.47f,.38f,.43f),m,"Asset Copper"+(tile.oreStock>=4?1:0));if(tile.tinStock>=1)part(pos+new Vector3(-.16f,.16f,.23f),new Vector3(.38f,.32f,.35f),m,"Asset Tin"+(tile.tinStock>=4?1:0));if(tile.clayStock>=1)part(pos+new Vector3(.28f,.055f,.2f),new Vector3(.24f,.11f,.23f),C(183,135,94),"Clay deposit");if(tile.stones>=1)part(pos+new Vector3(.25f,.065f,-.25f),new Vector3(.18f,.13f,.18f),m,"Asset Stone0");if(tile.ground==Ground.Grass||tile.ground==Ground.Forest){if(h%11==0)part(pos+new Vector3(.2f,.19f,.2f),new Vector3(.45f,.38f,.36f),m,"Asset Shrub");else if(h%19==0)part(pos+new Vector3(.14f,.17f,.18f),new Vector3(.32f,.34f,.23f),m,"Asset Wildflowers");else if(h%13==0)part(pos+new Vector3(.22f,.16f,.21f),new Vector3(.2f,.32f,.2f),m,"Asset Grass");}}
        /// <summary>
        /// Samples terrain height plus 0.3 under the point. It counts as visible when it is in
        /// front of the camera and within a 10% margin past each viewport edge.
        /// </summary>
        private bool ActorInView(float x,float z){Vector3 p=cam.WorldToViewportPoint(new Vector3(x,world.Height(world.GridCell(x,z))+.3f,z));return p.z>0&&p.x>-.1f&&p.x<1.1f&&p.y>-.1f&&p.y<1.1f;}
        /// <summary>
        /// A null overview makes the next UpdateOverview rebuild with no throttle, and streamFrame
        /// -1 lets streaming run again this same frame.
        /// </summary>
        private void ResetLargeTerrain(){ResetLifeOverview();overview=null;overviewMesh=null;overviewRevision=int.MinValue;overviewNext=0f;editChunks.Clear();streamCursor=0;streamFrame=-1;chunkCheckAt=0f;streamWanted.Clear();streamSet.Clear();streamRemove.Clear();}
        /// <summary>
        /// An unknown key does nothing. The root is deactivated first because Destroy only takes
        /// effect later in the frame. Both meshes leave generatedMeshes before they are destroyed.
        /// </summary>
        private void RemoveTerrainChunk(int key){TerrainChunk chunk;if(!chunks.TryGetValue(key,out chunk))return;chunk.root.SetActive(false);Destroy(chunk.root);generatedMeshes.Remove(chunk.land);generatedMeshes.Remove(chunk.water);Destroy(chunk.land);Destroy(chunk.water);chunks.Remove(key);}
        /// <summary>
        /// Samples the same block centres UpdateOverview draws and folds ground, farm, ash and wood
        /// flags into a wrapping hash; owner ids are mixed in only while borders and nations are
        /// on. A change in the stamp is what lets a revision change force a new overview mesh.
        /// </summary>
        private int OverviewStamp(int step){unchecked{int stamp=17+(showBorders&&world.rules.nations?2:0);for(int z=0;z<world.GridSize;z+=step)for(int x=0;x<world.GridSize;x+=step){int maxX=Mathf.Min(x+step,world.GridSize),maxZ=Mathf.Min(z+step,world.GridSize),id=world.GridId((maxX+x-1)/2,(maxZ+z-1)/2);Tile t=world.tiles[id];stamp=stamp*31+(int)t.ground+(t.farm?8:0)+(t.ash>0?16:0)+(t.wood>0?32:0);if(showBorders&&world.rules.nations&&world.territory!=null)stamp=stamp*31+world.territory[id];}return stamp;}}
        /// <summary>
        /// Nothing is done while revision and border settings are unchanged. Once one changes,
        /// rebuilds still wait at least 1 s unless no overview exists. step keeps about 160 blocks
        /// per side: a 400 grid gives step 3. Each block is one quad at -0.08 coloured from its
        /// centre tile. Wooded forest adds a diamond canopy whose half-width is 0.28 of the block's
        /// shorter side (0.84 for step 3). The old mesh is destroyed before the new one is
        /// assigned.
        /// </summary>
        private void UpdateOverview(){if(overview!=null&&overviewRevision==world.revision&&overviewBorders==showBorders&&overviewNationRules==world.rules.nations)return;if(overview!=null&&Time.unscaledTime<overviewNext)return;overviewNext=Time.unscaledTime+1f;overviewRevision=world.revision;overviewBorders=showBorders;overviewNationRules=world.rules.nations;int step=Mathf.CeilToInt(world.GridSize/160f);int stamp=OverviewStamp(step);if((overview!=null)&&stamp==overviewStamp){return;}overviewStamp=stamp;var m=new SurfaceMesh();for(int z=0;z<world.GridSize;z+=step)for(int x=0;x<world.GridSize;x+=step){int maxX=Mathf.Min(x+step,world.GridSize),maxZ=Mathf.Min(z+step,world.GridSize),id=world.GridId((maxX+x-1)/2,(maxZ+z-1)/2);Tile t=world.tiles[id];Color32 c=BiomeColor(world.GridX(id),world.GridZ(id),t);if(t.farm)c=C(128,91,58);if(t.ash>0)c=C(80,71,63);if(showBorders&&world.rules.nations){Nation overviewOwner=world.NationAt(id);if(overviewOwner!=null)c=Color.Lerp(c,WorldState.NationColor(overviewOwner.color),.55f);}float y=-.08f;m.Quad(new Vector3(x-.5f,y,z-.5f),new Vector3(x-.5f,y,maxZ-.5f),new Vector3(maxX-.5f,y,maxZ-.5f),new Vector3(maxX-.5f,y,z-.5f),c);if(t.ground==Ground.Forest&&t.wood>0){float cx=(x+maxX-1)*.5f,cz=(z+maxZ-1)*.5f,r=Mathf.Min(maxX-x,maxZ-z)*.28f,cy=y+.035f;Color32 canopy=Color.Lerp(c,C(37,81,45),.65f);m.Quad(new Vector3(cx-r,cy,cz),new Vector3(cx,cy,cz+r),new Vector3(cx+r,cy,cz),new Vector3(cx,cy,cz-r),canopy);}}if(overview==null){overview=new GameObject("Planet overview LOD");overview.transform.SetParent(landscape,false);overview.AddComponent<MeshFilter>();overview.AddComponent<MeshRenderer>().sharedMaterial=terrainMat;}if(overviewMesh!=null){generatedMeshes.Remove(overviewMesh);Destroy(overviewMesh);}overviewMesh=m.Bake();generatedMeshes.Add(overviewMesh);overview.GetComponent<MeshFilter>().sharedMesh=overviewMesh;}
        /// <summary>
        /// Runs once per frame. Far zoom shows only the overview and drops every chunk. Otherwise
        /// the wanted range reaches one extra Chunk past the view, snapped to chunk origins whose
        /// GridId is the key, and chunks outside it are removed. Per frame at most one chunk is
        /// built: first the missing chunk nearest focus, else an edited chunk (up to four queue
        /// entries visited, all dequeued), else every 0.05 s up to four loaded chunks in
        /// round-robin order. The cursor is wrapped back to 0 past a million so it never overflows.
        /// </summary>
        private void StreamLargeTerrain(){if(streamFrame==Time.frameCount)return;streamFrame=Time.frameCount;if(zoom>55||cam.aspect*zoom>100){editChunks.Clear();UpdateOverview();overview.SetActive(true);streamRemove.Clear();foreach(int existingOverview in chunks.Keys)streamRemove.Add(existingOverview);foreach(int key in streamRemove)RemoveTerrainChunk(key);return;}if(overview!=null)overview.SetActive(true);float rx=zoom*cam.aspect+Chunk,rz=zoom*1.7f+Chunk;int startX=Mathf.Max(0,Mathf.FloorToInt((focus.x-rx)/Chunk)*Chunk),endX=Mathf.Min(world.GridSize-1,Mathf.FloorToInt((focus.x+rx)/Chunk)*Chunk),startZ=Mathf.Max(0,Mathf.FloorToInt((focus.z-rz)/Chunk)*Chunk),endZ=Mathf.Min(world.GridSize-1,Mathf.FloorToInt((focus.z+rz)/Chunk)*Chunk);streamWanted.Clear();streamSet.Clear();for(int z=startZ;z<=endZ;z+=Chunk)for(int x=startX;x<=endX;x+=Chunk){int key=world.GridId(x,z);streamWanted.Add(key);streamSet.Add(key);}streamRemove.Clear();foreach(int existing in chunks.Keys)if(!streamSet.Contains(existing))streamRemove.Add(existing);foreach(int key in streamRemove)RemoveTerrainChunk(key);int built=0;for(int i=0;i<1;i++){int wanted=-1;float bestDistance=float.MaxValue;foreach(int key in streamWanted)if(!chunks.ContainsKey(key)){float dx=world.GridX(key)+Chunk*.5f-focus.x,dz=world.GridZ(key)+Chunk*.5f-focus.z,distance=dx*dx+dz*dz;if(distance<bestDistance){bestDistance=distance;wanted=key;}}if(wanted<0)break;BuildTerrainChunk(world.GridX(wanted),world.GridZ(wanted));built++;}if(built==0&&editChunks.Count>0){streamRemove.Clear();foreach(int key in editChunks){if(streamRemove.Count>=4)break;streamRemove.Add(key);if(chunks.ContainsKey(key)&&streamSet.Contains(key)&&BuildTerrainChunk(world.GridX(key),world.GridZ(key))){built++;break;}}foreach(int key in streamRemove)editChunks.Remove(key);}if(built==0&&Time.unscaledTime>=chunkCheckAt){chunkCheckAt=Time.unscaledTime+.05f;for(int i=0;i<4&&built<1&&streamWanted.Count>0;i++){int key=streamWanted[streamCursor++%streamWanted.Count];if(chunks.ContainsKey(key)&&BuildTerrainChunk(world.GridX(key),world.GridZ(key)))built++;}}if(streamCursor>1000000)streamCursor=0;}
        private static long EstimatedWorldBytes(int side)
        {
            // The long casts keep large sides from overflowing: 2048 per side is 4,194,304 tiles ×
            // 1400 = 5,600 MB.
            return (long)side*(long)side*1400L;
        }
        private static long WorldMemoryBudget()
        {
            // systemMemorySize is in megabytes and can be 0 when unknown.
            int mb=SystemInfo.systemMemorySize;
            // The budget is 45% of reported memory, 1024 MB when unknown, and never below 512 MB;
            // the cast truncates, so 8192 MB allows 3686 MB.
            return (long)Math.Max(512.0,mb>0?mb*.45:1024.0)*1024L*1024L;
        }
        /// <summary>
        /// Adds up the estimate for every existing planet plus an optional extra side; extra 0 adds
        /// nothing. Any invalid side fails at once with its own message.
        /// </summary>
        private bool CheckMapMemory(UniverseData u,int extra=0)
        {
            long needed=0;
            foreach(PlanetSlot p in u.planets)
            {
                int side=p.setup.GridSize;
                if(!PlanetSetup.ValidMapSize(side)){MapError("Invalid map dimensions.");return false;}
                needed+=EstimatedWorldBytes(side);
            }
            if(extra>0)
            {
                if(!PlanetSetup.ValidMapSize(extra)){MapError("Invalid map dimensions.");return false;}
                needed+=EstimatedWorldBytes(extra);
            }
            if(needed<=WorldMemoryBudget())return true;
            MapError("These worlds need about "+(needed/(1024L*1024L)).ToString()+" MB of working memory. Reduce dimensions or planet count for this device.");
            return false;
        }
        /// <summary>
        /// Inside an open menu the message goes to the wizard notice when one exists; otherwise the
        /// toast text is created before Say.
        /// </summary>
        private void MapError(string message)
        {
            if(menuRoot!=null&&menuRoot.activeSelf)
            {
                if(wizardNotice!=null)wizardNotice.text=message;
                else
                {
                    if(menuToast==null)menuToast=TextAt(menuBody,"",18,gold,20,4,1280,42,TextAnchor.MiddleCenter);
                    Say(message);
                }
            }
            else Say(message);
        }
        /// <summary>
        /// Presets are laid out three per row, 430 apart, and rows step 126 down; the current size
        /// is drawn in the accent colour. side is a fresh local on each pass, so every button's
        /// delegate selects its own preset.
        /// </summary>
        private void MapSizeMenu(int current,Action<int> select,Action back)
        {
            ResetMenuBody();
            TextAt(menuBody,"WORLD DIMENSIONS",42,ink,20,742,1280,62);
            TextAt(menuBody,"Choose a preset or enter your own square map size. Larger maps require more memory and simulation time.",20,dim,20,680,1280,52);
            for(int i=0;i<PlanetSetup.MapSizes.Length;i++)
            {
                int side=PlanetSetup.MapSizes[i];
                B(menuBody,"Preset "+side.ToString(),side.ToString()+" × "+side.ToString()+"\n"+((long)side*side).ToString("N0")+" tiles",20+(i%3)*430,490-(i/3)*126,410,112,delegate{select(side);back();},side==current?accent:card,26);
            }
            TextAt(menuBody,"CUSTOM SIZE (tiles per side)",24,ink,20,304,1250,48);
            // candidate is shared by the edit callback, refresh and the apply button, so all three
            // read the latest typed text.
            string candidate=current.ToString();
            Text summary=TextAt(menuBody,"",19,dim,20,140,1280,86,TextAnchor.UpperLeft);
            Action refresh=delegate
            {
                int size; 
                if(!int.TryParse(candidate,out size)||!PlanetSetup.ValidMapSize(size))
                    summary.text="Enter a whole number of at least 8, within the engine's integer grid range.";
                else
                {
                    // The product is taken in long so a large side cannot wrap the tile count.
                    long tiles=(long)size*size;
                    long bytes=EstimatedWorldBytes(size);
                    summary.text=tiles.ToString("N0")+" tiles · estimated working memory "+(bytes/(1024L*1024L)).ToString()+" MB.\n"+(bytes>WorldMemoryBudget()?"Above the estimated device budget; creation will be blocked.":"No preset ceiling. Actual performance depends on the device.");
                }
            };
            // refresh runs once right away so the summary describes the starting size before any
            // typing.
            Edit(menuBody,candidate,20,239,410,60,delegate(string s){candidate=s;refresh();},10);refresh();
            B(menuBody,"Apply custom","Use custom size",450,239,390,60,delegate
            {
                int size;
                // Only a valid size is applied and the menu closed; anything else just redraws the
                // summary message.
                if(int.TryParse(candidate,out size)&&PlanetSetup.ValidMapSize(size)){select(size);back();}
                else refresh();
            },accent,22);
            B(menuBody,"Back","< Back",20,48,270,65,back,card,22);
        }
        /// <summary>
        /// Each cycle button steps its index modulo the number of labels and redraws the workshop,
        /// so the modulus must match its label array. The sliders write 0.5–2 values straight into
        /// the draft without a redraw.
        /// </summary>
        private void BehaviourControls(Transform r)
        {
            Cycle(r,"Activity cycle",new[]{"Species natural","Day active","Night active","Dawn & dusk"}[draft.activityCycle],606,delegate{draft.activityCycle=(draft.activityCycle+1)%4;RenderWorkshop();});
            Cycle(r,"Preferred habitat",new[]{"Species natural","Forest","Meadow","Shore","Rocky ground","Desert","Snow / cold","Any land"}[draft.habitatPreference],550,delegate{draft.habitatPreference=(draft.habitatPreference+1)%8;RenderWorkshop();});
            Cycle(r,"Temperament",new[]{"Natural","Cautious","Calm","Bold"}[draft.temperament],494,delegate{draft.temperament=(draft.temperament+1)%4;RenderWorkshop();});
            SliderRow(r,"Social reach",draft.sociability,.5f,2,438,delegate(float v){draft.sociability=v;});
            SliderRow(r,"Curiosity",draft.curiosity,.5f,2,382,delegate(float v){draft.curiosity=v;});
            SliderRow(r,"Parental attention",draft.careDrive,.5f,2,326,delegate(float v){draft.careDrive=v;});
            SliderRow(r,"Dependent period",draft.dependencyScale,.5f,2,270,delegate(float v){draft.dependencyScale=v;});
            TextAt(r,"Animals seek their habitat, rest around their activity cycle and meet nearby companions. Food, water and safety come first. Human settlers retain their community routines.",18,dim,794,111,580,130,TextAnchor.MiddleLeft);
        }
    }
}
