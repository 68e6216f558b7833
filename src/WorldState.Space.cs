/*
 * The space programme of one world, as UniverseData's missions use it. The world develops
 * spaceflight in stages (spaceStage061): rocketry lets a designated airport launch surveys,
 * stations, resupply and freight, and crewed spaceflight adds colonies. Each stage needs archived
 * modern knowledge and takes steel, components and electronics from the launch site. The
 * traveller members prepare a person for boarding, launch and landing: a reserved colonist walks
 * to the site, a launched one leaves home and job behind, and a migrant drops every id that
 * pointed into the origin world and brings its faith profile along. Milestones are bits of
 * objectives062.completed, each earned once with a chronicle entry, and only while objectives are
 * on. A daily review, while they are on, counts the days the world stays stable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DorteRel.Reborn
{
    public partial class WorldState
    {
        static readonly string[] SpaceStageNames = { "Not started", "Rocketry", "Crewed spaceflight" };
        /// <summary>archiveModern bits a stage needs: aviation and electronics, then computing.</summary>
        static readonly int[] SpaceStageKnowledge = { 0, 512 | 1024, 2048 };

        public Hut LaunchSite061() => huts.Find(h => h.hp > 0 && h.launchSite061);

        public bool DesignateLaunchSite061(Hut site, out string message)
        {
            if (site == null || site.hp <= 0 || site.catalogTool != (int)Tool.StructureAirport) { message = "Select a standing airport."; return false; }
            if (!AirportReady(site.cell)) { message = "The airport needs an attached straight runway."; return false; }
            foreach (Hut h in huts) h.launchSite061 = h == site;
            message = site.name + " is the launch site."; return true;
        }

        public bool AdvanceSpaceResearch061(out string message)
        {
            int next = spaceStage061 + 1;
            if (next >= SpaceStageNames.Length) { message = "Spaceflight research is complete."; return false; }
            Hut site = LaunchSite061();
            if (site == null) { message = "Designate an airport as the launch site first."; return false; }
            if ((ModernResearchBits() & SpaceStageKnowledge[next]) != SpaceStageKnowledge[next]) { message = next == 1 ? "Archive aviation and electronics first." : "Archive computing first."; return false; }
            float[] cost = new float[FunctionalEconomyRules059.GoodsCount];
            cost[(int)MarketGood.Steel] = 6 * next; cost[(int)MarketGood.Components] = 4 * next; cost[(int)MarketGood.Electronics] = 2 * next;
            if (!TakeSpaceGoods061(site, cost, out message)) return false;
            spaceStage061 = next;
            message = SpaceStageNames[next] + " developed.";
            RecordChronicle061(ChronicleKind061.Discovery, title + " developed " + SpaceStageNames[next].ToLowerInvariant() + ".", village: site.village, cell: site.cell);
            return true;
        }

        public bool SpaceReady061(Hut site, bool colony, out string reason)
        {
            reason = "";
            if (!rules.motion || !rules.towns || !rules.economy) reason = "Launches need movement, towns and the economy switched on.";
            else if (site == null || !site.launchSite061) reason = "Designate an airport as the launch site first.";
            else if (site.hp < 60) reason = "The launch site is damaged.";
            else if (spaceStage061 < (colony ? 2 : 1)) reason = colony ? "Colonies need crewed spaceflight research." : "Develop rocketry first.";
            return reason == "";
        }

        /// <summary>All or nothing; the reason names each missing good.</summary>
        public bool TakeSpaceGoods061(Hut site, float[] required, out string reason)
        {
            var missing = new List<string>();
            for (int g = 0; g < required.Length; g++)
            {
                float lack = required[g] - Stock(site, (MarketGood)g);
                if (required[g] > 0 && lack > 0) missing.Add(Mathf.CeilToInt(lack) + " " + (MarketGood)g);
            }
            reason = site == null ? "There is no launch site." : missing.Count > 0 ? "The launch site lacks " + string.Join(", ", missing) + "." : "";
            return reason == "" && TryTakeFacilityStock(site, required);
        }

        public void ReserveSpaceTraveller061(Person p, int missionId, int siteCell)
        {
            p.spaceMission061 = missionId;
            p.route.Clear(); p.target = -1; p.routeRequestTarget = siteCell; p.waitingForRoute = true;
            p.action = "Walking to the launch site";
        }

        public void CancelSpaceBoarding061(Person p, int missionId)
        {
            if (p == null || p.spaceMission061 != missionId) return;
            p.spaceMission061 = p.spaceDepartureHome061 = -1;
            p.route.Clear(); p.target = p.routeRequestTarget = -1; p.waitingForRoute = false;
            p.action = "Looking around";
        }

        /// <summary>At launch: home and job are left, claims and seats released, and the faith profile packed.</summary>
        public void PrepareSpaceTraveller061(Person p)
        {
            p.spaceDepartureHome061 = p.home;
            p.home = p.employmentBuilding = p.workCell = -1;
            p.route.Clear(); p.target = p.routeRequestTarget = -1; p.waitingForRoute = false;
            p.transitDestination = p.transitVehicle = p.transitJourneyGoal = -1; p.transitResume = false;
            HumanIntent i = p.humanIntent;
            if (i != null && i.claimTarget >= 0) taskClaims?.Release(i.claimKind, i.claimTarget, p.id);
            ClearIntent(i);
            foreach (FaithInstitution062 inst in faith062.institutions) inst.seats.RemoveAll(s => s.person == p.id);
            if (p.faith062 != null) p.faith062.travellingProfile = FaithRules062.Copy(FindFaith062(p.faith062.affiliation));
            p.action = "Aboard a spacecraft";
            InvalidateHouseholdIndex();
        }

        /// <summary>After landing: the traveller plans afresh from the landing cell.</summary>
        public void ResetSpaceNavigation061(Person p)
        {
            p.route.Clear(); p.target = p.routeRequestTarget = -1; p.waitingForRoute = false;
            p.spaceMission061 = -1;
            ClearIntent(p.humanIntent);
        }

        static void ClearIntent(HumanIntent i)
        {
            if (i == null) return;
            i.claimTarget = -1; i.goal = HumanGoal.None; i.steps.Clear(); i.step = 0; i.decisionAt = 0; i.requestedPerson = -1;
        }

        /// <summary>For a migrant: every id that pointed into the origin world is dropped.</summary>
        public void ClearSpaceLocalReferences061(Person p)
        {
            p.home = p.employmentBuilding = p.workCell = p.ridingVehicle = -1;
            p.transitDestination = p.transitVehicle = p.transitJourneyGoal = -1; p.transitResume = false;
            p.recoveryHome061 = p.recoveryRuin061 = p.evacuationTarget061 = -1; p.displaced061 = false;
            p.civicTask061 = CivicTask061.None; p.civicWorkRemaining061 = 0;
            p.spaceMission061 = p.spaceDepartureHome061 = -1;
            p.tameOwner = p.animalCompanion = p.socialTarget = p.careInfant = p.carriedBy = p.adoptiveGuardian = p.attackVictim = -1;
            ClearIntent(p.humanIntent);
        }

        public void ClearFaithLocalReferences062(Person p)
        {
            FaithPersonState062 f = p.faith062;
            if (f == null) return;
            f.building = f.memorial = f.marriage = -1; f.task = FaithTask062.None; f.workRemaining = 0;
            f.siteCursor = f.memoryCursor = f.marriageCursor = 0;
        }

        /// <summary>
        /// A migrant keeps its faith when this world knows the profile or can add the one it
        /// carries; otherwise it arrives unaffiliated.
        /// </summary>
        public void ImportTravellerFaith062(Person p, WorldState origin)
        {
            FaithPersonState062 f = p.faith062;
            if (f == null) return;
            UpgradeFaith062();
            FaithDefinition062 carried = f.travellingProfile ?? origin?.FindFaith062(f.affiliation);
            if (!string.IsNullOrEmpty(f.affiliation) && FindFaith062(f.affiliation) == null)
            {
                if (carried != null && carried.key == f.affiliation && faith062.catalog.Count < FaithRules062.MaxDefinitions && FaithRules062.ValidDefinition(carried, out _))
                    faith062.catalog.Add(FaithRules062.Copy(carried));
                else f.affiliation = "";
            }
            if (FindFaith062(f.considered) == null) f.considered = "";
            f.travellingProfile = null;
        }

        public bool ValidateFaithTraveller062(Person p, out string error)
        {
            FaithPersonState062 f = p.faith062;
            error = null;
            if (f == null) return true;
            if (!FaithRules062.Text(f.affiliation, 96, true) || !FaithRules062.Text(f.considered, 96, true)) error = "affiliation";
            else if (!FaithRules062.Unit(f.observance) || !FaithRules062.Finite(f.conviction + f.belonging + f.workRemaining)) error = "practice";
            else if (f.travellingProfile != null && (f.travellingProfile.key != f.affiliation || !FaithRules062.ValidDefinition(f.travellingProfile, out error))) error = error ?? "travelling profile";
            return error == null;
        }

        /// <summary>Milestone ids are bits of objectives062.completed, so each is earned once, and none while objectives are off.</summary>
        public void EarnMilestone061(int milestone, bool announce, string heading, string detail)
        {
            int bit = 1 << milestone;
            if (!objectives062.enabled || (objectives062.completed & bit) != 0) return;
            objectives062.completed |= bit;
            RecordChronicle061(ChronicleKind061.Achievement, heading + ": " + detail);
            if (announce) Log(heading + ".");
        }

        /// <summary>
        /// Once a simulated day: while objectives are on, the days since the last review are added
        /// to stableDays when no disaster is under way and no two nations are at war, and the
        /// count starts again from 0 when one is; while they are off the count stands still.
        /// </summary>
        void StepObjectives()
        {
            ObjectiveProgress062 o = objectives062;
            if (o == null || time - o.lastReviewTime < DayLength) return;
            float days = (time - o.lastReviewTime) / DayLength;
            o.lastReviewTime = time;
            if (!o.enabled) return;
            o.stableDays = disasters.Count == 0 && !treaties.Exists(t => t != null && t.status061 == DiplomaticStatus061.War) ? o.stableDays + days : 0f;
        }
    }
}
