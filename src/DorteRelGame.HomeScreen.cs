/*
 * Builds the main-menu home screen: a carved panel of actions, a heading, and a framed live
 * village diorama. Also routes typed requests to a villager and keeps the conversation history
 * short. LoadVillagePreferences reads PlayerPrefs with defaults, fills villageKeys for VillageKey
 * (which also counts the matching Accessibility shortcut), and applies graphics and display
 * settings; SaveVillagePreferences writes the same keys back. The last two methods tear down actor
 * visuals and the settings window.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DorteRel.Reborn
{
    public partial class DorteRelGame
    {
        void BuildVillageHome()
        {
            // ResetMenuBody clears earlier content first, so the home screen can be rebuilt; the
            // logo is added only if it loads.
            ResetMenuBody(); RectTransform panel = At(menuBody, "Carved menu panel", 8, 18, 386, 772); AtlasArt(panel, "P03_Wooden_Toolbar_Frame", true);
            Texture2D logo = Resources.Load<Texture2D>("Brand/DorteRelLogo");
            if (logo != null)
            {
                RawImage image = At(panel, "DorteRel", 45, 489, 296, 272).gameObject.AddComponent<RawImage>(); image.texture = logo; image.raycastTarget = false;
            }
            TextAt(panel, "Faith & Living Worlds · 0.62", 20, cream, 24, 452, 338, 39, TextAnchor.MiddleCenter);
            HomeAction(panel, "Let life begin", "K01_Life", 30, 365, 326, 70, () => BeginProbability(false), true);
            // With a session already running, Continue only hides the menu; otherwise it loads a
            // save.
            HomeAction(panel, "Continue world", "N02_Save", 30, 302, 326, 54, () => { if (sessionStarted) { menuRoot.SetActive(false); RefreshLayout(); } else Load(); });
            HomeAction(panel, "Custom world", "E11_Planet", 30, 240, 326, 54, () => BeginProbability(true));
            HomeAction(panel, "Era & theme starts", "E13_Science", 30, 178, 326, 54, QuickHistorical);
            HomeAction(panel, "Empty universe", "E18_Void", 30, 116, 326, 54, ConfirmEmptyStart);
            B(panel, "Settings", "Settings", 30, 46, 157, 49, OpenVillageSettings, card, 19); B(panel, "Quit", "Quit game", 199, 46, 157, 49, () => Application.Quit(), card, 19);
            TextAt(menuBody, "A LIVING WORLD, FROM DAWN TO NIGHT", 17, dim, 432, 739, 820, 30, TextAnchor.MiddleLeft);
            TextAt(menuBody, "Every generation leaves a story.", 37, ink, 432, 681, 820, 60, TextAnchor.MiddleLeft).fontStyle = FontStyle.Bold;
            RectTransform windowFrame = At(menuBody, "Village window frame", 420, 143, 868, 532); AtlasArt(windowFrame, "P03_Wooden_Toolbar_Frame", true);
            RawImage scene = At(windowFrame, "Living village", 13, 13, 842, 506).gameObject.AddComponent<RawImage>(); scene.raycastTarget = false;
            VillageMenuDiorama diorama = scene.gameObject.AddComponent<VillageMenuDiorama>();
            // Keep the menu showcase layer out of the gameplay sun and camera.
            if (worldSun != null) worldSun.cullingMask &= ~(1 << 30);
            diorama.Initialize(scene, SharedBevel()); cam.cullingMask &= ~(1 << 30);
            AtlasIcon(menuBody, "D06_Ornamental_Divider", 618, 106, 445, 25);
            B(menuBody, "Saved worlds", "Saved worlds", 444, 52, 238, 49, OpenSaveManager, card, 20);
            TextAt(menuBody, "Beliefs, homes and journeys evolve together.", 22, ink, 699, 52, 545, 49, TextAnchor.MiddleCenter);
            // menuToast starts empty and keeps a reference for later status messages.
            menuToast = TextAt(menuBody, "", 17, gold, 444, 12, 800, 37, TextAnchor.MiddleCenter);
        }

        /// <summary>
        /// Primary rows use the B04 skin and a 25-point label instead of 22. The 29-pixel icon is
        /// centred vertically: h=70 puts it at y=20.5. The label starts 52 pixels in to clear the
        /// icon.
        /// </summary>
        void HomeAction(Transform parent, string label, string icon, float x, float y, float w, float h, System.Action action, bool primary = false)
        {
            RectTransform row = At(parent, label, x, y, w, h); Button button = Btn(row, label, action, primary ? accent : card, primary ? 25 : 22);
            AtlasButton(button, primary ? "B04" : "B02"); AtlasIcon(row, "Dark_Ink/" + icon, 18, (h - 29) * .5f, 29, 29);
            Text text = button.GetComponentInChildren<Text>(); text.rectTransform.offsetMin = new Vector2(52, 3); text.rectTransform.offsetMax = new Vector2(-15, -3);
            row.gameObject.AddComponent<MenuButtonMotion>();
        }

        /// <summary>
        /// Returns true when the request is handled. The simulation answers first. If it refuses,
        /// command-like text ("please go home", "could you chop wood") gets a fixed list of
        /// supported actions. Anything else returns false for the caller.
        /// </summary>
        bool HandleVillageRequest(string message)
        {
            if (!world.TryVillageRequest(conversationPerson, message, out string answer))
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(message.Trim(), "^(please |can (you|u) |could (you|u) )?(go |build |make |craft |attack |kill |hunt |sleep|rest|collect |gather |chop |cut |follow |stop|eat|drink|plant |farm |mine )", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                    answer = "I cannot carry out that request yet. I can visit the forest, go home, gather food, chop wood, drink, sleep, hunt an animal or stop.";
                else return false;
            }
            conversationPerson.dialogue.Add(new VillageMessage("user", message)); conversationPerson.dialogue.Add(new VillageMessage("assistant", answer));
            while (conversationPerson.dialogue.Count > ConversationRules063.MaxHistory) conversationPerson.dialogue.RemoveRange(0, 2);
            conversationInput.text = ""; conversationStatus.text = paused ? "Request processed. Unpause to let the villager move." : "Request processed by the simulation.";
            RefreshConversation(); UpdateHUD(); return true;
        }

        /// <summary>
        /// Defaults are AI on, voices on, economy off, 60 FPS, and cached and background voices on.
        /// The ComicIntro flag forces voices on once, then persists. Saved key codes not in KeyCode
        /// fall back to the default, which needs KeyActions and DefaultKeys in matching order.
        /// </summary>
        void LoadVillagePreferences()
        {
            localAIEnabled = PlayerPrefs.GetInt("DorteRel.Village.AI", 1) != 0;
            villageVoices = PlayerPrefs.GetInt("DorteRel.Village.Voices", 1) != 0;
            if (PlayerPrefs.GetInt("DorteRel.Village.ComicIntro", 0) == 0) { villageVoices = true; PlayerPrefs.SetInt("DorteRel.Village.Voices", 1); PlayerPrefs.SetInt("DorteRel.Village.ComicIntro", 1); PlayerPrefs.Save(); }
            economicalGraphics = PlayerPrefs.GetInt("DorteRel.Village.Economy", 0) != 0;
            frameLimit = PlayerPrefs.GetInt("DorteRel.Village.FPS", 60);
            LoadGraphicsOptions();
            cachedFastVoices = PlayerPrefs.GetInt("DorteRel.Village.Cached", 1) != 0;
            backgroundVoiceLibrary = PlayerPrefs.GetInt("DorteRel.Village.Background", 1) != 0;
            for (int i = 0; i < KeyActions.Length; i++) { int saved = PlayerPrefs.GetInt(PreferencePrefix + KeyActions[i], (int)DefaultKeys[i]); villageKeys[KeyActions[i]] = Enum.IsDefined(typeof(KeyCode), saved) ? (KeyCode)saved : DefaultKeys[i]; }
            ApplyVillageGraphics(); RestoreDisplayOptions();
        }

        /// <summary>
        /// Returns false for an unbound action. When held is set, it is true every frame the key is
        /// down; otherwise only on the press frame. The action's shortcut from KeyShortcuts061
        /// counts as well.
        /// </summary>
        bool VillageKey(string action, bool held = false) { int i = Array.IndexOf(KeyActions, action); return BoundKey(villageKeys, action, held) || i >= 0 && BoundKey(experienceKeys061, KeyShortcuts061[i], held); }
        bool BoundKey(System.Collections.Generic.Dictionary<string, KeyCode> keys, string action, bool held) { return action != null && keys.TryGetValue(action, out KeyCode key) && (held ? Input.GetKey(key) : Input.GetKeyDown(key)); }

        void SaveVillagePreferences()
        {
            PlayerPrefs.SetInt("DorteRel.Village.AI", localAIEnabled ? 1 : 0);
            PlayerPrefs.SetInt("DorteRel.Village.Voices", villageVoices ? 1 : 0);
            PlayerPrefs.SetInt("DorteRel.Village.Economy", economicalGraphics ? 1 : 0);
            PlayerPrefs.SetInt("DorteRel.Village.FPS", frameLimit);
            foreach (var pair in villageKeys) PlayerPrefs.SetInt(PreferencePrefix + pair.Key, (int)pair.Value);
            PlayerPrefs.SetInt("DorteRel.Village.Cached", cachedFastVoices ? 1 : 0);
            PlayerPrefs.SetInt("DorteRel.Village.Background", backgroundVoiceLibrary ? 1 : 0);
            PlayerPrefs.Save();
        }

        void ApplyVillageGraphics()
        {
            ApplyGraphicsOptions();
        }

        void RebuildVillageActors()
        {
            foreach (ActorView view in visuals.Values) { if (view.root != null) Destroy(view.root); if (view.label != null) Destroy(view.label.gameObject); }
            visuals.Clear();
        }

        /// <summary>
        /// Reverts any display change still awaiting confirmation and cancels a pending rebind. The
        /// window is destroyed and its label references cleared, so the next open rebuilds it.
        /// </summary>
        void CloseVillageSettings()
        {
            CloseExperiencePanel061();
            if (displayConfirm != null) RevertDisplay();
            waitingBinding = null;
            if (settingsRoot != null) { settingsRoot.SetActive(false); Destroy(settingsRoot); }
            settingsRoot = null; bindingLabels.Clear();
        }
    }
}
