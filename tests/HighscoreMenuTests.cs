/*
 * Drives Game1 through a GameHarness with simulated controller presses and checks the high-score
 * menu, the main menu's exit entry and the online sync between Game1's OnlineDataSyncManager and a
 * second manager in the same process. The helpers read the menu's private fields by reflection and
 * turn what is drawn into strings. Title joins the ladder and page captions, and Rows gives one
 * "rank. name score" string per visible row. In the sync tests the peer manager is updated once
 * after every Game1 frame, so both sides of an exchange move forward. Both managers are stopped in
 * finally blocks, so a failed assertion leaves no session running for later tests.
 */
using System.Collections.Generic;
using System.Linq;
using Entities;
using Highscores;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using States.Menu;
using Xunit;
using Game1 = RocRider.Game1;

namespace RocRider.Tests
{
    /// <summary>Jobs 10, 15 and 17: the high-score table, exit and the online sync, through Game1.</summary>
    public class HighscoreMenuTests
    {
        static string Text(TextSprite sprite)
        {
            // The private "text" field holds the string the sprite draws, so the assertions
            // compare exactly what is on screen.
            return GameHarness.Field<string>(sprite, "text");
        }

        static string Title(GameHarness h)
        {
            HighscoreMenu menu = h.State<HighscoreMenu>();
            // For example "Offline Highscores [1p]" and "1/2" give "Offline Highscores [1p] 1/2".
            return Text(GameHarness.Field<TextSprite>(menu, "ladderText")) + " " + Text(GameHarness.Field<TextSprite>(menu, "pageText"));
        }

        /// <summary>The table's rows as "rank. name score".</summary>
        static string[] Rows(GameHarness h)
        {
            // Each row's name sprite already carries the rank prefix, which is why a row reads "1.
            // p7 00000905" and not just the name.
            return GameHarness.Field<List<HighscoreEntry>>(h.State<HighscoreMenu>(), "visualEntries")
                .Select(e => Text(e.name) + " " + Text(e.score)).ToArray();
        }

        static void OpenTable(GameHarness h)
        {
            // One push down from the main menu's first entry reaches the entry that opens the
            // table, and A selects it.
            h.Stick(0, -1);
            h.Press(Buttons.A);
            // RunUntil gives up after its frame limit, so the assertion fails if the table's
            // widgets never all appear.
            Assert.True(h.RunUntil(() => h.AllWidgetsShown("HighscoreMenu")));
        }

        /// <summary>Runs Game1 and the other session's manager side by side.</summary>
        static void FramesWith(GameHarness h, OnlineDataSyncManager peer, int count)
        {
            // One Game1 frame, then one peer update, each turn, so whatever one side sends in a
            // frame can be answered by the other in the next.
            for (int i = 0; i < count; i++)
            {
                h.Frames(1);
                peer.Update(new GameTime());
            }
        }

        [Fact]
        public void TableShowsTheSavedLadderInScoreOrderEightAPage()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                // Entries go straight into the save data's dictionary, keyed by an int, and the
                // table reads them when it opens.
                Helpers.SerializableDictionary<int, PlayData> scores = ScoreManager.Instance.SaveGameData.levelScores;
                for (int i = 0; i < 10; i++)
                {
                    // Because 7 and 10 share no factor, (i * 7) % 10 runs through every digit
                    // once, so all ten scores differ: i = 7 gives 49 % 10 = 9, so 905, i = 4 gives
                    // 805 and i = 0 gives 5.
                    scores.Add(i, new PlayData { name = "p" + i, score = (i * 7) % 10 * 100 + 5 });
                }
                // Flagged as two-player, this entry appears only on the [2p] ladder and never
                // among the ten [1p] rows.
                scores.Add(10, new PlayData { name = "pair", score = 77, twoPlayer = true });

                OpenTable(h);
                // Ten single-player entries at eight rows a page make two pages.
                Assert.Equal("Offline Highscores [1p] 1/2", Title(h));
                // Scores show as eight zero-padded digits, highest first.
                Assert.Equal(new[] { "1. p7 00000905", "2. p4 00000805", "3. p1 00000705", "4. p8 00000605",
                    "5. p5 00000505", "6. p2 00000405", "7. p9 00000305", "8. p6 00000205" }, Rows(h));

                // RightShoulder moves to the next page, and ranks carry on from the page before,
                // so page two starts at 9.
                h.Press(Buttons.RightShoulder);
                Assert.Equal("Offline Highscores [1p] 2/2", Title(h));
                Assert.Equal(new[] { "9. p3 00000105", "10. p0 00000005" }, Rows(h));

                // A switches to the two-player ladder and starts again at its first page.
                h.Press(Buttons.A);
                Assert.Equal("Offline Highscores [2p] 1/1", Title(h));
                Assert.Equal(new[] { "1. pair 00000077" }, Rows(h));
                // With only one page, paging forward leaves the same rows in place.
                h.Press(Buttons.RightShoulder);
                Assert.Equal(new[] { "1. pair 00000077" }, Rows(h));

                h.Press(Buttons.B);
                // The loop waits until the table's state has left the stack and the main menu is
                // there again.
                Assert.True(h.RunUntil(() => h.Has("MainMenu") && !h.Has("HighscoreMenu")));
            }
        }

        [Fact]
        public void ExitWithoutSyncEndsTheProgram()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                // One push up from the main menu's first entry lands on exit.
                h.Stick(0, 1);
                h.Press(Buttons.A);

                // With no sync running, the exit happens during the same press: both flags are set
                // and every state has been removed.
                Assert.True(Game1.ExitGame);
                Assert.True(GameHarness.Field<bool>(h.Game, "_shouldExit"));
                Assert.Empty(h.States);
            }
        }

        [Fact]
        public void SyncExchangesTheListsShowsThemOnlineAndStopsOnSignOut()
        {
            // Game1's manager meets this one in the test, and managers given different numbers do
            // not meet, so 0 has to match the number Game1's manager uses.
            OnlineDataSyncManager peer = new OnlineDataSyncManager(0, null);
            using (GameHarness h = new GameHarness())
            {
                try
                {
                    GameHarness.SetFullVersion(true);
                    h.ToMainMenu();
                    TopScoreListContainer mine = ScoreManager.Instance.Container;
                    mine.addEntry(0, new TopScoreEntry("Me", "mine", 500), null);
                    SignedInGamer gamer = HighscoreTests.LiveGamer("Me");
                    // With a LIVE gamer in xboxPlayer, a single frame is enough for Game1's
                    // manager to start syncing the score manager's own container.
                    GameHarness.SetField(h.Game, "xboxPlayer", gamer);
                    h.Frames(1);
                    Assert.Same(mine, Game1.SyncManager.SyncTarget);

                    TopScoreListContainer other = new TopScoreListContainer(2, 100);
                    other.addEntry(0, new TopScoreEntry("Peer", "theirs", 900), null);
                    other.addEntry(1, new TopScoreEntry("Peer", "pair", 90), null);
                    // The peer holds one single-player and one two-player entry. After the
                    // exchange, its list 0 also holds "mine" and Game1's list 1 holds "pair".
                    peer.start(HighscoreTests.LiveGamer("Peer"), other);
                    FramesWith(h, peer, 3);
                    Assert.Equal(2, other.getFullListSize(0));
                    Assert.Equal(1, mine.getFullListSize(1));

                    OpenTable(h);
                    // Once a sync is running, the table is labelled Online and merges both
                    // players' entries: 900 from the peer sits above 500 from this player.
                    Assert.Equal("Online Highscores [1p] 1/1", Title(h));
                    Assert.Equal(new[] { "1. theirs 00000900", "2. mine 00000500" }, Rows(h));
                    // Row 1 is the entry from gamertag "Me", the signed-in gamer, and its name is
                    // drawn in red.
                    Assert.Equal(Color.Red, GameHarness.Field<Color>(GameHarness.Field<List<HighscoreEntry>>(h.State<HighscoreMenu>(), "visualEntries")[1].name, "color"));

                    // Raising the sign-out for the same gamer must bring the manager back to idle
                    // and clear its target within two frames.
                    h.Game.SignedOut(null, new SignedOutEventArgs(gamer));
                    h.Frames(2);
                    Assert.Equal(OnlineDataSyncManager.Action.IDLE, Game1.SyncManager.CurrentAction);
                    Assert.Null(Game1.SyncManager.SyncTarget);
                }
                finally
                {
                    // stop is called with no callback and without waiting for an exchange in
                    // progress, so nothing is left running.
                    peer.stop(null, false);
                    Game1.SyncManager.stop(null, false);
                }
            }
        }

        [Fact]
        public void ExitWaitsForTheExchangeUnderWayAndLeavesTheSyncStopped()
        {
            OnlineDataSyncManager peer = new OnlineDataSyncManager(0, null);
            using (GameHarness h = new GameHarness())
            {
                try
                {
                    GameHarness.SetFullVersion(true);
                    h.ToMainMenu();
                    TopScoreListContainer other = new TopScoreListContainer(2, 100);
                    peer.start(HighscoreTests.LiveGamer("Peer"), other);
                    // One update lets the peer host its session first, so Game1's manager joins it
                    // once started.
                    peer.Update(new GameTime());
                    ScoreManager.Instance.Container.addEntry(0, new TopScoreEntry("Me", "mine", 500), null);
                    GameHarness.SetField(h.Game, "xboxPlayer", HighscoreTests.LiveGamer("Me"));
                    // Game1's manager joins the peer's session and sends; the peer has not answered.
                    h.Stick(0, 1);
                    h.Press(Buttons.A);
                    // Without any peer updates the exchange cannot finish, so the exit is held
                    // back and the manager stays in PROCESS.
                    h.Frames(3);
                    Assert.False(Game1.ExitGame);
                    Assert.Equal(OnlineDataSyncManager.Action.PROCESS, Game1.SyncManager.CurrentAction);

                    // Once the peer answers, the sent entry arrives, and only then does the exit
                    // go through and the manager fall back to idle.
                    FramesWith(h, peer, 3);
                    Assert.Equal(1, other.getFullListSize(0));
                    Assert.True(Game1.ExitGame);
                    Assert.True(GameHarness.Field<bool>(h.Game, "_shouldExit"));
                    Assert.Equal(OnlineDataSyncManager.Action.IDLE, Game1.SyncManager.CurrentAction);
                }
                finally
                {
                    peer.stop(null, false);
                    Game1.SyncManager.stop(null, false);
                }
            }
        }
    }
}
