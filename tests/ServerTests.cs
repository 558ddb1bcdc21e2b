/*
 * Each test starts Server.Main on a background thread with its own port and a mode ("simulate" or
 * empty), then talks to it through a Client socket. Requests are length-prefixed packets of
 * big-endian values: the request type first, then its arguments. Each reply echoes the request
 * type, then a status byte (0 for success, 1 for failure), then either the data or length-prefixed
 * ASCII error text. Disposing a Client closes the socket and expects the server thread to end. The
 * WMI test edits the stub's shared static Captions list and restores it afterwards.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using HuntronProbe;
using HuntronProber;
using Xunit;

// Each test starts the server as Main does, on its own port, and speaks its protocol.
public class ServerTests
{
    /// <summary>
    /// Interlocked.Increment returns the new value, so the first client uses 11101 and every client
    /// gets a distinct port, even when tests run in parallel.
    /// </summary>
    static int nextPort = 11100;

    sealed class Client : IDisposable
    {
        readonly Thread server;
        readonly Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { ReceiveTimeout = 10000 };

        public Client(string mode)
        {
            // The server thread is a background thread, so a server that never returns cannot keep
            // the test process alive.
            var port = Interlocked.Increment(ref nextPort);
            server = new Thread(() => Server.Main(new[] { port.ToString(), mode })) { IsBackground = true };
            server.Start();
            var address = Dns.Resolve(Dns.GetHostName()).AddressList[0];
            // Connect is retried because the server thread may not be listening yet. After 50
            // failures spaced 100 ms apart, the filter is false and the next SocketException
            // propagates, so a server that never listens fails the test after about 5 s.
            for (var tries = 0; !socket.Connected; tries++)
            {
                try { socket.Connect(address, port); }
                catch (SocketException) when (tries < 50) { Thread.Sleep(100); }
            }
        }

        /// <summary>
        /// Asserts the success flag and returns only the data that follows it.
        /// </summary>
        public byte[] Answer(DataType type, params object[] args)
        {
            var payload = Request(type, args);
            Assert.Equal(0, payload[0]);
            return payload.Skip(1).ToArray();
        }

        /// <summary>
        /// Asserts the failure flag and decodes the error text, whose length is given by the int
        /// that precedes it.
        /// </summary>
        public string Error(DataType type, params object[] args)
        {
            var payload = Request(type, args);
            Assert.Equal(1, payload[0]);
            var text = payload.Skip(1).ToArray();
            return Encoding.ASCII.GetString(text, 4, BigEndianReader.readInt(ref text));
        }

        /// <summary>
        /// Only int and double arguments are supported: any other boxed type makes the (double)
        /// unbox throw InvalidCastException. BitConverter gives host order, so on a little-endian
        /// host Reverse produces big-endian order. Example: MOVEZZ with 5.0 and 6.25 gives a
        /// 20-byte body (4 + 8 + 8) plus a 4-byte prefix, 24 bytes in all. The prefix counts only
        /// the body.
        /// </summary>
        public static byte[] Packet(DataType type, params object[] args)
        {
            var body = new object[] { (int)type }.Concat(args)
                .SelectMany(a => (a is int ? BitConverter.GetBytes((int)a) : BitConverter.GetBytes((double)a)).Reverse()).ToArray();
            return BitConverter.GetBytes(body.Length).Reverse().Concat(body).ToArray();
        }

        public void Send(byte[] bytes)
        {
            socket.Send(bytes);
        }

        byte[] Request(DataType type, object[] args)
        {
            Send(Packet(type, args));
            return Read(type);
        }

        /// <summary>
        /// Reads one whole reply, checks that it echoes the expected type, and returns the rest,
        /// which starts with the status byte.
        /// </summary>
        public byte[] Read(DataType type)
        {
            var length = Receive(4);
            var answer = Receive(BigEndianReader.readInt(ref length));
            Assert.Equal((int)type, BigEndianReader.readInt(ref answer));
            return answer;
        }

        /// <summary>
        /// Socket.Receive may return fewer bytes than asked for, so the loop accumulates until the
        /// buffer is full. The 10 s ReceiveTimeout turns a silent server into a SocketException.
        /// </summary>
        byte[] Receive(int length)
        {
            var buffer = new byte[length];
            for (var read = 0; read < length; )
            {
                read += socket.Receive(buffer, read, length - read, SocketFlags.None);
            }
            return buffer;
        }

        /// <summary>
        /// Closing the socket must end the session: the test fails unless Main returns within 10 s.
        /// </summary>
        public void Dispose()
        {
            socket.Close();
            Assert.True(server.Join(10000));
        }
    }

    /// <summary>
    /// The count is taken from the length before any read happens, and each readDouble call gets
    /// the array by ref. Values come back in wire order.
    /// </summary>
    static double[] Doubles(byte[] payload)
    {
        return Enumerable.Range(0, payload.Length / 8).Select(_ => BigEndianReader.readDouble(ref payload)).ToArray();
    }

    static int[] Ints(byte[] payload)
    {
        return Enumerable.Range(0, payload.Length / 4).Select(_ => BigEndianReader.readInt(ref payload)).ToArray();
    }

    /// <summary>
    /// Each protocol test runs twice, once with the simulate mode and once with the empty mode that
    /// goes through the stub libraries.
    /// </summary>
    [Theory]
    [InlineData("simulate")]
    [InlineData("")]
    public void MovesAndQueriesBothHeads(string mode)
    {
        using (var client = new Client(mode))
        {
            client.Answer(DataType.INITIALIZE);
            client.Answer(DataType.MOVEXY, 1.5, 2.0, 300.0, -4.0);
            Assert.Equal(new[] { 1.5, 2.0, 300.0, -4.0 }, Doubles(client.Answer(DataType.XY_QUERY)));
            client.Answer(DataType.MOVEZZ, 5.0, 6.25);
            Assert.Equal(new[] { 5.0, 6.25 }, Doubles(client.Answer(DataType.ZZ_QUERY)));
        }
    }

    [Theory]
    [InlineData("simulate")]
    [InlineData("")]
    public void CapturesABitmapFromACamera(string mode)
    {
        using (var client = new Client(mode))
        {
            client.Answer(DataType.INITIALIZE);
            // The argument 1 selects a camera. The reply must be a BMP file, so it starts with
            // "BM" and decodes to a bitmap of nonzero width.
            var image = client.Answer(DataType.IMAGE, 1);
            Assert.Equal("BM", Encoding.ASCII.GetString(image, 0, 2));
            Assert.True(new Bitmap(new MemoryStream(image)).Width > 0);
        }
    }

    [Theory]
    [InlineData("simulate")]
    [InlineData("")]
    public void KeepsEachCamerasOwnSettings(string mode)
    {
        using (var client = new Client(mode))
        {
            client.Answer(DataType.INITIALIZE);
            // Arguments are the camera index followed by five values. GET_CAMERA_SETTINGS must
            // echo the index first, and the values set for camera 0 must survive setting camera 1.
            client.Answer(DataType.SET_CAMERA_SETTINGS, 0, 10, 20, 30, 40, 50);
            client.Answer(DataType.SET_CAMERA_SETTINGS, 1, 11, 21, 31, 41, 51);
            Assert.Equal(new[] { 0, 10, 20, 30, 40, 50 }, Ints(client.Answer(DataType.GET_CAMERA_SETTINGS, 0)));
            Assert.Equal(new[] { 1, 11, 21, 31, 41, 51 }, Ints(client.Answer(DataType.GET_CAMERA_SETTINGS, 1)));
        }
    }

    [Fact]
    public void FindsTheProberComPortThroughWmi()
    {
        // The stub's default captions include "HS-20USB (COM3)", which maps to port value 3.
        // Without a "(COMn)" suffix the result is 0.
        Assert.Equal((Prober.ProberPort)3, MyWMIQuery.findProberPort());
        ManagementObjectSearcher.Captions[1] = "HS-20USB";
        try
        {
            Assert.Equal((Prober.ProberPort)0, MyWMIQuery.findProberPort());
        }
        finally
        {
            // Restored in finally because Captions is static and shared with every other test.
            ManagementObjectSearcher.Captions[1] = "HS-20USB (COM3)";
        }
    }

    [Fact]
    public void HomingBringsTheHeadsBackToZero()
    {
        using (var client = new Client(""))
        {
            client.Answer(DataType.INITIALIZE);
            client.Answer(DataType.MOVEXY, 1.0, 2.0, 3.0, 4.0);
            client.Answer(DataType.MOVEZZ, 5.0, 6.0);
            // In the stub, homing zeroes the stored positions, so both queries must return all
            // zeros.
            client.Answer(DataType.INIT_XY_HOME);
            client.Answer(DataType.INIT_ZZ_HOME);
            Assert.Equal(new double[4], Doubles(client.Answer(DataType.XY_QUERY)));
            Assert.Equal(new double[2], Doubles(client.Answer(DataType.ZZ_QUERY)));
        }
    }

    [Fact]
    public void AnswersResetCameraCloseAndClose()
    {
        using (var client = new Client(""))
        {
            client.Answer(DataType.INITIALIZE);
            Assert.Empty(client.Answer(DataType.RESET));
            Assert.Empty(client.Answer(DataType.CAMERA_CLOSE, 0));
            Assert.Empty(client.Answer(DataType.CLOSE));
        }
    }

    [Fact]
    public void AnswersFailuresWithTheErrorFlagAndText()
    {
        using (var client = new Client(""))
        {
            client.Answer(DataType.INITIALIZE);
            // 3001 is one above the 3000 limit named in the message.
            Assert.Contains("MaxXY speed can not be larger than 3000", client.Error(DataType.SET_STEPS_PER_SECOND, 3001.0, 1000.0));
            Assert.Contains("Unkown DataType:99", client.Error((DataType)99));
            // Four zero bytes form a packet that declares an empty body. The server must answer it
            // with the failure flag under XY_QUERY's type code, and the RESET that follows shows
            // the connection is still usable.
            client.Send(new byte[4]);
            Assert.Equal(1, client.Read(DataType.XY_QUERY)[0]);
            Assert.Empty(client.Answer(DataType.RESET));
        }
    }

    [Fact]
    public void AnswersRequestsThatShareOrSplitAReceive()
    {
        using (var client = new Client("simulate"))
        {
            var move = Client.Packet(DataType.MOVEZZ, 5.0, 6.25);
            // Two packets sent together must be answered in order. Read leaves the status byte in
            // place, which is why it is skipped here.
            client.Send(move.Concat(Client.Packet(DataType.ZZ_QUERY)).ToArray());
            Assert.Equal(0, client.Read(DataType.MOVEZZ)[0]);
            Assert.Equal(new[] { 5.0, 6.25 }, Doubles(client.Read(DataType.ZZ_QUERY).Skip(1).ToArray()));
            move = Client.Packet(DataType.MOVEZZ, 7.0, 8.5);
            // The first 10 of the 24 bytes carry the 4-byte prefix, the 4-byte type and 2 bytes of
            // the first double. The pause makes a separate receive likely, so the server must wait
            // for the rest of the body.
            client.Send(move.Take(10).ToArray());
            Thread.Sleep(200);
            client.Send(move.Skip(10).ToArray());
            Assert.Equal(0, client.Read(DataType.MOVEZZ)[0]);
            Assert.Equal(new[] { 7.0, 8.5 }, Doubles(client.Answer(DataType.ZZ_QUERY)));
        }
    }
}
