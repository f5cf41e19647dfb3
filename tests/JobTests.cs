/*
 * Drives the game end to end through a Session that runs text commands such as wait, click, show,
 * option, down, drag and quit, and returns the text they produce. Each test checks that text,
 * objects found in the live scene and the saved prefs JSON. Line, Sounds and Counter pull single
 * values out of the show output. Most tests first run the intro wait so the menu is up before
 * anything is clicked. One test runs two sessions in turn on one prefs file, so the second starts
 * from what the first saved.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests
{
    // One test per job, driven through the player's commands as a user would.
    public class JobTests
    {
        /// <summary>
        /// Sixteen seconds covers the menu intro, which MenuIntroRunsToItsEnd shows is still on its
        /// logos at 5 seconds and has the full menu by 14.
        /// </summary>
        const string Intro = "wait 16";

        static GameManager Gm => GameManager.Instance;

        /// <summary>
        /// Sorted by height, lowest first, so people[0] is the bottom person of the layout and Last
        /// picks the highest match.
        /// </summary>
        static Person[] People() => Object.FindObjectsOfType<Person>().OrderBy(p => p.transform.position.y).ToArray();

        /// <summary>
        /// Gives null when no line holds the name followed by a colon; Sounds then throws on the
        /// split, while Counter guards with ?. and reads 0.
        /// </summary>
        static string Line(string shown, string name) => shown.Split('\n').FirstOrDefault(l => l.Contains(name + ":"));

        /// <summary>
        /// Keeps what follows the first ": " on the sounds line and splits it on ", ", so each
        /// element is one sound event name.
        /// </summary>
        static string[] Sounds(string shown) => Line(shown, "sounds").Split(": ", 2)[1].Split(", ");

        /// <summary>
        /// The count must sit at index 3 once the line is split on single spaces; the thousands
        /// commas are removed, so "1,234" reads as 1234, and a missing line reads as 0.
        /// </summary>
        static int Counter(string shown) => int.Parse(Line(shown, "BirdCounterText")?.Split(' ')[3].Replace(",", "") ?? "0");

        /// <summary>
        /// Rests on the declaration order of Person.State: only states declared after PreRelease
        /// count, so a person still in PreRelease is not yet freed.
        /// </summary>
        static bool Freed(Person p) => p.GetState() > Person.State.PreRelease;

        [Fact]
        public void MenuIntroRunsToItsEnd()
        {
            // Epics is a bit mask read lowest bit first (see
            // GameInfoLoadsWhatItSavedAndSavesItBack), so 0b101 marks two of the five epics
            // collected and three empty.
            using var s = new Session(Session.Data(birds: 1234, epics: 0b101));
            Assert.Contains("StudioLogoText", s.Run("wait 1", "show"));
            Assert.Contains("AudioLogoText", s.Run("wait 5", "show"));
            string menu = s.Run("wait 14", "show");
            // The show output gives a repeated name once with a count such as x2, and the counter
            // prints the bird total with thousands grouping.
            foreach (string shown in new[] { "GameLogoText: [game logo]", "BirdCounterText: 1,234", "IconCollected x2", "IconEmpty x3",
                "SettingsButtonLabel", "StoryButtonLabel: Story", "ZenLabelUnlockedText: Zen" })
            {
                Assert.Contains(shown, menu);
            }
            Assert.DoesNotContain("InputCatchAll", menu);
        }

        [Fact]
        public void SideBarShowsHelpCreditsAndSettings()
        {
            using var s = new Session(Session.Data(help: true));
            s.Run(Intro);
            Assert.Contains("HelpContentText: Draw lines", s.Run("click HelpButton", "wait 1", "show"));
            // Opening credits replaces the help content in the side bar, and the link click comes
            // back as an OpenURL line in the output.
            string credits = s.Run("click CreditsButton", "wait 1", "click CreditsLink2", "show");
            Assert.Contains("OpenURL: https://example.com/credits/music", credits);
            Assert.DoesNotContain("HelpContentText", credits);
            Assert.Contains("AudioToggleLabel: Sound", s.Run("click SettingsButton", "wait 1", "show"));
            // Clicking the input catch collapses the bar, so the settings content leaves the shown
            // tree.
            Assert.DoesNotContain("SettingsContent", s.Run("click SideBarInputCatch", "wait 1", "show"));
        }

        [Fact]
        public void AudioToggleSavesTheSettingAndMutes()
        {
            using var s = new Session();
            s.Run(Intro, "click SettingsButton", "wait 1");
            string off = s.Run("click AudioToggle", "show");
            Assert.Contains("AudioToggle is now off", off);
            Assert.Contains("snapshot:/Mute", off);
            // The save is read right after the click with no wait, so the toggle writes the
            // setting at once; a second click restores both the setting and the sound.
            Assert.False((bool)s.Saved()["audio"]);
            Assert.DoesNotContain("snapshot:/Mute", s.Run("click AudioToggle", "show"));
            Assert.True((bool)s.Saved()["audio"]);
        }

        [Fact]
        public void StoryRoundFreesPeopleShowsRegretsAndSavesProgress()
        {
            using var s = new Session();
            // SkipTutorial keeps the tutorial pages and slow motion out of this round (see
            // FirstRoundTutorialRunsUnlessSkipped).
            s.Run(Intro, "option SkipTutorial true", "click StoryButton", "wait 4");
            Person[] people = People();
            // The layout has one person the camera holds at; the camera must stop below that
            // person until it is freed.
            Person held = people.First(p => p.GetHoldCamera());
            Transform cam = Camera.main.transform;
            Assert.True(s.WaitFor(() => Freed(people[0])), "the first person frees itself");

            // Once the held person is in the lower 70 percent of the view, the camera gets 3
            // seconds to settle; over the next 2 seconds its height must not change, to 2 decimal
            // places.
            s.WaitFor(() => Camera.main.WorldToViewportPoint(held.transform.position).y < 0.7f);
            s.Run("wait 3");
            float heldAt = cam.position.y;
            s.Run("wait 2");
            Assert.Equal(heldAt, cam.position.y, 2);
            s.Scribble(held.transform, () => Freed(held));
            Assert.True(Freed(held));
            s.Run("wait 3");
            Assert.True(cam.position.y > heldAt + 0.5f, "the camera moves on once the person is freed");

            // Only people above the held one are left; each is waited for until it is inside the
            // view (viewport y below 1) and then scribbled free, lowest first because of the sort.
            foreach (Person p in people.Where(p => p.transform.position.y > held.transform.position.y))
            {
                s.WaitFor(() => Camera.main.WorldToViewportPoint(p.transform.position).y < 1f);
                s.Scribble(p.transform, () => Freed(p));
            }
            // The highest person able to spawn an epic is the Large one, and freeing it leaves an
            // epic trail in the scene.
            Assert.True(Freed(people.Last(p => p.canSpawnEpic)), "the Large person is freed");
            Assert.Contains("EpicTrail", s.Show());

            Assert.True(s.WaitForShown("RegretText"), "the finish line ends the round");
            // One regular regret popup per freed person comes first, each unchanged after 3
            // seconds until it is clicked, and only then the single epic regret.
            int freed = people.Count(Freed);
            for (int i = 0; i < freed; i++)
            {
                Assert.True(s.WaitForShown("tap to continue"));
                string regret = Line(s.Show(), "RegretText");
                Assert.DoesNotContain("epic", regret);
                Assert.Equal(regret, Line(s.Run("wait 3", "show"), "RegretText"));
                s.Run("click RegretPopup");
            }
            Assert.True(s.WaitForShown("tap to continue"));
            Assert.Contains("RegretText: \"Placeholder epic regret one.\"", s.Show());
            s.Run("click RegretPopup");
            // Twenty seconds lets the round's ending return to the menu, where the counter shows
            // the live flock size and one collected icon.
            string menu = s.Run("wait 20", "show");

            int birds = Gm.birds.Count;
            Assert.Contains("BirdCounterText: " + birds, menu);
            // The trailing comma means one collected icon with no count after its name.
            Assert.Contains("IconCollected,", menu);
            Assert.Contains("StoryButton", menu);
            var story = s.Saved()["story"];
            // The save must hold the live flock size, one epic and one round, and the oracle
            // counts only the regular regrets, one per freed person.
            Assert.Equal(new[] { birds, 1, 1 }, new[] { (int)story["birds"], (int)story["epics"], (int)story["rounds"] });
            Assert.Equal(freed, (int)s.Saved()["oracle"]["regrets"]);
        }

        [Fact]
        public void FirstRoundTutorialRunsUnlessSkipped()
        {
            using (var s = new Session())
            {
                // A fresh save runs the tutorial: the letterbox is up and the pause button is
                // hidden at the start.
                string start = s.Run(Intro, "click StoryButton", "wait 2", "show");
                Assert.Contains("Letterbox(Clone)", start);
                Assert.DoesNotContain("PauseButton", start);
                Assert.Contains("TutorialPage1Text: Draw a line", s.Run("wait 6", "show"));
                Assert.True(Time.timeScale < 0.2f, "slow motion");
                // The down, drag and up commands draw one line, after which time runs at full
                // speed again; page 3 is then shown before page 2.
                s.Run("down 0.5 0.2", "drag 0.5 0.7 1", "up", "wait 3");
                Assert.Equal(1f, Time.timeScale);
                Assert.True(s.WaitForShown("TutorialPage3Text: Birds follow"));
                Assert.True(s.WaitForShown("TutorialPage2Text: Fly the birds"));
                Person held = People().First(p => p.GetHoldCamera());
                s.Scribble(held.transform, () => Freed(held));
                Assert.True(s.WaitForShown("PauseButton"), "the buttons return after the last page");
            }
            using (var s = new Session())
            {
                // With SkipTutorial set before the round, there are no tutorial pages or
                // letterbox, the pause button is there from the start and time runs at full speed.
                s.Run(Intro, "option SkipTutorial true", "click StoryButton");
                string start = s.Run("wait 6", "show");
                Assert.DoesNotContain("Letterbox", start);
                Assert.DoesNotContain("TutorialPage", start);
                Assert.Contains("PauseButton", start);
                Assert.Equal(1f, Time.timeScale);
            }
        }

        [Fact]
        public void ZenUnlocksThenCollectsPickupsAndSavesBirds()
        {
            // With 20 birds the bar is 80 wide: it grows by 4 per bird and fills at 200 with 50
            // birds (see ZenButtonFollowsTheBirdCount), so the button stays locked.
            using (var s = new Session(Session.Data(birds: 20)))
            {
                string menu = s.Run(Intro, "wait 4", "show");
                Assert.Contains("ZenProgressBar", menu);
                Assert.Equal(80f, Gm.menuController.zenButton.unlockableButton.unlockProgressImg.rectTransform.sizeDelta.x, 1);
                Assert.Contains("ZenButton is not interactable", s.Run("click ZenButton"));
            }
            using (var s = new Session())
            {
                // Unlocked before the buttons appear, the bar is asked twice; no progress sound is left playing.
                string menu = s.Run("option UnlockZenMode", Intro, "wait 6", "show");
                Assert.Contains("ZenLabelUnlockedText: Zen", menu);
                Assert.DoesNotContain("event:/UI/ZenUnlockProgress", Sounds(menu));
            }
            // Sixty birds is past the 50 needed, so Zen is open as soon as the menu shows.
            using (var s = new Session(Session.Data(birds: 60)))
            {
                Assert.Contains("ZenLabelUnlockedText: Zen", s.Run(Intro, "wait 4", "show"));
                Assert.Contains("ZenPromptText", s.Run("click ZenButton", "wait 3", "show"));
                // The first Zen prompt stops time until it is dismissed, and the save later
                // records that it was shown.
                Assert.Equal(0f, Time.timeScale);
                s.Run("click ZenPromptDismiss", "wait 1");
                Assert.Equal(1f, Time.timeScale);
                // Each pass either waits half a second for a live pickup or scribbles the current
                // one until it dies; the Time.time bound ends the loop if five pickups never come.
                while (Gm.GetZenCounter() < 5 && Time.time < 200f)
                {
                    ZenPickup pickup = Object.FindObjectOfType<ZenPickup>();
                    if (pickup == null || !pickup.IsAlive()) s.Run("wait 0.5");
                    else s.Scribble(pickup.transform, () => !pickup.IsAlive());
                }
                Assert.True(s.WaitForShown("QuoteText: \"Placeholder quote", 10f), "the fifth pickup brings a quote");
                Assert.Contains(" Bird x30,", s.Show());
                // Quitting Zen adds its birds to the story total: the counter animates from 60
                // through values between 61 and 79, settles at 80 and saves 80.
                s.Run("click PauseButton", "click QuitButton");
                Assert.True(s.WaitFor(() => Counter(s.Show()) > 60), "the counter counts up from 60");
                Assert.InRange(Counter(s.Show()), 61, 79);
                Assert.True(s.WaitForShown("BirdCounterText: 80"));
                Assert.Equal(80, (int)s.Saved()["story"]["birds"]);
                Assert.True((bool)s.Saved()["story"]["zenPrompt"]);
            }
        }

        [Fact]
        public void PauseResumeAndQuitToMenu()
        {
            using var s = new Session();
            s.Run(Intro, "option SkipTutorial true", "click StoryButton", "wait 3");
            string paused = s.Run("click PauseButton", "wait 1", "show");
            Assert.Contains("PauseMenuTitle: Paused", paused);
            Assert.Contains("snapshot:/Pause", paused);
            Assert.Equal(0f, Time.timeScale);
            string resumed = s.Run("click ResumeButton", "show");
            Assert.DoesNotContain("PauseMenu", resumed);
            Assert.DoesNotContain("snapshot:/Pause", resumed);
            Assert.Equal(1f, Time.timeScale);
            string menu = s.Run("click PauseButton", "click QuitButton", "wait 8", "show");
            Assert.Contains("StoryButton", menu);
            Assert.DoesNotContain("InGameView", menu);
            Assert.DoesNotContain("StoryLayout", menu);
            Assert.Contains(" Bird x10,", menu);
        }

        [Fact]
        public void SecondStartCarriesProgressAndContinuesTheOracle()
        {
            // Both sessions use this prefs file, so the second starts from the birds, rounds and
            // oracle state the first saved.
            string prefs = Session.TempFile(".prefs.json");
            string first;
            int seed;
            using (var s = new Session(prefs: prefs))
            {
                // FinishCurrentLevel ends the round straight away; a story round starts with 3
                // birds, which is the total the second start shows.
                s.Run(Intro, "option SkipTutorial true", "click StoryButton", "wait 4", "option FinishCurrentLevel");
                Assert.True(s.WaitForShown("tap to continue"));
                first = Line(s.Show(), "RegretText");
                s.Run("click RegretPopup", "wait 10", "quit");
                // The oracle seed is read after the first session so that it can be compared with
                // the seed saved after the second round.
                seed = (int)s.Saved()["oracle"]["seed"];
            }
            using (var s = new Session(prefs: prefs))
            {
                string menu = s.Run(Intro, "show");
                Assert.Contains("BirdCounterText: 3", menu);
                s.Run("click StoryButton", "wait 4", "option FinishCurrentLevel");
                Assert.True(s.WaitForShown("RegretText"));
                // Half a second after the regret appears, the popup still holds back its prompt.
                Assert.DoesNotContain("tap to continue", s.Run("wait 0.5", "show"));
                // The end music reaches its end while the popup waits for a beat.
                var music = typeof(GameManagerAudio).GetField("endSequenceMusic", BindingFlags.NonPublic | BindingFlags.Instance);
                ((FMOD.Studio.EventInstance)music.GetValue(Singleton<GameManagerAudio>.Instance)).stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                // Once the music has been stopped through its private field, the prompt must
                // appear within 5 seconds.
                Assert.True(s.WaitForShown("tap to continue", 5f));
                // The oracle carries on from where the first start stopped, so the second regret
                // differs from the first.
                Assert.NotEqual(first, Line(s.Show(), "RegretText"));
                s.Run("click RegretPopup", "wait 10");
                Assert.Equal(2, (int)s.Saved()["story"]["rounds"]);
                Assert.Equal(2, (int)s.Saved()["oracle"]["regrets"]);
                Assert.Equal(seed, (int)s.Saved()["oracle"]["seed"]);
            }
            File.Delete(prefs);
        }

        [Fact]
        public void DebugOptionsDoTheirJobs()
        {
            using var s = new Session();
            // UnlockZenMode takes effect even while the intro is running; six seconds later the
            // menu shows Zen open.
            s.Run(Intro, "option UnlockZenMode", "wait 6");
            Assert.Contains("ZenLabelUnlockedText: Zen", s.Show());
            // Setting an option echoes its new value in the output.
            Assert.Contains("option SkipTutorial = True", s.Run("option SkipTutorial true", "click StoryButton", "wait 4"));
            Assert.Contains(" Bird x3,", s.Show());
            // GiveMeMoreBirds adds five birds to the three the round starts with.
            Assert.Contains(" Bird x8,", s.Run("option GiveMeMoreBirds", "show"));
            Assert.Contains("EpicTrail", s.Run("option GiveMeAnEpicBird", "wait 0.5", "show"));
            s.Run("option FinishCurrentLevel");
            // The finished round brings two popups to click through, and after the return to the
            // menu the save counts one epic.
            for (int regrets = 0; regrets < 2; regrets++)
            {
                Assert.True(s.WaitForShown("tap to continue"));
                s.Run("click RegretPopup");
            }
            s.Run("wait 10");
            Assert.Equal(1, (int)s.Saved()["story"]["epics"]);
            // DeleteSavedData quits the application and leaves the prefs file with no PlayerData
            // entry.
            Assert.Contains("the application quit", s.Run("option DeleteSavedData"));
            Assert.DoesNotContain("PlayerData", File.ReadAllText(s.Prefs));
        }

        [Fact]
        public void BugReportWritesAPng()
        {
            using var s = new Session();
            string file = Session.TempFile(".png");
            // bugreport takes the output path and reports the size and format of the image it
            // wrote.
            Assert.Contains("1080x1920 PNG", s.Run("wait 1", "bugreport " + file));
            byte[] png = File.ReadAllBytes(file);
            File.Delete(file);
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
            // A PNG's IHDR chunk keeps width and height as big-endian 32-bit values starting at
            // byte 16, so 0,0,4,56 is 4*256+56 = 1080 and 0,0,7,128 is 7*256+128 = 1920.
            Assert.Equal(new byte[] { 0, 0, 4, 56, 0, 0, 7, 128 }, png.Skip(16).Take(8));
        }

        [Fact]
        public void EpicToysReactAndThirdRoundShowsAQuote()
        {
            // All five epics are collected, so every epic toy is on the menu, and two completed
            // rounds make the coming round the third.
            using var s = new Session(Session.Data(birds: 100, epics: 0b11111, rounds: 2, help: true));
            s.Run(Intro, "wait 4");
            // One click on an epic toy plays both the plain and the special toy sound.
            string pressed = s.Run("click EpicSpawn2", "show");
            Assert.Contains("event:/UI/EpicToy", Sounds(pressed));
            Assert.Contains("event:/UI/EpicToySpecial", Sounds(pressed));
            s.Run("click StoryButton", "wait 4");
            Person held = People().First(p => p.GetHoldCamera());
            s.WaitFor(() => Camera.main.WorldToViewportPoint(held.transform.position).y < 0.7f);
            s.Scribble(held.transform, () => Freed(held));
            // In the third round, freeing the person the camera holds at brings a quote into view.
            Assert.True(s.WaitForShown("QuoteText: \"Placeholder quote"), "a quote scrolls into view");
        }
    }
}
