// Part of the plain replacement for the HUDP library (outside code that no registry serves).
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using HUDP.Packets;

namespace HUDP.Common.Packets
{
    /// <summary>
    /// Unit and command of a packet type on the wire.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class PacketAttribute : Attribute
    {
        public byte Unit { get; }
        public byte Command { get; }

        public PacketAttribute(byte unit, byte command)
        {
            Unit = unit;
            Command = command;
        }
    }

    /// <summary>
    /// Base of every packet. The payload is every public property with a setter, in declaration
    /// order (see HUDPHelper for the frame and the field encoding).
    /// </summary>
    public abstract class Packet
    {
        /// <summary>
        /// Packet id: a request's id, echoed by its answer; 0 for what a device sends unasked.
        /// </summary>
        public long TimeStamp { get; set; }

        /// <summary>
        /// Address of the device the packet goes to or comes from.
        /// </summary>
        public byte Address { get; set; }

        public byte Unit => HUDPHelper.GetAttribute(GetType()).Unit;
        public byte Command => HUDPHelper.GetAttribute(GetType()).Command;

        public override string ToString()
        {
            var fields = HUDPHelper.GetFields(GetType())
                .Select(p => $"{p.Name}={Format(p.GetValue(this))}");
            return $"{GetType().Name} [{Address}] {string.Join(", ", fields)}";
        }

        private static string Format(object value)
        {
            if (value is Array array)
                return $"[{array.Length}]";
            return value is System.Collections.IDictionary dict ? $"{{{dict.Count}}}" : Convert.ToString(value);
        }
    }

    /// <summary>
    /// The packet helper the program uses.
    /// </summary>
    public static class Helper
    {
        public static IPacketHelper Instance { get; } = new HUDP.Packets.Helper.HUDPHelperV2();
    }

    public interface IPacketHelper
    {
        byte[] ToBinary(Packet packet);
        Packet FromBinary(byte[] body, int offset, int length);
    }
}
