/*
 * Names the categories of civic life: city zones, citizen tasks, policies, governments, project
 * and court-case phases, and relations between towns. Each enum is numbered by position from zero,
 * so CivicTask061.None is the default.
 */
using UnityEngine;

namespace DorteRel.Reborn
{
    public enum CivicZone061 { Residential, FoodSupply, Civic, Learning, Industry, Transport, Green }
    public enum CivicTask061
    {
        None, CollectProject, DeliverProject, BuildProject, Envoy, CourtReview, AttendCourt,
        Restitution, Tradition, Study, MilitaryRally, MilitaryMarch, MilitaryHold, MilitaryReturn
    }
    public enum CivicPolicy061 { Balanced, FoodAndCare, Education, Infrastructure, Security, Conservation }
    public enum Government061 { ResidentCouncil, ElectedAssembly, Stewardship, HereditaryCourt }
    public enum CivicProjectPhase061 { Gathering, Building, Completed, Cancelled }
    public enum CivicCasePhase061 { Reported, Hearing, Restitution, Resolved, Dismissed }
    /// <summary>
    /// DiplomaticAction061 reuses the names TradePact and Alliance at other numbers: TradePact is 1
    /// here and 0 there, so converting between the two must go by name.
    /// </summary>
    public enum DiplomaticStatus061 { Neutral, TradePact, Alliance, War, Armistice }
    public enum DiplomaticAction061 { TradePact, Alliance, Peace, DeclareWar }
}
