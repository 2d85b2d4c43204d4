/*
 * Defines the byte command codes for chat messages and a check that a code is one of them.
 */
namespace JallaRio.ServiceClient.ChatService
{
    using System;
    using System.Collections.Generic;

    public class ChatCommandKeys
    {
        public const byte LoginToChat = 1;
        public const byte MessageToWorld = 2;
        public const byte MessageToPlayer = 3;
        public const byte VoiceToWorld = 4;
        public const byte VoiceToPlayer = 5;
        public const byte ChangeName = 6;
        public const byte PlayerInfo = 7;
        public const byte Kick = 0xff;
        /// <summary>
        /// Holds every code above; 0, which ChatClient uses for heartbeats, is not listed, so
        /// Verify(0) returns false.
        /// </summary>
        private static readonly List<byte> CommandTable = new List<byte>{1, 2, 3, 4, 5, 6, 7, 0xff};

        public static bool Verify(byte cmd)
        {
            return CommandTable.Contains(cmd);
        }
    }
}
