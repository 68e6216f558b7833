/*
 * Describes what a person aims for and can do next: a goal, the concrete actions a plan is built
 * from, and a snapshot of the person's state for planning to read. HumanSituation is a struct, so
 * each copy is independent and later changes to the person do not reach it.
 */
using UnityEngine;

namespace DorteRel.Reborn
{
    public enum HumanGoal
    {
        None, Safety, Eat, Drink, Rest, Shelter, SupplyHome, Care,
        Work, Social, Explore, Learn, ReturnHome
    }

    public enum HumanPlanAction
    {
        None, EatCarried, EatAtHome, ForageMeal, DrinkCarried, DrinkSource, Sleep,
        GatherFood, CollectHomeFood, DeliverFood, ShareMeal, Visit, Teach, Learn,
        Explore, ShelterWork, UsefulWork, ReturnHome, ReachSafety, FillWater,
        ShareWater, ExistingNeed
    }

    /// <summary>
    /// A default HumanSituation has every level at zero and every flag false, so any field a caller
    /// leaves unset reads as zero or false.
    /// </summary>
    public struct HumanSituation
    {
        public float hunger;
        public float thirst;
        public float fatigue;
        public float health;
        public float loneliness;
        public float boredom;
        public float fear;
        public float courage;
        public float curiosity;
        public float generosity;
        public float ambition;
        public float sociability;
        public float homeFood;
        public float familyNeed;
        public float workUtility;
        public float dayPhase;
        public bool needs;
        public bool towns;
        public bool community;
        public bool adult;
        public bool hasHome;
        public bool danger;
        public bool canTeach;
        public bool canLearn;
    }
}
