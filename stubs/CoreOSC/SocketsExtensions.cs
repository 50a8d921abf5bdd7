/*
 * Stand-in for CoreOSC's UDP extensions (CoreOSC.IO): one OSC message per datagram, sent and
 * received over a UdpClient in the OSC 1.0 binary form of OscMessage.
 */
using System.Net.Sockets;

namespace CoreOSC.IO
{
    public static class SocketsExtensions
    {
        public static async Task<OscMessage> ReceiveMessageAsync(this UdpClient client)
        {
            UdpReceiveResult result = await client.ReceiveAsync();
            return OscMessage.Parse(result.Buffer);
        }

        public static async Task SendMessageAsync(this UdpClient client, OscMessage message)
        {
            byte[] bytes = message.ToBytes();
            await client.SendAsync(bytes, bytes.Length);
        }
    }
}
