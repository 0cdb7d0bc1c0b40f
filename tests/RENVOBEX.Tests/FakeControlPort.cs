using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Xunit;

namespace RENVOBEX.Tests
{
    /// <summary>
    /// Tests that listen on Tor's control port run one at a time.
    /// </summary>
    [CollectionDefinition("Control port", DisableParallelization = true)]
    public class ControlPortCollection
    {
    }

    /// <summary>
    /// A fake Tor control port on 127.0.0.1:9051: it checks AUTHENTICATE against a
    /// HashedControlPassword hash (Tor's salted, iterated SHA-1) and answers each command from a
    /// script, "510 Unrecognized command" otherwise.
    /// </summary>
    public sealed class FakeControlPort : IDisposable
    {
        /// <summary>
        /// This is the port the Tor class connects to, so Start fails if a real Tor or another fake
        /// already listens there.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 9051);
        readonly Dictionary<string, string> script;
        readonly string hashedPassword;

        public FakeControlPort(Dictionary<string, string> script, string hashedPassword = Tor.HashedControlPassword)
        {
            this.script = script;
            this.hashedPassword = hashedPassword;
            // ReuseAddress lets a new fake bind right after a previous one has been disposed.
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            // Background threads don't keep the test process alive; Dispose ends the accept loop
            // by stopping the listener.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            try
            {
                while (true)
                {
                    // After Stop, AcceptTcpClient throws, which ends the loop through the catch
                    // below.
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Answer(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // Stopped.
            }
        }

        void Answer(TcpClient client)
        {
            try
            {
                Converse(client);
            }
            catch (IOException)
            {
                // The client went away.
            }
        }

        void Converse(TcpClient client)
        {
            using (client)
            using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII))
            {
                Stream output = client.GetStream();
                string line = reader.ReadLine();
                // 14 is the length of "AUTHENTICATE" plus a space and a quote, and the length
                // minus 15 also drops the closing quote. ReadLine has already removed the CRLF.
                bool accepted = line != null && line.StartsWith("AUTHENTICATE \"") && PasswordMatches(line.Substring(14, line.Length - 15));
                Write(output, accepted ? "250 OK\r\n" : "515 Authentication failed\r\n");
                while (accepted && (line = reader.ReadLine()) != null)
                {
                    string reply;
                    // Script keys are command lines without their CRLF, e.g. "GETINFO address".
                    // Values are written as given, so they must carry their own CRLFs.
                    Write(output, script.TryGetValue(line, out reply) ? reply : "510 Unrecognized command \"" + line + "\"\r\n");
                }
            }
        }

        static void Write(Stream output, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            output.Write(bytes, 0, bytes.Length);
        }

        bool PasswordMatches(string password)
        {
            // "16:" + salt (8 bytes) + count byte + SHA-1 of salt+password repeated to the count.
            byte[] hash = Convert.FromHexString(hashedPassword.Substring(3));
            byte[] secret = hash.Take(8).Concat(Encoding.ASCII.GetBytes(password)).ToArray();
            // The OpenPGP iterated S2K count. For a count byte of 0x60 it is (16 + 0) << (6 + 6) =
            // 65536 bytes.
            int count = (16 + (hash[8] & 15)) << ((hash[8] >> 4) + 6);
            byte[] data = new byte[count];
            for (int i = 0; i < count; i++)
            {
                // Salt and password are repeated, and the last copy is cut so the data fills
                // exactly count bytes.
                data[i] = secret[i % secret.Length];
            }
            // The 20-byte SHA-1 digest is compared with the bytes after the count byte.
            return SHA1.HashData(data).SequenceEqual(hash.Skip(9));
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
