/*
 * Builds several settings and report screens inside shared experience panels, and picks custom 3D
 * geometry for a few building groups. Each Open method rebuilds its panel from current state and
 * registers callbacks. Most callbacks change the world, the universe or saved settings, then call
 * the same Open method again so that labels computed at build time show the new state. Report
 * boxes receive a closure rather than finished text, so their contents are computed from live
 * state whenever the box evaluates it, and ExportDiagnostics061 reuses whichever closure
 * experienceReport061 currently holds. DrawFacilityIdentity returns whether it drew anything, and
 * BeginFaithDesigner062 seeds a draft before opening the designer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace DorteRel.Reborn
{
    public partial class DorteRelGame : MonoBehaviour
    {
        /// <summary>
        /// Rebuilds the whole accessibility page on every call; each toggle below calls it again
        /// because its ON/OFF text is fixed when the page is built.
        /// </summary>
        private void OpenAccessibility061()
        {
            RectTransform body = ExperiencePanel061("Accessibility & controls", false);
            TextAt(body, L061("Text size"), 20, ink, 28, 606, 250, 44, TextAnchor.MiddleLeft);
            // The slider limits text scale to 0.9–1.25, and every change writes
            // ExperienceText061.Scale and saves at once; the bound number field uses the "0.00"
            // format, so 1.1 shows as "1.10".
            DorteRelSliderTheme.BindNumber(ThemedSliderAt(body, "Text scale", 270, 628, 550, 0.9f, 1.25f, ExperienceText061.Scale,
                value => { ExperienceText061.Scale = value; SaveExperience061(); }), ThemedNumberField(body, "Text scale value", 894, 610, 178, 34), "0.00");
            // The order is flip, save, then rebuild; without the rebuild the label would still
            // show the state it was created with.
            B(body, "Contrast", L061("High contrast") + ": " + (ExperienceText061.HighContrast ? "ON" : "OFF"), 28, 544, 335, 48, () => { ExperienceText061.HighContrast = !ExperienceText061.HighContrast; SaveExperience061(); OpenAccessibility061(); }, card);
            B(body, "Reduced motion", L061("Reduced motion") + ": " + (experienceReducedMotion061 ? "ON" : "OFF"), 378, 544, 335, 48, () => { experienceReducedMotion061 = !experienceReducedMotion061; SaveExperience061(); OpenAccessibility061(); }, card);
            // The language only alternates between "en" and "es": the test checks for "en" alone,
            // so any other current code loads "en".
            B(body, "Language", L061("Interface language") + ": " + Locale061.Language.ToUpperInvariant(), 728, 544, 344, 48, () => { Locale061.Load(Locale061.Language == "en" ? "es" : "en"); SaveExperience061(); OpenAccessibility061(); }, card);
            TextAt(body, L061("Shortcuts"), 22, ink, 28, 486, 1044, 38, TextAnchor.MiddleLeft);
            // Places the shortcut entries three to a row, with column i % 3 and row i / 3; for
            // example i = 4 gives column 1 and row 1, so x = 28 + 352 = 380 and y = 420 − 66 =
            // 354.
            for (int i = 0; i < ExperienceActions061.Length; i++)
            {
                // This per-iteration copy lets each closure capture its own action name instead of
                // the shared loop counter.
                string action = ExperienceActions061[i];
                int row = i / 3, column = i % 3;
                // The label shows the current binding read from experienceKeys061 by action name;
                // a click only records the action in pendingExperienceKey061 and prompts, and no
                // key is bound at this point.
                B(body, action, L061(action) + "   [" + experienceKeys061[action] + "]", 28 + column * 352, 420 - row * 66, 340, 52,
                    () => { pendingExperienceKey061 = action; experienceStatus061.text = "Press a key for " + action + ". Escape cancels."; }, card, 18);
            }
            // The village settings are closed before the immersion settings open.
            B(body, "Camera and sound", L061("Camera, motion & audio"), 28, 124, 510, 48, () => { CloseVillageSettings(); OpenImmersionSettings061(); }, card, 18);
            B(body, "Performance report", L061("Performance & diagnostics"), 552, 124, 520, 48, OpenDiagnostics061, card, 18);
            TextAt(body, "New navigation labels support English and Spanish; untranslated legacy and simulation text uses English. Status words and symbols accompany colors.", 15, dim, 28, 66, 1044, 48, TextAnchor.MiddleLeft);
        }

        /// <summary>
        /// Shows one civilization at a time, with government and policy cycling, a live summary
        /// report and links to related screens.
        /// </summary>
        private void OpenCivilizations061()
        {
            // Without a world or planet there is nothing to list, so only a message is shown.
            if (world == null || !world.hasPlanet) { Say("Choose a planet first."); return; }
            RectTransform panel = ExperiencePanel061("Civilizations & resilience", true);
            // Clamps civilizationIndex061 in place, so an index left over from a longer nation
            // list becomes valid again; with no nations, selected stays null and the index is left
            // alone.
            Nation selected = world.nations.Count == 0 ? null : world.nations[civilizationIndex061 = Mathf.Clamp(civilizationIndex061, 0, world.nations.Count - 1)];
            // Steps to the next nation and wraps at the end; Math.Max(1, …) avoids a modulo by
            // zero when the list is empty, which keeps the index at 0.
            B(panel, "Next civilization", selected?.name ?? L061("No civilization yet"), 28, 608, 360, 46, () => { civilizationIndex061 = (civilizationIndex061 + 1) % Math.Max(1, world.nations.Count); OpenCivilizations061(); }, card, 18);
            B(panel, "Government", L061("Change government"), 402, 608, 320, 46, () =>
            {
                if (selected == null) return;
                // The next value is taken by position in GetValues (sorted by underlying value):
                // current integer + 1, modulo the count, so the last value wraps to the first.
                Government061[] values = (Government061[])Enum.GetValues(typeof(Government061));
                int next = ((int)selected.civilization061.government + 1) % values.Length;
                // The panel is rebuilt before the result is reported, so the message is written
                // after the rebuild rather than before it.
                bool ok = world.SetGovernment061(selected.id, values[next], out string message); OpenCivilizations061(); ExperienceResult061(ok, message);
            }, card, 17);
            B(panel, "Policy", L061("Change public policy"), 736, 608, 336, 46, () =>
            {
                if (selected == null) return;
                CivicPolicy061[] values = (CivicPolicy061[])Enum.GetValues(typeof(CivicPolicy061));
                int next = ((int)selected.civilization061.policy + 1) % values.Length;
                bool ok = world.SetCivilPolicy061(selected.id, values[next], out string message); OpenCivilizations061(); ExperienceResult061(ok, message);
            }, card, 17);
            // The report closure looks up the nation again on each call instead of using selected,
            // and Math.Min maps an index past the end to the last nation.
            ExperienceReportBox061(panel, 136, 456, () =>
            {
                // A zero-nation world yields null here, which picks the formation message instead
                // of the per-nation summaries.
                Nation n = world.nations.Count == 0 ? null : world.nations[Math.Min(civilizationIndex061, world.nations.Count - 1)];
                // Climate is reported for the selected cell when it is valid on the grid,
                // otherwise for the cell under the camera focus.
                int internalCell = world.GridValid(selectedCell) ? selectedCell : world.GridCell(focus.x, focus.z);
                return (n == null ? "Civilizations form when viable communities establish themselves.\n" : world.CivilizationSummary061(n) + "\n\n" + world.SettlementPlanSummary061(n.village) + "\n\n" + world.JusticeSummary061(n))
                    + "\n\nCLIMATE\n" + world.ClimateSummary061(internalCell)
                    + "\n\nDISASTER RESPONSE\n" + world.ResilienceSummary061();
            });
            // With no selection, -1 is passed, and OpenDiplomacy061 then shows only its prompt
            // unless some nation has that id.
            B(panel, "Diplomacy", L061("Diplomacy"), 28, 74, 310, 46, () => OpenDiplomacy061(selected == null ? -1 : selected.id), card, 18);
            B(panel, "National history", L061("National history"), 354, 74, 330, 46, () => OpenChronicle061(-1, selected == null ? -1 : selected.village), card, 18);
            B(panel, "Economy dashboard", L061("Economy"), 700, 74, 372, 46, () => OpenWorldSystems059(1), card, 18);
        }

        /// <summary>
        /// Lists every nation other than from, six per page, with one button per diplomatic action
        /// in each row.
        /// </summary>
        private void OpenDiplomacy061(int from, int page = 0)
        {
            RectTransform panel = ExperiencePanel061("Diplomacy", true);
            // The page proceeds only when from matches an existing nation id.
            if (world.nations.Find(n => n.id == from) == null) { TextAt(panel, "Choose a civilization first.", 20, ink, 28, 550, 1044, 60, TextAnchor.MiddleLeft); return; }
            List<Nation> others = world.nations.FindAll(n => n.id != from);
            // Clamps the page to the available range; with 13 other nations the last page is (13 −
            // 1) / 6 = 2, and with none it is 0. The Previous and Next buttons pass page ± 1 and
            // rely on this clamp.
            page = Mathf.Clamp(page, 0, Math.Max(0, (others.Count - 1) / 6));
            // The loop covers indexes page*6 up to that plus six, stopping early at the end of the
            // list.
            for (int i = page * 6; i < Math.Min(others.Count, page * 6 + 6); i++)
            {
                // Rows step 78 units down from y = 586 according to their position on the page; to
                // is copied so each closure keeps its own target.
                Nation target = others[i]; int to = target.id; float y = 586 - (i - page * 6) * 78;
                TextAt(panel, target.name, 18, ink, 28, y, 252, 48, TextAnchor.MiddleLeft);
                DiplomaticAction061[] actions = (DiplomaticAction061[])Enum.GetValues(typeof(DiplomaticAction061));
                // Labels pair with enum values by their position in GetValues order.
                string[] labels = { "Trade pact", "Alliance", "Offer peace", "Declare war" };
                // Each button captures its own action, from and to; the result is only reported,
                // and the panel is not rebuilt.
                for (int a = 0; a < actions.Length; a++) { DiplomaticAction061 action = actions[a]; B(panel, action.ToString(), labels[a], 288 + a * 197, y, 186, 48, () => { bool ok = world.RequestDiplomacy061(from, to, action, out string message); ExperienceResult061(ok, message); }, card, 16); }
            }
            B(panel, "Previous nations", L061("Previous"), 28, 112, 230, 44, () => OpenDiplomacy061(from, page - 1), card, 17);
            B(panel, "Next nations", L061("Next"), 272, 112, 230, 44, () => OpenDiplomacy061(from, page + 1), card, 17);
            TextAt(panel, "Page " + (page + 1) + " · Diplomatic actions depend on institutions, resources and actual envoy travel. National history records the result.", 16, dim, 28, 58, 1044, 48, TextAnchor.MiddleLeft);
        }
        /// <summary>
        /// Drives expeditions from the active planet toward a chosen destination: site, research,
        /// launches, recall and a status report.
        /// </summary>
        private void OpenSpaceProgramme061()
        {
            // The universe has to exist before its planet list is read.
            EnsureUniverse();
            if (universe.planets.Count == 0) { Say("Create a planet first."); return; }
            // UpgradeSpace061 runs on every open, before any space data is read.
            universe.UpgradeSpace061();
            // origin is the active planet index clamped into range; every action on this page uses
            // this planet.
            int origin = Mathf.Clamp(universe.active, 0, universe.planets.Count - 1);
            // local is the origin planet's state; the autonomy toggle, launch site and research
            // all act on it.
            WorldState local = universe.planets[origin].State();
            // Clamps the saved destination in case the planet list has shrunk.
            destinationPlanet061 = Mathf.Clamp(destinationPlanet061, 0, universe.planets.Count - 1);
            RectTransform panel = ExperiencePanel061("Space programme", true);
            // The destination cycles through every planet, including the origin itself.
            B(panel, "Destination", L061("Destination") + ": " + universe.planets[destinationPlanet061].setup.name, 28, 608, 510, 46, () => { destinationPlanet061 = (destinationPlanet061 + 1) % universe.planets.Count; OpenSpaceProgramme061(); }, card, 18);
            // Autonomy is flipped on the origin's state directly and is not passed to
            // SaveExperience061.
            B(panel, "Space autonomy", L061("Autonomous expeditions") + ": " + (local.autonomousSpace061 ? "ON" : "OFF"), 552, 608, 520, 46, () => { local.autonomousSpace061 = !local.autonomousSpace061; OpenSpaceProgramme061(); }, card, 17);
            ExperienceReportBox061(panel, 228, 364, () =>
            {
                StringBuilder status = new StringBuilder(local.SpaceProgrammeSummary061());
                status.Append("\n\nORBITAL STATIONS\n");
                // Lists every orbital station with its status and fuel to one decimal place.
                foreach (OrbitalStation061 s in universe.space061.stations) status.Append(s.name).Append(" · ").Append(s.Operational ? "Operational" : "Awaiting fuel").Append(" · fuel ").Append(s.fuel.ToString("0.0")).Append('\n');
                status.Append("\nEXPEDITIONS\n");
                int shown = 0;
                // Lists up to twelve missions, newest first. The i >= 0 test runs before shown++ <
                // 12, so the count goes up only while missions remain, and the loop stops after
                // the twelfth entry.
                for (int i = universe.space061.missions.Count - 1; i >= 0 && shown++ < 12; i--)
                {
                    SpaceMission061 m = universe.space061.missions[i];
                    status.Append('#').Append(m.id).Append(' ').Append(m.kind).Append(" · ").Append(m.status).Append(" · ").Append(m.elapsed.ToString("0")).Append('/').Append(m.duration.ToString("0")).Append(" s\n");
                }
                // Only surveys for this exact origin and destination pair are added.
                foreach (SpaceSurvey061 s in universe.space061.surveys) if (s.origin == origin && s.target == destinationPlanet061) status.Append("\nSURVEY\n").Append(s.report);
                return status.ToString();
            });
            B(panel, "Designate launch site", L061("Designate airport"), 28, 166, 332, 46, () =>
            {
                // Prefers the selected hut; if HomeById finds none, it takes the first hut with
                // positive hp whose catalogTool is 286.
                Hut site = local.HomeById(selectedHut) ?? local.huts.Find(h => h.hp > 0 && h.catalogTool == 286);
                // On success a fixed message replaces the one returned by DesignateLaunchSite061.
                bool ok = local.DesignateLaunchSite061(site, out string message); ExperienceResult061(ok, ok ? "Launch site installed." : message);
            }, card, 17);
            B(panel, "Research spaceflight", L061("Develop spaceflight"), 374, 166, 332, 46, () => { bool ok = local.AdvanceSpaceResearch061(out string message); ExperienceResult061(ok, ok ? "Research stage completed." : message); }, card, 17);
            // Recalls the most recent live mission from this origin; if there is none, -1 is
            // passed, and the failure message from CancelSpaceMission061 is reported.
            B(panel, "Recall expedition", L061("Recall latest expedition"), 720, 166, 352, 46, () => { SpaceMission061 mission = universe.space061.missions.FindLast(m => m.origin == origin && SpaceRules061.Live(m)); bool ok = universe.CancelSpaceMission061(mission != null ? mission.id : -1, out string message); ExperienceResult061(ok, ok ? "The expedition will return with remaining assets." : message); }, card, 16);
            SpaceMissionKind061[] kinds = (SpaceMissionKind061[])Enum.GetValues(typeof(SpaceMissionKind061));
            // One launch button per mission kind, spaced 211 units apart; every kind passes the
            // same food cargo of 8 units.
            for (int k = 0; k < kinds.Length; k++) { SpaceMissionKind061 kind = kinds[k]; B(panel, kind.ToString(), kind.ToString(), 28 + k * 211, 100, 199, 46, () => { bool ok = universe.TryLaunch061(origin, destinationPlanet061, kind, out string message, MarketGood.Food, 8); ExperienceResult061(ok, ok ? "Expedition queued. Colonists must reach the launch site." : message); }, card, 16); }
            // This status line is set after all the buttons are built.
            experienceStatus061.text = "Freight sends 8 food units. Stations use finite fuel; resupply travels as a separate expedition. Colony migration currently supports two unattached adults.";
        }

        /// <summary>
        /// Shows frame timing, presentation counters, session health, world size and device
        /// details, with reset and export actions.
        /// </summary>
        private void OpenDiagnostics061()
        {
            RectTransform panel = ExperiencePanel061("Performance & diagnostics", true);
            // The closure is evaluated when the box asks for text, so the figures reflect the
            // samples at that moment; percentiles and stalls are in milliseconds.
            ExperienceReportBox061(panel, 140, 500, () =>
                "OBSERVED SESSION\nSamples: " + frameHistory061.Samples + " · measured FPS " + frameHistory061.FramesPerSecond.ToString("0.0") + "\nFrame p95 / p99: " + frameHistory061.Percentile(0.95f).ToString("0.0") + " / " + frameHistory061.Percentile(0.99f).ToString("0.0") + " ms\nFrames over 50 ms: " + frameHistory061.StallsOver50Ms + " · worst " + frameHistory061.WorstMilliseconds.ToString("0.0") + " ms\nRequested / achieved simulation: " + SimulationRateLabel + "\nLargest simulation slice: " + largestSimulationSlice.ToString("0.0") + " ms"
                + "\n\nPRESENTATION\nAnimated actors this frame: " + AnimatedActorsThisFrame061 + " · visible/cached vehicles: " + VisibleVehicleModels061 + "/" + CachedVehicleModels061
                + "\nSpatial voices: " + SpatialVoiceCount061 + " · dropped low-priority cues: " + DroppedSoundCues061 + " · soundscape: " + SoundscapeName061
                + "\nCoast samples this frame: " + CoastSamplesThisFrame061 + " · retained death models: " + RetainedDeathModels061
                + "\n\nSESSION HEALTH\n" + ReleaseHealth061()
                + "\n\nWORLD\n" + world.title + " · " + world.GridSize + " × " + world.GridSize + " · " + world.life.Count + " inhabitants · " + world.huts.Count + " buildings\n\nDEVICE\nUnity " + Application.unityVersion + "\n" + SystemInfo.operatingSystem + "\n" + SystemInfo.graphicsDeviceName + " · " + SystemInfo.systemMemorySize + " MB RAM\n\nRelease targets require an actual player run: 60 FPS for small/medium worlds, playable 30–60 FPS for large worlds, and investigation of unexplained stalls over 50 ms. These values report this session only.");
            // Reset replaces the history with a new 600-sample FrameHistory061 and zeroes the
            // largest slice, without rebuilding the panel.
            B(panel, "Reset samples", L061("Reset samples"), 28, 78, 510, 46, () => { frameHistory061 = new FrameHistory061(600); largestSimulationSlice = 0; }, card, 18);
            B(panel, "Export diagnostics", L061("Export diagnostics"), 552, 78, 520, 46, ExportDiagnostics061, card, 18);
        }
        /// <summary>
        /// Writes the current report and the recent errors to a timestamped text file and reports
        /// either the path or the failure.
        /// </summary>
        private void ExportDiagnostics061()
        {
            try
            {
                string folder = Path.Combine(Application.persistentDataPath, "Diagnostics");
                // CreateDirectory also succeeds when the folder already exists.
                Directory.CreateDirectory(folder);
                // The UTC stamp goes down to milliseconds (yyyyMMdd-HHmmss-fff), so exports made
                // in different milliseconds get different file names.
                string path = Path.Combine(folder, "DorteRel-session-" + DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fff") + ".txt");
                // The report comes from whatever closure experienceReport061 holds, and falls back
                // to a placeholder when it is null; "O" writes a round-trip ISO 8601 time.
                File.WriteAllText(path, "DorteRel 0.63.1\nUTC " + DateTime.UtcNow.ToString("O") + "\n" + (experienceReport061?.Invoke() ?? "No diagnostic panel open.") + "\n\nRECENT ERRORS\n" + string.Join("\n\n", recentErrors061));
                // On success the message passed to ExperienceResult061 is the written path.
                ExperienceResult061(true, path);
            }
            catch (Exception exception) { ExperienceResult061(false, exception.Message); }
        }

        /// <summary>
        /// Draws custom geometry for group 5, group 10 and style 3 of group 8, and returns true
        /// only when it drew something; group 5 style 10 and all other groups and styles return
        /// false.
        /// </summary>
        private bool DrawFacilityIdentity(Transform t, StructureDefinition def)
        {
            // f is def.style and selects the variant within a group.
            int f = def.style;
            // A shared palette; many variants also pass their own one-off colours.
            Color32 stone = C(142, 145, 133), wood = C(125, 87, 50), gold = C(191, 164, 104), water = C(83, 157, 180), clay = C(133, 76, 50);
            // In group 5, style 10 returns false without drawing; styles 3 and 5 share one model,
            // and any style above 10 falls through to the final stone shell with three crates.
            if (def.group == 5)
            {
                // Each i from −1 to 1 places one item, three in total, spaced 0.16 apart along x.
                if (f == 0) { StructurePosts(t, .7f, .7f, .3f, wood); StructureShell(t, .66f, .66f, .42f, .25f, wood, gold); for (int i = -1; i <= 1; i++) AnimalMass(t, "Grain sack", new Vector3(i * .16f, .1f, -.42f), new Vector3(.15f, .2f, .16f), gold); }
                else if (f == 1) { StructureShell(t, .95f, 1.05f, .46f, 0, C(157, 77, 54), gold); Block(t, "Barn double door", new Vector3(0, .25f, -.54f), new Vector3(.5f, .48f, .025f), wood); for (int i = -1; i <= 1; i += 2) Block(t, "Door brace", new Vector3(i * .13f, .25f, -.56f), new Vector3(.025f, .46f, .02f), gold); }
                else if (f == 2) { StructurePosts(t, .5f, .55f, .24f, wood); StructureShell(t, .48f, .53f, .25f, .2f, wood, clay); Block(t, "Chicken opening", new Vector3(0, .3f, -.28f), new Vector3(.13f, .17f, .025f), C(55, 43, 32)); Block(t, "Coop ramp", new Vector3(0, .12f, -.43f), new Vector3(.17f, .035f, .4f), wood).transform.localRotation = Quaternion.Euler(-32, 0, 0); Livestock(0.11f); }
                else if (f == 3 || f == 5) { StructurePosts(t, .9f, .8f, .55f, wood); StructureRoof(t, .98f, .9f, .58f, clay); Block(t, "Rear stable wall", new Vector3(0, .25f, .39f), new Vector3(.9f, .5f, .05f), wood); for (int i = -1; i <= 1; i++) Block(t, "Animal stall", new Vector3(i * .29f, .2f, 0), new Vector3(.04f, .4f, .8f), wood); Block(t, "Feed trough", new Vector3(0, .1f, -.37f), new Vector3(.85f, .13f, .14f), gold); }
                else if (f == 4) { Livestock(0.18f); Block(t, "Feed trough", new Vector3(0, .1f, .32f), new Vector3(.6f, .16f, .15f), wood); }
                else if (f == 6) { StructureShell(t, .84f, 1f, .48f, 0, C(132, 190, 173), C(156, 205, 190)); for (int i = -2; i <= 2; i++) { Block(t, "Greenhouse frame", new Vector3(i * .17f, .29f, -.51f), new Vector3(.025f, .55f, .025f), stone); Block(t, "Greenhouse roof rib", new Vector3(i * .17f, .55f, 0), new Vector3(.025f, .035f, 1.05f), stone); } }
                else if (f == 7) { AnimalMass(t, "Earth covered cellar", new Vector3(0, .15f, .05f), new Vector3(.95f, .52f, .95f), C(99, 127, 70)); Block(t, "Cellar stone doorway", new Vector3(0, .18f, -.43f), new Vector3(.4f, .36f, .16f), stone); Block(t, "Cellar door", new Vector3(0, .16f, -.52f), new Vector3(.25f, .3f, .025f), wood); }
                else if (f == 8) { for (int r = -1; r <= 1; r++) for (int c = -1; c <= 1; c += 2) { Transform h = BuildingGroup(t, "Beehive", new Vector3(r * .29f, 0, c * .25f)); StructurePart(h, "Hive stand", 0, .08f, 0, .17f, .16f, .17f, wood, 0); AnimalMass(h, "Woven hive", new Vector3(0, .24f, 0), new Vector3(.23f, .31f, .23f), gold); StructurePart(h, "Bee entry", 0, .16f, -.12f, .05f, .025f, .012f, C(55, 43, 26), 0); } }
                else if (f == 9) { StructureShell(t, .46f, .5f, .4f, 0, wood, gold); for (int i = -1; i <= 1; i += 2) { Block(t, "Orchard trellis", new Vector3(i * .4f, .23f, 0), new Vector3(.025f, .46f, .025f), wood); Block(t, "Trellis beam", new Vector3(i * .4f, .37f, 0), new Vector3(.025f, .025f, .7f), wood); } }
                else if (f == 10) return false;
                else { StructureShell(t, .85f, .9f, .42f, 0, stone, clay); for (int i = -1; i <= 1; i++) Block(t, "Food crate", new Vector3(i * .23f, .1f, -.55f), new Vector3(.2f, .2f, .2f), wood); }
                // Every group-5 branch except style 10 reaches this return.
                return true;
            }
            // Group 10 always returns true: any style not matched by a branch gets the
            // plinth-and-statue model.
            if (def.group == 10)
            {
                // This base is drawn for every group-10 style before the variant on top of it.
                Block(t, "Paved base", new Vector3(0, .035f, 0), new Vector3(.98f, .07f, .98f), stone);
                // Styles 0 and 11 share posts, roof and benches and differ only in roof colour.
                if (f == 0 || f == 11) { StructurePosts(t, .83f, .83f, .58f, wood); StructureRoof(t, .92f, .92f, .61f, f == 0 ? C(105, 145, 104) : gold); for (int i = -1; i <= 1; i += 2) Block(t, "Garden bench", new Vector3(i * .33f, .16f, 0), new Vector3(.13f, .1f, .66f), wood); }
                else if (f == 1) { AnimalMass(t, "Fountain basin", new Vector3(0, .12f, 0), new Vector3(.85f, .24f, .85f), stone); AnimalMass(t, "Basin water", new Vector3(0, .21f, 0), new Vector3(.7f, .035f, .7f), water); Block(t, "Fountain stem", new Vector3(0, .35f, 0), new Vector3(.12f, .4f, .12f), stone); AnimalMass(t, "Upper bowl", new Vector3(0, .54f, 0), new Vector3(.38f, .1f, .38f), stone); }
                else if (f == 2) { for (int i = -1; i <= 1; i += 2) { Transform bath = BuildingGroup(t, "Bath wing", new Vector3(i * .34f, 0, 0)); StructureShell(bath, .24f, .85f, .38f, 0, stone, clay, 0); } Block(t, "Bath pool", new Vector3(0, .08f, 0), new Vector3(.41f, .06f, .7f), water); }
                else if (f == 3) { for (int i = -1; i <= 1; i += 2) Block(t, "Square bench", new Vector3(i * .35f, .13f, 0), new Vector3(.13f, .12f, .75f), wood); Block(t, "Planter", new Vector3(0, .1f, .3f), new Vector3(.25f, .15f, .25f), C(166, 105, 63)); AnimalMass(t, "Topiary", new Vector3(0, .34f, .3f), new Vector3(.35f, .4f, .35f), C(77, 127, 62)); }
                else if (f == 4) { for (int row = 0; row < 3; row++) for (int i = -2; i <= 2; i++) { float angle = i * 30 * Mathf.Deg2Rad, radius = .22f + row * .11f; Block(t, "Tiered seating", new Vector3(Mathf.Sin(angle) * radius, .09f + row * .1f, Mathf.Cos(angle) * radius), new Vector3(.16f, .15f, .13f), stone); } Block(t, "Stage", new Vector3(0, .08f, -.22f), new Vector3(.55f, .1f, .3f), wood); }
                else if (f == 5) { for (int i = -1; i <= 1; i += 2) Block(t, "Arch pillar", new Vector3(i * .3f, .38f, 0), new Vector3(.2f, .7f, .3f), stone); Block(t, "Arch lintel", new Vector3(0, .73f, 0), new Vector3(.82f, .2f, .34f), stone); Block(t, "Memorial crest", new Vector3(0, .77f, -.18f), new Vector3(.18f, .13f, .03f), C(183, 145, 72)); }
                else if (f == 6) { StructureShell(t, .42f, .43f, 1.05f, 0, stone, clay); AnimalMass(t, "Clock face", new Vector3(0, .86f, -.23f), new Vector3(.28f, .28f, .025f), C(224, 210, 170)); Block(t, "Clock hand", new Vector3(0, .9f, -.25f), new Vector3(.02f, .1f, .015f), wood); Block(t, "Clock hand", new Vector3(.045f, .86f, -.25f), new Vector3(.11f, .02f, .015f), wood); }
                else if (f == 7) { Block(t, "Bell tower base", new Vector3(0, .3f, 0), new Vector3(.47f, .6f, .47f), stone); Transform top = BuildingGroup(t, "Belfry", new Vector3(0, .6f, 0)); StructurePosts(top, .45f, .45f, .38f, wood); StructureRoof(top, .55f, .55f, .42f, clay); AnimalMass(top, "Bell", new Vector3(0, .18f, 0), new Vector3(.23f, .28f, .23f), C(169, 132, 58)); }
                else if (f == 8) { StructureShell(t, .7f, .7f, .45f, 0, stone, stone, 0); AnimalMass(t, "Observatory dome", new Vector3(0, .65f, 0), new Vector3(.72f, .5f, .72f), C(99, 134, 133)); Block(t, "Telescope", new Vector3(.14f, .78f, -.19f), new Vector3(.1f, .1f, .53f), C(76, 85, 83)).transform.localRotation = Quaternion.Euler(-32, 0, 0); }
                else if (f == 9) { Block(t, "Stage platform", new Vector3(0, .13f, 0), new Vector3(.95f, .2f, .8f), wood); StructurePosts(t, .9f, .75f, .65f, wood); StructureRoof(t, .98f, .85f, .7f, C(139, 57, 50)); Block(t, "Backdrop", new Vector3(0, .43f, .32f), new Vector3(.8f, .4f, .025f), C(152, 63, 49)); }
                else { Block(t, "Statue plinth", new Vector3(0, .18f, 0), new Vector3(.35f, .3f, .35f), stone); AnimalMass(t, "Statue torso", new Vector3(0, .51f, 0), new Vector3(.19f, .37f, .15f), C(164, 162, 145)); AnimalMass(t, "Statue head", new Vector3(0, .77f, 0), new Vector3(.18f, .2f, .18f), C(164, 162, 145)); }
                return true;
            }
            // Eight spokes are rotated in 45° steps about x, and each paddle sits at radius 0.28
            // at angle i·π/4 in the y–z plane; for example i = 2 gives angle π/2, so y = 0 and z =
            // 0.28, matching the spoke turned 90°.
            if (def.group == 8 && f == 3) { StructureShell(t, .65f, .75f, .48f, 0, stone, clay); Transform wheel = BuildingGroup(t, "Water wheel", new Vector3(.42f, .3f, 0)); for (int i = 0; i < 8; i++) { float angle = i * Mathf.PI / 4; Block(wheel, "Wheel spoke", Vector3.zero, new Vector3(.05f, .6f, .04f), wood).transform.localRotation = Quaternion.Euler(i * 45, 0, 0); StructurePart(wheel, "Paddle", 0, Mathf.Cos(angle) * .28f, Mathf.Sin(angle) * .28f, .16f, .08f, .08f, wood, 0); } return true; }
            // All other group and style pairs draw nothing here.
            return false;
            // Two small animals of body size `size` in front of the building.
            void Livestock(float size) { for (int i = -1; i <= 1; i += 2) { AnimalMass(t, "Livestock", new Vector3(i * .28f, size * .5f, -.3f), new Vector3(size * .8f, size * .7f, size * 1.3f), C(226, 219, 201)); AnimalMass(t, "Livestock head", new Vector3(i * .28f, size * .85f, -.3f - size * .7f), Vector3.one * size * .45f, C(226, 219, 201)); } }
        }

        /// <summary>
        /// Starts the faith designer from a draft built by FaithRules062.Copy: from the given
        /// definition, or from a new generated preview when none is given.
        /// </summary>
        private void BeginFaithDesigner062(FaithDefinition062 copy = null)
        {
            // The int overload of Random.Range excludes its upper bound, so the preview seed falls
            // between 1 and int.MaxValue − 1.
            faithDraft062 = FaithRules062.Copy(copy ?? world.GenerateFaithPreview062(UnityEngine.Random.Range(1, int.MaxValue)));
            OpenFaithDesigner062();
        }
    }
}
