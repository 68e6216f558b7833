/*
 * What a resident can say and be asked: who may take part in ambient talk, the fact sheet
 * (ConversationFacts063) that dialogue is built from, and requests that the simulation carries out
 * by setting the requested goal of the person's HumanIntent. Facts come only from the person's
 * state, home, faith and the world's weather and hour, with needs reduced to flags, so the key
 * stays the same while nothing relevant changes. Space is known from the world's programme stage
 * or the person's own crossing (a reserved traveller or a migrant), flying cars once one is in
 * service.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DorteRel.Reborn
{
    public partial class WorldState
    {
        /// <summary>Seconds a requested goal keeps its lift in HumanGoalPolicy.Choose.</summary>
        const float RequestSeconds = 30f;

        /// <summary>
        /// Gates ambient talk and builds the fact sheet dialogue reads, and turns chat requests
        /// into a goal on the person's HumanIntent. ConversationFacts reads person, home, work
        /// building, faith, riding vehicle, weather and hour, then derives era and scene from the
        /// gathered values. TryVillageRequest matches keywords and TryRequestHumanGoal maps
        /// protocol intents, and both write through RequestGoal, which stores the goal with a
        /// 30-second expiry and a target.
        /// </summary>
        public bool CanAmbientTalk063(Person p)
        {
            // Thresholds are inclusive where written with >=: hp 35 and age 4 pass, hp 34.9 fails;
            // being attacked, riding, or on a space mission blocks talk.
            return p != null && p.hp >= 35f && p.species == Species.Human && p.age >= 4f && !Asleep(p)
                && p.attackVictim < 0 && p.ridingVehicle < 0 && p.spaceMission061 < 0;
        }

        public ConversationFacts063 ConversationFacts(Person p)
        {
            // A null person yields a sheet with only alive false set and every other field at its
            // default.
            if (p == null) return new ConversationFacts063 { alive = false };
            Hut home = HomeById(p.home), work = HomeById(p.employmentBuilding);
            FaithPersonState062 faith = p.faith062;
            FaithDefinition062 belief = FindFaith062(faith?.affiliation);
            // Looked up only while riding, so a person not riding gets vehicleKind -1 and
            // travelling depends on transitDestination alone.
            TransportVehicle vehicle = p.ridingVehicle >= 0 ? vehicles.Find(v => v.id == p.ridingVehicle) : null;
            // Null action becomes "" so the research and experiment IndexOf tests in the
            // initializer never run on null.
            string action = p.action ?? "";
            // Need flags stay false when rules.needs is off whatever the raw values; memory is
            // only the first story entry, and modernKnown is tested bit by bit with the masks
            // shown.
            ConversationFacts063 f = new ConversationFacts063
            {
                personId = p.id, worldSeed = seed, theme = p.themeEra, name = p.name ?? "", personality = p.personality ?? "",
                occupation = work != null ? work.name ?? "" : "", action = action, goal = p.goal ?? "",
                homeId = home != null ? home.id : -1, home = home != null ? home.name ?? "" : "", hasHome = home != null,
                partnerId = p.partner, partner = p.partner >= 0 ? PersonName(p.partner) : "",
                faith = belief != null ? belief.name : "", faithTeaching = belief != null ? belief.teaching1 : "", hasFaith = belief != null,
                faithTask = faith != null ? (int)faith.task : 0, faithParticipating = faith != null && faith.task != FaithTask062.None,
                child = p.age < 18f, alive = p.hp > 0f, needsEnabled = rules.needs,
                hungry = rules.needs && p.hunger >= 60f, thirsty = rules.needs && p.thirst >= 60f, tired = rules.needs && p.fatigue >= 70f,
                danger = p.hp < 35f || p.attackVictim >= 0, displaced = p.displaced061, caring = p.careInfant >= 0,
                travelling = vehicle != null || p.transitDestination >= 0, trading = p.tradeCargo > 0f,
                working = p.careerWorkRemaining > 0f || !string.IsNullOrEmpty(p.workAction),
                researching = action.IndexOf("research", StringComparison.OrdinalIgnoreCase) >= 0 || action.IndexOf("experiment", StringComparison.OrdinalIgnoreCase) >= 0,
                night = LivingNightRules062.NightAmount(DayPhase) > .5f, rain = weather == WeatherKind.Rain, snow = weather == WeatherKind.Snow,
                lonely = p.mind != null && p.mind.loneliness >= 60f, joyful = p.mind != null && p.mind.happiness >= 80f,
                migrated = p.originPersonId061 >= 0, origin = p.originWorld061 ?? "",
                memory = p.story != null && p.story.Count > 0 ? p.story[0] ?? "" : "",
                vehicleKind = vehicle != null ? vehicle.kind : -1, knowledge = TopicKnownCount(p),
                knowsSteam = (p.modernKnown & 8) != 0, knowsRail = (p.modernKnown & 16) != 0, knowsMotor = (p.modernKnown & 128) != 0,
                knowsFlight = (p.modernKnown & 512) != 0, knowsComputing = (p.modernKnown & 2048) != 0,
                knowsSpace = spaceStage061 > 0 || p.spaceMission061 >= 0 || p.originPersonId061 >= 0, knowsFlyingCar = vehicles.Exists(v => v.kind == 8)
            };
            // The era combines the person's modern bits with the home's archive bits by OR, so a
            // resident of an archived home counts archive knowledge as their own; migrants pass
            // true in the last argument.
            f.era = ConversationRules063.Era(p.themeEra, p.modernKnown | (home != null ? home.archiveModern : 0), (p.sectorKnown & 1) != 0 || home != null && home.archiveCultivation,
                home != null ? home.archiveMetal : 0, home != null ? home.archiveEngineering : 0, f.knowledge, p.originPersonId061 >= 0);
            // Scene takes the finished sheet, so it must stay after every field and era is filled
            // in.
            f.scene = ConversationRules063.Scene(f);
            return f;
        }

        bool RequestGoal(Person p, HumanGoal goal, int target)
        {
            // Non-residents are refused before any intent is created.
            if (!Resident(p)) return false;
            if (p.humanIntent == null) p.humanIntent = new HumanIntent();
            HumanIntent intent = p.humanIntent;
            // HumanGoal.None sets requestedUntil to 0, clearing the request instead of lifting it
            // for 30 seconds.
            intent.requested = goal; intent.requestedUntil = goal == HumanGoal.None ? 0f : time + RequestSeconds;
            // A target that is not a living person is stored as -1, and the attempt count restarts
            // for every new request.
            intent.requestedPerson = FindLivingPerson(target) != null ? target : -1; intent.requestedAttempts = 0;
            return true;
        }

        /// <summary>
        /// Three parallel arrays matched by index, 13 entries each; a new word needs a goal and an
        /// answer at the same index, and list order sets priority.
        /// </summary>
        static readonly string[] RequestWords = { "stop", "home", "forest", "explore", "gather", "food", "chop", "wood", "drink", "water", "sleep", "rest", "hunt" };
        static readonly HumanGoal[] RequestGoals = { HumanGoal.None, HumanGoal.ReturnHome, HumanGoal.Explore, HumanGoal.Explore, HumanGoal.SupplyHome, HumanGoal.Eat, HumanGoal.Work, HumanGoal.Work, HumanGoal.Drink, HumanGoal.Drink, HumanGoal.Rest, HumanGoal.Rest, HumanGoal.Eat };
        static readonly string[] RequestAnswers = { "All right, I'll stop.", "I'll head home.", "I'll go and look around the forest.", "I'll go and look around.", "I'll gather food for the household.", "I'll find something to eat.", "I'll chop some wood.", "I'll chop some wood.", "I'll get something to drink.", "I'll fetch some water.", "I'll get some sleep.", "I'll rest for a while.", "I'll go hunting." };

        /// <summary>The first listed word found as a whole word in the message picks the goal ("interests" holds no "rest"); text without one is left to the chat.</summary>
        public bool TryVillageRequest(Person p, string message, out string answer)
        {
            // Answer stays null on every false return.
            answer = null;
            if (string.IsNullOrWhiteSpace(message)) return false;
            for (int i = 0; i < RequestWords.Length; i++)
            {
                // Priority follows the list, not the message: "sleep then go home" finds "home"
                // (index 1) before "sleep" (index 10) and returns ReturnHome.
                if (!ConversationRules063.Word(message, RequestWords[i])) continue;
                // A non-resident ends the search at the first matching word.
                if (!RequestGoal(p, RequestGoals[i], -1)) return false;
                answer = RequestAnswers[i];
                return true;
            }
            return false;
        }

        public bool TryRequestHumanGoal(Person p, string intent, int targetPersonId, out string result)
        {
            if (!VillageReplyProtocol059.AllowedIntent(intent)) { result = "That plan is not supported."; return false; }
            // An allowed intent missing from this chain falls to HumanGoal.None, which clears any
            // pending request.
            HumanGoal goal = intent == "rest" ? HumanGoal.Rest : intent == "eat" ? HumanGoal.Eat : intent == "drink" ? HumanGoal.Drink
                : intent == "home" ? HumanGoal.ReturnHome : intent == "help" ? HumanGoal.Care : intent == "work" ? HumanGoal.Work
                : intent == "explore" ? HumanGoal.Explore : intent == "social" ? HumanGoal.Social : HumanGoal.None;
            if (!RequestGoal(p, goal, targetPersonId)) { result = "They can no longer act on it."; return false; }
            // RequestGoal succeeded, so humanIntent exists; the raw intent word is used, e.g.
            // intent "social" with a living target gives "<name> will social with <target>.".
            result = goal == HumanGoal.None ? p.name + " carries on as before." : p.name + " will " + intent + (p.humanIntent.requestedPerson >= 0 ? " with " + PersonName(p.humanIntent.requestedPerson) : "") + ".";
            return true;
        }
    }
}
