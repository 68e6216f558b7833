/*
 * Tests of the whole game as a person drives it: the player program boots the game library by its
 * start attribute, runs frames and answers typed commands, each test in a process of its own with a
 * fresh data folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace DorteRel.Tests
{
    public class PlayerTests
    {
        internal static string Play(string commands)
        {
            string data = Path.Combine(Path.GetTempPath(), "dorterel-test-" + Guid.NewGuid().ToString("N"));
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
            start.ArgumentList.Add("--data");
            start.ArgumentList.Add(data);
            try
            {
                using (Process player = Process.Start(start))
                {
                    player.StandardInput.Write(commands.Replace(";", "\n") + "\nlog\nquit\n");
                    player.StandardInput.Close();
                    string output = player.StandardOutput.ReadToEnd();
                    Assert.True(player.WaitForExit(120000));
                    Assert.Equal(0, player.ExitCode);
                    return output;
                }
            }
            finally { if (Directory.Exists(data)) Directory.Delete(data, true); }
        }

        [Fact]
        public void BootsToTheMainMenu()
        {
            string screen = Play("frames 120;screen");
            foreach (string entry in new[] { "Let life begin", "Custom world", "Era & theme starts", "Empty universe", "Settings", "Quit game" })
                Assert.Contains("Button \"" + entry + "\"", screen);
            Assert.DoesNotContain("Exception", screen);
        }

        [Fact]
        public void AMenuEntryOpensItsPage()
        {
            string screen = Play("frames 60;click Let life begin;frames 10;screen");
            Assert.Contains("FOUNDATIONS OF YOUR UNIVERSE", screen);
            Assert.DoesNotContain("Exception", screen);
        }

        [Fact]
        public void AScenarioStartsALivingWorldWhoseClockRuns()
        {
            string screen = Play("frames 60;screen;click Let life begin;screen;click Choose scenario;screen;click Mixed village;frames 300;screen;click Close tour;wait 30;screen");
            int world = screen.IndexOf("World 1 · 100×100");
            Assert.True(world >= 0, screen);
            Assert.Matches(@"[1-9]\d* life · \d+/\d+ structures", screen);
            string[] clocks = System.Text.RegularExpressions.Regex.Matches(screen, @"Year 1 · Day \d+ / \w+ · \d\d:\d\d").Select(m => m.Value).ToArray();
            Assert.Equal(2, clocks.Length);
            Assert.NotEqual(clocks[0], clocks[1]);
            Assert.DoesNotContain("Exception", screen);
        }

        // Each world is generated afresh, so one cell may be water: the stroke crosses several cells,
        // a few frames apart to pass the drag rate limit, and one Undo takes the whole stroke back.
        [Fact]
        public void APointerStrokeOnTheWorldPaintsAndUndoTakesItBack()
        {
            string screen = Play("frames 60;screen;click Let life begin;screen;click Choose scenario;screen;click Mixed village;frames 300;screen;click Close tour;screen;click Pause;screen;click Life;screen;click Human;screen;"
                + "point 900 600 move;point 900 600 down;frames 6;point 1000 600;frames 6;point 1100 600;frames 6;point 1100 500;frames 6;point 1000 500;frames 6;point 900 500 up;frames 5;screen;click Undo;frames 5;screen");
            int[] life = System.Text.RegularExpressions.Regex.Matches(screen, @"(\d+) life · ").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
            int before = life[life.Length - 3];
            Assert.True(life[life.Length - 2] > before, screen);
            Assert.Equal(before, life[life.Length - 1]);
            Assert.DoesNotContain("Exception", screen);
        }

        // A building found by search opens in the inspector; its Food card counts an amount and has no
        // text, and pressing it (hover and focus) shows the amount as its hint.
        [Fact]
        public void AStoreCardOfTheInspectorShowsItsAmountAsItsHint()
        {
            string screen = Play("frames 60;screen;click Let life begin;screen;click Choose scenario;screen;click Mixed village;frames 300;screen;click Pause;screen;click Menu;screen;click Explore DorteRel;screen;"
                + "click Search & favorites;screen;type 59 Hut;frames 30;screen;click 60;frames 5;screen;click Resources;frames 3;screen;click Food;frames 3;screen");
            Assert.Matches(@"\n  Food: \d+", screen);
            Assert.DoesNotContain("Exception", screen);
        }

        // Accessibility shortcuts count as the village keys of the same purpose: Camera mode rebound
        // to K cycles the camera, and Pause (F1, as Space is the village Pause key) stops the clock.
        [Fact]
        public void AReboundShortcutActsAsItsVillageKey()
        {
            string screen = Play("frames 60;screen;click Let life begin;screen;click Choose scenario;screen;click Mixed village;frames 300;screen;click Close tour;screen;click Menu;screen;click Explore DorteRel;screen;"
                + "click Accessibility & controls;screen;click Camera mode;key K;screen;click Done;key K;key F1;screen");
            Assert.Contains("Button \"Camera mode   [K]\"", screen);
            string last = screen.Substring(screen.LastIndexOf("Button \"Menu\""));
            Assert.Contains("Button \"Village 3D\"", last);
            Assert.Contains("Button \"Play\"", last);
            Assert.Contains("/ Paused", last);
        }
    }
}
