/*
 * Byte command codes for stall requests, where Verify accepts only the seven listed codes.
 */
using System.Collections.Generic;

namespace JallaRio.ServiceClient.StallService {
    public class StallCommandKeys {
        public const byte EnterStall = 1;
        public const byte LeaveStall = 2;
        public const byte AddItem = 3;
        public const byte ModifyItem = 4;
        public const byte DeleteItem = 5;
        public const byte BuyItem = 6;

        /// <summary>
        /// Set apart at 254. Verify rejects 7 to 253, and also 0, which StallClient sends as its
        /// heartbeat.
        /// </summary>
        public const byte ResetStall = 254;

        static readonly List<byte> CommandTable = new List<byte> {EnterStall, LeaveStall, AddItem, ModifyItem, DeleteItem, BuyItem, ResetStall};

        /// <summary>
        /// Linear search over the table, e.g. Verify(6) is true and Verify(7) is false.
        /// </summary>
        public static bool Verify(byte cmd) {
            return CommandTable.Contains(cmd);
        }
    }
}
