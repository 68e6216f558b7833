/*
 * Holds one player-designed species: its identity, diet, body proportions, behaviour scales, trait
 * indices, a perk and a list of anatomy parts. Normalize brings every field into range and calls
 * NormalizeAnatomy, which cleans the parts, bounds the body and behaviour scales and drops the
 * cached functional capabilities. FunctionalCapabilities evaluates the parts lazily and keeps that
 * result until InvalidateFunctionalAnatomy runs. Code that edits parts directly must invalidate or
 * normalize afterwards, or it reads stale capabilities. Effect folds the trait and perk modifiers
 * for one stat into a clamped multiplier.
 */
namespace DorteRel.Reborn
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    [Serializable] public class LifeDesign
    {
        public string name = "New species";
        /// <summary>
        /// Null means not yet computed; NonSerialized, so a loaded design always recomputes on
        /// first read.
        /// </summary>
        [NonSerialized]
        private System.Nullable<AnatomyCapabilities> cachedFunctionalAnatomy;
        public Species basis = Species.Deer;
        public Diet diet = Diet.Herbivore;
        public float size = 1, limbs = 1, speed = 1, intelligence = 22;
        public bool social = true;
        public List<LifePart> parts = new List<LifePart>();
        public bool hideBase;
        public float sociability = 1f, curiosity = 1f, careDrive = 1f, dependencyScale = 1f;
        public int activityCycle = 0;
        public int habitatPreference = 0;
        public int temperament = 0;
        public int spawnStage = 0;
        public bool generated = false;
        public int lineage = 0;
        public int evolutionGeneration = 0;
        public float evolutionYear;
        public int id;
        public float bodyWidth = 1, bodyHeight = 1, bodyLength = 1, headSize = 1;
        public float legLength = 1, tailLength = 1, wingSize = 1;
        public float maturityScale = 1, lifespanScale = 1, attackScale = 1, appetiteScale = 1, birthScale = 1;
        public List<int> traits = new List<int>();
        public LifeTrait perk = new LifeTrait("Custom perk", "Speed", 0);
        public int color, garment, accessory;
        public string iconPng = "";
        public bool customPrey;
        public long preyMask;
        public float neckHeight = 0;
        public int additions=0;
        public void InvalidateFunctionalAnatomy()
        {
            cachedFunctionalAnatomy = null;
        }
        /// <summary>
        /// The ?? stores the evaluated value on the first read, and later reads return that value
        /// unchanged even after parts change, until it is invalidated.
        /// </summary>
        public AnatomyCapabilities FunctionalCapabilities =>
            (cachedFunctionalAnatomy ?? (cachedFunctionalAnatomy = EvaluateFunctionalAnatomy())).Value;
        public AnatomyCapabilities EvaluateFunctionalAnatomy()
        {
            // With no parts the result is Neutral, and Evaluate is never called.
            if (parts == null || parts.Count == 0) return AnatomyCapabilities.Neutral;
            List<FunctionalPartSample> samples = new List<FunctionalPartSample>();
            foreach (LifePart part in parts)
            {
                // Null, hidden and Display parts contribute nothing to capabilities.
                if (part == null || part.hidden || part.function == AnatomyFunction.Display) continue;
                // With hideBase set, parts with a non-empty target are skipped, and Evaluate
                // receives false for the base body.
                if (hideBase && !string.IsNullOrEmpty(part.target)) continue;
                // Size is the cube root of the absolute scale product, floored so it is never
                // below 0.02; scale (2,1,0.5) gives product 1, cube root 1, and a sample size of
                // 2. Height is never negative, and reach is half of the absolute y scale.
                float volume = Mathf.Pow(Mathf.Max(0.000008f, Mathf.Abs(part.scale.x * part.scale.y * part.scale.z)), 0.33333334f);
                samples.Add(new FunctionalPartSample(
                    part.function, volume * 2f, Mathf.Max(0, part.position.y), Mathf.Abs(part.scale.y) * 0.5f));
            }
            return FunctionalAnatomy.Evaluate(samples, !hideBase);
        }
        /// <summary>
        /// Only diet, sociality and intelligence come from the species; every body and behaviour
        /// scale keeps its default of 1.
        /// </summary>
        public static LifeDesign From(Species s) { AnimalProfile p = WorldState.Profile(s); return new LifeDesign { basis = s, name = s+" variant", diet = p.diet, social = p.social, intelligence = WorldState.AnimalIntelligence(s) }; }
        /// <summary>
        /// Sums the modifiers of in-range traits whose stat equals target, plus the perk, and
        /// returns 1 plus the sum clamped to [0.25, 3]. Two +0.2 traits and a +0.5 perk give 1.9. A
        /// duplicated trait index counts twice, and a sum of -1 gives 0.25.
        /// </summary>
        public float Effect(string target) { float n = 0; foreach (int i in traits) if (i >= 0 && i < WorldState.Traits.Length && WorldState.Traits[i].stat == target) n += WorldState.Traits[i].modifier; if (perk != null && perk.stat == target) n += perk.modifier; return Mathf.Clamp(1 + n, .25f, 3); }

        public void NormalizeAnatomy()
        {
            // A null list becomes empty, null entries are dropped, and only the first 256 parts
            // are kept before each part normalizes itself.
            if (parts == null) parts = new List<LifePart>();
            parts.RemoveAll(p => p == null);
            if (parts.Count > 256) parts.RemoveRange(256, parts.Count - 256);
            foreach (LifePart part in parts) part.Normalize();
            activityCycle = Mathf.Clamp(activityCycle, 0, 3);
            habitatPreference = Mathf.Clamp(habitatPreference, 0, 7);
            temperament = Mathf.Clamp(temperament, 0, 3);
            spawnStage = Mathf.Clamp(spawnStage, 0, 2);
            sociability = Bound(sociability);
            curiosity = Bound(curiosity);
            careDrive = Bound(careDrive);
            dependencyScale = Bound(dependencyScale);
            bodyWidth = Bound(bodyWidth);
            bodyHeight = Bound(bodyHeight);
            bodyLength = Bound(bodyLength);
            headSize = Bound(headSize);
            legLength = Bound(legLength);
            tailLength = Bound(tailLength);
            wingSize = Bound(wingSize);
            neckHeight = Mathf.Clamp(neckHeight, 0, 1.2f);
            maturityScale = Bound(maturityScale);
            lifespanScale = Bound(lifespanScale);
            attackScale = Bound(attackScale);
            appetiteScale = Bound(appetiteScale);
            birthScale = Bound(birthScale);
            additions = Mathf.Clamp(additions, 0, 7);
            // Parts and proportions may have changed, so the cached capabilities are cleared here.
            InvalidateFunctionalAnatomy();
        }
        /// <summary>
        /// Zero or negative values reset to 1 before clamping to [0.5, 2], so 0 gives 1, 0.2 gives
        /// 0.5 and 3 gives 2.
        /// </summary>
        static float Bound(float n) { return Mathf.Clamp(n <= 0 ? 1 : n, .5f, 2); }
        public void Normalize()
        {
            // A null or blank name falls back to the default, and a long name is cut to 28
            // characters after trimming.
            name = (name ?? "").Trim();
            if (name.Length == 0) name = "New species";
            if (name.Length > 28) name = name.Substring(0, 28);
            basis = (Species)Mathf.Clamp((int)basis, 0, 58);
            NormalizeAnatomy();
            diet = (Diet)Mathf.Clamp((int)diet, 0, 3);
            // A Human basis always overrides the chosen diet with Omnivore.
            if (basis == Species.Human) diet = Diet.Omnivore;
            size = Mathf.Clamp(size, .65f, 1.65f); limbs = Mathf.Clamp(limbs, .7f, 1.3f); speed = Mathf.Clamp(speed, .5f, 1.8f);
            intelligence = Mathf.Clamp(intelligence, 0, 100);
            color = Mathf.Clamp(color, 0, 6); garment = Mathf.Clamp(garment, 0, 3); accessory = Mathf.Clamp(accessory, 0, 3);
            if (traits == null) traits = new List<int>();
            // Out-of-range indices are removed first, so the checks below see only valid traits.
            traits.RemoveAll(i => i < 0 || i >= WorldState.Traits.Length);
            // If 72 is present, every 16 and 17 is removed. Otherwise, when both 16 and 17 are
            // present, 16 stays and one occurrence of 17 is removed.
            if (traits.Contains(72)) traits.RemoveAll(i => i == 16 || i == 17);
            else if (traits.Contains(16) && traits.Contains(17)) traits.Remove(17);
            if (perk == null) perk = new LifeTrait("Custom perk", "Speed", 0);
            perk.modifier = Mathf.Clamp(perk.modifier, -.5f, 1);
            // A null icon string, or one over 100000 characters, is replaced by an empty string.
            if (iconPng == null || iconPng.Length > 100000) iconPng = "";
        }
    }
}
