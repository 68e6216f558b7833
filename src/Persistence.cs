/*
 * Writes a whole universe save from a worker thread. The planets are streamed chunk by chunk by
 * ChunkedSave062 straight into SaveStorage's checked envelope (digest, byte count, backups and an
 * atomic replace), so the save never exists as one string. Failures are thrown to the caller.
 */
using System.Collections.Generic;

namespace DorteRel.Reborn
{
    public static class Persistence
    {
        /// <summary>header is the frozen universe header JSON; every planet needs a prepared runtime world.</summary>
        public static void SaveCheckedIncremental(string path, string header, List<PlanetSlot> planets, ChunkedSaveProgress062 progress, long byteLimit)
        {
            SaveStorage.Write(path, writer => ChunkedSave062.WriteUniverse(writer, new UniverseData { planets = planets }, header, progress), byteLimit);
        }
    }
}
