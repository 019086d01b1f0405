// Part of the plain replacement for the HUDP library (outside code that no registry serves).
using System;
using System.Collections.Generic;
using HUDP.Common.Packets;
using HUDP.Packets;

namespace HUDP.Decoding
{
    /// <summary>
    /// Bytes in, packets out (frame layout in HUDPHelper). Bytes before the first delimiter are
    /// dropped; a frame that does not decode is handed to InvalidPacketDecoded, at least 8 bytes
    /// long so that its first 8 bytes read as the id.
    /// </summary>
    public class HUDPPacketDecoder<TPacket, THelper> where TPacket : Packet where THelper : HUDPHelper, new()
    {
        public delegate void PacketDecodedEventHandler(object sender, TPacket packet);
        public delegate void InvalidPacketDecodedEventHandler(object sender, byte[] buffer, Exception exception);

        public event PacketDecodedEventHandler PacketDecoded;
        public event InvalidPacketDecodedEventHandler InvalidPacketDecoded;

        private readonly THelper _helper = new THelper();
        private readonly List<byte> _frame = new List<byte>();
        private bool _isInFrame;
        private bool _isEscaped;

        public void Decode(byte[] buffer, int length)
        {
            for (var i = 0; i < length; i++)
            {
                var b = buffer[i];
                if (b == HUDPHelper.FrameEnd)
                {
                    if (_isInFrame && _frame.Count > 0)
                        HandleFrame(_frame.ToArray());
                    _frame.Clear();
                    _isInFrame = true;
                    _isEscaped = false;
                }
                else if (!_isInFrame)
                {
                }
                else if (_isEscaped)
                {
                    _frame.Add(b == HUDPHelper.EscapedEnd ? HUDPHelper.FrameEnd : b == HUDPHelper.EscapedEscape ? HUDPHelper.FrameEscape : b);
                    _isEscaped = false;
                }
                else if (b == HUDPHelper.FrameEscape)
                    _isEscaped = true;
                else
                    _frame.Add(b);
            }
        }

        private void HandleFrame(byte[] content)
        {
            TPacket packet;
            try
            {
                packet = (TPacket)_helper.FromContent(content);
            }
            catch (Exception ex)
            {
                if (content.Length < HUDPHelper.IdLength)
                    Array.Resize(ref content, HUDPHelper.IdLength);
                InvalidPacketDecoded?.Invoke(this, content, ex);
                return;
            }
            PacketDecoded?.Invoke(this, packet);
        }
    }
}
