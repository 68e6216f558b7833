/*
 * Holds the founding-people settings of a new planet: the living-population cap, the number of
 * founding communities (0 keeps the scenario layout), the diplomacy override and one StartingGroup
 * per community with its trait shares and perk. WorldState.ApplySocietyStart applies them. Normalize
 * brings every value into range and keeps at least one group per community, so the society menu can
 * index people directly; extra groups are kept so edits survive lowering the count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DorteRel.Reborn
{
    [Serializable]
    public class SocietySetup
    {
        public int maxLife; // 0 is unlimited.
        public int groups;
        public bool overrideDiplomacy, conflict;
        public List<StartingGroup> people = new List<StartingGroup>();

        public void Normalize()
        {
            maxLife = Mathf.Clamp(maxLife, 0, 1000000);
            groups = Mathf.Clamp(groups, 0, 12);
            if (people == null) people = new List<StartingGroup>();
            people.RemoveAll(g => g == null);
            while (people.Count < Mathf.Max(1, groups)) people.Add(new StartingGroup { name = "Group " + (people.Count + 1) });
            foreach (StartingGroup group in people)
            {
                group.name = group.name ?? "";
                if (group.name.Length > 32) group.name = group.name.Substring(0, 32);
                if (group.traits == null) group.traits = new List<TraitDistribution>();
                // Only the first rule for each known trait is kept.
                HashSet<int> seen = new HashSet<int>();
                group.traits.RemoveAll(t => t == null || t.trait < 0 || t.trait >= WorldState.Traits.Length || !seen.Add(t.trait));
                foreach (TraitDistribution rule in group.traits) rule.percent = Mathf.Clamp(rule.percent, 0, 100);
                if (group.perk < -1 || group.perk >= WorldState.PersonalPerks.Length) group.perk = -1;
                group.perkPercent = Mathf.Clamp(group.perkPercent, 0, 100);
            }
        }
    }

    [Serializable]
    public class StartingGroup
    {
        public string name = "";
        public List<TraitDistribution> traits = new List<TraitDistribution>();
        public int perk = -1; // Index into WorldState.PersonalPerks.
        public int perkPercent;
    }

    [Serializable]
    public class TraitDistribution
    {
        public int trait; // Index into WorldState.Traits.
        public int percent;
    }
}
