/*
 * Find is meant to be called repeatedly with the same start and goal across updates. Each call
 * expands at most a budget of heap entries from a retained search and returns an empty list with
 * status Deferred until the search ends. Up to four searches are kept, and new requests reuse
 * stopped ones. Results are cached per start/goal pair: found paths are revalidated against the
 * grid before reuse, while failures are reused only for the same revision and for two seconds. A
 * search that ends under an older revision restarts, at most twice.
 */
namespace DorteRel.Reborn
{
    using System;
    using System.Collections.Generic;
    /// <summary>Resumable A* search with bounded work per update.</summary>
    public sealed class BudgetedGridNavigation
    {
        public const int DefaultSlice = 2048;
        public const int MaximumSlice = 4096;
        /// <summary>
        /// A search holding 65536 node entries stops with SearchLimit.
        /// </summary>
        public const int MaximumNodes = 256 * 256;
        /// <summary>
        /// Four searches can run at once, and the cache holds at most 64 entries and 16384 path
        /// cells in total.
        /// </summary>
        const int PendingCapacity = 4, CacheCapacity = 64, CacheCellBudget = 16384;
        /// <summary>
        /// A search not requested for over 2 seconds is stopped, and one running over 20 seconds
        /// fails with SearchLimit. Cache entries also carry a 2-second expiry, which is checked
        /// only for failures.
        /// </summary>
        const float IdleSearchLifetime = 2f, MaximumSearchLifetime = 20f;
        const int MaximumRevisionRestarts = 2;
        /// <summary>
        /// Holds the best known cost and parent cell; closed is set once the cell has been
        /// expanded.
        /// </summary>
        struct Node { public int cost, parent; public bool closed; }
        /// <summary>
        /// Cells is null for a cached failure.
        /// </summary>
        sealed class CacheEntry { public int[] cells; public int revision; public float until; }
        sealed class Search
        {
            public int start, goal, revision, restarts;
            public float startedAt, lastRequestedAt;
            public bool running;
            public readonly Dictionary<int, Node> nodes = new Dictionary<int, Node>();
            public readonly List<HeapItem> heap = new List<HeapItem>();
        }
        struct HeapItem
        {
            public int cell, cost, heuristic;
            /// <summary>
            /// The score is the path cost plus the Manhattan distance to the goal.
            /// </summary>
            public int Score { get { return cost + heuristic; } }
        }
        readonly INavigationGrid grid;
        readonly List<Search> searches = new List<Search>(PendingCapacity);
        /// <summary>
        /// The key packs start into the high 32 bits and goal into the low 32 bits. The order queue
        /// is FIFO and can hold keys that are no longer cached.
        /// </summary>
        readonly Dictionary<long, CacheEntry> cache = new Dictionary<long, CacheEntry>();
        readonly Queue<long> cacheOrder = new Queue<long>();
        /// <summary>
        /// Side is kept so a resized grid is detected. A cell index is z * side + x.
        /// </summary>
        int cacheCells, side;
        public NavigationStatus LastStatus { get; private set; }
        public int LastExpansions { get; private set; }
        public int RetainedSearchCount { get { return searches.Count; } }
        public int CachedPathCells { get { return cacheCells; } }
        public BudgetedGridNavigation(INavigationGrid grid)
        {
            this.grid = grid ?? throw new ArgumentNullException("grid");
            side = grid.Side;
        }
        public void Clear()
        {
            cache.Clear(); cacheOrder.Clear(); cacheCells = 0;
            // Search objects are kept for reuse and only stopped and emptied.
            foreach (Search search in searches) { search.running = false; search.nodes.Clear(); search.heap.Clear(); }
            side = grid.Side;
        }
        public List<int> Find(int start, int goal, int revision,
            float now, int budget = DefaultSlice)
        {
            // Early returns for a bad start or goal therefore report Unreachable.
            LastExpansions = 0; LastStatus = NavigationStatus.Unreachable;
            if (side != grid.Side) Clear();
            foreach (Search s in searches) if (s.running && now - s.lastRequestedAt > IdleSearchLifetime) s.running = false;
            if (!grid.CanStart(start) || !grid.CanEnter(goal)) return new List<int>();
            // An empty list means success here and failure elsewhere, so callers must read
            // LastStatus.
            if (start == goal) { LastStatus = NavigationStatus.Found; return new List<int>(); }
            // The uint casts stop sign extension; start 5 and goal 9 give 5 * 2^32 + 9 =
            // 21474836489.
            long key = ((long)(uint)start << 32) | (uint)goal;
            CacheEntry entry;
            if (cache.TryGetValue(key, out entry))
            {
                // A cached path is returned as a copy only if every step is still valid. A cached
                // failure is reused only for the same revision before its expiry, and any other
                // entry is dropped and searched again.
                if (entry.cells != null && ValidPath(start, entry.cells)) { LastStatus = NavigationStatus.Found; return new List<int>(entry.cells); }
                else if (entry.cells == null && entry.revision == revision && now < entry.until) return new List<int>();
                RemoveCache(key);
            }
            Search search = null;
            // An existing search is resumed by endpoints alone; a revision change is handled when
            // the search finishes.
            foreach (Search s in searches) if (s.running && s.start == start && s.goal == goal) { search = s; break; }
            if (search == null)
            {
                foreach (Search s in searches) if (!s.running) { search = s; break; }
                if (search == null && searches.Count < PendingCapacity) { search = new Search(); searches.Add(search); }
                // When all four slots are busy, nothing is started and the caller must ask again
                // later.
                if (search == null) { LastStatus = NavigationStatus.Deferred; return new List<int>(); }
                Begin(search, start, goal, revision); search.startedAt = now; search.restarts = 0;
            }
            search.lastRequestedAt = now;
            // startedAt is not reset on revision restarts, so the 20-second limit covers the whole
            // request.
            if (now - search.startedAt > MaximumSearchLifetime) { search.running = false; LastStatus = NavigationStatus.SearchLimit; return new List<int>(); }
            // The budget is clamped to [1, 4096].
            budget = Math.Max(1, Math.Min(MaximumSlice, budget));
            int spent = 0;
            // Every pop counts against the budget, including stale entries that are skipped.
            while (search.heap.Count > 0 && spent++ < budget)
            {
                HeapItem item = Pop(search.heap);
                // Stale heap entries stay in the heap and are skipped here: their cell is closed,
                // or it has since been reached more cheaply.
                Node n; if (!search.nodes.TryGetValue(item.cell, out n) || n.closed || n.cost != item.cost) continue;
                // A cell may have become blocked after it was pushed. The start is exempt because
                // CanStart already accepted it.
                if (item.cell != start && !grid.CanEnter(item.cell)) continue;
                LastExpansions++;
                if (item.cell == goal)
                {
                    List<int> path = Reconstruct(search);
                    // The grid may have changed between slices, so the path is checked again
                    // before it is cached or returned.
                    if (!ValidPath(start, path)) { RestartAfterRevision(search, start, goal, revision); return new List<int>(); }
                    search.running = false; LastStatus = NavigationStatus.Found; StoreCache(key, path.ToArray(), revision, now + IdleSearchLifetime); return path;
                }
                // With side 256, cell 513 gives x = 1 and z = 2, and its four neighbours are
                // pushed only when they lie inside the grid.
                n.closed = true; search.nodes[item.cell] = n; int x = item.cell % side, z = item.cell / side;
                if (x > 0) Visit(search, item.cell, item.cell - 1, n.cost + 1);
                if (x + 1 < side) Visit(search, item.cell, item.cell + 1, n.cost + 1);
                if (z > 0) Visit(search, item.cell, item.cell - side, n.cost + 1);
                if (z + 1 < side) Visit(search, item.cell, item.cell + side, n.cost + 1);
                if (search.nodes.Count >= MaximumNodes) { search.running = false; LastStatus = NavigationStatus.SearchLimit; return new List<int>(); }
            }
            // A non-empty heap means the budget ran out, so the search stays running for the next
            // call.
            if (search.heap.Count > 0) { LastStatus = NavigationStatus.Deferred; return new List<int>(); }
            // An exhausted heap under an older revision may be out of date, so the search
            // restarts. Under the same revision the failure is cached, and LastStatus stays
            // Unreachable.
            if (search.revision != revision) { RestartAfterRevision(search, start, goal, revision); return new List<int>(); }
            search.running = false; StoreCache(key, null, revision, now + IdleSearchLifetime); return new List<int>();
        }
        void RestartAfterRevision(Search search, int start, int goal, int revision)
        {
            // The third restart ends the search with SearchLimit.
            if (++search.restarts > MaximumRevisionRestarts) { search.running = false; LastStatus = NavigationStatus.SearchLimit; return; }
            Begin(search, start, goal, revision);
            LastStatus = NavigationStatus.Deferred;
        }
        void Begin(Search s, int start, int goal, int revision)
        {
            s.start = start; s.goal = goal; s.revision = revision; s.running = true;
            s.nodes.Clear(); s.heap.Clear(); s.nodes[start] = new Node { cost = 0, parent = -1 };
            Push(s.heap, new HeapItem { cell = start, cost = 0, heuristic = Distance(start, goal) });
        }
        int Distance(int a, int b) { return Math.Abs(a % side - b % side) + Math.Abs(a / side - b / side); }
        void Visit(Search s, int parent, int cell, int cost)
        {
            if (!grid.CanEnter(cell) || !grid.CanTraverse(parent, cell)) return;
            // Entry is refused when the cell is already closed or already has an equal or cheaper
            // cost.
            Node old; if (s.nodes.TryGetValue(cell, out old) && (old.closed || old.cost <= cost)) return;
            s.nodes[cell] = new Node { cost = cost, parent = parent };
            Push(s.heap, new HeapItem { cell = cell, cost = cost, heuristic = Distance(cell, s.goal) });
        }
        List<int> Reconstruct(Search s)
        {
            List<int> path = new List<int>(); int cell = s.goal;
            // Walks parent links back from the goal; the path includes the goal but not the start.
            while (cell != s.start) { path.Add(cell); cell = s.nodes[cell].parent; }
            path.Reverse(); return path;
        }
        bool ValidPath(int start, IList<int> path)
        {
            int last = start;
            for (int i = 0; i < path.Count; i++)
            {
                int cell = path[i];
                // Every step must be one orthogonal move into an enterable cell along a
                // traversable edge. A wrap from a row end to the next row start measures as side,
                // not 1.
                if (!grid.CanEnter(cell) || Distance(last, cell) != 1 || !grid.CanTraverse(last, cell)) return false;
                last = cell;
            }
            return true;
        }
        void RemoveCache(long key) { CacheEntry e; if (cache.TryGetValue(key, out e)) { cacheCells -= e.cells == null ? 0 : e.cells.Length; cache.Remove(key); } }
        void StoreCache(long key, int[] cells, int revision, float until)
        {
            // A path longer than the whole cell budget is never cached.
            if (cells != null && cells.Length > CacheCellBudget) return;
            RemoveCache(key);
            // The oldest keys are evicted until both limits fit. Dequeued keys that are already
            // gone are ignored by RemoveCache.
            while (cacheOrder.Count > 0 && (cache.Count >= CacheCapacity || cacheCells + (cells == null ? 0 : cells.Length) > CacheCellBudget))
                RemoveCache(cacheOrder.Dequeue());
            // Re-storing a key leaves its older queue entry in place, so the queue is capped by
            // dropping the whole cache once it reaches 128 keys.
            if (cacheOrder.Count >= CacheCapacity * 2) { cache.Clear(); cacheOrder.Clear(); cacheCells = 0; }
            cache[key] = new CacheEntry { cells = cells, revision = revision, until = until };
            cacheOrder.Enqueue(key); cacheCells += cells == null ? 0 : cells.Length;
        }
        /// <summary>
        /// Lower score wins, then lower heuristic (closer to the goal), then lower cell index, so
        /// ties always pop in the same order.
        /// </summary>
        static bool Before(HeapItem a, HeapItem b) { return a.Score < b.Score || a.Score == b.Score && (a.heuristic < b.heuristic || a.heuristic == b.heuristic && a.cell < b.cell); }
        static void Push(List<HeapItem> heap, HeapItem value)
        {
            int i = heap.Count; heap.Add(value);
            // Sifts the new item up past every parent it must come before.
            while (i > 0) { int parent = (i - 1) / 2; if (!Before(value, heap[parent])) break; heap[i] = heap[parent]; i = parent; }
            heap[i] = value;
        }
        static HeapItem Pop(List<HeapItem> heap)
        {
            HeapItem result = heap[0], value = heap[heap.Count - 1]; heap.RemoveAt(heap.Count - 1);
            if (heap.Count == 0) return result;
            int i = 0;
            // Moves the former last item down from the root, swapping with the earlier child until
            // no child comes before it.
            while (i * 2 + 1 < heap.Count) { int child = i * 2 + 1; if (child + 1 < heap.Count && Before(heap[child + 1], heap[child])) child++; if (!Before(heap[child], value)) break; heap[i] = heap[child]; i = child; }
            heap[i] = value; return result;
        }
    }
}
