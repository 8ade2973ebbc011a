using System;
using System.IO;

namespace DorbeVex.SAgent
{
    /// <summary>
    /// Gathers the bytes written to a cloud stream and cuts them into packets of PacketSize bytes.
    /// </summary>
    public class Batcher : IBatcher
    {
        private MemoryStream buffer = new MemoryStream();

        public Batcher(int packetSize)
        {
            PacketSize = packetSize;
        }

        public int PacketSize { get; set; }

        /// <summary>
        /// The bytes gathered and not yet taken.
        /// </summary>
        public long Size
        {
            get { return buffer.Length; }
        }

        public int PacketsCount
        {
            get { return (int)(buffer.Length / PacketSize); }
        }

        /// <summary>
        /// All bytes not yet taken, or null when there are none.
        /// </summary>
        public byte[] Tail
        {
            get { return buffer.Length == 0 ? null : buffer.ToArray(); }
        }

        public void PutBytes(byte[] data, int offset, int count)
        {
            buffer.Write(data, offset, count);
        }

        /// <summary>
        /// The next packet (the tail when less than a packet is left), left in place.
        /// </summary>
        public byte[] PeekPacket()
        {
            var packet = new byte[Math.Min(PacketSize, buffer.Length)];
            Array.Copy(buffer.GetBuffer(), packet, packet.Length);
            return packet;
        }

        public byte[] GetPacket()
        {
            byte[] packet = PeekPacket();
            var rest = new MemoryStream();
            rest.Write(buffer.GetBuffer(), packet.Length, (int)buffer.Length - packet.Length);
            buffer = rest;
            return packet;
        }
    }

    /// <summary>
    /// Sizes the packets of the current batcher between a minimum and a maximum: each sent packet
    /// doubles the size, each failed one halves it, and a failure at the minimum size fails the
    /// upload. A new batcher (a new cloud stream) starts again from the start size.
    /// </summary>
    public class BatcherController
    {
        private readonly int minPacketSize;
        private readonly int maxPacketSize;
        private readonly int startPacketSize;
        private IBatcher batcher;

        public BatcherController(int minPacketSize, int maxPacketSize, int startPacketSize)
        {
            this.minPacketSize = minPacketSize;
            this.maxPacketSize = maxPacketSize;
            this.startPacketSize = startPacketSize;
        }

        public IBatcher Batcher
        {
            get { return batcher; }
            set
            {
                batcher = value;
                batcher.PacketSize = startPacketSize;
                Failed = false;
            }
        }

        public bool Failed { get; private set; }

        public void Success()
        {
            batcher.PacketSize = Math.Min(maxPacketSize, batcher.PacketSize * 2);
        }

        public void Fail()
        {
            if (batcher.PacketSize <= minPacketSize)
                Failed = true;
            else
                batcher.PacketSize = Math.Max(minPacketSize, batcher.PacketSize / 2);
        }
    }
}
