using System.Runtime.InteropServices;

namespace RENVOBEX
{
    /// <summary>
    /// A SOCKS4 CONNECT request as it goes on the wire: version, command, port and IPv4 address in
    /// network order, then the zero byte that ends an empty user id. 9 bytes, no padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SOCKS4_REQUEST
    {
        public byte version;
        public byte command;
        public short port;
        public int ip;
        public byte userid;
    }
}
