/*
 * Names the kinds of space mission and the stages a mission can be in.
 */
using UnityEngine;

namespace DorteRel.Reborn
{
    public enum SpaceMissionKind061 { Survey, Station, Colony, Freight, Resupply }
    public enum SpaceMissionStage061 { Boarding, Outbound, Holding, Returning, Completed, Cancelled }
}
