/*
 * Plain serializable records for a villager's mind: remembered events, relations with other
 * people, and a state that holds traits, moods, counters, the current intent and both lists. Field
 * initializers set the starting values, such as trust 50, happiness 60, previousHealth 100 and -1
 * for cell, person and home indices, and the lists start empty.
 */
using System;
using System.Collections.Generic;

namespace DorteRel.Reborn
{
    [Serializable]
    public class MindMemory
    {
        public string kind;public float at,impact;public int cell=-1,person=-1;public string description;

        public MindMemory() { }
    }
    [Serializable]
    public class MindRelation
    {
        public int id;public string name;public float trust=50,gratitude,attachment,lastContact;public int meetings;

        public MindRelation() { }
    }
    [Serializable]
    public class MindState
    {
        public float courage,curiosity,generosity,ambition,sociability,fear,sadness,anger;
        public float happiness=60,loneliness=15,boredom=15,clock,cooldown;
        public int completed,blocked,previousWork,previousFailures;
        public float previousHealth=100;public int previousHome=-1,target=-1,favoriteCell=-1;
        public string aspiration="",reason="Settling in",next="",preference="";
        public List<MindMemory> events=new List<MindMemory>();
        public List<MindRelation> relations=new List<MindRelation>();

        public MindState() { }
    }
}
