/*
 * Holds the faith values for one building, taken in a single pass per render snapshot. Batched
 * exterior markings can then be drawn from one consistent set of values without reading live state
 * while drawing.
 */
namespace DorteRel.Reborn
{
    /// <summary>Complete faith state copied once per render snapshot for batched exterior markings.</summary>
    public sealed class FaithRenderMetadata062
    {
        public bool active;
        public bool festival;
        public string key;
        public string label;
        public FaithSymbol062 symbol;
        public FaithArchitecture062 architecture;
        public int palette;
        public int revision;
        public int attendance;
        public int capacity;
    }
}
