/*
 * Defines what a path search may ask of a grid, with cells given as single ints, the outcomes a
 * search reports, and the gestures of work.
 */
using UnityEngine;

namespace DorteRel.Reborn
{
    public interface INavigationGrid
    {
        int Side { get; }
        bool CanStart(int cell);
        bool CanEnter(int cell);
        bool CanTraverse(int from, int to);
    }

    public enum NavigationStatus
    {
        Found, Unreachable, Deferred, SearchLimit
    }

    public enum WorkGesture
    {
        None, Chop, Mine, Build, Gather, Farm, Fish, Craft, Eat, Drink, Care, Study, Trade
    }
}
