/*
 * Lists facility roles, with None at 0 and so the default.
 */
using UnityEngine;

namespace DorteRel.Reborn
{
    public enum FacilityRole
    {
        None, Storage, Workshop, Education, Health, Civic, Defence, Water,
        Transit, Industry, Recreation, Market
    }
}
