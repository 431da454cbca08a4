/*
 * Holds the top-score lists, each sorted by score, highest first, and capped at maxEntries rows.
 * ScoreManager keeps list 0 for one-player games and list 1 for two-player games, and stores the
 * container in SaveGameData.highscoreFile. The binary form, written by BinaryWriter, is:
 *   Int32 list count, Int32 maxEntries, then for each list Int32 row count and for each row
 *   String gamertag, String name, Int32 score.
 * The list count comes first, so a saved container never starts with a zero byte.
 *
 * As an IOnlineSyncTarget the container sends every row of every list to a peer, one record at a
 * time, and merges the peer's rows into its own lists. A record is Byte list index, String
 * gamertag, String name, Int32 score.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Net;

namespace Highscores
{
    public class TopScoreListContainer : IOnlineSyncTarget
    {
        private List<TopScoreEntry>[] lists;
        private int maxEntries;
        /// <summary>
        /// Rows still to be sent to the peers, with the index of their list. Exists only while a
        /// synchronization runs.
        /// </summary>
        private Queue<KeyValuePair<int, TopScoreEntry>> sendQueue;

        public TopScoreListContainer(int listCount, int maxEntries)
        {
            this.maxEntries = maxEntries;
            lists = new List<TopScoreEntry>[listCount];
            for (int i = 0; i < listCount; i++)
            {
                lists[i] = new List<TopScoreEntry>(maxEntries);
            }
        }

        public TopScoreListContainer(BinaryReader reader)
            : this(reader.ReadInt32(), reader.ReadInt32())
        {
            for (int i = 0; i < lists.Length; i++)
            {
                int count = reader.ReadInt32();
                for (int j = 0; j < count; j++)
                {
                    TopScoreEntry entry = readEntry(reader);
                    if (lists[i].Count < maxEntries)
                    {
                        lists[i].Add(entry);
                    }
                }
            }
        }

        public void save(BinaryWriter writer)
        {
            writer.Write(lists.Length);
            writer.Write(maxEntries);
            for (int i = 0; i < lists.Length; i++)
            {
                writer.Write(lists[i].Count);
                foreach (TopScoreEntry entry in lists[i])
                {
                    writeEntry(writer, entry);
                }
            }
            writer.Flush();
        }

        /// <summary>
        /// Puts the entry into its list in score order. While syncManager synchronizes this
        /// container, the entry is sent to the peers as well.
        /// </summary>
        public void addEntry(int listIndex, TopScoreEntry entry, OnlineDataSyncManager syncManager)
        {
            insert(listIndex, entry);

            if (syncManager != null && syncManager.CurrentAction == OnlineDataSyncManager.Action.PROCESS
                && syncManager.SyncTarget == this && sendQueue != null)
            {
                sendQueue.Enqueue(new KeyValuePair<int, TopScoreEntry>(listIndex, entry));
            }
        }

        /// <summary>
        /// Fills entries with the rows of the given page, a page being as long as the array.
        /// Slots past the end of the list are set to null.
        /// </summary>
        public void fillPageFromFullList(int listIndex, int page, TopScoreEntry[] entries)
        {
            List<TopScoreEntry> list = lists[listIndex];
            int first = page * entries.Length;
            for (int i = 0; i < entries.Length; i++)
            {
                int index = first + i;
                if (index >= 0 && index < list.Count)
                {
                    entries[i] = list[index];
                }
                else
                {
                    entries[i] = null;
                }
            }
        }

        public int getFullListSize(int listIndex)
        {
            return lists[listIndex].Count;
        }

        public void startSynchronization()
        {
            sendQueue = new Queue<KeyValuePair<int, TopScoreEntry>>();
        }

        public void endSynchronization()
        {
            sendQueue = null;
        }

        /// <summary>
        /// Queues every row of every list for a peer that has just arrived; rows still queued
        /// for an earlier peer are dropped, they are part of the new queue anyway.
        /// </summary>
        public void prepareForSending()
        {
            sendQueue = new Queue<KeyValuePair<int, TopScoreEntry>>();
            for (int i = 0; i < lists.Length; i++)
            {
                foreach (TopScoreEntry entry in lists[i])
                {
                    sendQueue.Enqueue(new KeyValuePair<int, TopScoreEntry>(i, entry));
                }
            }
        }

        /// <summary>
        /// Writes the next queued row. Answers false, writing nothing, when no row is left.
        /// </summary>
        public bool writeTransferRecord(PacketWriter writer)
        {
            if (sendQueue == null || sendQueue.Count == 0)
            {
                return false;
            }
            KeyValuePair<int, TopScoreEntry> record = sendQueue.Dequeue();
            writer.Write((byte)record.Key);
            writeEntry(writer, record.Value);
            return true;
        }

        /// <summary>
        /// Reads one row from a peer and merges it into its list, unless the list already holds
        /// the same gamertag, name and score. Answers false for a list this container lacks.
        /// </summary>
        public bool readTransferRecord(PacketReader reader)
        {
            int listIndex = reader.ReadByte();
            TopScoreEntry entry = readEntry(reader);
            if (listIndex >= lists.Length)
            {
                return false;
            }
            foreach (TopScoreEntry existing in lists[listIndex])
            {
                if (existing.Score == entry.Score && existing.Gamertag == entry.Gamertag && existing.Name == entry.Name)
                {
                    return true;
                }
            }
            insert(listIndex, entry);
            return true;
        }

        /// <summary>
        /// Inserts after the rows of an equal or higher score and drops the lowest row past
        /// maxEntries, which may be the new one.
        /// </summary>
        void insert(int listIndex, TopScoreEntry entry)
        {
            List<TopScoreEntry> list = lists[listIndex];
            int index = 0;
            while (index < list.Count && list[index].Score >= entry.Score)
            {
                index++;
            }
            if (index >= maxEntries)
            {
                return;
            }
            list.Insert(index, entry);
            if (list.Count > maxEntries)
            {
                list.RemoveAt(list.Count - 1);
            }
        }

        static void writeEntry(BinaryWriter writer, TopScoreEntry entry)
        {
            writer.Write(entry.Gamertag);
            writer.Write(entry.Name);
            writer.Write(entry.Score);
        }

        static TopScoreEntry readEntry(BinaryReader reader)
        {
            string gamertag = reader.ReadString();
            string name = reader.ReadString();
            int score = reader.ReadInt32();
            return new TopScoreEntry(gamertag, name, score);
        }
    }
}
