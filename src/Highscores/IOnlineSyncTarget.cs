using Microsoft.Xna.Framework.Net;

namespace Highscores
{
    public interface IOnlineSyncTarget
    {
        /// <summary>
        /// Called only once when synchronization begins.
        /// Allows the target to initialize any structures
        /// that need to exist for the entire game session
        /// like a cached player.
        /// </summary>
        void startSynchronization();

        /// <summary>
        /// Called only once when the synchronization finishes.
        /// Allows the target to perform any cleanup or
        /// other work required. This method is not necessiarly
        /// called in the event of the application crashing
        /// </summary>
        void endSynchronization();

        /// <summary>
        /// Called when it is the synctarget's turn to send information.
        /// </summary>
        void prepareForSending();

        /// <summary>
        /// Write data for transfer.
        /// </summary>
        /// <param name="writer">The written object, do not close</param>
        /// <returns>False on failure</returns>
        bool writeTransferRecord(PacketWriter writer);

        /// <summary>
        /// Reset data after transfer complete.
        /// </summary>
        /// <param name="reader">The read object, do not close</param>
        /// <returns>False on failure</returns>
        bool readTransferRecord(PacketReader reader);
    }
}
