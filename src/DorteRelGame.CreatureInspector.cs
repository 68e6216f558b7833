/*
 * Builds the tabbed inspector for a selected creature and, separately, picks stored village speech
 * lines to show between two villagers. ShowVisualPerson lays out the tab strip on every call. It
 * rebuilds the scroll content through BuildVisualPerson only when the person, world or page
 * changes, or when a throttled content signature differs; otherwise it just runs the registered
 * live-update closures. Every builder appends rows to the vertical layout opened by
 * BeginInspectorContent063 and adds closures to liveInspectorUpdates, so shown values refresh
 * without a rebuild. Speech lines are loaded once, filtered and capped while merging, then walked
 * round-robin on a nine-second timer, with ShowOfflineExchange063 used when nothing fits.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace DorteRel.Reborn
{
public partial class DorteRelGame : MonoBehaviour
{
    /// <summary>
    /// Repeated calls are cheap: the expensive rebuild only happens when something structural
    /// changes. A null person or missing world hides the inspector instead.
    /// </summary>
    void ShowVisualPerson(Person p)
    {
        if (p == null || world == null) { HideVisualPerson(); return; }
        // Clearing the object inspector keys and hiding its tabs switches the shared panel into
        // person mode.
        objectInspectorKey = "";
        objectInspectorIdentity063 = "";
        if (objectTabs063 != null) objectTabs063.gameObject.SetActive(false);
        InspectorViewport063(true);
        visualTabs.gameObject.SetActive(true);
        infoText.gameObject.SetActive(false);
        // BuildVisualPerson handles pages 0 through 5, so detailsPage is clamped into that range.
        detailsPage = Mathf.Clamp(detailsPage, 0, 5);

        // The research page exists for humans only.
        bool isHuman = p.species == Species.Human;
        // A non-human left on page 4 falls back to the overview page 0.
        if (!isHuman && detailsPage == 4) detailsPage = 0;

        int tabs = isHuman ? 6 : 5;
        int visibleTab = 0;
        float tabWidth = InspectorPresentation063.ColumnWidth(390f, tabs, 4f);
        // visibleTab counts only the shown buttons while i still names the page. Positions
        // therefore close up around a hidden button 4; for a non-human, button 5 sits in slot 4 at
        // x = 4 * (tabWidth + 4).
        for (int i = 0; i < visualTabButtons.Count; i++) {
            Button b = visualTabButtons[i]; bool show = isHuman || i != 4;
            b.gameObject.SetActive(show);
            if (!show) continue;
            var r = (RectTransform)b.transform;
            r.offsetMin = new Vector2(visibleTab * (tabWidth + 4f), 0f);
            r.offsetMax = new Vector2(visibleTab * (tabWidth + 4f) + tabWidth, 52f);
            var labels = b.GetComponentsInChildren<Text>();
            // Only labels that carry text are repositioned and resized to the tab width.
            for (int x = 0; x < labels.Length; x++) if (labels[x].text.Length > 0) {
                labels[x].rectTransform.anchoredPosition = new Vector2(3f, 3f);
                labels[x].rectTransform.sizeDelta = new Vector2(tabWidth - 6f, 22f);
            }
            foreach (Transform child in b.transform) if (child.name.StartsWith("Dark_Ink/", StringComparison.Ordinal)) {
                var rr = (RectTransform)child;
                rr.offsetMin = new Vector2((tabWidth-20f)/2f, 25f);
                rr.offsetMax = new Vector2((tabWidth+20f)/2f, 45f);
            }
            // Only the button whose index equals detailsPage is drawn as selected.
            AtlasSelect(b, i == detailsPage, true); visibleTab++;
        }

        // A different person or world resets every list page and the expanded research entry, so a
        // newly selected creature starts at the first page of each list.
        bool rebuild = displayedPerson != p || personInspectorWorld063 != world;
        bool pageChanged = rebuild || displayedPage != detailsPage;
        if (rebuild) {
            inventoryPage063 = familyPage063 = researchPage063 = personDetails063 = 0;
            expandedResearch063 = "";
        }
        // Between checks the signature keeps its last value, so it cannot trigger a rebuild. On a
        // page change, or every 0.75 unscaled seconds, it is recomputed from living status plus a
        // page string: family on page 2, carried item names on page 1, research on page 4, empty
        // otherwise.
        string nextSignature = familySignature;
        if (pageChanged || Time.unscaledTime >= nextInspectorSignature063) {
            nextSignature = world.IsLiving(p.id) + ":" + (detailsPage==2 ? FamilySignature(p) : detailsPage==1 ? InventorySignature(p) : detailsPage==4 ? world.PersonalResearchSignature(p) : "");
            nextInspectorSignature063 = Time.unscaledTime + 0.75f;
        }
        infoTitle.text = p.name; FitLine(infoTitle, 16, 26);
        followButton.gameObject.SetActive(world.IsLiving(p.id));
        followText.text = follow ? "Stop following" : "Follow";
        if (pageChanged || nextSignature != familySignature || visualContent == null) {
            // A page change scrolls back to the top (normalized 1); otherwise the reader's
            // position survives the rebuild. ForceUpdateCanvases runs first so the restored
            // position applies to the new content height.
            float previousScroll = pageChanged ? 1f : inspectorScroll.verticalNormalizedPosition;
            BuildVisualPerson(p); familySignature = nextSignature; displayedPerson = p;
            displayedPage = detailsPage; personInspectorWorld063 = world;
            Canvas.ForceUpdateCanvases();
            inspectorScroll.StopMovement(); inspectorScroll.verticalNormalizedPosition = previousScroll;
        } else {
            // Nothing structural changed, so only the live closures run, refreshing numbers and
            // text in place.
            visualContent.gameObject.SetActive(true);
            inspectorScroll.content = visualContent;
            foreach (var update in liveInspectorUpdates) update();
        }
    }

    /// <summary>
    /// Person mode leaves 82 units at the bottom for the tab strip, object mode 24; the scrollbar
    /// gets the same vertical insets so it stays aligned.
    /// </summary>
    void InspectorViewport063(bool person) {
        inspectorScroll.viewport.offsetMin = new Vector2(32f, person ? 82f : 24f);
        inspectorScroll.viewport.offsetMax = new Vector2(-32f, -126f);
        if (inspectorScroll.verticalScrollbar == null) return;
        var bar = (RectTransform)inspectorScroll.verticalScrollbar.transform;
        bar.offsetMin = new Vector2(-25f, person ? 82f : 24f); bar.offsetMax = new Vector2(-17f, -126f);
    }

    /// <summary>
    /// The old content must be destroyed and liveInspectorUpdates cleared before new rows are
    /// added, or stale closures would keep writing into destroyed Text objects. Deactivating first
    /// hides it at once, since Destroy takes effect at frame end.
    /// </summary>
    void BeginInspectorContent063(string title) {
        if (visualContent != null) {
            visualContent.gameObject.SetActive(false);
            Destroy(visualContent.gameObject);
        }
        liveInspectorUpdates.Clear();
        visualContent = Rect(inspectorScroll.viewport, title, new Vector2(0f, 1f),
            Vector2.one, Vector2.zero, Vector2.zero);
        visualContent.pivot = new Vector2(0.5f, 1f);
        visualContent.anchoredPosition = Vector2.zero;
        inspectorScroll.content = visualContent;
        // Row heights come from each LayoutElement's preferredHeight through this layout group and
        // size fitter. The offsets set in Section are only an initial placement.
        var layout = visualContent.gameObject.AddComponent<VerticalLayoutGroup>();
        layout.spacing = 10f;
        layout.childControlWidth = layout.childControlHeight = true;
        layout.childForceExpandWidth = true; layout.childForceExpandHeight = false;
        visualContent.gameObject.AddComponent<ContentSizeFitter>().verticalFit =
            ContentSizeFitter.FitMode.PreferredSize;
        inspectorY = 0f;
    }

    /// <summary>
    /// Appends a row of height h below the rows already placed. inspectorY advances by h plus 10,
    /// matching the layout spacing; after one 33-unit heading it is 43.
    /// </summary>
    RectTransform Section(float h, string name, Color? bg = null) {
        var r = Rect(visualContent, name, new Vector2(0f, 1f), Vector2.one,
            new Vector2(0f, -inspectorY - h), new Vector2(0f, -inspectorY));
        // A background fill is drawn only when a colour is given.
        if (bg != null) Fill(r, bg.Value, false);
        var le = r.gameObject.AddComponent<LayoutElement>();
        le.preferredHeight = h; le.flexibleHeight = 0f;
        inspectorY += h + 10f;
        return r;
    }

    void Heading(string s) {
        var r = Section(33f, s);
        AtlasArt(r, "P08_Section_Header_Strip", false, null);
        var t = TextAt(r, s, 17, ink, 10f, 0f, 346f, 33f, TextAnchor.MiddleLeft); t.fontStyle = FontStyle.Bold;
        FitLine(t, 13, 17);
    }

    /// <summary>
    /// Adds a card whose height follows its wrapped text, re-measured whenever the text, font size
    /// or content width changes.
    /// </summary>
    void DynamicText(string name, Func<string> value, float height = 56f) {
        var r = Section(InspectorPresentation063.TextCardHeight(height, 0f), name, card);
        var t = TextAt(r, "", 17, ink, 14f, 12f, 346f, 32f, TextAnchor.UpperLeft);
        t.supportRichText = false;
        t.horizontalOverflow = HorizontalWrapMode.Wrap;
        t.verticalOverflow = VerticalWrapMode.Truncate;
        t.rectTransform.anchorMin = Vector2.zero;
        t.rectTransform.anchorMax = Vector2.one;
        t.rectTransform.offsetMin = new Vector2(14f, 12f);
        t.rectTransform.offsetMax = new Vector2(-14f, -12f);
        var element = r.GetComponent<LayoutElement>(); string previous = null;
        int previousFont = -1; float previousWidth = -1f;
        Action update = () => {
            string next = value() ?? "";
            // Width is the content width minus the 14-unit padding on each side, or 346 before
            // layout has given the content a width.
            float width = Mathf.Max(1f, visualContent.rect.width > 1f ? visualContent.rect.width - 28f : 346f);
            // An unchanged text, font and width skip the work, so refreshes do not mark the layout
            // dirty every time.
            if (previous == next && previousFont == t.fontSize && Mathf.Abs(previousWidth - width) < 0.1f) return;
            previous = next; previousFont = t.fontSize; previousWidth = width; t.text = next;
            var generation = t.GetGenerationSettings(new Vector2(width, 0f));
            // Measuring out of bounds gives the full wrapped height even though the displayed text
            // truncates.
            generation.generateOutOfBounds = true;
            float measured = t.cachedTextGeneratorForLayout.GetPreferredHeight(next, generation)
                / t.pixelsPerUnit;
            element.preferredHeight = InspectorPresentation063.TextCardHeight(height, measured);
            LayoutRebuilder.MarkLayoutForRebuild(r);
        };
        update(); liveInspectorUpdates.Add(update);
    }

    /// <summary>
    /// Uses the species tool icon from Resources when it exists, inset 6 units inside the slot, or
    /// else a person symbol inset 9 units.
    /// </summary>
    void Portrait(RectTransform r, Person p, float x, float y, float size) {
        var holder = At(r, "Portrait", x, y, size, size);
        AtlasArt(holder, "P06_Square_Icon_Slot", false, null);
        var tex = Resources.Load<Texture2D>("ToolIcons/" + WorldState.SpeciesTool(p.species));
        if (tex != null) {
            var raw = At(holder, "Species illustration", 6, 6, size - 12, size - 12).gameObject.AddComponent<RawImage>();
            raw.texture = tex;
            // Keep the object panel readable during drag-selection and empty
            // transparent padding inside PNG creature illustrations.
            raw.raycastTarget = false;
        }
        else Icon063(holder, "Species silhouette", UISymbolKind063.Person, 9f, 9f,
            size - 18f, size - 18f, ink);
    }

    /// <summary>
    /// Adds a labelled bar and percentage that refresh live from read().
    /// </summary>
    void Meter(string title, Func<float> read, Color color) {
        var parent = Section(57f, title); var t = TextAt(parent, title, 16, ink, 10f, 29f, 250f, 25f, TextAnchor.MiddleLeft); FitLine(t, 13, 16);
        var number = TextAt(parent, "", 17, ink, 267f, 29f, 97f, 25f, TextAnchor.MiddleRight);
        number.fontStyle = FontStyle.Bold;
        var track = At(parent, "Track", 10, 7, 354, 15);
        AtlasArt(track, "G01_Progress_Track", false, null);
        var inner = Rect(track, "Inner", Vector2.zero, Vector2.one,
            new Vector2(4f, 3f), new Vector2(-4f, -3f));
        var fill = Rect(inner, "Value", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
        var fillImage = AtlasArt(fill, "G02_Progress_Fill_Tintable", false, color);
        Action update = () => {
            // A value of 42.6 shows "43%" and the fill covers 0.426 of the inner track; at zero
            // the fill image is hidden entirely.
            float v = InspectorPresentation063.Percent(read());
            number.text = Mathf.RoundToInt(v) + "%";
            fill.anchorMax = new Vector2(v / 100f, 1f);
            fillImage.enabled = v > 0f;
        };
        update(); liveInspectorUpdates.Add(update);
    }

    /// <summary>
    /// amount is re-read on every refresh; text is an optional description used by hints and by
    /// cards that have no amount.
    /// </summary>
    sealed class OwnedItem { public string name; public Func<float> amount; public Func<string> text; }

    /// <summary>
    /// Lists every possible carried item in a fixed order as closures over p, then keeps those with
    /// visible stock. The filter runs once, so an item that appears later needs the inventory
    /// signature to trigger a rebuild.
    /// </summary>
    List<OwnedItem> OwnedItems(Person p) {
        var items = new List<OwnedItem>();
        void Add(string name, Func<float> amount, Func<string> text = null) {
            items.Add(new OwnedItem { name = name, amount = amount, text = text }); }
        Add("Food", () => p.food);
        Add("Raw meat", () => p.meat);
        Add("Timber", () => p.wood);
        Add("Stone", () => p.stone);
        Add("Sticks", () => p.sticks);
        Add("Fibre", () => p.fibre);
        Add("Hide", () => p.hide);
        Add("Wool", () => p.wool);
        Add("Seeds", () => p.seed);
        Add("Water", () => p.water);
        Add("Clay", () => p.clay);
        Add("Copper ore", () => p.copperOre);
        Add("Charcoal", () => p.charcoal);
        Add("Copper", () => p.copper);
        Add("Tin ore", () => p.tinOre);
        Add("Tin", () => p.tin);
        Add("Bronze", () => p.bronze);
        Add("Bricks", () => p.bricks);
        Add("Iron ore", () => p.ironOre);
        Add("Iron", () => p.iron);
        Add("Steel", () => p.steel);
        Add("Biofuel", () => p.biofuel);
        Add("Axe durability", () => p.axe, () => WorldState.ToolState(p.axe));
        Add("Knife durability", () => p.knife);
        Add("Hammer durability", () => p.hammer);
        Add("Spear durability", () => p.spear);
        // A currency row, named after the currency itself, exists only when the world's currency
        // for this person is not "Barter".
        if (world.Currency(p) != "Barter") Add(world.Currency(p), () => p.money);
        Add("Water vessel", () => p.waterCarry); Add("Pottery", () => p.pottery);
        Add("Clothing", () => p.insulationHeld, () => p.ClothingStateHeld());
        Add("Cargo", () => p.goods);
        // Supplies are indexed by their position in SupplyNames and cast to Supply. k is a
        // per-iteration local, so each closure reads its own supply; only the fishing rod gets a
        // state text.
        for (int i = 0; i < WorldState.SupplyNames.Length; i++) {
            Supply k = (Supply)i;
            Add(WorldState.SupplyNames[i], () => p.Supply(k), k == Supply.FishingRod ? () => world.FishingRodState(p) : (Func<string>)null);
        }
        foreach (var g in new[] { MarketGood.Components, MarketGood.Medicine, MarketGood.Textiles,
                MarketGood.Meals, MarketGood.Tools, MarketGood.Glass,
                MarketGood.Flour, MarketGood.Fertilizer, MarketGood.Electronics, MarketGood.Paper })
        {
            // slot is copied into a local so each closure reads its own "manifest_" plus
            // enum-number money key.
            int slot = (int)g;
            Add(g.ToString(), () => p.BehaviourMoney("manifest_" + slot.ToString()));
        }
        return items.Where(i => InspectorPresentation063.VisibleStock(i.amount())).ToList();
    }

    /// <summary>
    /// Only names, in list order, go into the signature, so it changes when an item appears or
    /// disappears but not when a quantity changes.
    /// </summary>
    string InventorySignature(Person p) =>
        string.Join("|", OwnedItems(p).Select(i => i.name));

    /// <summary>
    /// Shows carried items 12 per page, two cards per row, followed by a pager.
    /// </summary>
    void OwnedInventory(Person p) {
        var items = OwnedItems(p); Heading("CARRIED ITEMS  ·  " + items.Count);
        // The page is clamped before the start is computed, so a shrinking list never leaves the
        // page past its end.
        inventoryPage063 = InspectorPresentation063.ClampPage(inventoryPage063, items.Count, InspectorPresentation063.ItemsPerPage);
        if (items.Count == 0) InspectorEmpty063(UISymbolKind063.Grid, "Nothing carried",
            "Food, supplies and tools appear here.");
        int first = InspectorPresentation063.PageStart(inventoryPage063, items.Count, InspectorPresentation063.ItemsPerPage);
        int count = InspectorPresentation063.PageLength(inventoryPage063, items.Count, InspectorPresentation063.ItemsPerPage);
        // Rows take two items; the right card is added only if it is still on this page. Seven
        // items give rows 0–1, 2–3, 4–5 and a lone 6.
        for (int i = first; i < first + count; i += 2) {
            var r = Section(84f, "Inventory pair");
            InventoryCard063(r, items[i], 0f);
            if (i + 1 < first + count) InventoryCard063(r, items[i+1], 191f);
        }
        InspectorPager063(inventoryPage063, items.Count, InspectorPresentation063.ItemsPerPage, page => { inventoryPage063 = page;
            RebuildInspector063(); });
        // Humans get a shortcut that opens page 5 at its second details section.
        if (p.species == Species.Human) InspectorAction063("Household and work", UISymbolKind063.Home, () => {
            detailsPage = 5; personDetails063 = 2; RebuildInspector063(); });
    }

    /// <summary>
    /// Adds a row of two fixed text cards with no amounts.
    /// </summary>
    void ItemRow(string a, Func<string> av, string b, Func<string> bv) {
        var r = Section(84f, "Inventory pair");
        InventoryCard(r, a, av, 0f);
        InventoryCard(r, b, bv, 191f);
    }

    void InventoryCard(RectTransform parent, string name, Func<string> read, float x) {
        InventoryCard063(parent, new OwnedItem { name = name, text = read }, x);
    }

    /// <summary>
    /// Builds one clickable card with icon, title and a live value.
    /// </summary>
    void InventoryCard063(RectTransform parent, OwnedItem item, float x) {
        float width = InspectorPresentation063.ColumnWidth(InspectorPresentation063.ContentWidth, 2, InspectorPresentation063.Gap);
        var card = (RectTransform)B(parent, item.name, "", x, 0f, width, 84f, () => {}, this.card, 15).transform;
        // Icon paths replace spaces with underscores, so "Copper ore" loads
        // "InventoryIcons/Copper_ore".
        InspectorIcon(card, "InventoryIcons/" + item.name.Replace(" ", "_"), 10f, 37f, 32f);
        // " durability" is dropped from the visible title, so "Axe durability" shows as "Axe".
        FitLine(TextAt(card, item.name.Replace(" durability", ""), 14, ink, 51f, 34f, width - 60f, 41f, TextAnchor.MiddleLeft), 11, 14);
        var number = TextAt(card, "", 22, ink, 11f, 8f, width - 22f, 27f, TextAnchor.MiddleRight);
        number.fontStyle = FontStyle.Bold;
        FitLine(number, 15, 22);
        InspectorHint063(card,
            () => item.name + ": " + (item.text != null ? item.text()
                : InspectorPresentation063.Count(item.amount())));

        Action update = () => {
            // Items with an amount show a formatted count; text-only items show their text
            // squeezed to one line of at most 24 characters.
            number.text = item.amount != null
                ? InspectorPresentation063.Count(item.amount())
                : InspectorPresentation063.SingleLine(item.text(), 24);
        };
        update(); liveInspectorUpdates.Add(update);
    }

    /// <summary>
    /// Formats to at most one decimal, so 4 gives "4" and 2.5 gives "2.5"; non-finite values give
    /// "--".
    /// </summary>
    string Qty(float v) => InspectorPresentation063.Finite(v) ? v.ToString("0.#") : "--";

    /// <summary>
    /// Draws one relative as a card. The name comes from the record, then from the fallback, then
    /// "Unknown". Missing records use the panel background and a dim symbol.
    /// </summary>
    void RelativeCard(RectTransform root, Person self, int id, string fallback,
        string role, float x, float y, float w)
    {
        var target = world.InspectPerson(id);
        string displayName = target != null ? target.name :
            string.IsNullOrEmpty(fallback) ? "Unknown" : fallback;
        var button = B(root, role, "", x, y, w, 82f, () => InspectRelative(id), target == null ? panel : card, 14);
        var c = (RectTransform)button.transform;
        if (target != null) Portrait(c, target, 7f, 22f, 42f);
        else Icon063(c, "Unrecorded person", UISymbolKind063.Person, 14f, 31f, 25f, 25f, dim);
        FitLine(TextAt(c, role, 12, dim, 55f, 54f, w - 63f, 22f, TextAnchor.MiddleLeft),10,12); var nm = TextAt(c, displayName, 16, ink, 55f, 28f, w - 63f, 27f, TextAnchor.MiddleLeft); nm.fontStyle = FontStyle.Bold; FitLine(nm, 12, 16);
        // The status line reads "No record" without a record, the life stage while living, and
        // "Archived" otherwise.
        FitLine(TextAt(c, target == null ? "No record" : world.IsLiving(id) ?
            world.InspectLifeStage(target) : "Archived",
            12, dim, 9f, 5f, w - 18f, 21f, TextAnchor.MiddleLeft), 10, 12);
        Hint063(c, role + ": " + displayName + (target == null ?
            ". No record is available." : ". Select to inspect."));
        // Invalid entries remain visible but cannot navigate to a nonexistent
        // record. This preserves exact genealogy without fabricating targets.
        button.interactable = target != null && id != self.id;
    }

    /// <summary>
    /// Builds the parents, connector, the person, any partner and caretaker, then paged children
    /// and navigation actions.
    /// </summary>
    void FamilyPage(Person p) {
        Heading("PARENTS");
        var parents = Section(82f, "Parents");
        // Traditional pedigree layout: two one-parent branches join a short
        // stem that descends to this child. Selecting either card inspects
        // that parent and supplies the next ancestor rank.
        RelativeCard(parents, p, p.parent, p.parentName, "Parent 1",   0f, 0f, 183f);
        RelativeCard(parents, p, p.otherParent, p.otherParentName, "Parent 2", 191f, 0f, 183f);
        var merge = Section(18f, "Ancestry connector");
        Fill(At(merge, "Branch", 90f, 14f, 194f, 2f), dim, false);
        Fill(At(merge, "Stem", 186f, 0f, 2f, 16f), dim, false);
        var self = Section(58f, "Selected relative", card);
        Portrait(self, p, 8f, 8f, 42f);
        FitLine(TextAt(self,p.name,17,ink,61f,24f,300f,28f,TextAnchor.MiddleLeft),13,17);
        TextAt(self,"Selected individual",13,dim,61f,6f,300f,20f,TextAnchor.MiddleLeft);
        // A partner card appears for a current partner, a former partner or just a stored name; a
        // current partner takes precedence over a former one.
        if (p.partner >= 0 || p.formerPartner >= 0 || !string.IsNullOrEmpty(p.partnerName)) {
            var r = Section(82f, "Partner");
            RelativeCard(r, p, p.partner >= 0 ? p.partner : p.formerPartner, p.partnerName,
                p.partner >= 0 ? "Partner" : "Former partner", 0f, 0f, 374f);
        }
        // A caretaker card appears only when tameOwner is set.
        if (p.tameOwner >= 0) {
            var r = Section(82f, "Caretaker");
            RelativeCard(r, p, p.tameOwner, null, "Caretaker", 0f, 0f, 374f);
        }
        // Children are paged 10 at a time, two cards per row.
        var children = world.ChildrenOf(p.id);
        Heading("CHILDREN  ·  " + children.Count);
        familyPage063 = InspectorPresentation063.ClampPage(familyPage063, children.Count, InspectorPresentation063.ChildrenPerPage);
        int first = InspectorPresentation063.PageStart(familyPage063, children.Count, InspectorPresentation063.ChildrenPerPage);
        int count = InspectorPresentation063.PageLength(familyPage063, children.Count, InspectorPresentation063.ChildrenPerPage);
        if (count == 0) InspectorEmpty063(UISymbolKind063.Person, "No recorded offspring",
            "Family records update as the world changes.");
        for (int i = first; i < first + count; i += 2) {
            var r = Section(82f, "Offspring pair");
            RelativeCard(r, p, children[i].id, null, "Child",
                0f, 0f, 183f);
            if (i + 1 < first + count) RelativeCard(r, p, children[i + 1].id, null, "Child",
                191f, 0f, 183f);
        }
        InspectorPager063(familyPage063, children.Count, InspectorPresentation063.ChildrenPerPage, page => { familyPage063 = page;
            RebuildInspector063(); });
        // Back navigation appears only when there is inspector history to return to.
        if (inspectorHistory.Count > 0) InspectorAction063("Previous individual",
            UISymbolKind063.Left, BackRelative);
        InspectorAction063("Family chronicle", UISymbolKind063.Clock,
            () => OpenChronicle061(p.id, -1));
    }

    /// <summary>
    /// The hero header always comes first; page 0 and any unknown page show the overview. The
    /// immediate layout rebuild lets the caller's scroll restore see the final height.
    /// </summary>
    void BuildVisualPerson(Person p) {
        BeginInspectorContent063("Creature details");
        PersonHero063(p);
        switch (detailsPage) {
            case 1: OwnedInventory(p); break;   case 2: FamilyPage(p); break;
            case 3: PersonMind063(p); break;    case 4: PersonResearch063(p); break;
            case 5: PersonDetails063(p); break; default: PersonOverview063(p); break;
        }
        LayoutRebuilder.ForceRebuildLayoutImmediate(visualContent);
    }
    string EngineeringSummary(Person p) => world.EngineeringSummary(p);

    // ---- Optional local village prose --------------------------------------
    // Lines are merged from a bundled resource and from a JSON file in the
    // persistent data folder. When no matching line is available, the
    // deterministic speech remains in effect.
    string VoiceLibraryPath => System.IO.Path.Combine(Application.persistentDataPath, "dorterel-voice-library.json");
    /// <summary>
    /// Runs once: the library is assigned before reading, so a failure leaves whatever was merged
    /// so far and is not retried. The bundled resource merges before the local file, and either
    /// source over VoiceFileLimit063 is skipped.
    /// </summary>
    void LoadVoiceLibrary() {
        if (voiceLibrary != null) return;
        voiceLibrary = new VillageVoiceLibrary();
        try {
            var bundled = Resources.Load<TextAsset>("VillageVoiceLibrary");
            // The local file is merged second, so when the 320 cap or a duplicate applies, bundled
            // entries win.
            if (bundled != null && bundled.text.Length<=VoiceFileLimit063) MergeVoiceLibrary(JsonUtility.FromJson<VillageVoiceLibrary>(bundled.text));
            if (System.IO.File.Exists(VoiceLibraryPath) && new System.IO.FileInfo(VoiceLibraryPath).Length<=VoiceFileLimit063)
                MergeVoiceLibrary(JsonUtility.FromJson<VillageVoiceLibrary>(
                    System.IO.File.ReadAllText(VoiceLibraryPath)));
        } catch (System.Exception ex) {
            Debug.LogWarning("Voice library could not be loaded: " + ex.Message);
        }
    }
    /// <summary>
    /// Accepts only schema-2 entries with era 0 to 14, non-blank context up to 1536 characters and
    /// a non-blank line up to 156 characters with none of the listed bracket or markup characters.
    /// Merging stops at 320 entries.
    /// </summary>
    void MergeVoiceLibrary(VillageVoiceLibrary incoming) {
        if (incoming?.entries == null) return;
        foreach (var entry in incoming.entries) {
            if (voiceLibrary.entries.Count >= 320) break;
            if (entry == null || entry.schema != 2 || entry.era < 0 || entry.era > 14
                || string.IsNullOrWhiteSpace(entry.context) || entry.context.Length > 1536
                || string.IsNullOrWhiteSpace(entry.line) || entry.line.Length > ConversationRules063.BubbleLimit
                || entry.line.IndexOfAny(new[] { '{', '}', '[', ']', '<', '>', '*', '`' }) >= 0) continue;
            // An entry counts as a duplicate when both context and line match one already kept.
            if (!voiceLibrary.entries.Exists(e => e.context == entry.context && e.line == entry.line))
                voiceLibrary.entries.Add(entry);
        }
    }
    /// <summary>
    /// Maps a person's state to a scenario word; the first matching test wins, so hp 50 with thirst
    /// 80 gives "danger", not "thirsty".
    /// </summary>
    static string VoiceScenario(Person p) {
        if (p.hp < 60f || (p.mind != null && p.mind.fear > 40f)) return "danger";
        if (p.thirst > 55f) return "thirsty"; if (p.hunger > 55f) return "hungry";
        if (p.fatigue > 65f) return "tired";
        if (p.mind != null && p.mind.loneliness > 50f) return "lonely";
        if (p.mind != null && p.mind.happiness > 75f) return "joyful";
        if (p.careerWorkRemaining > 0f || p.workCell >= 0) return "working";
        return "exploring";
    }

    /// <summary>
    /// Exits early while a speaker is shown, speech or village voices are off, or any menu, overlay
    /// or conversation is open. Otherwise it acts at most once every nine unscaled seconds.
    /// </summary>
    void TickCachedVillageSpeech() {
        if (comicSpeaker != null || (!SpeechAllowed && !cachedFastVoices) || !villageVoices || !surface || menuRoot.activeSelf
            || settingsRoot != null || researchRoot != null || workshopRoot != null || conversationRoot != null
            || conversationRequest != null || Time.unscaledTime < nextCachedVoice) return;
        // The timer is set before a pair is searched, so a failed search also waits nine seconds.
        nextCachedVoice = Time.unscaledTime + 9f; LoadVoiceLibrary();
        if (!FindComicPair(out var a, out var b)) return;
        var facts = world.ConversationFacts(a); string line = null;
        var memory = PrimeConversationMemory063(world,a);
        int count = voiceLibrary.entries.Count;
        for (int k = 0; k < count; k++) {
            // The cursor keeps advancing across ticks, spreading lines over time. The unsigned
            // modulo keeps the index in range even after the int cursor wraps negative; with 5
            // entries and cursor 7 it picks entry 2. With no entries the loop does not run.
            var candidate = voiceLibrary.entries[(int)((uint)cachedLineCursor++ % (uint)count)];
            // A line must match the speaker's context key and era exactly, pass
            // ConversationRules063.SafeModelSpeech at 156 characters, and not have been used
            // recently by this speaker.
            if (candidate.context != facts.Key || candidate.era != (int)facts.era
                || !ConversationRules063.SafeModelSpeech(facts, candidate.line, ConversationRules063.BubbleLimit)
                || memory.RecentlyUsed(a.id,candidate.line)) continue;
            line = candidate.line; break;
        }
        // Without a fitting line the offline exchange between the same pair is shown instead.
        if (line == null) { ShowOfflineExchange063(a,b,false); return; }
        // The line is remembered before it is shown, so the next search for this speaker skips it.
        memory.Remember(a.id,line);
        ShowVillageLine(a, b, line, true); QueueComicReply(a, b, line, true);
    }
}
}
