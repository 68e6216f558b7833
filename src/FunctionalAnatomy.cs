/*
 * Turns the functional parts of a designed species into capability multipliers, where 1 is the
 * species baseline. FunctionalPartSample carries one part's role, size, height and reach, and
 * FunctionalAnatomy.Evaluate folds the samples into AnatomyCapabilities, starting from Neutral when
 * the base body counts and from nothing when it is hidden. Decorative (Display) parts add nothing;
 * every other part adds to the food cost. CapabilityProfile is a nation's record of the research
 * sectors it has reached.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DorteRel.Reborn
{
    public struct AnatomyCapabilities
    {
        public float locomotion, flight, senses, plantFeeding, meatFeeding, defence, attack, digestion, metabolicCost;
        public static readonly AnatomyCapabilities Neutral = new AnatomyCapabilities { locomotion = 1, flight = 1, senses = 1, plantFeeding = 1, meatFeeding = 1, defence = 1, attack = 1, digestion = 1, metabolicCost = 1 };
    }

    public readonly struct FunctionalPartSample
    {
        public readonly LifePartFunction function;
        public readonly float size, height, reach;
        public FunctionalPartSample(LifePartFunction function, float size, float height, float reach) { this.function = function; this.size = size; this.height = height; this.reach = reach; }
    }

    public static class AnatomyFunction
    {
        public const LifePartFunction Display = LifePartFunction.Decorative;
    }

    public static class FunctionalAnatomy
    {
        /// <summary>
        /// Each part adds half its size to its capability, so a default part of scale .25 (size
        /// .5) adds .25. A leg also adds its reach, halved when it sits above the body (height
        /// over 1) and so barely reaches the ground. An omnivore mouth splits its share between
        /// both diets. Every functional part raises the food cost by a tenth of its size. Results
        /// are kept within 0 to 3.
        /// </summary>
        public static AnatomyCapabilities Evaluate(List<FunctionalPartSample> samples, bool includeBase)
        {
            AnatomyCapabilities c = includeBase ? AnatomyCapabilities.Neutral : new AnatomyCapabilities();
            if (samples != null) foreach (FunctionalPartSample part in samples)
            {
                float gain = part.size * .5f;
                switch (part.function)
                {
                    case LifePartFunction.Decorative: continue;
                    case LifePartFunction.Leg: c.locomotion += gain + (part.height > 1 ? part.reach * .5f : part.reach); break;
                    case LifePartFunction.Wing: c.flight += gain; break;
                    case LifePartFunction.Eye: case LifePartFunction.Ear: c.senses += gain; break;
                    case LifePartFunction.PlantMouth: c.plantFeeding += gain; break;
                    case LifePartFunction.MeatJaw: c.meatFeeding += gain; break;
                    case LifePartFunction.OmnivoreMouth: c.plantFeeding += gain * .5f; c.meatFeeding += gain * .5f; break;
                    case LifePartFunction.Armour: c.defence += gain; break;
                    case LifePartFunction.Weapon: c.attack += gain; break;
                    case LifePartFunction.DigestiveOrgan: c.digestion += gain; break;
                }
                c.metabolicCost += part.size * .1f;
            }
            c.locomotion = Mathf.Clamp(c.locomotion, 0, 3); c.flight = Mathf.Clamp(c.flight, 0, 3); c.senses = Mathf.Clamp(c.senses, 0, 3);
            c.plantFeeding = Mathf.Clamp(c.plantFeeding, 0, 3); c.meatFeeding = Mathf.Clamp(c.meatFeeding, 0, 3); c.defence = Mathf.Clamp(c.defence, 0, 3);
            c.attack = Mathf.Clamp(c.attack, 0, 3); c.digestion = Mathf.Clamp(c.digestion, 0, 3); c.metabolicCost = Mathf.Clamp(c.metabolicCost, 0, 3);
            return c;
        }
    }

    /// <summary>
    /// Saved with each nation: the research level it reached in each WorldState.SectorNames sector,
    /// 0 to 4 topics. Summary lists the sectors above 0, e.g. "Capabilities: Agriculture 2 ·
    /// Military 1", or "Capabilities: none yet".
    /// </summary>
    [Serializable]
    public class CapabilityProfile
    {
        public int[] sectors = new int[6];
        public string Summary
        {
            get
            {
                List<string> parts = new List<string>();
                for (int i = 0; sectors != null && i < sectors.Length && i < WorldState.SectorNames.Length; i++)
                    if (sectors[i] > 0) parts.Add(WorldState.SectorNames[i] + " " + sectors[i]);
                return "Capabilities: " + (parts.Count == 0 ? "none yet" : string.Join(" · ", parts));
            }
        }
    }
}
