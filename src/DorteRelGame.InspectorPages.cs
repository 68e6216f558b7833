/*
 * Builds the live inspector pages for a selected person, building or terrain cell inside the
 * partial DorteRelGame class. Each builder adds rows to the current inspector page with helpers
 * such as Section, TextAt, InspectorMetric063 and ObjectPair, and passes them closures that read
 * the simulation through world. Rows that can change build their layout once and register a
 * refresh closure in liveInspectorUpdates, so later updates rewrite only text and icons. Buttons
 * change shared page state (detailsPage, personDetails063, researchPage063, expandedResearch063)
 * and then call RebuildInspector063, which rebuilds the page from that state. Actions that change
 * the world call CaptureEdit first and report their result with Say.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DorteRel.Reborn
{
public partial class DorteRelGame
{
    #region Inspector presentation
    /// <summary>
    /// Adds a one-line status card: a small caption, an icon and a value line that is recomputed on
    /// each live update. The hint shows the full text when it is given and the value text
    /// otherwise. The value is cut to 72 characters for cards 64 high or taller and to 48 for
    /// shorter ones, so the 64 and 76 cards used here both get 72.
    /// </summary>
    void InspectorStatus063(string label, UISymbolKind063 icon, Func<string> value,
                            Func<string> full = null, float height = 64f)
    {
        var box = Section(height, label, null);
        // The whole card is a button with an empty click action, which gives it a hit area and
        // card styling without a click behaviour.
        var content = (RectTransform)B(box, label + " information", "", 0f, 0f, InspectorPresentation063.ContentWidth, height,
                                       () => { }, card, 15).transform;
        // Centres the 28-pixel icon vertically: a 64-high card puts it at (64 - 28) / 2 = 18.
        Icon063(content, label + " icon", icon, 12f, (height - 28f) / 2f, 28f, 28f, ink);
        FitLine(TextAt(content, label, 12, dim, 52f, height - 25f, 308f, 19f, TextAnchor.MiddleLeft),
                10, 12);
        // The value text fills the card height minus 30, leaving room for the caption placed 25
        // below the top.
        Text text = TextAt(content, "", 16, ink, 52f, 7f, 308f, height - 30f, TextAnchor.MiddleLeft);
        FitLine(text, 12, 16);
        // The hint closure is evaluated separately from the value, so a long full text such as
        // action plus goal can appear in the hint while the card shows one line.
        InspectorHint063(content, full ?? value);
        Action refresh = () =>
            text.text = InspectorPresentation063.SingleLine(value(), height >= 64f ? 72 : 48);
        // Runs once now so the card is filled at once, then is kept in liveInspectorUpdates for
        // later refreshes.
        refresh();
        liveInspectorUpdates.Add(refresh);
    }

    /// <summary>
    /// Draws the person header: portrait, species name, life stage, age and a sex symbol button
    /// with a hover hint. The species name is set once, while stage, age and symbol are refreshed
    /// live.
    /// </summary>
    void PersonHero063(Person p)
    {
        var box = Section(84f, "Person identity", card);
        Portrait(box, p, 8f, 10f, 64f);
        Text species = TextAt(box, world.SpeciesName(p), 19, ink, 84f, 42f, 184f, 31f, TextAnchor.MiddleLeft);
        species.fontStyle = FontStyle.Bold;
        FitLine(species, 13, 19);
        Text stage = TextAt(box, "", 14, dim, 84f, 16f, 204f, 25f, TextAnchor.MiddleLeft);
        FitLine(stage, 11, 14);
        Text age = TextAt(box, "", 21, ink, 274f, 44f, 88f, 30f, TextAnchor.MiddleRight);
        age.fontStyle = FontStyle.Bold;
        FitLine(age, 13, 21);
        // The sex button has an empty click action and only carries the symbol and its hover hint.
        Button sexButton = B(box, p.female ? "Female identity" : "Male identity", "",
                             316f, 0f, 46f, 44f, () => { }, card, 14);
        UISymbol063 symbol = Icon063(sexButton.transform, "Sex symbol",
                                     p.female ? UISymbolKind063.Female : UISymbolKind063.Male,
                                     11f, 10f, 24f, 24f, ink);
        InspectorHint063((RectTransform)sexButton.transform,
                         () => (p.female ? "Female" : "Male") + " · " + Qty(p.age) + " years old");
        // Stage shows "Archived" once the person is no longer living, so an inspector left open on
        // a dead person keeps working.
        Action refresh = () =>
        {
            stage.text = world.IsLiving(p.id) ? world.InspectLifeStage(p) : "Archived";
            age.text = Qty(p.age) + " y";
            symbol.Kind = p.female ? UISymbolKind063.Female : UISymbolKind063.Male;
        };
        refresh();
        liveInspectorUpdates.Add(refresh);
    }

    /// <summary>
    /// Builds the person overview: four need meters in two rows, a NOW status card, then one of
    /// three action sets chosen by species and whether the person is living.
    /// </summary>
    void PersonOverview063(Person p)
    {
        var health = Section(74f, "Health and food", null);
        InspectorMetric063(health, 0f, "Health", UISymbolKind063.Heart, () => p.hp,
                           "Health. A full bar means healthy; zero means deceased.", true);
        InspectorMetric063(health, 191f, "Food", UISymbolKind063.Food,
                           () => InspectorPresentation063.Reserve(p.hunger),
                           "Food reserve = 100 minus hunger. A full bar means well fed. Carried meals are in Items.", true);
        var water = Section(74f, "Water and rest", null);
        InspectorMetric063(water, 0f, "Water", UISymbolKind063.Water,
                           () => InspectorPresentation063.Reserve(p.thirst),
                           "Hydration reserve = 100 minus thirst. A full bar means hydrated. Carried water is in Items.", true);
        InspectorMetric063(water, 191f, "Rest", UISymbolKind063.Moon,
                           () => InspectorPresentation063.Reserve(p.fatigue),
                           "Rest reserve = 100 minus fatigue. A full bar means rested.", true);
        // The card shows "Idle" for a null or blank action, while the hint uses "Idle" only for
        // null, so a whitespace-only action appears as is in the hint.
        InspectorStatus063("NOW", UISymbolKind063.Clock,
                           () => string.IsNullOrWhiteSpace(p.action) ? "Idle" : p.action,
                           () => (p.action ?? "Idle") + "\n" + p.goal, 64f);
        // Living persons of species 0 get Talk and Faith buttons; the early return stops them from
        // also getting the later actions.
        if (world.IsLiving(p.id) && (int)p.species == 0)
        {
            var actions = Section(44f, "Person actions", null);
            InspectorActionButton063(actions, "Talk", UISymbolKind063.Chat, 0f, 183f, OpenConversation);
            InspectorActionButton063(actions, "Faith", UISymbolKind063.Leaf, 191f, 183f, OpenResidentFaith062);
            return;
        }
        // Other living persons get a shortcut to the details page instead of conversation.
        if (world.IsLiving(p.id))
        {
            InspectorAction063("Name and traits", UISymbolKind063.Person, () =>
            {
                // Opens details page 5 on category index 0, the "Life" tab in PersonDetails063,
                // whose default case shows the animal name editor.
                detailsPage = 5;
                personDetails063 = 0;
                RebuildInspector063();
            });
            return;
        }
        // Only persons who are no longer living reach this line and get the chronicle action.
        InspectorAction063("Life chronicle", UISymbolKind063.Clock, () => OpenChronicle061(p.id, -1));
    }

    /// <summary>
    /// Shows emotion meters when a species-0 person has a mind record, wildlife meters for any
    /// other species, and an empty-state card for species 0 without a mind. The aim, latest
    /// experience and action rows follow in every case.
    /// </summary>
    void PersonMind063(Person p)
    {
        if ((int)p.species == 0 && p.mind != null)
        {
            var joy = Section(74f, "Happiness and fear", null);
            InspectorMetric063(joy, 0f, "Happiness", UISymbolKind063.Sun, () => p.mind.happiness,
                               "Current happiness intensity, from 0 to 100.", false);
            InspectorMetric063(joy, 191f, "Fear", UISymbolKind063.Shield, () => p.mind.fear,
                               "Current fear intensity, from 0 to 100.", false);
            var sorrow = Section(74f, "Sadness and anger", null);
            InspectorMetric063(sorrow, 0f, "Sadness", UISymbolKind063.Water, () => p.mind.sadness,
                               "Current sadness intensity, from 0 to 100.", false);
            InspectorMetric063(sorrow, 191f, "Anger", UISymbolKind063.Energy, () => p.mind.anger,
                               "Current anger intensity, from 0 to 100.", false);
            var solitude = Section(74f, "Loneliness and boredom", null);
            InspectorMetric063(solitude, 0f, "Loneliness", UISymbolKind063.Person, () => p.mind.loneliness,
                               "Current loneliness intensity, from 0 to 100.", false);
            InspectorMetric063(solitude, 191f, "Boredom", UISymbolKind063.Clock, () => p.mind.boredom,
                               "Current boredom intensity, from 0 to 100.", false);
        }
        else if ((int)p.species != 0)
        {
            // Experience is scaled against 80 points to fit the 0 to 100 meter, so 40 points shows
            // as 40 / 80 * 100 = 50 and values above 80 give more than 100.
            var wild = Section(74f, "Experience and companionship", null);
            InspectorMetric063(wild, 0f, "Experience", UISymbolKind063.Leaf,
                               () => p.wildlifeExperience / 80f * 100f,
                               "Learned wildlife experience, shown against the 80-point reference.", false);
            InspectorMetric063(wild, 191f, "Bond", UISymbolKind063.Heart, () => p.animalBond,
                               "Companion bond strength, from 0 to 100.", false);
        }
        else
        {
            InspectorEmpty063(UISymbolKind063.Person, "No emotional record",
                              "Mind details appear when a record is available.");
        }
        InspectorStatus063("CURRENT AIM", UISymbolKind063.Pin,
                           () => string.IsNullOrWhiteSpace(p.goal) ? "No active goal" : p.goal,
                           () => p.goal, 64f);
        // Only the first entry of story is shown; the list is treated as having its latest
        // experience at index 0.
        InspectorStatus063("LATEST EXPERIENCE", UISymbolKind063.Clock,
                           () => p.story == null || p.story.Count == 0 ? "No recorded experiences" : p.story[0],
                           () => p.story == null || p.story.Count == 0 ? "No recorded experiences" : p.story[0],
                           76f);
        var actions = Section(44f, "Mind actions", null);
        InspectorActionButton063(actions, "Chronicle", UISymbolKind063.Clock, 0f, 183f,
                                 () => OpenChronicle061(p.id, -1));
        // Category index 3 is the "Culture" tab in PersonDetails063.
        InspectorActionButton063(actions, "Details", UISymbolKind063.Details, 191f, 183f, () =>
        {
            detailsPage = 5;
            personDetails063 = 3;
            RebuildInspector063();
        });
    }

    /// <summary>
    /// Lists research topics this person may see, eight per page, with a live learned, paused,
    /// ready or locked state for each and an expandable requirements row.
    /// </summary>
    void PersonResearch063(Person p)
    {
        ObjectPair("Discoveries", () => world.TopicKnownCount(p).ToString(), "ToolIcons/Research",
                   "Experience", () => InspectorPresentation063.Count(p.researchExperience), "ToolIcons/Human");
        InspectorAction063("Research atlas", UISymbolKind063.Grid, ToggleResearch);
        // The boolean sort on Knows puts known topics first, because true sorts above false when
        // descending; ties are ordered by branch and then by name.
        List<ResearchTopic> topics = WorldState.Topics
            .Where(topic => world.ShowPersonalTopic(p, topic))
            .OrderByDescending(topic => world.Knows(p, topic))
            .ThenBy(topic => topic.branch)
            .ThenBy(topic => topic.name)
            .ToList();
        // The stored page is clamped against the current topic count first, since the list can
        // shrink between rebuilds and a stale page index would start past its end.
        researchPage063 = InspectorPresentation063.ClampPage(researchPage063, topics.Count, InspectorPresentation063.ResearchPerPage);
        int start = InspectorPresentation063.PageStart(researchPage063, topics.Count, InspectorPresentation063.ResearchPerPage);
        int length = InspectorPresentation063.PageLength(researchPage063, topics.Count, InspectorPresentation063.ResearchPerPage);
        // With no visible topics the loop below runs zero times and only this empty card is shown.
        if (length == 0)
            InspectorEmpty063(UISymbolKind063.Leaf, "No discoveries yet", "Open the atlas to see available research.");
        for (int i = start; i < start + length; i++)
        {
            ResearchTopic topic = topics[i];
            var box = Section(76f, "Topic " + topic.name, null);
            Button button = B(box, topic.name, "", 0f, 0f, InspectorPresentation063.ContentWidth, 76f, () =>
            {
                // Clicking the same topic again clears the expansion, so at most one topic shows
                // its requirements at a time; topics are matched by name.
                expandedResearch063 = expandedResearch063 == topic.name ? "" : topic.name;
                RebuildInspector063();
            }, card, 16);
            AtlasIcon(button.transform, "Dark_Ink/" + AtlasTopicIcon(topic), 12f, 25f, 31f, 31f);
            Text title = TextAt(button.transform, topic.name, 17, ink, 54f, 43f, 272f, 28f, TextAnchor.MiddleLeft);
            title.fontStyle = FontStyle.Bold;
            FitLine(title, 12, 17);
            FitLine(TextAt(button.transform, topic.branch, 12, dim, 54f, 25f, 272f, 20f, TextAnchor.MiddleLeft), 10, 12);
            Text state = TextAt(button.transform, "", 13, ink, 54f, 6f, 272f, 20f, TextAnchor.MiddleLeft);
            FitLine(state, 11, 13);
            UISymbol063 statusIcon = Icon063(button.transform, "Research status", UISymbolKind063.Check,
                                             338f, 26f, 24f, 24f, ink);
            Hint063((RectTransform)button.transform, topic.name + ". Select to expand requirements.");
            // The state is worked out on each refresh, so a topic can move from locked to ready to
            // learned while the page stays open.
            Action refresh = () =>
            {
                bool known = world.Knows(p, topic);
                bool enabled = world.TopicEnabled(topic);
                // Ready needs all three: not yet known, enabled by the rules, and eligible for
                // this person.
                bool ready = !known && enabled && world.ResearchEligible(p, topic);
                // Known topics of type 5 read "Demonstrated" rather than "Learned"; a paused topic
                // is reported before its prerequisites are checked.
                state.text = known ? (topic.type == 5 ? "Demonstrated" : "Learned")
                           : !enabled ? "Paused by rules"
                           : ready ? "Ready to try" : "Needs prerequisites";
                statusIcon.Kind = known ? UISymbolKind063.Check
                                : !enabled ? UISymbolKind063.Pause
                                : ready ? UISymbolKind063.Play : UISymbolKind063.Locked;
            };
            refresh();
            liveInspectorUpdates.Add(refresh);
            // Only the expanded topic adds a requirements row just under its card.
            if (expandedResearch063 == topic.name)
                DynamicText("Requirements", () => topic.requirements, 64f);
        }
        // Changing the page also clears the expanded topic, so a requirements row does not stay
        // tied to a topic on another page.
        InspectorPager063(researchPage063, topics.Count, InspectorPresentation063.ResearchPerPage, page =>
        {
            researchPage063 = page;
            expandedResearch063 = "";
            RebuildInspector063();
        });
        // Category index 4 is the "Research" tab in PersonDetails063.
        InspectorAction063("Research details", UISymbolKind063.Details, () =>
        {
            detailsPage = 5;
            personDetails063 = 4;
            RebuildInspector063();
        });
    }

    /// <summary>
    /// Draws six category tabs and then the page for personDetails063; any index outside 1 to 5,
    /// including 0, falls to the default Life page.
    /// </summary>
    void PersonDetails063(Person p)
    {
        string[] categories = { "Life", "Activity", "Home", "Culture", "Research", "Lineage" };
        var tabs = Section(94f, "Detail categories", null);
        for (int i = 0; i < categories.Length; i++)
        {
            // The loop index is copied so each button's closure keeps its own page number instead
            // of the final value of i.
            int page = i;
            // Tabs sit in a three-by-two grid 127 pixels apart; index 4, for example, lands at x =
            // 4 % 3 * 127 = 127 on the lower row at y = 0, while indexes 0 to 2 sit on the upper
            // row at y = 50.
            Button button = B(tabs, "Details " + categories[i], categories[i],
                              i % 3 * 127, i < 3 ? 50 : 0, 120f, 44f, () =>
            {
                personDetails063 = page;
                RebuildInspector063();
            }, card, 15);
            // Highlights the tab whose index matches the page in use.
            AtlasSelect(button, personDetails063 == i, false);
            FitLine(button.GetComponentInChildren<Text>(), 11, 15);
        }
        switch (personDetails063)
        {
            case 1:
                Heading("ACTIVITY");
                if ((int)p.species == 0)
                    DynamicText("Plan", () => world.HumanPlanSummary(p), 120f);
                DynamicText("Goal", () => (int)p.species == 0
                    ? world.CurrentJob(p) + "\nGoal: " + p.goal + "\n" + p.personality
                    : p.action + "\n" + world.FarmSummary(p), 100f);
                DynamicText("Daily routine", () => world.LivingScheduleSummary062(p), 72f);
                break;
            case 2:
                if ((int)p.species == 0)
                {
                    Heading("HOUSEHOLD AND WORK");
                    DynamicText("Economy", () => world.EconomySummary(p), 180f);
                    DynamicText("Heritage", () => world.HeritageSummary(p) + "\n" + EngineeringSummary(p), 94f);
                    DynamicText("Community", () => world.CommunitySummary(p), 148f);
                    break;
                }
                DynamicText("Animal care", () => world.FarmSummary(p), 90f);
                break;
            case 3:
                Heading("MIND AND CULTURE");
                if ((int)p.species == 0)
                {
                    DynamicText("Mind", () => world.MindSummary(p), 160f);
                    DynamicText("Relationships", () => world.CommunitySummary(p), 120f);
                    DynamicText("Culture", () => world.CultureSummary061(p), 140f);
                    DynamicText("Faith", () => world.FaithPersonSummary062(p), 120f);
                }
                else
                {
                    // The companion line is shown only when animalCompanion is not negative, and
                    // reads "Away" when InspectPerson returns null for that id.
                    DynamicText("Animal routine", () => world.AnimalLifeStage(p) + "\nCurrent aim: " + p.goal + "\n"
                        + (p.animalCompanion >= 0
                           ? "Recent companion: " + (world.InspectPerson(p.animalCompanion)?.name ?? "Away")
                           : "No companion met yet"), 100f);
                }
                Heading("RECENT EXPERIENCES");
                DynamicText("History", () => p.story == null || p.story.Count == 0
                    ? "No recorded events." : string.Join("\n\n", p.story), 90f);
                break;
            case 4:
                // Research pages are only built for species 0; other species get a fixed learning
                // note.
                if ((int)p.species != 0)
                {
                    DynamicText("Learning", () => "This species uses instinct and learned survival behaviour.", 64f);
                    break;
                }
                if (world.ProceduralCraft)
                {
                    Heading("LOCAL INVENTIONS");
                    DynamicText("Generated designs", () => world.CraftedDesignInfo(p), 106f);
                }
                Heading("RESEARCH REQUIREMENTS");
                DynamicText("Research constraints", () => world.ResearchRequirementsSummary059(p), 180f);
                Heading("PERSONAL DISCOVERIES");
                ResearchCards(p);
                break;
            case 5:
                Heading("LINEAGE AND ENVIRONMENT");
                DynamicText("Inherited traits", () => world.GeneSummary(p), 120f);
                // The probability row appears only while the probability setting is on.
                if (world.ProbabilityOn)
                    DynamicText("Probability and lineage", () => world.ProbabilityLifeInfo(p), 154f);
                // The environment row needs both a configured planet and its conditions; when life
                // is not supported it lists the issues found for the current surface water
                // percentage and the person's origin needs.
                if (world.configuredPlanet && world.planetConditions != null)
                {
                    DynamicText("Environment", () => world.PlanetSupportsLife(p.originNeeds)
                        ? "Compatible with this creature"
                        : "Hostile environment: health damage while survival is enabled. "
                          + string.Join("; ", world.planetConditions.CompatibilityIssues(world.SurfaceWaterPercent(),
                                                                                         p.originNeeds)), 116f);
                }
                break;
            default:
                Heading("LIFE CYCLE");
                Meter("Intelligence", () => p.intelligence, accent);
                DynamicText("Reproduction", () => world.ReproductionSummary(p), 160f);
                DrawTraitInspector(p);
                // The naming row is offered only for living persons of a species other than 0.
                if ((int)p.species != 0 && world.IsLiving(p.id))
                {
                    Heading("ANIMAL NAME");
                    var row = Section(46f, "Name animal", null);
                    // Starts the editor empty for a person without a given name rather than
                    // showing a generated name.
                    string candidate = p.givenName ? p.name : "";
                    // The edit callback writes into the captured candidate variable, which the
                    // save button reads later.
                    Edit(row, candidate, 0f, 1f, 248f, 44f, value => candidate = value, 28);
                    B(row, "Save animal name", "Save / clear", 256f, 1f, 118f, 44f, () =>
                    {
                        // Living state is checked before and again after CaptureEdit, so the name
                        // is written only if the animal is still living when the edit has been
                        // taken in.
                        if (!world.IsLiving(p.id)) return;
                        CaptureEdit();
                        if (!world.IsLiving(p.id)) return;
                        world.SetAnimalName(p, candidate);
                        UpdateHUD();
                        Say("Animal name updated.");
                    }, card, 14);
                }
                break;
        }
    }

    /// <summary>
    /// Draws the header for a building or, when h is null, for the terrain cell, choosing the icon,
    /// title and subtitle from whichever is present.
    /// </summary>
    void ObjectHero063(Hut h, int cell)
    {
        Tile tile = world.tiles[cell];
        var box = Section(84f, "Object identity", card);
        // A building's icon path comes from its catalog tool enum name and a bare cell's from its
        // ground type name.
        string icon = h != null ? "ToolIcons/" + ((Tool)h.catalogTool) : "ToolIcons/" + tile.ground;
        InspectorIcon(box, icon, 10f, 10f, 64f);
        // The title is chosen in order: building name, then crop name for a farm cell, then the
        // biome at the cell's grid position.
        Text heading = TextAt(box, h != null ? WorldState.BuildingName((Tool)h.catalogTool)
                                   : tile.farm ? world.CropName059(cell)
                                   : BiomeAt(world.GridX(cell), world.GridZ(cell)).ToString(),
                              20, ink, 86f, 42f, 275f, 33f, TextAnchor.MiddleLeft);
        heading.fontStyle = FontStyle.Bold;
        FitLine(heading, 13, 20);
        // Footprint sides are shown as at least 1, so a stored width 0 and depth 3 reads "1 x 3
        // tiles"; role 0 is labelled "Structure", and homes are named before the role is looked
        // at.
        string subtitle = h != null
            ? Mathf.Max(1, h.footprintWidth) + " x " + Mathf.Max(1, h.footprintDepth) + " tiles  ·  "
              + (WorldState.IsResidential(h) ? "Home"
                 : (int)WorldState.Role(h) == 0 ? "Structure" : WorldState.Role(h).ToString())
            : world.GridX(cell) + ", " + world.GridZ(cell) + "  ·  "
              + (tile.farm ? "Farm plot" : tile.ground.ToString());
        FitLine(TextAt(box, subtitle, 14, dim, 86f, 15f, 275f, 25f, TextAnchor.MiddleLeft), 11, 14);
        // Only a farm cell's heading is live, since changing the next crop renames it while the
        // page is open.
        if (tile.farm && h == null)
            liveInspectorUpdates.Add(() => heading.text = world.CropName059(cell));
    }

    /// <summary>
    /// Shows condition and presence for a building, then one of three layouts: faith institution,
    /// home, or other facility. Catalog tool 286 also gets a runway status and a space programme
    /// action.
    /// </summary>
    void BuildingOverview063(Hut h)
    {
        Meter("Condition", () => h.hp, new Color32(74, 126, 82, 255));
        // Presence is looked up again for each value on every refresh, so the counts follow the
        // simulation.
        ObjectPair("Inside", () => world.PresenceForBuilding062(h).occupants.ToString(), "ToolIcons/Human",
                   "Awake", () => world.PresenceForBuilding062(h).awake.ToString(), "AtlasUI/Dark_Ink/E01_Day");
        if (world.IsFaithInstitution062(h))
        {
            ObjectPair("Attending", () => world.FaithBuildingVisual062(h).attendance.ToString(), "ToolIcons/Human",
                       "Places", () => world.FaithBuildingVisual062(h).capacity.ToString(),
                       "ToolIcons/StructureTempleHall");
            // A festival takes priority over the open or closed state of the gathering.
            InspectorStatus063("GATHERING", UISymbolKind063.Leaf, () =>
            {
                FaithRenderMetadata062 visual = world.FaithBuildingVisual062(h);
                if (visual.festival) return "Festival gathering";
                return visual.active ? "Open for practice" : "Currently closed";
            }, () => world.FaithBuildingSummary062(h), 64f);
            InspectorAction063("Faith institutions", UISymbolKind063.Leaf, OpenFaithStudio062);
        }
        else if (WorldState.IsResidential(h))
        {
            // Food stored adds four separate stores: food, preserved, facility food and market
            // food.
            ObjectPair("Food stored",
                       () => InspectorPresentation063.Count(h.food + h.preserved + h.facilityFood + h.marketFood),
                       "InventoryIcons/Food",
                       "Water stored", () => InspectorPresentation063.Count(h.facilityWater),
                       "InventoryIcons/Water");
            InspectorStatus063("LIGHTS", UISymbolKind063.Sun, () => BuildingLightCaption063(h),
                               () => world.BuildingLightingSummary062(h), 64f);
        }
        else
        {
            ObjectPair("Visits", () => h.facilityUses.ToString(), "AtlasUI/Dark_Ink/I10_Activity",
                       "Working", () => world.PresenceForBuilding062(h).workers.ToString(), "ToolIcons/Human");
            InspectorStatus063("SERVICE", UISymbolKind063.Energy, () =>
            {
                if (h.hp <= 0f) return "Ruined";
                // A ruined building skips the lookup; otherwise the bottleneck of the first
                // business on this building is shown, and a missing list, business or bottleneck
                // all give "No operation recorded".
                return world.businesses059?.Find(business => business != null && business.buildingId == h.id)?.bottleneck
                       ?? "No operation recorded";
            }, () => world.FacilityOperationalSummary059(h), 64f);
        }
        if (h.catalogTool == 286)
        {
            ObjectStatus("RUNWAY",
                         () => world.AirportReady(h.cell) ? "Ready" : "Needs an attached straight runway",
                         () => world.AirportReady(h.cell));
            InspectorAction063("Space programme", UISymbolKind063.Up, OpenSpaceProgramme061);
        }
    }

    /// <summary>
    /// Chooses the lights caption by checking in order: no occupants, nobody awake, lights on, then
    /// whether it is daytime.
    /// </summary>
    string BuildingLightCaption063(Hut h)
    {
        BuildingPresence062 presence = world.PresenceForBuilding062(h);
        // Empty and sleeping households are reported before light level, so a dark empty building
        // does not ask for fuel.
        if (presence.occupants == 0) return "Empty building";
        if (presence.awake == 0) return "Household asleep";
        if (world.BuildingLightLevel062(h) > 0f) return "Lights on";
        // A night amount below 0.15 counts as daylight; at 0.15 or more a lit-free home with
        // people awake reads "Needs fuel or electricity".
        return LivingNightRules062.NightAmount(world.DayPhase) < 0.15f ? "Daylight" : "Needs fuel or electricity";
    }

    /// <summary>
    /// Shows a terrain cell: elevation, weather and water first, then crop, fish or forage rows
    /// chosen by the cell, then flying-car pad controls and owning nation when they apply.
    /// </summary>
    void TerrainOverview063(int cell)
    {
        Tile tile = world.tiles[cell];
        ObjectPair("Elevation", () => tile.elevation + " / 5", "ToolIcons/Raise",
                   "Weather", () => world.weather.ToString(), "ToolIcons/Rain");
        // The water status counts as good when the cell is a drinking source or its description
        // starts with "Freshwater" under ordinal comparison.
        ObjectStatus("WATER", () => world.WaterDescription(cell),
                     () => world.DrinkingSource(cell)
                           || world.WaterDescription(cell).StartsWith("Freshwater", StringComparison.Ordinal));
        if (tile.farm)
        {
            var growth = Section(74f, "Crop growth and water", null);
            // Crop and moisture values are scaled by 100 to fit the 0 to 100 meters, so a crop of
            // 0.4 shows as 40.
            InspectorMetric063(growth, 0f, "Growth", UISymbolKind063.Leaf, () => tile.crop * 100f,
                               "Actual crop maturity; harvest availability follows the simulation.", false);
            InspectorMetric063(growth, 191f, "Moisture", UISymbolKind063.Water, () => tile.moisture * 100f,
                               "Actual soil moisture, from 0 to 100.", false);
            Meter("Fertility", () => tile.fertility * 100f, new Color32(74, 126, 82, 255));
            InspectorAction063("Change next crop", UISymbolKind063.Leaf, () =>
            {
                CaptureEdit();
                // On success the inspector is rebuilt so the heading and rows show the new crop;
                // on failure only the message from CycleCropKind059 is shown.
                if (world.CycleCropKind059(cell, out string message))
                {
                    Say("Next crop: " + world.CropName059(cell));
                    RebuildInspector063();
                    return;
                }
                Say(message);
            });
        }
        else if ((int)tile.ground == 0)
        {
            // Cells with ground value 0 show fish stock in place of timber.
            ObjectPair("Fish", () => InspectorPresentation063.Count(tile.fishStock), "InventoryIcons/Fish",
                       "Food", () => InspectorPresentation063.Count(tile.food), "InventoryIcons/Food");
        }
        else
        {
            ObjectPair("Food", () => InspectorPresentation063.Count(tile.food), "InventoryIcons/Food",
                       "Timber", () => InspectorPresentation063.Count(tile.wood), "InventoryIcons/Timber");
        }
        // Pad controls appear only when bit 0 of the cell's transport flags is set.
        if ((tile.transport & 1) != 0)
        {
            ObjectStatus("FLYING-CAR PAD",
                         () => world.FlyingPadReady(cell) ? "Designated and ready"
                               : tile.flyingPad ? "Designated; route not ready" : "Not designated",
                         () => world.FlyingPadReady(cell));
            InspectorAction063(tile.flyingPad ? "Remove pad designation" : "Designate flying-car pad",
                               UISymbolKind063.Pin, () =>
            {
                CaptureEdit();
                // Asks for the opposite of the current designation; the message is always shown,
                // but the page is rebuilt only when the cell changed, which also relabels the
                // action button.
                bool changed = world.SetFlyingPad(cell, !tile.flyingPad, out string message);
                Say(message);
                if (changed) RebuildInspector063();
            });
        }
        // The territory card is added only when the cell belongs to a nation.
        Nation nation = world.NationAt(cell);
        if (nation != null)
        {
            InspectorStatus063("TERRITORY", UISymbolKind063.Shield, () => nation.name,
                               () => nation.name + " · " + WorldState.EraName(nation), 64f);
        }
    }
    #endregion
}
}
