/*
 * Tests TopScoreListContainer's sorted and capped lists, paging, binary save and load and transfer
 * records, and pairs of OnlineDataSyncManager instances running in one process. Scores and Holds
 * copy a whole list by sizing an array with getFullListSize and filling it from page 0. LiveGamer
 * builds signed-in gamers through reflection. UpdateBoth steps two managers in turn for at most 50
 * frames, so a sync that never completes ends the loop rather than hanging, and the assertions
 * after it report the failure. The sync tests give each manager a number, and only managers with
 * the same number exchange lists.
 */
using System;
using System.IO;
using System.Reflection;
using Highscores;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace RocRider.Tests
{
    public class HighscoreTests
    {
        static int[] Scores(TopScoreListContainer container, int listIndex)
        {
            // An array exactly as long as the list makes page 0 cover every entry, so nothing is
            // cut off and no slot stays null.
            TopScoreEntry[] entries = new TopScoreEntry[container.getFullListSize(listIndex)];
            container.fillPageFromFullList(listIndex, 0, entries);
            int[] scores = new int[entries.Length];
            for (int i = 0; i < entries.Length; i++)
            {
                scores[i] = entries[i].Score;
            }
            return scores;
        }

        static bool Holds(TopScoreListContainer container, int listIndex, string gamertag, string name, int score)
        {
            TopScoreEntry[] entries = new TopScoreEntry[container.getFullListSize(listIndex)];
            container.fillPageFromFullList(listIndex, 0, entries);
            foreach (TopScoreEntry entry in entries)
            {
                // All three fields must match, so an entry with the same name but another gamertag
                // or score does not count.
                if (entry.Gamertag == gamertag && entry.Name == name && entry.Score == score)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A gamer on LIVE who may play online. The stand-in never signs anybody in, so its
        /// private constructor and setters are used here.
        /// </summary>
        internal static SignedInGamer LiveGamer(string gamertag)
        {
            // Passing true lets Activator call the non-public constructor.
            SignedInGamer gamer = (SignedInGamer)Activator.CreateInstance(typeof(SignedInGamer), true);
            typeof(SignedInGamer).GetProperty("Gamertag").SetValue(gamer, gamertag);
            typeof(SignedInGamer).GetProperty("IsSignedInToLive").SetValue(gamer, true);
            typeof(GamerPrivileges).GetProperty("AllowOnlineSessions").SetValue(gamer.Privileges, true);
            return gamer;
        }

        static void UpdateBoth(OnlineDataSyncManager first, OnlineDataSyncManager second, Func<bool> until)
        {
            GameTime time = new GameTime();
            // The condition is checked before each frame, so the loop stops as soon as it holds. A
            // condition that is always false runs all 50 frames.
            for (int frame = 0; frame < 50 && !until(); frame++)
            {
                // The first manager is always updated before the second in each frame.
                first.Update(time);
                second.Update(time);
            }
        }

        [Fact]
        public void AddEntry_KeepsListsSortedHighestFirstAndCapped()
        {
            // Two lists, each capped at three entries.
            TopScoreListContainer container = new TopScoreListContainer(2, 3);
            container.addEntry(0, new TopScoreEntry("tag", "a", 50), null);
            container.addEntry(0, new TopScoreEntry("tag", "b", 200), null);
            container.addEntry(0, new TopScoreEntry("tag", "c", 100), null);
            // At this point list 0 holds 200, 100 and 50. Adding 150 pushes out 50, leaving 200,
            // 150 and 100. The 10 that follows is below the lowest entry and is dropped.
            container.addEntry(0, new TopScoreEntry("tag", "d", 150), null);
            container.addEntry(0, new TopScoreEntry("tag", "e", 10), null);
            // List 1 fills on its own and is not affected by list 0's cap.
            container.addEntry(1, new TopScoreEntry("tag", "two", 5), null);

            Assert.Equal(new int[] { 200, 150, 100 }, Scores(container, 0));
            Assert.Equal(new int[] { 5 }, Scores(container, 1));
        }

        [Fact]
        public void FillPage_LastPageEndsInNulls()
        {
            TopScoreListContainer container = new TopScoreListContainer(2, 100);
            for (int i = 0; i < 10; i++)
            {
                // Scores fall as i rises, so n0 is first and n9 last.
                container.addEntry(1, new TopScoreEntry("tag", "n" + i, 1000 - i), null);
            }
            TopScoreEntry[] page = new TopScoreEntry[8];
            // Page 1 of an eight-slot page starts at entry 1 * 8 = 8, so only n8 and n9 are left
            // for it.
            container.fillPageFromFullList(1, 1, page);

            Assert.Equal(10, container.getFullListSize(1));
            Assert.Equal("n8", page[0].Name);
            Assert.Equal("n9", page[1].Name);
            for (int i = 2; i < page.Length; i++)
            {
                Assert.Null(page[i]);
            }
        }

        [Fact]
        public void Save_RoundTripsThroughTheSaveSlot()
        {
            TopScoreListContainer container = new TopScoreListContainer(2, 100);
            for (int i = 0; i < 100; i++)
            {
                container.addEntry(0, new TopScoreEntry("Gamertag" + i, "Player" + i, i * 10), null);
                container.addEntry(1, new TopScoreEntry("Tag" + i, "Pair" + i, i), null);
            }

            // A MemoryStream over a fixed array cannot grow, so the save must fit in 40 KiB or the
            // write throws.
            byte[] slot = new byte[1024 * 40];
            using (MemoryStream m = new MemoryStream(slot))
            {
                container.save(new BinaryWriter(m));
            }
            TopScoreListContainer loaded;
            using (MemoryStream m = new MemoryStream(slot))
            {
                BinaryReader input = new BinaryReader(m);
                // The first byte of the slot must not be zero, which confirms the save wrote data
                // from the start of the buffer.
                Assert.NotEqual(0, input.PeekChar());
                // This constructor rebuilds a container from the reader, the reverse of save.
                loaded = new TopScoreListContainer(input);
            }

            for (int list = 0; list < 2; list++)
            {
                TopScoreEntry[] before = new TopScoreEntry[100];
                TopScoreEntry[] after = new TopScoreEntry[100];
                container.fillPageFromFullList(list, 0, before);
                loaded.fillPageFromFullList(list, 0, after);
                Assert.Equal(100, loaded.getFullListSize(list));
                for (int i = 0; i < 100; i++)
                {
                    Assert.Equal(before[i].Gamertag, after[i].Gamertag);
                    Assert.Equal(before[i].Name, after[i].Name);
                    Assert.Equal(before[i].Score, after[i].Score);
                }
            }
        }

        [Fact]
        public void Save_FullListsOfOverlongTextsStillFitTheSaveSlot()
        {
            TopScoreListContainer container = new TopScoreListContainer(2, 100);
            string longText = new string('\u20ac', 200);
            for (int i = 0; i < 200; i++)
            {
                // i % 2 alternates the lists, so each gets 100 entries, the full capacity.
                container.addEntry(i % 2, new TopScoreEntry(longText, longText, i), null);
            }

            using (MemoryStream m = new MemoryStream(new byte[1024 * 40]))
            {
                container.save(new BinaryWriter(m));
            }
            TopScoreEntry[] first = new TopScoreEntry[1];
            container.fillPageFromFullList(0, 0, first);
            // After the save, the stored name is no longer than MaxTextLength characters.
            Assert.Equal(TopScoreEntry.MaxTextLength, first[0].Name.Length);
        }

        [Fact]
        public void ReadTransferRecord_MergesTheSameRecordOnlyOnce()
        {
            TopScoreListContainer source = new TopScoreListContainer(2, 100);
            source.addEntry(1, new TopScoreEntry("Peer", "Ann", 700), null);
            // The test calls startSynchronization and then prepareForSending before any transfer
            // record is written.
            source.startSynchronization();
            source.prepareForSending();
            PacketWriter writer = new PacketWriter();
            // The first write puts out the one entry. The second returns false because nothing is
            // left to send.
            Assert.True(source.writeTransferRecord(writer));
            Assert.False(source.writeTransferRecord(writer));
            // Here the writer's base stream is a MemoryStream, so the bytes written can be copied
            // out.
            byte[] record = ((MemoryStream)writer.BaseStream).ToArray();

            TopScoreListContainer target = new TopScoreListContainer(2, 100);
            target.addEntry(1, new TopScoreEntry("Me", "Bob", 900), null);
            for (int i = 0; i < 2; i++)
            {
                PacketReader reader = new PacketReader();
                reader.BaseStream.Write(record, 0, record.Length);
                // The position is rewound after the write so the read starts at the beginning of
                // the record.
                reader.BaseStream.Position = 0;
                // Both reads report success, yet Ann ends up in list 1 only once, after Bob's 900.
                Assert.True(target.readTransferRecord(reader));
            }

            Assert.Equal(new int[] { 900, 700 }, Scores(target, 1));
            Assert.True(Holds(target, 1, "Peer", "Ann", 700));
        }

        [Fact]
        public void Sync_TwoManagersExchangeTheirListsAndLaterEntries()
        {
            TopScoreListContainer first = new TopScoreListContainer(2, 100);
            first.addEntry(0, new TopScoreEntry("One", "Ann", 300), null);
            first.addEntry(1, new TopScoreEntry("One", "Ann & Al", 50), null);
            // Sam's entry, with the same gamertag, name and score, is in both containers. If it
            // were merged twice, list 0 would reach four entries.
            first.addEntry(0, new TopScoreEntry("Both", "Sam", 120), null);
            TopScoreListContainer second = new TopScoreListContainer(2, 100);
            second.addEntry(0, new TopScoreEntry("Two", "Bob", 400), null);
            second.addEntry(0, new TopScoreEntry("Both", "Sam", 120), null);

            // Both managers use number 11, so they find each other.
            OnlineDataSyncManager firstManager = new OnlineDataSyncManager(11, null);
            OnlineDataSyncManager secondManager = new OnlineDataSyncManager(11, null);
            firstManager.start(LiveGamer("One"), first);
            secondManager.start(LiveGamer("Two"), second);
            // start switches to PROCESS and sets the target at once, before any Update.
            Assert.Equal(OnlineDataSyncManager.Action.PROCESS, firstManager.CurrentAction);
            Assert.Same(first, firstManager.SyncTarget);

            // Each list 0 must end up with exactly 400, 300 and 120. A duplicated Sam would never
            // give a size of 3, and the loop would run out.
            UpdateBoth(firstManager, secondManager, () => first.getFullListSize(0) == 3 && second.getFullListSize(0) == 3);

            Assert.Equal(new int[] { 400, 300, 120 }, Scores(first, 0));
            Assert.Equal(new int[] { 400, 300, 120 }, Scores(second, 0));
            Assert.True(Holds(second, 1, "One", "Ann & Al", 50));

            // Passing the manager to addEntry sends an entry added during a running sync to the
            // other side, and it arrives as 80 above 50.
            first.addEntry(1, new TopScoreEntry("One", "Late", 80), firstManager);
            UpdateBoth(firstManager, secondManager, () => second.getFullListSize(1) == 2);
            Assert.Equal(new int[] { 80, 50 }, Scores(second, 1));

            bool stopped = false;
            // Without waiting, stop calls the callback before it returns and clears the target.
            secondManager.stop(() => { stopped = true; }, false);
            firstManager.stop(null, false);
            Assert.True(stopped);
            Assert.NotEqual(OnlineDataSyncManager.Action.PROCESS, secondManager.CurrentAction);
            Assert.Null(secondManager.SyncTarget);
            Assert.Null(firstManager.SyncTarget);
        }

        [Fact]
        public void Sync_ManagersWithDifferentNumbersDoNotMeet()
        {
            TopScoreListContainer first = new TopScoreListContainer(2, 100);
            first.addEntry(0, new TopScoreEntry("One", "Ann", 300), null);
            TopScoreListContainer second = new TopScoreListContainer(2, 100);
            OnlineDataSyncManager firstManager = new OnlineDataSyncManager(21, null);
            // Different numbers 21 and 22: even after all 50 frames, nothing reaches the second
            // container.
            OnlineDataSyncManager secondManager = new OnlineDataSyncManager(22, null);
            firstManager.start(LiveGamer("One"), first);
            secondManager.start(LiveGamer("Two"), second);

            UpdateBoth(firstManager, secondManager, () => false);

            Assert.Equal(0, second.getFullListSize(0));
            firstManager.stop(null, false);
            secondManager.stop(null, false);
        }

        [Fact]
        public void Stop_WithFinishWaitsForTheExchangeUnderWay()
        {
            TopScoreListContainer first = new TopScoreListContainer(2, 100);
            first.addEntry(0, new TopScoreEntry("One", "Ann", 300), null);
            TopScoreListContainer second = new TopScoreListContainer(2, 100);
            OnlineDataSyncManager firstManager = new OnlineDataSyncManager(31, null);
            OnlineDataSyncManager secondManager = new OnlineDataSyncManager(31, null);
            firstManager.start(LiveGamer("One"), first);
            secondManager.start(LiveGamer("Two"), second);
            GameTime time = new GameTime();
            // The first hosts, the second joins and sends; the first has not answered yet.
            firstManager.Update(time);
            secondManager.Update(time);

            bool stopped = false;
            // With true, stop waits for the exchange in progress: the callback is not yet called
            // and the manager stays in PROCESS.
            secondManager.stop(() => { stopped = true; }, true);
            Assert.False(stopped);
            Assert.Equal(OnlineDataSyncManager.Action.PROCESS, secondManager.CurrentAction);

            // The callback comes only once the exchange has finished, so Ann has already reached
            // the second container and the target is cleared.
            UpdateBoth(firstManager, secondManager, () => stopped);

            Assert.True(stopped);
            Assert.Equal(1, second.getFullListSize(0));
            Assert.Null(secondManager.SyncTarget);
            firstManager.stop(null, false);
        }

        [Fact]
        public void Stop_WithoutSyncCallsBackAtOnce()
        {
            // A manager that was never started has nothing to wait for, so stop calls back at
            // once.
            OnlineDataSyncManager manager = new OnlineDataSyncManager(0, null);
            bool stopped = false;
            manager.stop(() => { stopped = true; }, false);

            Assert.True(stopped);
            Assert.NotEqual(OnlineDataSyncManager.Action.PROCESS, manager.CurrentAction);
        }
    }
}
