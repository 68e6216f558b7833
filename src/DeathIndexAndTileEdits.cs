/*
 * Indexes which living people should grieve each human death, and records reversible per-tile
 * edits with rough memory costs for an undo history. DeathNotificationIndex is built in one pass
 * over the living and the dead; it fills a living-by-id map, a set of mourners per dead human, and
 * a list of surviving children per dead human. TileEditChange must be built from a tile's current
 * state. After that, BeginPaint is called before each edit and Record after it, and Apply can then
 * replay the edit either way. WorldEditCheckpoint groups these changes by cell.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DorteRel.Reborn
{
    public sealed class DeathNotificationIndex
    {
        /// <summary>
        /// Holds only people who are non-null and have hp above zero, keyed by id; a repeated id
        /// keeps the last entry.
        /// </summary>
        public readonly Dictionary<int, Person> living = new Dictionary<int, Person>();
        /// <summary>
        /// Keyed only by ids of dead humans; a HashSet keeps one entry per person even when several
        /// ties point to the same death.
        /// </summary>
        public readonly Dictionary<int, HashSet<Person>> mourners = new Dictionary<int, HashSet<Person>>();
        /// <summary>
        /// Filled only when community is set, with no species or mind check; a child whose two
        /// parent ids match is added once.
        /// </summary>
        public readonly Dictionary<int, List<Person>> children = new Dictionary<int, List<Person>>();
        public DeathNotificationIndex(IList<Person> life, IList<Person> deaths, bool mind, bool community)
        {
            HashSet<int> deadHumans = new HashSet<int>();
            foreach (Person d in deaths) if (d.species == Species.Human) deadHumans.Add(d.id);
            foreach (Person p in life)
            {
                if (p == null || p.hp <= 0) continue;
                living[p.id] = p;
                // For example, a living child whose parent id is 7, where person 7 is a dead
                // human, lands in children[7].
                if (community) { AddChild(p.parent, p, deadHumans); if (p.otherParent != p.parent) AddChild(p.otherParent, p, deadHumans); }
                if (!mind || p.species != Species.Human) continue;
                AddMourner(p.partner, p, deadHumans);
                AddMourner(p.parent, p, deadHumans);
                AddMourner(p.otherParent, p, deadHumans);
                // Only friends with affinity of 40 or more count; at 39.9 the death is not mourned
                // through that bond.
                if (p.friends != null) foreach (Bond b in p.friends) if (b.affinity >= 40f) AddMourner(b.id, p, deadHumans);
            }
            if (!mind) return;
            foreach (Person dead in deaths)
            {
                if (dead.species != Species.Human) continue;
                // The reverse direction: living human parents mourn a dead human child, which the
                // first loop cannot add because it only looks upward from the living.
                if (living.TryGetValue(dead.parent, out Person parent) && parent.species == Species.Human) AddMourner(dead.id, parent, deadHumans);
                if (living.TryGetValue(dead.otherParent, out Person otherParent) && otherParent.species == Species.Human) AddMourner(dead.id, otherParent, deadHumans);
            }
        }

        private void AddMourner(int deadId, Person person, HashSet<int> deadHumans)
        {
            // Ids with no matching dead human are ignored, so a living partner or an unset id
            // never creates an entry.
            if (!deadHumans.Contains(deadId)) return;
            if (!mourners.TryGetValue(deadId, out HashSet<Person> set)) mourners.Add(deadId, set = new HashSet<Person>());
            set.Add(person);
        }

        private void AddChild(int deadId, Person person, HashSet<int> deadHumans)
        {
            if (!deadHumans.Contains(deadId)) return;
            if (!children.TryGetValue(deadId, out List<Person> set)) children.Add(deadId, set = new List<Person>());
            set.Add(person);
        }
    }

    [Serializable] public sealed class ObjectiveProgress062 { public int version = 1; public bool enabled = true; public int completed; public float stableDays; public float lastReviewTime; }
    public sealed class TileEditChange
    {
        /// <summary>
        /// The public instance fields of Tile are read once and shared by every change; each array
        /// below is indexed in this same order.
        /// </summary>
        private static readonly System.Reflection.FieldInfo[] fields = typeof(Tile).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
        private readonly object[] before = new object[fields.Length];
        private readonly object[] after = new object[fields.Length];
        private readonly object[] operationBefore = new object[fields.Length];
        private readonly bool[] changed = new bool[fields.Length];
        public readonly int cell;
        public bool HasChanges { get; private set; }
        /// <summary>
        /// The cost depends only on the field count; with 10 fields it is 256 + 10 × 112 = 1376
        /// bytes.
        /// </summary>
        public static long StorageBytes { get { return 256L + fields.Length * 112L; } }
        public long MemoryBytes { get { return StorageBytes; } }

        public TileEditChange(int cell, Tile tile)
        {
            this.cell = cell;
            // At the start, all three snapshots equal the tile, so nothing counts as changed until
            // Record sees a difference.
            for (int field = 0; field < fields.Length; field++) before[field] = after[field] = operationBefore[field] = fields[field].GetValue(tile);
        }
        public void BeginPaint(Tile tile)
        {
            for (int field = 0; field < fields.Length; field++) operationBefore[field] = fields[field].GetValue(tile);
        }
        public void Record(Tile tile)
        {
            HasChanges = false;
            for (int field = 0; field < fields.Length; field++)
            {
                object current = fields[field].GetValue(tile);
                // The first time a field changes, its pre-stroke value is kept as the undo value;
                // later strokes only move after. changed is recomputed, so painting a field back
                // to its original value clears it.
                if (!Equals(operationBefore[field], current)) { if (!changed[field]) before[field] = operationBefore[field]; after[field] = current; changed[field] = !Equals(before[field], after[field]); }
                HasChanges |= changed[field];
            }
        }
        public Ground DestinationGround(Tile current, bool forward)
        {
            // A changed ground field gives the value that Apply would write in that direction;
            // otherwise the tile's present ground is returned.
            for (int field = 0; field < fields.Length; field++) if (changed[field] && fields[field].Name == "ground") return (Ground)(forward ? after[field] : before[field]);
            return current.ground;
        }
        public int DestinationTransport(Tile current, bool forward)
        {
            for (int field = 0; field < fields.Length; field++) if (changed[field] && fields[field].Name == "transport") return (int)(forward ? after[field] : before[field]);
            return current.transport;
        }
        public void Apply(Tile tile, bool forward)
        {
            // Only changed fields are written back, so fields this change never touched keep their
            // current values.
            for (int field = 0; field < fields.Length; field++) if (changed[field]) fields[field].SetValue(tile, forward ? after[field] : before[field]);
        }
    }
    public sealed class WorldEditCheckpoint
    {
        public readonly Dictionary<int, TileEditChange> tiles = new Dictionary<int, TileEditChange>();
        public string snapshot; public int side; public int seed; public long spaceRevision061;
        /// <summary>
        /// A null snapshot marks a checkpoint made only of tile edits.
        /// </summary>
        public bool IsTerrain { get { return snapshot == null; } }
        /// <summary>
        /// Example: a 1000-character snapshot with three tiles of 1376 bytes each gives 512 + 2000
        /// + 3 × 1440 = 6832.
        /// </summary>
        public long MemoryBytes { get { return 512L + (snapshot == null ? 0L : snapshot.Length * 2L) + tiles.Count * (TileEditChange.StorageBytes + 64L); } }
    }
}
