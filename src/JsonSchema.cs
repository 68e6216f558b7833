/*
 * Defines the save header and builds the planets part of a save as raw JSON text. Each planet's
 * setup and state arrive already as JSON text. Write splices them into the header object as a
 * "planets" array instead of serializing them again. The header must be set before Write runs.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DorteRel.Reborn
{
    [Serializable]
    internal sealed class FoundationSaveHeader
    {
        public string name;
        public int stars;
        public int format = SaveValidation.CurrentFormat;
        public int active;
        public float orbitalClock;
        public SpaceNetwork061 space061;
        public ProbabilitySettings probability;
        public Rules emptyRules;
    }

    /// <summary>One bounded planet record with its setup and latest state kept as pre-validated JSON text.</summary>
    internal sealed class FrozenPlanetJson
    {
        public string setup;
        public string state;
    }

    internal sealed class FrozenUniverseJson
    {
        public string header;
        public readonly List<FrozenPlanetJson> planets = new List<FrozenPlanetJson>();

        public void Write(TextWriter writer)
        {
            // header must be a JSON object ending in '}'. Dropping that last character lets the
            // array join the same object, so {"name":"x"} becomes {"name":"x","planets":[...]}.
            writer.Write(header.Substring(0, header.Length - 1));
            writer.Write(",\"planets\":[");
            for (int i = 0; i < planets.Count; i++)
            {
                if (i > 0) writer.Write(',');
                writer.Write("{\"setup\":");
                // setup and state are written as they are, with no escaping or checks, so each
                // must already be a complete JSON value or the output becomes malformed.
                writer.Write(planets[i].setup);
                writer.Write(",\"state\":");
                writer.Write(planets[i].state);
                writer.Write('}');
            }
            writer.Write("]}");
        }
    }
}
