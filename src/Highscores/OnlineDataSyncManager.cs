/*
 * Exchanges the data of an IOnlineSyncTarget with the same game on other consoles. While a sync
 * runs, Update looks for an open session made with this manager's number and joins it, or hosts
 * one when there is none, and waits for a peer. Once a peer is there, each side sends all of its
 * records, one packet each, followed by a packet saying that it is done, and hands every record
 * packet it receives to the target. The exchange is complete when a side has sent everything and
 * has heard that the peer has too. The two stay together afterwards, so that entries added later
 * still reach the peer, until one of them stops: when the host leaves the joiner looks for another
 * session, when the joiner leaves the host waits for the next peer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace Highscores
{
    public class OnlineDataSyncManager : GameComponent
    {
        public enum Action
        {
            IDLE,
            PROCESS
        }

        /// <summary>First byte of every packet: a record of the target follows.</summary>
        const byte RecordPacket = 1;
        /// <summary>First byte of every packet: the sender has sent all of its records.</summary>
        const byte DonePacket = 2;
        /// <summary>The session property that holds the manager's number.</summary>
        const int NumberProperty = 0;
        const int MaxSessionGamers = 2;

        private int number;
        private Action currentAction = Action.IDLE;
        private IOnlineSyncTarget syncTarget;
        private SignedInGamer gamer;
        private NetworkSession session;
        private PacketWriter packetWriter = new PacketWriter();
        private PacketReader packetReader = new PacketReader();

        /// <summary>A peer was in the session at the last Update.</summary>
        private bool peerPresent;
        /// <summary>All records prepared for the current peer, and the done packet, are sent.</summary>
        private bool sentAll;
        /// <summary>The current peer has sent all of its records.</summary>
        private bool peerDone;
        /// <summary>stop was asked to let the exchange under way complete first.</summary>
        private bool stopPending;
        private AfterStopDelegate afterStop;

        public OnlineDataSyncManager(int number, Game game)
            : base(game)
        {
            this.number = number;
        }

        public Action CurrentAction
        {
            get { return currentAction; }
        }

        public IOnlineSyncTarget SyncTarget
        {
            get { return syncTarget; }
        }

        /// <summary>
        /// Starts synchronizing the target for a gamer signed in to LIVE who may play online.
        /// Does nothing while a sync runs.
        /// </summary>
        public void start(SignedInGamer gamer, IOnlineSyncTarget target)
        {
            if (currentAction == Action.PROCESS || gamer == null || target == null)
            {
                return;
            }
            if (!gamer.IsSignedInToLive || !gamer.Privileges.AllowOnlineSessions)
            {
                return;
            }

            this.gamer = gamer;
            syncTarget = target;
            peerPresent = false;
            sentAll = false;
            peerDone = false;
            currentAction = Action.PROCESS;
            syncTarget.startSynchronization();
        }

        /// <summary>
        /// Ends the sync and then calls the callback, at once when no sync runs. With finish set,
        /// an exchange under way completes first and the callback comes from a later Update.
        /// </summary>
        public void stop(AfterStopDelegate callback, bool finish)
        {
            if (currentAction != Action.PROCESS)
            {
                if (callback != null)
                {
                    callback();
                }
                return;
            }

            afterStop += callback;
            if (finish && peerPresent && !(sentAll && peerDone))
            {
                stopPending = true;
                return;
            }
            endSync();
        }

        public override void Update(GameTime gameTime)
        {
            if (currentAction == Action.PROCESS)
            {
                try
                {
                    process();
                }
                catch (NetworkException e)
                {
                    Console.WriteLine("Online sync failed: " + e.Message);
                    leaveSession();
                    if (stopPending)
                    {
                        endSync();
                    }
                }
            }

            base.Update(gameTime);
        }

        void process()
        {
            if (session == null)
            {
                joinOrHostSession();
            }

            session.Update();

            if (session.RemoteGamers.Count == 0)
            {
                peerPresent = false;
                if (!session.IsHost)
                {
                    // The host has gone and the session with it: look for another next time.
                    leaveSession();
                }
                if (stopPending)
                {
                    endSync();
                }
                return;
            }

            if (!peerPresent)
            {
                peerPresent = true;
                sentAll = false;
                peerDone = false;
                syncTarget.prepareForSending();
            }

            sendRecords();
            receiveRecords();

            if (stopPending && sentAll && peerDone)
            {
                endSync();
            }
        }

        void joinOrHostSession()
        {
            SignedInGamer[] localGamers = new SignedInGamer[] { gamer };
            NetworkSessionProperties properties = new NetworkSessionProperties();
            properties[NumberProperty] = number;

            AvailableNetworkSessionCollection available = NetworkSession.Find(NetworkSessionType.PlayerMatch, localGamers, properties);
            if (available.Count > 0)
            {
                session = NetworkSession.Join(available[0]);
            }
            else
            {
                session = NetworkSession.Create(NetworkSessionType.PlayerMatch, localGamers, MaxSessionGamers, 0, properties);
            }
        }

        /// <summary>
        /// Sends every record the target has left, one a packet; the first time nothing is left
        /// for the current peer, sends the done packet.
        /// </summary>
        void sendRecords()
        {
            LocalNetworkGamer localGamer = session.LocalGamers[0];
            while (true)
            {
                packetWriter.Write(RecordPacket);
                if (!syncTarget.writeTransferRecord(packetWriter))
                {
                    break;
                }
                localGamer.SendData(packetWriter, SendDataOptions.ReliableInOrder);
            }

            // Only the packet type is in the writer: overwrite it.
            packetWriter.Position = 0;
            if (!sentAll)
            {
                packetWriter.Write(DonePacket);
                localGamer.SendData(packetWriter, SendDataOptions.ReliableInOrder);
                sentAll = true;
            }
        }

        void receiveRecords()
        {
            LocalNetworkGamer localGamer = session.LocalGamers[0];
            while (localGamer.IsDataAvailable)
            {
                NetworkGamer sender;
                localGamer.ReceiveData(packetReader, out sender);
                byte packetType = packetReader.ReadByte();
                if (packetType == RecordPacket)
                {
                    if (!syncTarget.readTransferRecord(packetReader))
                    {
                        Console.WriteLine("Online sync: a record was refused.");
                    }
                }
                else if (packetType == DonePacket)
                {
                    peerDone = true;
                }
            }
        }

        void leaveSession()
        {
            if (session != null)
            {
                session.Dispose();
                session = null;
            }
            peerPresent = false;
            sentAll = false;
            peerDone = false;
        }

        void endSync()
        {
            syncTarget.endSynchronization();
            leaveSession();
            currentAction = Action.IDLE;
            syncTarget = null;
            gamer = null;
            stopPending = false;

            AfterStopDelegate callback = afterStop;
            afterStop = null;
            if (callback != null)
            {
                callback();
            }
        }
    }
}
