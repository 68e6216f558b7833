/*
 * Lists the places where research can be done, with Home as the default.
 */
using UnityEngine;

namespace DorteRel.Reborn
{
    public enum ResearchSite059
    {
        Home, Workshop, Farm, Transport, Military, Clinic, Civic, Lab, PoweredLab
    }
}
