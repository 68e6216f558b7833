/*
 * An immutable wildlife catalogue record. Its constructor assigns all six fields in parameter
 * order, and none of them can change afterwards.
 */
namespace DorteRel.Reborn
{
    public sealed class FaunaEntry
    {
        public readonly Species species;
        public readonly Species basis;
        public readonly AnimalProfile profile;
        public readonly int rgb;
        public readonly float size;
        public readonly string feature;

        public FaunaEntry(Species s, Species b, AnimalProfile p, int c, float z, string f)
        {
            species = s; basis = b; profile = p; rgb = c; size = z; feature = f;
        }
    }
}
