/*
 * Defines the data carried in inter-process messages. IPCCommand pairs a command category with a
 * string value. Message wraps content, a message type, a command, acknowledgement fields, sender
 * and receiver process IDs and a creation timestamp. A Message fills in its sender PID, timestamp
 * and ID itself when constructed, and every property except ackForEvent can only be set there.
 */
using System;

namespace CSharpUtils.IPCDllUtils
{
    public sealed class IPCCommand
    {
        public IPCCommandCategory commandCategory { get; private set; }
        public string commandVal { get; private set; }

        public IPCCommand(IPCCommandCategory IPCCommandCategory, string commandValue = "" )
        {
            commandCategory = IPCCommandCategory;
            commandVal = commandValue;
        }
    }

    public sealed class Message
    {
        public string messageID { get; private set; }
        public string messageContent { get; private set; }
        public int messageLength { get; private set; }
        public IPCMessageType messageType { get; private set; }
        public IPCCommand cmd { get; private set; }
        public bool ack { get; private set; }
        /// <summary>
        /// The only property with a public setter, so ackForEvent can be filled in after
        /// construction; it starts empty.
        /// </summary>
        public string ackForEvent { get; set; }
        public string ackForMessageId { get; private set; }
        public int senderPID { get; private set; }
        public int senderTID { get; private set; }
        public int receiverPID { get; private set; }
        public int receiverTID { get; private set; }
        public long timestamp { get; private set; }

        /// <summary>
        /// Returns a six-digit string from 100000 to 999998, because Random.Next excludes its upper
        /// bound. A new Random is made on each call, and the ID is not checked for uniqueness
        /// against other messages.
        /// </summary>
        private string GenerateUID()
        {
            var rdm = new Random();
            return rdm.Next(100000, 999999).ToString();
        }

        /// <summary>
        /// Every argument has a default, so new Message() gives a COMMAND message in the DEFAULT
        /// category with empty content, length 0, no ack and receiverPID 0. messageLength is stored
        /// as given, not computed from messageContent.
        /// </summary>
        public Message(string messageContent = "", 
            int messageLength=0,
            IPCMessageType IPCMessageType = IPCMessageType.COMMAND,
            IPCCommandCategory IPCCommandCategory = IPCCommandCategory.DEFAULT,
            string commandValue = "",
            bool ack = false,
            int receiverPID = 0) {
            
            messageID = string.Empty;
            this.messageContent = messageContent;
            this.messageLength = messageLength;
            this.messageType = IPCMessageType; // default
            this.cmd = new IPCCommand(IPCCommandCategory, commandValue);
            this.ack = ack;
            this.ackForEvent = string.Empty;
            this.ackForMessageId = string.Empty;

            senderPID =  System.Diagnostics.Process.GetCurrentProcess().Id;
            senderTID = 0; // placeholder - not in use

            this.receiverPID = receiverPID; // 0 = default messages to be sent to All PIDs
            receiverTID = 0; // placeholder - not in use

            // Milliseconds since the Unix epoch in UTC, taken when the object is constructed
            // rather than when it is sent.
            timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

            messageID = GenerateUID();
        }
    }

}
