/*
 * The households' farms. A resident cultivates who knows crop rotation, whose era farms already
 * (themeEra 2 and later) or whose home archive keeps cultivation. With no workplace, such a
 * resident's work is the household's lots within FarmReach of its home: a ripe lot of the household
 * (or shared cropland, farmHome -1) is harvested, and while the household has fewer than
 * HouseholdLots a free grass or forest cell is cleared (its timber, stone and sticks gathered as
 * work) and sown with the crop CropRules059 picks for the cell and household, taking one seed; a
 * free cell beside fresh water next to the new lot becomes its irrigation channel. The tick grows
 * the crops, waters irrigated lots and reaps them through Harvest.
 */
using System;
using UnityEngine;

namespace DorteRel.Reborn
{
    public partial class WorldState
    {
        const int FarmReach = 2, HouseholdLots = 2;
        /// <summary>The label of a work step on the household's lots.</summary>
        const string FieldLabel = "Work the fields";

        bool Cultivates(Person p, Hut home) => rules.agriculture && home != null && home.hp > 0 && (p.themeEra >= 2 || (p.sectorKnown & 1) != 0 || home.archiveCultivation);

        /// <summary>Free land that can be a lot or a channel: grass or forest with no building, road, farm, channel or fire.</summary>
        bool FreeField(int c)
        {
            Tile t = tiles[c];
            return (t.ground == Ground.Grass || t.ground == Ground.Forest) && !t.farm && !t.channel && t.transport == 0 && t.burn <= 0 && BuildingAt(c) == null;
        }

        /// <summary>The cell of p's field work: a ripe lot, else a lot site while the household has lots to sow; -1 for none.</summary>
        int FieldWork(Person p, Hut home)
        {
            if (!Cultivates(p, home)) return -1;
            int lots = 0, ripe = -1, site = -1, x0 = GridX(home.cell), z0 = GridZ(home.cell);
            for (int z = Math.Max(0, z0 - FarmReach); z <= Math.Min(GridSize - 1, z0 + FarmReach); z++)
                for (int x = Math.Max(0, x0 - FarmReach); x <= Math.Min(GridSize - 1, x0 + FarmReach); x++)
                {
                    int c = GridId(x, z); Tile t = tiles[c];
                    if (t.farm && t.farmHome == home.id) lots++;
                    if (!taskClaims.CanTake(2, c, p.id, time)) continue;
                    if (t.farm && t.farmReady && (t.farmHome == home.id || t.farmHome < 0)) { if (ripe < 0) ripe = c; }
                    else if (site < 0 && FreeField(c) && t.seedStock >= 1) site = c;
                }
            return ripe >= 0 ? ripe : lots < HouseholdLots ? site : -1;
        }

        /// <summary>
        /// One moment of p's field work on the cell: harvests a ripe lot or sows a cleared site.
        /// False when the cell is no field work of p's household, or still has timber, stone or
        /// sticks to clear, which the ordinary gathering takes.
        /// </summary>
        bool Tend(Person p, int cell, Tile t)
        {
            Hut home = HomeById(p.home);
            if (!Cultivates(p, home) || Distance(cell, home.cell) > 2 * FarmReach) return false;
            if (t.farm)
            {
                if (!t.farmReady || t.farmHome != home.id && t.farmHome >= 0) return false;
                Harvest(cell, t); p.action = p.workAction = "Harvesting"; return true;
            }
            if (!FreeField(cell) || t.seedStock < 1 || t.wood >= 2 || t.stones >= 1 || t.sticks >= 1) return false;
            t.farm = true; t.farmHome = home.id; t.farmReady = false; t.crop = 0; t.seedStock -= 1; t.ground = Ground.Grass;
            t.cropKind = CropRules059.NextCrop(t.cropKind, false, cell, home.id); home.archiveCultivation = true;
            for (int k = 0; k < 4; k++) { int n = Neighbour(cell, k); if (n >= 0 && FreeField(n) && DrinkingSource(n)) { tiles[n].channel = true; break; } }
            p.action = p.workAction = "Sowing " + CropName059(cell).ToLowerInvariant(); Visual("Sowing", cell, p.heading, p.id); revision++;
            return true;
        }

        /// <summary>An irrigation channel lies beside the cell.</summary>
        bool Irrigated(int c)
        {
            for (int k = 0; k < 4; k++) { int n = Neighbour(c, k); if (n >= 0 && tiles[n].channel) return true; }
            return false;
        }
    }
}
