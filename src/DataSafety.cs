/*
 * Writes save text inside a fixed-size envelope line that holds a SHA-256 digest and the payload
 * byte count, keeps rotating backups, and installs each save by replacing the target from a
 * temporary file. Reads check that envelope before returning the payload text. SaveValidation then
 * turns the text into universe or world objects: it rejects out-of-range headers, memory
 * estimates, ids, positions and non-finite numbers, repairs references that point at missing
 * records, and stamps the current format. A load runs Read, trying Candidates in order, then
 * ReadUniverse or ReadLegacyWorld; every Write in the process takes one shared lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace DorteRel.Reborn {
    /// <summary>
    /// The only shared state is the write lock, so concurrent Write calls run one after another;
    /// Read takes no lock.
    /// </summary>
    public static class SaveStorage {
        public const int BackupCount = 3;
        public const long DefaultReadLimit = 1610612736; // 1.5 GiB
        /// <summary>
        /// This encoding emits no byte-order mark and throws on invalid input in both directions,
        /// so text that cannot round-trip is rejected rather than silently altered.
        /// </summary>
        static readonly UTF8Encoding Utf8 = new UTF8Encoding(false, true);
        static readonly object WriteGate = new object();
        /// <summary>
        /// Matches only the envelope's first line: a 64-character lowercase hex digest and a
        /// 20-digit zero-padded length, anchored at both ends.
        /// </summary>
        static readonly Regex HeaderPattern = new Regex(
            "^\\{\"dorterelSave\":1,\"sha256\":\"([0-9a-f]{64})\",\"byteLength\":\"([0-9]{20})\",\"payload\":$",
            RegexOptions.CultureInvariant);
        /// <summary>
        /// Both variable parts have fixed widths, so every header has the same byte count, and
        /// Write relies on this to overwrite a placeholder in place. For example, a length of 1234
        /// is written as 00000000000000001234.
        /// </summary>
        static string Header(string digest, long length) {
            return "{\"dorterelSave\":1,\"sha256\":\"" + digest + "\",\"byteLength\":\"" +
                length.ToString("D20", CultureInfo.InvariantCulture) + "\",\"payload\":\n";
        }
        /// <summary>Encode the payload once, hash its exact bytes, back up the old save, then atomically replace it.</summary>
        public static void Write(string path, string payload, long byteLimit = DefaultReadLimit) {
            // Rejects null, empty and all-whitespace payloads before any file is touched.
            if (string.IsNullOrWhiteSpace(payload)) throw new ArgumentException("Save payload is empty.");
            Write(path, writer => writer.Write(payload), byteLimit);
        }
        /// <summary>
        /// Streams the payload into a temporary file through the caller's writer, so a large save
        /// need not exist as one string; nothing at path changes until that file is complete and
        /// flushed.
        /// </summary>
        public static void Write(string path, Action<TextWriter> writePayload, long byteLimit = DefaultReadLimit) {
            if (writePayload == null) throw new ArgumentNullException("writePayload");
            if (byteLimit <= 0) throw new ArgumentOutOfRangeException("byteLimit");
            // A full path gives the backup, pending and recover names one absolute base, and gives
            // GetDirectoryName a directory to create.
            path = Path.GetFullPath(path);
            lock (WriteGate) {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // A fresh GUID suffix combined with FileMode.CreateNew means two saves never share
                // a temporary file and a leftover file is never reused.
                string temporary = path + ".pending-" + Guid.NewGuid().ToString("N");
                try {
                    using (FileStream output = new FileStream(temporary, FileMode.CreateNew,
                        FileAccess.ReadWrite, FileShare.None, 65536, FileOptions.SequentialScan)) {
                        // The all-zero placeholder has the same length as the final header, so the
                        // payload starts at a known offset and the real header can later overwrite
                        // it without shifting any bytes.
                        byte[] placeholder = Utf8.GetBytes(Header(new string('0', 64), 0));
                        output.Write(placeholder, 0, placeholder.Length);
                        long start = output.Position;
                        // leaveOpen is true so that disposing the writer flushes the text but
                        // leaves output open for hashing and the header rewrite.
                        using (StreamWriter writer = new StreamWriter(output, Utf8, 65536, true)) {
                            writePayload(writer);
                            writer.Flush();
                        }
                        // Counts encoded bytes, not characters; a payload of "é" measures 2 bytes.
                        long bytes = output.Position - start;
                        if (bytes <= 0) throw new InvalidDataException("Save payload is empty.");
                        // The checksum record needs two final bytes before the load gate.
                        if (output.Position > byteLimit - 2) throw new InvalidDataException("Save exceeds the safe loading size for this device. The previous save and backups are unchanged.");
                        // HashRange hashes from the current position, so the stream is rewound to
                        // the payload start; ReadWrite access lets the bytes be read back.
                        output.Position = start;
                        string digest = HashRange(output, bytes);
                        // Moves to the payload end, where the two closing bytes go: the newline
                        // and closing brace that Read requires directly after the payload.
                        output.Position = start + bytes;
                        output.WriteByte((byte)10);
                        output.WriteByte((byte)125);
                        // The real header replaces the placeholder at offset 0; because both have
                        // equal length, the payload is untouched.
                        byte[] header = Utf8.GetBytes(Header(digest, bytes));
                        output.Position = 0;
                        output.Write(header, 0, header.Length);
                        // Flush(true) pushes the bytes to disk before the file replaces the
                        // current save.
                        output.Flush(true);
                    }
                    // Backups are shifted first because Install then moves the current save into
                    // the .bak slot, which would otherwise overwrite the previous .bak.
                    RotateBackups(path);
                    Install(temporary, path, path + ".bak");
                } finally {
                    // After a successful install the temporary name no longer exists, so this only
                    // removes abandoned files. Its own errors are swallowed so they never replace
                    // the original exception.
                    if (File.Exists(temporary)) {
                        try { File.Delete(temporary); } catch (IOException) { } catch (UnauthorizedAccessException) { }
                    }
                }
            }
        }
        /// <summary>
        /// Works from the highest number down so each slot is copied before it is overwritten. With
        /// BackupCount 3, .bak.2 goes to .bak.3, then .bak goes to .bak.2; the old .bak.3 is
        /// discarded and .bak stays for Install to overwrite.
        /// </summary>
        static void RotateBackups(string path) {
            for (int number = BackupCount; number >= 2; number--) {
                string source = number == 2 ? path + ".bak" : path + ".bak." + (number - 1);
                if (!File.Exists(source)) continue;
                string destination = path + ".bak." + number;
                // Copying to a temporary name first means a failed copy leaves the destination
                // backup as it was.
                string temporary = destination + ".pending-" + Guid.NewGuid().ToString("N");
                try {
                    File.Copy(source, temporary, false);
                    Install(temporary, destination, null);
                } finally {
                    if (File.Exists(temporary)) File.Delete(temporary);
                }
            }
        }
        /// <summary>
        /// A missing destination is a plain move. Otherwise File.Replace swaps the file in and,
        /// when backup is not null, keeps the displaced file under the backup name.
        /// </summary>
        static void Install(string temporary, string destination, string backup) {
            if (!File.Exists(destination)) { File.Move(temporary, destination); return; }
            try {
                File.Replace(temporary, destination, backup, true);
            } catch (PlatformNotSupportedException) {
                // Mobile storage providers can refuse atomic replacement yet still permit rename/delete.
                InstallByRename(temporary, destination, backup);
            } catch (NotSupportedException) {
                // NotSupportedException gets the same rename fallback as its platform-specific
                // subclass above.
                InstallByRename(temporary, destination, backup);
            }
        }
        /// <summary>
        /// The old save is renamed to .recover, then the new file is moved in. Between those moves
        /// the old save exists only as .recover, which is why Candidates lists that name.
        /// </summary>
        internal static void InstallByRename(string temporary, string destination, string backup) {
            string displaced = destination + ".recover";
            // An existing .recover file may be an interrupted replacement's only copy of its old
            // save, so it is never overwritten here.
            if (File.Exists(displaced)) throw new IOException("An interrupted save needs recovery before another save can replace it.");
            File.Move(destination, displaced);
            try { File.Move(temporary, destination); }
            catch {
                // The old save is put back only if the new one did not arrive, so the destination
                // is not left missing after a failed move.
                if (!File.Exists(destination)) File.Move(displaced, destination);
                throw;
            }
            // Keep the pre-save document available until the verified replacement is fully committed.
            if (backup != null) File.Copy(displaced, backup, true);
            // .recover is deleted only after the new save is in place and the old one has been
            // copied to the backup name, which clears the way for the next save.
            File.Delete(displaced);
        }
        /// <summary>
        /// Checks size, header, length, digest and closing bytes before returning the payload. A
        /// file without the envelope prefix is returned whole as legacy text with no integrity
        /// check. Any failure throws, so a caller can move on to the next name from Candidates.
        /// </summary>
        public static string Read(string path, long byteLimit = DefaultReadLimit) {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 65536)) {
                // The whole file, envelope included, must fit within byteLimit; Write enforces the
                // same bound when saving.
                if (stream.Length == 0 || stream.Length > byteLimit) throw new InvalidDataException("Save is empty or exceeds the safe loading size.");
                StringBuilder line = new StringBuilder();
                // Reads at most 512 bytes, one at a time, and consumes the newline, so the stream
                // stops exactly at the first payload byte. Each byte becomes one character, which
                // is enough because a valid header is ASCII.
                int value; while (line.Length < 512 && (value = stream.ReadByte()) != -1 && value != '\n') line.Append((char)value);
                string firstLine = line.ToString();
                if (!firstLine.StartsWith("{\"dorterelSave\":", StringComparison.Ordinal)) {
                    stream.Position = 0;
                    // Legacy files carry no envelope, so the stream is rewound and decoded whole
                    // with BOM detection enabled.
                    using (StreamReader legacy = new StreamReader(stream, Utf8, true, 65536)) return legacy.ReadToEnd();
                }
                Match match = HeaderPattern.Match(firstLine);
                if (!match.Success) throw new InvalidDataException("Unsupported or damaged save envelope.");
                long bytes;
                // NumberStyles.None accepts digits only. The bytes left must equal the payload
                // plus the two closing bytes: a 1000-byte payload needs exactly 1002 bytes after
                // the header.
                if (!long.TryParse(match.Groups[2].Value, NumberStyles.None, CultureInfo.InvariantCulture, out bytes) ||
                    bytes <= 0 || bytes > byteLimit || stream.Length - stream.Position != bytes + 2)
                    throw new InvalidDataException("Save length does not match its integrity record.");
                long payloadStart = stream.Position;
                // HashRange consumes the payload and leaves the stream at its end, where the
                // closing bytes are checked next.
                if (!string.Equals(HashRange(stream, bytes), match.Groups[1].Value, StringComparison.Ordinal))
                    throw new InvalidDataException("Save checksum failed. A backup can be recovered.");
                if (stream.ReadByte() != '\n' || stream.ReadByte() != '}') throw new InvalidDataException("Save is incomplete.");
                // The text is decoded only after both the digest and the closing bytes pass.
                stream.Position = payloadStart;
                // The bounded stream stops the reader at the payload end, so the closing newline
                // and brace never become part of the returned text.
                using (LimitedReadStream payload = new LimitedReadStream(stream, bytes))
                using (StreamReader reader = new StreamReader(payload, Utf8, false, 65536)) return reader.ReadToEnd();
            }
        }
        /// <summary>
        /// Yields, in order, the save itself, the old save left by an interrupted rename, then
        /// backups from .bak to the oldest. Names are yielded whether or not the files exist, so
        /// callers must handle missing ones.
        /// </summary>
        public static IEnumerable<string> Candidates(string path, bool backupsOnly = false) {
            if (!backupsOnly) yield return path;
            // A rename-based replacement interrupted between its two moves leaves
            // the previous document beside the complete replacement.
            yield return path + ".recover";
            yield return path + ".bak";
            for (int number = 2; number <= BackupCount; number++) yield return path + ".bak." + number;
        }
        /// <summary>
        /// A forward-only view that hands out at most length bytes of source and then reports end
        /// of data. It does not dispose source.
        /// </summary>
        sealed class LimitedReadStream : Stream {
            readonly Stream source;
            long remaining;
            public LimitedReadStream(Stream source, long length) { this.source = source; remaining = length; }
            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return false; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
            public override int Read(byte[] buffer, int offset, int count) {
                // Each request is capped at the bytes left; once remaining reaches 0, reads ask
                // for 0 bytes and the reader sees the end.
                int read = source.Read(buffer, offset, (int)Math.Min(count, remaining));
                remaining -= read; return read;
            }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
            public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        }
        /// <summary>
        /// Hashes exactly remaining bytes from the current position and returns lowercase hex,
        /// which matches the header pattern's character class. A stream that ends early throws
        /// instead of hashing a partial range.
        /// </summary>
        static string HashRange(Stream stream, long remaining) {
            using (SHA256 hash = SHA256.Create()) {
                byte[] chunk = new byte[65536];
                while (remaining > 0) {
                    int read = stream.Read(chunk, 0, (int)Math.Min(chunk.Length, remaining));
                    if (read <= 0) throw new EndOfStreamException("Save ended before its integrity record.");
                    hash.TransformBlock(chunk, 0, read, chunk, 0);
                    remaining -= read;
                }
                // An empty final block completes the hash after all chunks have passed through
                // TransformBlock.
                hash.TransformFinalBlock(new byte[0], 0, 0);
                StringBuilder text = new StringBuilder(64);
                foreach (byte value in hash.Hash) text.Append(value.ToString("x2", CultureInfo.InvariantCulture));
                return text.ToString();
            }
        }
        /// <summary>Escape a string as a valid JSON string value (with surrounding quotes).</summary>
        public static void WriteJsonString(TextWriter writer, string value) {
            // A null value is written as the JSON literal null, without quotes.
            if (value == null) { writer.Write("null"); return; }
            writer.Write('"');
            // chunkStart marks the first character not yet written; plain runs are copied only
            // when an escape or the end is reached. For a"b, the 'a' is copied, then \" is
            // written, then the 'b' at the end.
            int chunkStart = 0;
            for (int i = 0; i < value.Length; i++) {
                char c = value[i];
                string escape;
                switch (c) {
                    case '"': escape = "\\\""; break;
                    case '\\': escape = "\\\\"; break;
                    case '\n': escape = "\\n"; break;
                    case '\r': escape = "\\r"; break;
                    case '\t': escape = "\\t"; break;
                    default:
                        if (c < 0x20) escape = "\\u" + ((int)c).ToString("x4");
                        else escape = null;
                        break;
                }
                if (escape != null) {
                    for (int j = chunkStart; j < i; j++) writer.Write(value[j]);
                    writer.Write(escape);
                    chunkStart = i + 1;
                }
            }
            for (int j = chunkStart; j < value.Length; j++) writer.Write(value[j]);
            writer.Write('"');
        }
        /// <summary>Minimal JSON tokenizer for validating the save's OWN root field names.
        /// Tracks {} and [] depth and whether the cursor is inside a string, including escaped quotes,
        /// so matching text inside a string value is never mistaken for one of the save's own root fields.</summary>
        public static bool HasRootField(string json, string field) {
            if (json == null) return false;
            // Only strings inside the outermost object (depth 1) count. In
            // {"x":{"planets":1},"planets":[]}, the first "planets" is at depth 2 and is ignored;
            // the second matches.
            int depth = 0;
            bool inString = false, escape = false;
            int stringStart = -1;
            for (int i = 0; i < json.Length; i++) {
                char c = json[i];
                if (inString) {
                    // The escape flag skips exactly one character after a backslash, so an escaped
                    // quote does not end the string.
                    if (escape) escape = false;
                    else if (c == '\\') escape = true;
                    else if (c == '"') {
                        inString = false;
                        // A string that BEGAN at root depth is a key if the next non-whitespace char is ':'.
                        if (depth == 1 && i - stringStart == field.Length &&
                            string.CompareOrdinal(json, stringStart, field, 0, field.Length) == 0) {
                            int j = i + 1;
                            while (j < json.Length && char.IsWhiteSpace(json[j])) j++;
                            // A matching string followed by anything but a colon is a value, so
                            // scanning continues.
                            if (j < json.Length && json[j] == ':') return true;
                        }
                    }
                } else if (c == '"') {
                    // stringStart points just past the opening quote, so i - stringStart is the
                    // raw length of the string's contents.
                    inString = true; stringStart = i + 1;
                } else if (c == '{' || c == '[') depth++;
                else if (c == '}' || c == ']') depth--;
            }
            return false;
        }
    }

    /// <summary>
    /// Planet record of format 37 and later, holding the setup and world state directly rather than
    /// as a snapshot string.
    /// </summary>
    [Serializable] public sealed class FoundationPlanetFile { public PlanetSetup setup; public WorldState state; }
    /// <summary>
    /// Root shape read for format 37 and later; ReadUniverse copies its fields into a UniverseData.
    /// </summary>
    [Serializable] public sealed class FoundationUniverseFile {
        public int format, stars, active; public string name;
        public float orbitalClock; public SpaceNetwork061 space061;
        public ProbabilitySettings probability; public Rules emptyRules; public List<FoundationPlanetFile> planets;
    }

    /// <summary>
    /// Throws InvalidDataException at the first record that breaks a rule, and repairs references
    /// that only point at missing records.
    /// </summary>
    public static class SaveValidation {
        public const int CurrentFormat = 39, CurrentWorldSchema = 38;

        /// <summary>
        /// First reads the text as UniverseData to check the format range and header limits,
        /// including the memory estimate. It then either reparses the text in the inline-planet
        /// shape (format 37 and up) or decodes each planet's snapshot string (formats 30 to 36).
        /// </summary>
        public static UniverseData ReadUniverse(string json, long memoryBudget = long.MaxValue) {
            if (!SaveStorage.HasRootField(json, "planets") || !SaveStorage.HasRootField(json, "format")) throw new InvalidDataException("This file is not a universe save.");
            UniverseData meta = JsonUtility.FromJson<UniverseData>(json);
            if (meta == null || meta.format < 30 || meta.format > CurrentFormat) throw new InvalidDataException("This universe uses an unsupported save version.");
            CheckUniverseHeader(meta, memoryBudget);
            UniverseData universe;
            if (meta.format >= 37) {
                FoundationUniverseFile foundation = JsonUtility.FromJson<FoundationUniverseFile>(json);
                // The inline list must have as many entries as the header list that passed
                // CheckUniverseHeader.
                if (foundation == null || foundation.planets == null || foundation.planets.Count != meta.planets.Count) throw new InvalidDataException("Missing planet records.");
                universe = new UniverseData {
                    format = CurrentFormat, name = foundation.name, stars = foundation.stars, active = foundation.active,
                    orbitalClock = foundation.orbitalClock, probability = foundation.probability,
                    space061 = foundation.space061, emptyRules = foundation.emptyRules ?? Rules.Empty(),
                    planets = new List<PlanetSlot>()
                };
                foreach (FoundationPlanetFile file in foundation.planets) {
                    if (file == null || file.state == null || file.setup == null) throw new InvalidDataException("A planet is incomplete.");
                    // PrepareWorld also requires the state's grid size to equal the setup's.
                    PrepareWorld(file.state, file.setup.GridSize);
                    file.setup.ValidateDynamics();
                    // hasStar is recomputed from the universe's star count rather than taken from
                    // the planet record.
                    file.state.hasStar = foundation.stars > 0;
                    universe.planets.Add(new PlanetSlot { setup = file.setup, runtime = file.state, snapshot = "" });
                }
            } else {
                universe = meta;
                int sourceFormat = universe.format;
                foreach (PlanetSlot slot in universe.planets) {
                    if (string.IsNullOrWhiteSpace(slot.snapshot)) throw new InvalidDataException("Missing world snapshot.");
                    WorldState state = JsonUtility.FromJson<WorldState>(slot.snapshot);
                    PrepareWorld(state, slot.setup.GridSize);
                    // Format 30 saves get a fixed pressureKpa of 101 before ValidateDynamics runs.
                    if (sourceFormat == 30) slot.setup.pressureKpa = 101;
                    slot.setup.ValidateDynamics();
                    state.hasStar = universe.stars > 0;
                    // Once decoded, the snapshot string is emptied, leaving runtime as the only
                    // copy.
                    slot.runtime = state; slot.snapshot = "";
                }
                // Whatever version was read, the result reports CurrentFormat; a missing
                // emptyRules gets Rules.Empty(), as in the newer path.
                universe.format = CurrentFormat; universe.emptyRules = universe.emptyRules ?? Rules.Empty();
            }
            // Space network checks and upgrades run once, after every planet is prepared.
            universe.ValidateSpace061();
            universe.UpgradeSpace061();
            return universe;
        }
        /// <summary>
        /// The root-field gate rejects JSON without the world keys. A world without a planet skips
        /// the memory check and is prepared with allowVoid set.
        /// </summary>
        public static WorldState ReadLegacyWorld(string json, long memoryBudget = long.MaxValue) {
            if (!SaveStorage.HasRootField(json, "schema") || !SaveStorage.HasRootField(json, "life") || !SaveStorage.HasRootField(json, "rules")) throw new InvalidDataException("This file is not a recognized world save.");
            WorldState state = JsonUtility.FromJson<WorldState>(json);
            if (state == null || (state.hasPlanet && EstimatedBytes(state.GridSize) > memoryBudget)) throw new InvalidDataException("This world exceeds the device memory budget.");
            PrepareWorld(state, state.GridSize, !state.hasPlanet); return state;
        }

        /// <summary>
        /// Allows at most 8 planets and 0 to 4 stars. active is -1 exactly when there are no
        /// planets and otherwise indexes a planet; with 3 planets it must be 0, 1 or 2.
        /// </summary>
        static void CheckUniverseHeader(UniverseData universe, long memoryBudget) {
            if (universe.planets == null || universe.planets.Count > 8 || universe.stars < 0 || universe.stars > 4 ||
                universe.active < -1 || universe.active >= universe.planets.Count || (universe.active == -1 && universe.planets.Count > 0) ||
                (universe.planets.Count == 0 && universe.active != -1) || !Finite(universe.orbitalClock)) throw new InvalidDataException("Invalid universe index or orbital clock.");
            long total = 0;
            foreach (PlanetSlot slot in universe.planets) {
                if (slot == null || slot.setup == null || !PlanetSetup.ValidMapSize(slot.setup.GridSize)) throw new InvalidDataException("Invalid planet dimensions.");
                // checked makes an overflowing total throw OverflowException instead of wrapping
                // to a small value under the budget.
                total = checked(total + EstimatedBytes(slot.setup.GridSize));
            }
            if (total > memoryBudget) throw new InvalidDataException("These worlds exceed the device memory budget.");
        }
        /// <summary>
        /// Side squared times 1400: a side of 256 gives 65,536 cells and 91,750,400 bytes.
        /// </summary>
        static long EstimatedBytes(int side) {
            if (!PlanetSetup.ValidMapSize(side)) throw new InvalidDataException("Invalid map dimensions.");
            return checked((long)side * side * 1400L);
        }
        /// <summary>
        /// Runs in a fixed order: header fields, terrain, inhabitants, structures, vehicles, a
        /// second inhabitant pass, then villages, nations and designs. Vehicles need the inhabitant
        /// and structure ids gathered first, and the second pass needs the vehicle table. allowVoid
        /// lets a planetless world skip the terrain requirement.
        /// </summary>
        public static void PrepareWorld(WorldState state, int expectedSize, bool allowVoid = false) {
            if (state == null || state.schema < 1 || state.schema > CurrentWorldSchema || state.rules == null ||
                state.life == null || state.huts == null || !Finite(state.time) || state.time < 0 || !PlanetSetup.ValidMapSize(state.GridSize) || state.GridSize != expectedSize) throw new InvalidDataException("Invalid world state or unsupported world schema.");
            // Terrain must hold exactly GridSize squared tiles; a side of 64 needs 4,096.
            if (!allowVoid && (!state.hasPlanet || state.tiles == null || state.tiles.Length != (long)state.GridSize * state.GridSize)) throw new InvalidDataException("Terrain dimensions do not match the planet.");
            // One NaN or infinite term makes the whole sum non-finite, so a single test covers
            // every listed tile number. A world without planet tiles must have no inhabitants or
            // structures.
            if (state.hasPlanet && state.tiles != null) foreach (Tile tile in state.tiles) {
                if (tile == null || tile.cropKind < 0 || tile.cropKind > 2 || (int)tile.ground < 0 || (int)tile.ground > 5 || !Finite(tile.food + tile.wood + tile.burn + tile.meat + tile.ash + tile.heat + tile.stones + tile.sticks + tile.fibre + tile.stump + tile.wet + tile.clayStock + tile.oreStock + tile.fishStock + tile.tinStock + tile.ironStock + tile.hideStock + tile.seedStock + tile.fertility + tile.moisture + tile.crop)) throw new InvalidDataException("Invalid terrain record.");
            } else if (state.life.Count != 0 || state.huts.Count != 0) throw new InvalidDataException("An empty universe cannot contain surface inhabitants.");
            Dictionary<int, Person> people = new Dictionary<int, Person>();
            HashSet<int> huts = new HashSet<int>();
            Dictionary<int, TransportVehicle> vehicles = new Dictionary<int, TransportVehicle>();
            // Tracks the highest id across inhabitants, structures, villages and nations, and
            // nextId is raised past it at the end. Vehicle ids feed nextVehicleId instead.
            int maximumId = 0;
            foreach (Person person in state.life) {
                // Ids must be positive and unique, and species must lie from 0 to 58.
                if (person == null || person.id <= 0 || people.ContainsKey(person.id) || (int)person.species < 0 || (int)person.species >= 59 || !Position(person.x, person.z, state.GridSize)) throw new InvalidDataException("Invalid or duplicate inhabitant record.");
                Numbers(person, PersonNumbers); people.Add(person.id, person); maximumId = Math.Max(maximumId, person.id);
                if (person.route == null) person.route = new List<int>();
                // target may be -1 or a cell index below GridSize squared.
                if (!ValidRoute(person.route, state) || person.target < -1 || person.target >= state.GridSize * state.GridSize) throw new InvalidDataException("An inhabitant route is outside its world.");
                if (person.waitingForRoute && !state.GridValid(person.routeRequestTarget)) throw new InvalidDataException("A pending inhabitant route is outside its world.");
                // A missing action text gets a default label instead of failing.
                if (person.action == null) person.action = "Looking around";
            }
            foreach (Hut hut in state.huts) {
                if (hut == null || hut.id <= 0 || !huts.Add(hut.id) || !state.GridValid(hut.cell)) throw new InvalidDataException("Invalid or duplicate structure record.");
                Numbers(hut, HutNumbers); maximumId = Math.Max(maximumId, hut.id);
                // Footprints below 1 are raised to 1 before the bounds check. On a 64-wide grid, a
                // structure at x 62 with width 3 reaches 65 and is rejected.
                hut.footprintWidth = Math.Max(1, hut.footprintWidth);
                hut.footprintDepth = Math.Max(1, hut.footprintDepth);
                if (hut.footprintWidth > state.GridSize || hut.footprintDepth > state.GridSize ||
                    state.GridX(hut.cell) + hut.footprintWidth > state.GridSize || state.GridZ(hut.cell) + hut.footprintDepth > state.GridSize)
                    throw new InvalidDataException("A structure footprint is outside its world.");
                if (hut.catalogTool < 0 || hut.catalogTool > 302) throw new InvalidDataException("Unknown structure kind.");
            }
            state.vehicles = state.vehicles ?? new List<TransportVehicle>();
            foreach (TransportVehicle vehicle in state.vehicles) {
                // Vehicles have their own duplicate table, and kind must index
                // WorldState.VehicleNames.
                if (vehicle == null || vehicle.id <= 0 || vehicles.ContainsKey(vehicle.id) || vehicle.kind < 0 || vehicle.kind >= WorldState.VehicleNames.Length || !Position(vehicle.x, vehicle.z, state.GridSize)) throw new InvalidDataException("Invalid or duplicate vehicle record.");
                Numbers(vehicle, VehicleNumbers);
                if (vehicle.route == null) vehicle.route = new List<int>();
                if (vehicle.passengers == null) vehicle.passengers = new List<int>();
                if (vehicle.junctionPath == null) vehicle.junctionPath = new List<Vector2>();
                if (!ValidRoute(vehicle.route, state) || (vehicle.airborne && !state.GridValid(vehicle.flightTarget))) throw new InvalidDataException("A vehicle route is outside its world.");
                // routeIndex is checked only when a route exists; an empty route accepts any
                // index.
                if (vehicle.route.Count > 0 && (vehicle.routeIndex < 0 || vehicle.routeIndex >= vehicle.route.Count)) throw new InvalidDataException("A vehicle has an invalid route position.");
                // Any non-negative direction becomes 1.
                vehicle.direction = vehicle.direction < 0 ? -1 : 1;
                HashSet<int> aboard = new HashSet<int>();
                // A passenger is kept only if the inhabitant exists, rides this vehicle and was
                // not already listed; the HashSet drops later repeats.
                vehicle.passengers.RemoveAll(id => !people.ContainsKey(id) || people[id].ridingVehicle != vehicle.id || !aboard.Add(id));
                // Links to missing inhabitants or structures are reset to -1 rather than rejected.
                if (!people.ContainsKey(vehicle.assignedPerson)) vehicle.assignedPerson = -1;
                if (!people.ContainsKey(vehicle.ownerPerson)) vehicle.ownerPerson = -1;
                if (!huts.Contains(vehicle.ownerHome)) vehicle.ownerHome = -1;
                vehicles.Add(vehicle.id, vehicle);
                // nextVehicleId ends above every vehicle id; checked throws if an id is
                // int.MaxValue.
                state.nextVehicleId = Math.Max(state.nextVehicleId, checked(vehicle.id + 1));
            }
            // Together with the passenger filter, this makes riding symmetric: an inhabitant keeps
            // ridingVehicle only if that vehicle lists it. Otherwise the link is cleared, and
            // transitResume is set when a journey is pending.
            foreach (Person person in state.life) {
                if (!huts.Contains(person.home)) person.home = -1;
                if (person.ridingVehicle >= 0) { TransportVehicle aboardVehicle; if (!vehicles.TryGetValue(person.ridingVehicle, out aboardVehicle) || !aboardVehicle.passengers.Contains(person.id)) { person.ridingVehicle = -1; person.transitResume = person.transitDestination >= 0; } }
                if (person.transitDestination >= state.GridSize * state.GridSize || person.transitDestination < -1) throw new InvalidDataException("An inhabitant journey is outside its world.");
                // A journey whose vehicle no longer exists is marked to resume.
                if (person.transitDestination >= 0 && !vehicles.ContainsKey(person.transitVehicle)) person.transitResume = true;
            }
            state.villages = state.villages ?? new List<Village>();
            HashSet<int> villageIds = new HashSet<int>();
            foreach (Village village in state.villages) {
                if (village == null || village.id <= 0 || !villageIds.Add(village.id) || !state.GridValid(village.anchor)) throw new InvalidDataException("Invalid village record.");
                maximumId = Math.Max(maximumId, village.id);
            }
            state.nations = state.nations ?? new List<Nation>();
            HashSet<int> nationIds = new HashSet<int>();
            foreach (Nation nation in state.nations) {
                if (nation == null || nation.id <= 0 || !nationIds.Add(nation.id)) throw new InvalidDataException("Invalid nation record.");
                maximumId = Math.Max(maximumId, nation.id);
            }
            state.designs = state.designs ?? new List<LifeDesign>();
            HashSet<int> designIds = new HashSet<int>();
            // Design ids must be positive and unique but do not raise nextId.
            foreach (LifeDesign design in state.designs) {
                if (design == null || design.id <= 0 || !designIds.Add(design.id)) throw new InvalidDataException("Invalid species design record.");
                ValidateDesign(design);
            }
            // With ids 4 and 9 and a stored nextId of 7, nextId becomes 10.
            state.nextId = Math.Max(state.nextId, checked(maximumId + 1));
            state.news = state.news ?? new List<Chronicle>();
            // Null news and treaty entries are dropped rather than rejected.
            state.news.RemoveAll(item => item == null);
            state.treaties = state.treaties ?? new List<Treaty>();
            state.treaties.RemoveAll(item => item == null);
            // Versioned checks, the story upgrade and cache invalidation run last, once every list
            // exists and references are repaired.
            state.ValidateCombinedUpdate059();
            state.ValidateCombinedUpdate061();
            state.ValidateCombinedUpdate062();
            state.UpgradeStories();
            state.InvalidateHouseholdIndex();
            state.InvalidateTransitCaches();
        }
        /// <summary>
        /// Rejects non-finite design numbers, an unknown basis, more than 256 parts, or a part with
        /// an out-of-range function or a non-finite position, rotation, scale or colour.
        /// </summary>
        public static void ValidateDesign(LifeDesign design) {
            if (design == null) throw new InvalidDataException("A species record is missing.");
            Numbers(design, DesignNumbers);
            if ((int)design.basis < 0 || (int)design.basis >= 59 || (design.parts != null && design.parts.Count > 256))
                throw new InvalidDataException("A species has an unknown base or too many parts.");
            if (design.perk != null && !Finite(design.perk.modifier)) throw new InvalidDataException("A species perk contains an invalid value.");
            if (design.parts != null) foreach (LifePart part in design.parts) {
                if (part == null || (int)part.function < 0 || (int)part.function > 10 || !Finite(part.position.x) || !Finite(part.position.y) || !Finite(part.position.z) || !Finite(part.rotation.x) || !Finite(part.rotation.y) || !Finite(part.rotation.z) || !Finite(part.scale.x) || !Finite(part.scale.y) || !Finite(part.scale.z) || !Finite(part.color.r) || !Finite(part.color.g) || !Finite(part.color.b) || !Finite(part.color.a)) throw new InvalidDataException("A species part contains invalid transform or colour values.");
            }
        }
        static bool ValidRoute(List<int> route, WorldState state) {
            foreach (int cell in route) if (!state.GridValid(cell)) return false;
            return true;
        }
        /// <summary>
        /// Allows -0.5 to size - 0.5 inclusive, so on a 64-wide grid x and z lie from -0.5 to 63.5.
        /// </summary>
        static bool Position(float x, float z, int size) { return Finite(x) && Finite(z) && x >= -0.5f && z >= -0.5f && x <= size - 0.5f && z <= size - 0.5f; }
        static bool Finite(float value) { return !float.IsNaN(value) && !float.IsInfinity(value); }
        /// <summary>
        /// Only public instance fields of exactly float type are collected; vector and other fields
        /// are left out.
        /// </summary>
        static FieldInfo[] NumberFields(Type type) {
            List<FieldInfo> fields = new List<FieldInfo>();
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance)) if (field.FieldType == typeof(float)) fields.Add(field);
            return fields.ToArray();
        }
        /// <summary>
        /// Throws on the first non-finite value and names the type and field in the message.
        /// </summary>
        static void Numbers(object item, FieldInfo[] fields) {
            foreach (FieldInfo field in fields) if (!Finite((float)field.GetValue(item))) throw new InvalidDataException("A saved " + item.GetType().Name + " contains an invalid " + field.Name + " value.");
        }
        /// <summary>
        /// These field lists are built once, when the class is initialised, and reused for every
        /// record.
        /// </summary>
        static readonly FieldInfo[] PersonNumbers = NumberFields(typeof(Person)), HutNumbers = NumberFields(typeof(Hut)),
            VehicleNumbers = NumberFields(typeof(TransportVehicle)), DesignNumbers = NumberFields(typeof(LifeDesign));
    }
}
