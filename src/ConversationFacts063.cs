/*
 * Gathers the facts about one person's situation for a line of dialogue and turns a chosen subset
 * of them into a stable text key.
 */
using UnityEngine;

namespace DorteRel.Reborn
{
    public sealed class ConversationFacts063
    {
        public ConversationEra063 era; public ConversationScene063 scene; public bool child, hungry, thirsty, tired, danger, displaced, caring, travelling, trading, working, researching, night, rain, snow, lonely, joyful, migrated, hasHome, hasFaith, knowsSteam, knowsRail, knowsMotor, knowsFlight, knowsComputing, knowsSpace, knowsFlyingCar, protectedActivity, faithParticipating;
        public int personId, worldSeed, theme, homeId = -1, partnerId = -1, knowledge, vehicleKind = -1, faithTask;
        public string name = "", personality = "", occupation = "", action = "", goal = "", partner = "", faith = "", faithTeaching = "", origin = "", memory = "", home = "", vehicle = "";
        public bool alive = true, needsEnabled = true;
        /// <summary>
        /// Prefixes each string with its length so neighbouring strings cannot run together: "ab"
        /// then "c" gives 2:ab1:c, unlike 1:a2:bc; null becomes 0:.
        /// </summary>
        private static string Part(string value) { value = value ?? ""; return value.Length.ToString() + ":" + value; }
        /// <summary>
        /// Enums enter as ints and bools as True or False. Fields not listed, such as lonely,
        /// joyful, migrated, vehicle and the knows flags, do not change the key.
        /// </summary>
        public string Key => "c63|" + personId + ":" + worldSeed + ":" + theme + ":" + (int)era + ":" + (int)scene + ":" + homeId + ":" + partnerId + ":" + faithTask + ":" + vehicleKind + ":" + knowledge + ":" + hasFaith + ":" + danger + ":" + hungry + ":" + thirsty + ":" + tired + ":" + night + ":" + rain + ":" + snow + ":" + protectedActivity + ":" + alive + ":" + faithParticipating + ":" + child + ":" + needsEnabled + ":" + caring + ":" + travelling + ":" + trading + ":" + working + ":" + researching + ":" + Part(name) + Part(personality) + Part(occupation) + Part(faith) + Part(action) + Part(goal) + Part(partner) + Part(home) + Part(origin) + Part(memory) + Part(faithTeaching);
    }
}
