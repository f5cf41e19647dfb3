/*
 * Checks the rules under those jobs by calling the game's own objects directly in a running
 * Session: GameInfo's load and save, the Oracle's seeded order, CSV splitting, layout choice, the
 * finish line's bird share, the Zen unlock bar, the side bar's states, a Person's hit points and a
 * Bird's waypoint search. Most tests let a tenth of a second run first, then set fields by hand,
 * call a method and read state back, waiting with Run where a change takes time. Some reach
 * private members through reflection, and some build scenes, finish lines or waypoint chains of
 * their own.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using EZ_Pooling;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utilities;
using Xunit;

namespace Tests
{
    // The rules the jobs rest on, through the scripts' own objects in the live scene.
    public class RuleTests
    {
        static GameManager Gm => GameManager.Instance;

        [Fact]
        public void GameInfoLoadsWhatItSavedAndSavesItBack()
        {
            // Epics 0b10010 is 18, read lowest bit first into five flags, so only indexes 1 and 4
            // are set.
            var data = new JsonObject
            {
                ["version"] = "1.0",
                ["audio"] = false,
                ["story"] = new JsonObject { ["birds"] = 7, ["epics"] = 0b10010, ["rounds"] = 3, ["zenPrompt"] = true, ["helpButton"] = false },
                ["oracle"] = new JsonObject { ["seed"] = 42, ["regrets"] = 4, ["epics"] = 2, ["quotes"] = 1 },
            };
            using var s = new Session(data.ToJsonString());
            s.Run("wait 0.1");
            GameInfo info = GameInfo.Instance;
            Assert.Equal(new[] { false, true, false, false, true }, info.epicsReleased);
            Assert.Equal((7, 3, true, false, false), (info.birdsReleased, info.storyRoundsCompleted, info.zenPromptShown, info.helpButtonShown, info.playAudio));
            Assert.Equal((42, 4, 2, 1), (info.oracleSeed, info.oracleRegretsShown, info.oracleEpicRegretsShown, info.oracleQuotesShown));

            // Changing one flag writes the whole save, and the string compare means every key
            // comes back in the same order and form it was read in.
            info.SetHelpButtonShown(true);
            data["story"]["helpButton"] = true;
            Assert.Equal(data.ToJsonString(), s.Saved().ToJsonString());
        }

        [Fact]
        public void GameInfoKeepsDefaultsForAnEmptySaveAndMissingFields()
        {
            // An empty save keeps every default, and the oracle seed, with nothing to load, falls
            // in 0..255.
            using (var s = new Session(""))
            {
                s.Run("wait 0.1");
                GameInfo info = GameInfo.Instance;
                Assert.Equal((0, 0, true), (info.birdsReleased, info.storyRoundsCompleted, info.playAudio));
                Assert.False(info.AnyEpicsCollected());
                Assert.InRange(info.oracleSeed, 0, 255);
            }
            // 31 sets all five epic bits, and the fields left out of the save stay false.
            using (var s = new Session("{\"story\":{\"birds\":5,\"epics\":31,\"rounds\":1}}"))
            {
                s.Run("wait 0.1");
                GameInfo info = GameInfo.Instance;
                Assert.Equal((5, 1, false, false), (info.birdsReleased, info.storyRoundsCompleted, info.zenPromptShown, info.helpButtonShown));
                Assert.True(info.AllEpicsCollected());
            }
        }

        /// <summary>
        /// Starts a session with the given oracle seed, calls next count times and returns the ids,
        /// so runs with the same seed can be compared.
        /// </summary>
        static int[] Ids(int seed, int count, System.Func<Oracle.Quote> next)
        {
            using var s = new Session(Session.Data(seed: seed));
            s.Run("wait 0.1");
            return Enumerable.Range(0, count).Select(_ => next().id).ToArray();
        }

        [Fact]
        public void OracleShufflesBySeedAndWrapsAfterTheRowCount()
        {
            // With seed 3, the first six regrets are a permutation of ids 0..5 and the seventh
            // repeats the first, so the same order starts again after the last row, and the same
            // seed gives the same seven.
            int[] regrets = Ids(3, 7, () => Oracle.Instance.GetRegret());
            Assert.Equal(Enumerable.Range(0, 6), regrets.Take(6).OrderBy(i => i));
            Assert.Equal(regrets[0], regrets[6]);
            Assert.Equal(regrets, Ids(3, 7, () => Oracle.Instance.GetRegret()));

            // Quotes follow the same rule over their four rows.
            int[] quotes = Ids(3, 5, () => Oracle.Instance.GetQuote());
            Assert.Equal(Enumerable.Range(0, 4), quotes.Take(4).OrderBy(i => i));
            Assert.Equal(quotes[0], quotes[4]);

            // Epic regrets are not shuffled: ids run 0..4 in row order and then wrap to 0, and one
            // more call makes the seven that GameInfo counts.
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 0 }, Ids(3, 6, () => Oracle.Instance.GetEpicRegret()));
            Assert.True(Oracle.Instance.GetEpicRegret().isEpic);
            Assert.Equal(7, GameInfo.Instance.oracleEpicRegretsShown);
        }

        [Fact]
        public void CsvSplitsQuotedFieldsAndSkipsBlankLines()
        {
            // Quoted fields keep their commas, a doubled quote becomes one quote, and CRLF, LF,
            // empty and whitespace-only lines are handled; the grid is rows by fields, so the last
            // line's missing second field is null.
            string[,] grid = CSVReader.SplitCsvGrid("\"a, b\",\"say \"\"hi\"\"\"\r\n\r\nplain,x\n   \nlast");
            Assert.Equal((3, 2), (grid.GetLength(0), grid.GetLength(1)));
            Assert.Equal(new[] { "a, b", "say \"hi\"", "plain", "x", "last", null }, grid.Cast<string>());
            // Input with only blank lines gives zero rows.
            Assert.Equal(0, CSVReader.SplitCsvGrid("\n\n").GetLength(0));
        }

        [Fact]
        public void LevelBuilderUsesTheFirstLayoutOnceThenCyclesTheRest()
        {
            using var s = new Session();
            // A third story layout is registered as a scene and added to the list, so there are
            // two layouts after the first for the cycle.
            var third = new SceneField("StoryLayout3", "Assets/Scenes/Layouts/StoryLayout3.unity");
            Host.RegisterScene(third.SceneName, third.PathName, () => new GameObject("StoryLayout3"));
            LevelBuilder builder = Gm.levelBuilder;
            builder.storyLayouts.Add(third);

            // Sets the completed-round count, builds, waits a tenth of a second for the scene to
            // become active, reads its name, then despawns and waits again so the next build
            // starts clean.
            string Built(GameManager.GameMode mode, int rounds)
            {
                GameInfo.Instance.storyRoundsCompleted = rounds;
                builder.Build(mode);
                s.Run("wait 0.1");
                string name = SceneManager.GetActiveScene().name;
                builder.DeSpawnAll();
                s.Run("wait 0.1");
                return name;
            }

            var story = GameManager.GameMode.Story;
            // Round 0 takes the first layout; rounds 1, 2 and 3 give layouts 2, 3 and 2, so after
            // the first the rest alternate, and Zen uses its own layout.
            Assert.Equal(new[] { "StoryLayout1", "StoryLayout2", "StoryLayout3", "StoryLayout2", "ZenLayout" },
                new[] { Built(story, 0), Built(story, 1), Built(story, 2), Built(story, 3), Built(GameManager.GameMode.Zen, 0) });
        }

        [Fact]
        public void FinishLineNeedsMoreThanItsShareOfBirdsOrTheBottomOfTheScreen()
        {
            using var s = new Session();
            s.Run("wait 0.1");
            // Pausing and clearing the flock lets the test place every bird by hand.
            Gm.SetGamePaused(true);
            foreach (Bird bird in Gm.birds.ToArray())
            {
                bird.Destroy();
            }

            // Builds a finish line at height y with a new renderer and particle system; playing
            // particles are taken as the line having fired.
            EndSequenceTrigger Line(float y)
            {
                var line = new GameObject("FinishLine");
                line.transform.position = new Vector3(0f, y, 0f);
                var trigger = line.AddComponent<EndSequenceTrigger>();
                trigger.meshVisual = new GameObject("Visual").AddComponent<MeshRenderer>();
                trigger.particles = new GameObject("Particles").AddComponent<ParticleSystem>();
                return trigger;
            }

            EndSequenceTrigger high = Line(2f);
            s.Run("wait 1");
            Assert.False(high.particles.isPlaying, "no birds, no finish");

            // One bird below the line and nineteen above is 19/20 = 0.95, which must not be
            // enough: the share has to be above 0.95.
            Bird low = Gm.SpawnBird(new Vector2(0f, -4f));
            for (int i = 0; i < 19; i++)
            {
                Gm.SpawnBird(new Vector2(0f, 4f));
            }
            s.Run("wait 1");
            Assert.False(high.particles.isPlaying, "19 of 20 is exactly 0.95");
            // Moving the low bird above the line makes 20 of 20, and the line fires.
            low.TeleportTo(new Vector2(0f, 4f));
            s.Run("wait 1");
            Assert.True(high.particles.isPlaying);

            // A second line, placed at -4.5, must fire as well.
            EndSequenceTrigger bottom = Line(-4.5f);
            s.Run("wait 1");
            Assert.True(bottom.particles.isPlaying, "a line near the bottom ends the round whatever the birds");
        }

        [Fact]
        public void ZenButtonFollowsTheBirdCount()
        {
            using var s = new Session();
            s.Run("wait 16");
            ZenButton zen = Gm.menuController.zenButton;
            UnlockableButton unlockable = zen.unlockableButton;
            RectTransform fill = unlockable.unlockProgressImg.rectTransform;
            Assert.Equal(UnlockableButton.State.Locked, unlockable.state);

            // Refresh(true) jumps straight to the state for 10 birds: width 40 of 200, unlocking
            // but not clickable; a later Refresh with the same count must not start the animation.
            GameInfo.Instance.birdsReleased = 10;
            zen.Refresh(true);
            Assert.Equal((UnlockableButton.State.Unlocking, 40f, false), (unlockable.state, fill.sizeDelta.x, unlockable.button.interactable));
            zen.Refresh();
            Assert.False(unlockable.animatingLock, "an unchanged count does not restart the bar");

            // Zero birds sends the bar back to Locked at width 0.
            GameInfo.Instance.birdsReleased = 0;
            zen.Refresh(true);
            Assert.Equal((UnlockableButton.State.Locked, 0f), (unlockable.state, fill.sizeDelta.x));

            // Fifty birds fills the bar: a plain Refresh animates it, ending Unlocked at 200 and
            // clickable.
            GameInfo.Instance.birdsReleased = 50;
            zen.Refresh();
            Assert.True(unlockable.animatingLock);
            Assert.True(s.WaitFor(() => !unlockable.animatingLock, 10f));
            Assert.Equal((UnlockableButton.State.Unlocked, 200f, true), (unlockable.state, fill.sizeDelta.x, unlockable.button.interactable));
            unlockable.SetUnlockProgress(1f);
            Assert.False(unlockable.animatingLock, "an unlocked button is not unlocked again");
        }

        [Fact]
        public void SideBarExpandsCollapsesAndIgnoresARepeatedExpand()
        {
            using var s = new Session();
            s.Run("wait 16");
            SideBarController bar = Gm.menuController.sideBarController;
            Assert.Equal(SideBarController.SideBarState.Collapsed, bar.GetState());
            // Opening settings starts the expand animation, and the state goes from Expanding to
            // Expanded within a second.
            bar.ButtonCallbackSettings();
            Assert.Equal(SideBarController.SideBarState.Expanding, bar.GetState());
            s.Run("wait 1");
            Assert.Equal(SideBarController.SideBarState.Expanded, bar.GetState());

            // A second expand request while the bar is already expanded keeps the state and only
            // swaps the content shown.
            bar.ButtonCallbackHelp();
            Assert.Equal(SideBarController.SideBarState.Expanded, bar.GetState());
            s.Run("wait 1");
            Assert.Equal((true, false), (bar.contentHelp.gameObject.activeSelf, bar.contentSettings.gameObject.activeSelf));

            // The input catch starts the collapse, and the catch object is hidden once the bar is
            // Collapsed.
            bar.RegisterSideBarInputCatch();
            Assert.Equal(SideBarController.SideBarState.Collapsing, bar.GetState());
            s.Run("wait 1");
            Assert.Equal((SideBarController.SideBarState.Collapsed, false), (bar.GetState(), bar.sideBarInputCatch.activeSelf));

            // With its object inactive, the bar reaches Expanded at once, without passing through
            // Expanding.
            bar.gameObject.SetActive(false);
            bar.SideBarExpand();
            Assert.Equal(SideBarController.SideBarState.Expanded, bar.GetState());
        }

        [Fact]
        public void PersonIsFreedByItsHitPointsAndReleasesBirds()
        {
            using var s = new Session();
            s.Run("wait 0.1");
            // The Large person is spawned through the pool from the level builder's prefab.
            var large = EZ_PoolManager.Spawn(Gm.levelBuilder.personLargeRef.transform, new Vector3(0f, 2f, 0f), Quaternion.identity).GetComponent<Person>();
            int flock = Gm.birds.Count;

            // Only one of these two back-to-back hits counts: the later hits total hitPoints - 1,
            // the person must still be Captive before the last of them, and the fill shows
            // 1/hitPoints, so hitPoints is 8.
            large.SendMessage("Hit");
            large.SendMessage("Hit");
            Assert.Equal(1f / 8f, large.gaugeFill.fillAmount);
            // Each later hit comes 0.3 seconds after the one before, and the person stays Captive
            // until the last.
            for (int i = 1; i < large.hitPoints; i++)
            {
                s.Run("wait 0.3");
                Assert.Equal(Person.State.Captive, large.GetState());
                large.SendMessage("Hit");
            }
            s.Run("wait 0.3");
            // Release comes in two steps: PreRelease right after the final hit, then Released 2
            // seconds on, with birdsToSpawn birds added to the flock.
            Assert.Equal(Person.State.PreRelease, large.GetState());
            s.Run("wait 2");
            Assert.Equal(Person.State.Released, large.GetState());
            Assert.Equal(flock + large.birdsToSpawn, Gm.birds.Count);
            // Exactly one of the new birds is epic, and it is the last bird in the list.
            Assert.Equal(new[] { true }, Gm.birds.Skip(flock).Where(b => b.isEpic).Select(b => b == Gm.birds.Last()));

            // Five seconds after release the person turns Ticklish, and a hit then makes it Giggle
            // at once.
            s.Run("wait 5");
            Assert.Equal(Person.State.Ticklish, large.GetState());
            large.SendMessage("Hit");
            Assert.Equal(Person.State.Giggle, large.GetState());
        }

        /// <summary>
        /// Makes one GameObject per point, builds a chain from them and returns the waypoints of
        /// the chain just added, which is the last one in the list.
        /// </summary>
        static Waypoint[] Chain(params Vector2[] points)
        {
            var transforms = points.Select(p => new GameObject("Point") { transform = { position = p } }.transform).ToList();
            Gm.BuildWaypointChainFromList(transforms, false, false);
            return Gm.waypointChains.Last().waypoints.ToArray();
        }

        [Fact]
        public void BirdResumesItsWaypointSearchOnlyInTheChainWhereItStopped()
        {
            using var s = new Session();
            s.Run("wait 0.1");
            // While the game is paused, the bird stays where it was teleported, and the private
            // search is called by hand.
            Gm.SetGamePaused(true);
            Vector2 at = new Vector2(50f, 0f);
            Bird bird = Gm.SpawnBird(at);
            bird.TeleportTo(at);
            // Chain a: five usable waypoints in reach across the bird's way (the last three of a chain are never chosen).
            Waypoint[] a = Chain(Enumerable.Range(0, 8).Select(i => at + new Vector2(-1.5f + 0.6f * i, 2.5f)).ToArray());
            // Chain b: its first waypoint straight ahead, the rest out of reach.
            Waypoint[] b = Chain(Enumerable.Range(0, 8).Select(i => at + new Vector2(0f, 2.5f + 10f * i)).ToArray());

            MethodInfo find = typeof(Bird).GetMethod("FindBestWaypoint", BindingFlags.Instance | BindingFlags.NonPublic);
            Waypoint first = (Waypoint)find.Invoke(bird, null);
            // The first call picks a waypoint of chain a, one among its first three.
            Assert.Contains(first, a.Take(3));
            // The second call returns chain b's first waypoint, so where the search stopped in
            // chain a does not make it skip b's index 0.
            Assert.Same(b[0], find.Invoke(bird, null));
        }
    }
}
