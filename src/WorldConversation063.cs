/*
 * Names what people talk about: the era a line belongs to, the scene it fits, its topic and where
 * a recalled event comes from.
 */
namespace DorteRel.Reborn
{
    /// <summary>
    /// Eras are numbered in declaration order from Foraging at 0 to Space at 14.
    /// </summary>
    public enum ConversationEra063
    {
        Foraging, Stone, Farming, Copper, Bronze, Iron, Classical, Medieval,
        Science, Steam, Motor, Aviation, Digital, Sustainable, Space
    }
    public enum ConversationScene063
    {
        Everyday, Danger, Thirst, Hunger, Rest, Displaced, Care, Travelling,
        Trading, Working, Research, Faith, Festival, Remembrance, Pilgrimage,
        Rain, Snow, Night, Lonely, Joyful, Home, Migration
    }
    public enum ConversationTopic063
    {
        Today, Work, Family, Beliefs, Plans, Travel, Weather, Home, Memories, Era, Needs
    }
    public enum EventSource063 { Chronicle, EarlierNews, PersonalMemory }
}
