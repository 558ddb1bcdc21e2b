/*
 * Runs a TCP server that serves one client with probe-station commands sent as length-prefixed
 * big-endian packets, using either the hardware or the in-memory simulation as the arguments
 * choose. Bytes from each asynchronous read build up in a StateObject until whole packets are
 * present. processMessage reads each packet's type, and handlePacket runs it through IHuntronUtils
 * and builds a reply that sendPacket frames. StartListening blocks on a ManualResetEvent that
 * ReadCallback sets when the client disconnects or the socket fails, and then it closes the
 * prober.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Linq;
using System.IO;

namespace HuntronProbe
{
    internal class Server
    {
		private readonly IHuntronUtils _huntronUtils;
		private readonly int _port;
		/// <summary>
		/// ReadCallback sets this when the session ends; the main thread waits on it so the process
		/// stays alive while the socket callbacks run elsewhere.
		/// </summary>
		private readonly ManualResetEvent _allDone = new ManualResetEvent(false);

		/// <summary>
		/// args[0] is the port and defaults to 11000; it is parsed with int.Parse, so a non-numeric
		/// value throws. args[1] equal to "simulate" selects SimulatedUtils. Construction lasts for
		/// the whole session.
		/// </summary>
		public Server(string[] args)
		{
			if (args.Length > 0)
			{
				_port = int.Parse(args[0]);
			}
			else
			{
				_port = 11000;
			}

			if (args.Length > 1 && args[1] == "simulate")
			{
				_huntronUtils = new SimulatedUtils();
			}
			else
			{
				_huntronUtils = new HuntronUtils();
			}

		    StartListening();
        }

		/// <summary>
		/// buffer takes each read of up to 1024 bytes, while received carries an incomplete packet,
		/// length prefix included, over to the next read.
		/// </summary>
		public class StateObject
		{
			public const int BufferSize = 1024;
			public Socket workSocket = null;
			public byte[] buffer = new byte[BufferSize];
			public byte[] received = new byte[0];
		}

		public static void Main(String[] args)
		{
			new Server(args);
		}

		public void StartListening()
		{
			var ipHostInfo = Dns.Resolve(Dns.GetHostName());
			var ipAddress = ipHostInfo.AddressList[0];
			var localEndPoint = new IPEndPoint(ipAddress, _port);

			Socket listener = new Socket(AddressFamily.InterNetwork,
				SocketType.Stream, ProtocolType.Tcp);
			try
			{
				listener.Bind(localEndPoint);
				listener.Listen(100);
				
				// Set the event to nonsignaled state.
				_allDone.Reset();

				// Start an asynchronous socket to listen for connections.                    
				listener.BeginAccept(AcceptCallback, listener);
				Console.WriteLine("Successful Connection");

				// Wait until a connection is made and processed before continuing.
				_allDone.WaitOne();
			}
			catch (Exception e)
			{
				Console.WriteLine(e.ToString());
			}

			// Reached after the session ends or after a setup exception is printed, so the prober
			// is closed on both paths.
			_huntronUtils.closeMSI();
		}

		public void AcceptCallback(IAsyncResult ar)
		{
			// Get the socket that handles the client request.
			var listener = (Socket) ar.AsyncState;
			// No further accept is issued, so later clients are never served.
			var handler = listener.EndAccept(ar);

			// Create the state object.
			var state = new StateObject();
			state.workSocket = handler;
			handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, SocketFlags.None,
				ReadCallback, state);
		}

		public void ReadCallback(IAsyncResult ar)
		{
			// Retrieve the state object and the handler socket
			// from the asynchronous state object.
			var state = (StateObject) ar.AsyncState;
		    var handler = state.workSocket;
		    try
		    {
		        var bytesRead = handler.EndReceive(ar);

		        // Zero bytes means the client closed its side; setting the event lets
		        // StartListening close the prober and return.
		        if (bytesRead == 0)
		        {
		            _allDone.Set();
		            return;
		        }

		        // There  might be more data, so store the data received so far
		        // and handle each whole packet in it.
		        var buffer = state.received.Concat(state.buffer.Take(bytesRead)).ToArray();
		        // content is a cursor that readInt moves past each length prefix, while buffer
		        // stays at the prefix of the packet being examined.
		        var content = buffer;
		        int packetLength;
		        // A packet is handled only once its length, which excludes the 4-byte prefix, and
		        // that many payload bytes are present. Example: 14 bytes hold length 6, six
		        // payload bytes and a 4-byte length of 8. The first pass reads 6, sees 10 bytes
		        // left and handles the packet; the second reads 8, sees 0 left and stops.
		        while (content.Length >= 4 && (packetLength = BigEndianReader.readInt(ref content)) <= content.Length)
		        {
		            processMessage(buffer, handler);
		            buffer = content = content.Skip(packetLength).ToArray();
		        }
		        // Saving buffer rather than content keeps the unread length prefix, which is the
		        // last 4 bytes in the example above.
		        state.received = buffer;


		        // Not all data received. Get more.
		        handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, SocketFlags.None,
		            ReadCallback, state);
		    }
		    catch (SocketException e)
		    {
		        Console.WriteLine("SocketException: " + e);
		        _allDone.Set();
		    }
		}
		private static void Send(Socket handler, byte[] data)
		{
			// Begin sending the data to the remote device.
			handler.BeginSend(data, 0, data.Length, SocketFlags.None,
				SendCallback, handler);
		}

		private static void SendCallback(IAsyncResult ar)
		{
			try
			{
				// Retrieve the socket from the state object.
				var handler = (Socket) ar.AsyncState;

				// Complete sending the data to the remote device.
				handler.EndSend(ar);
			}
			catch (Exception e)
			{
				Console.WriteLine(e.ToString());
			}
		}

		/// <summary>
		/// The leading int counts only the payload, and the first payload int is the DataType.
		/// Anything thrown while parsing or executing is caught here and answered with an error
		/// reply instead of ending the session.
		/// </summary>
		void processMessage(byte[] content, Socket handler)
		{
			// First thing is the length of the packet in an int
			// Length does not include the size int which is why we
			// can add 4 on to the length
			var packetLength = BigEndianReader.readInt(ref content);
			// Prep the buffer to be only the payload before parsing
			byte[] payloadArray = content.Take(packetLength).ToArray();

			// If reading the type itself throws, the error reply carries this default value,
			// XY_QUERY.
			var dataType = default(DataType);
			try
			{
				dataType = (DataType) BigEndianReader.readInt(ref payloadArray);
				handlePacket(handler, dataType, payloadArray);
			}
			catch (Exception exception)
			{
				using (var memoryStream = new MemoryStream())
				{
					using (var bw = new BinaryWriter(memoryStream))
					{
						// The error payload is a big-endian character count, then the exception
						// text as ASCII at one byte per character.
						bw.Write(IPAddress.HostToNetworkOrder(exception.ToString().Length));
						bw.Write(Encoding.ASCII.GetBytes(exception.ToString()));
						sendPacket(
							handler,
							dataType,
							memoryStream, true);
					}
				}
			}
		}

		/// <summary>
		/// Reads the command's arguments after the type int, calls the matching IHuntronUtils
		/// method and writes any results big-endian for sendPacket. Commands without results answer
		/// with an empty payload. That reply is sent only after the call returns, so a failing call
		/// gets processMessage's error reply instead.
		/// </summary>
		private void handlePacket(Socket handler, DataType dataType, byte[] payloadArray)
		{
			using (var memoryStream = new MemoryStream())
			{
				using (var bw = new BinaryWriter(memoryStream))
				{
					switch (dataType)
					{
						case DataType.XY_QUERY:
							// run query to get data back from probe

							var z1x = 0.0;
							var z1y = 0.0;
							var z2x = 0.0;
							var z2y = 0.0;

							_huntronUtils.queryXYXYMSI(ref z1x,ref z1y,ref z2x,ref z2y);

							// Each double is byte-reversed because BinaryWriter writes
							// little-endian, so the bytes on the wire come out big-endian.
							bw.Write(HostToNetworkOrder(z1x));
							bw.Write(HostToNetworkOrder(z1y));
							bw.Write(HostToNetworkOrder(z2x));
							bw.Write(HostToNetworkOrder(z2y));
							sendPacket(handler, dataType, memoryStream);
							break;
						case DataType.ZZ_QUERY:
							// run query to get data back from probe					

							var z1Location = 0.0;
							var z2Location = 0.0;
							_huntronUtils.queryZZMSI(ref z1Location, ref z2Location);

							bw.Write(HostToNetworkOrder(z1Location));
							bw.Write(HostToNetworkOrder(z2Location));
							sendPacket(handler, dataType, memoryStream);
							break;
						case DataType.IMAGE:
							// image of the probe								

							var cameraNumber = BigEndianReader.readInt(ref payloadArray);
							_huntronUtils.captureImage(cameraNumber).Save(memoryStream, System.Drawing.Imaging.ImageFormat.Bmp);
							sendPacket(handler, dataType, memoryStream);
							break;
						case DataType.MOVEXY:
							// moves prober to xy location

							var x1 = BigEndianReader.readDouble(ref payloadArray);
							var y1 = BigEndianReader.readDouble(ref payloadArray);
							var x2 = BigEndianReader.readDouble(ref payloadArray);
							var y2 = BigEndianReader.readDouble(ref payloadArray);
							_huntronUtils.moveXYXYPositionMSI(x1,y1,x2,y2);							
							sendPacket(handler, dataType, memoryStream);
							break;
						case DataType.MOVEZZ:
							// move z position 								
							var z1 = BigEndianReader.readDouble(ref payloadArray);
							var z2 = BigEndianReader.readDouble(ref payloadArray);
							_huntronUtils.moveZZPositionMSI(z1, z2);						
							sendPacket(handler, dataType, memoryStream);
							break;
						case DataType.INITIALIZE:
							_huntronUtils.Initalize();							
							sendPacket(handler, dataType, memoryStream);
							break;
						case DataType.INIT_XY_HOME:
							// no arguments							
							_huntronUtils.initXYHomeMSI();
							sendPacket(handler, dataType, memoryStream);
							break;
						case DataType.INIT_ZZ_HOME:
							// no arguments						
							_huntronUtils.initZHomeMSI();
							sendPacket(handler, dataType, memoryStream);
							break;
						case DataType.RESET:
							// no arguments,                        						
							_huntronUtils.resetMSI();
							sendPacket(handler, dataType, memoryStream);
							break;
						case DataType.CLOSE:
							// no arguments,													
							_huntronUtils.closeMSI();
							sendPacket(handler, dataType, memoryStream);
							break;
						case DataType.CAMERA_CLOSE:
							// cameraNumber																									
							var cameraNumberClose = BigEndianReader.readInt(ref payloadArray);
							_huntronUtils.closeCamera(cameraNumberClose);
							sendPacket(handler, dataType, memoryStream);
							break;
						case DataType.SET_CAMERA_SETTINGS:
							var cameraNumberSetSettings = BigEndianReader.readInt(ref payloadArray);
							var iExposure = BigEndianReader.readInt(ref payloadArray);
							var iGain = BigEndianReader.readInt(ref payloadArray);
							var iGamma = BigEndianReader.readInt(ref payloadArray);
							var iHue = BigEndianReader.readInt(ref payloadArray);
							var iSaturation = BigEndianReader.readInt(ref payloadArray);

							_huntronUtils.cameraSettings(cameraNumberSetSettings, iExposure, iGain, iGamma, iHue, iSaturation);						
							sendPacket(handler, dataType, memoryStream);
							break;
						case DataType.SET_STEPS_PER_SECOND:
							// Speeds arrive as doubles and are truncated, so 1500.9 becomes 1500.
							var XYsps = BigEndianReader.readDouble(ref payloadArray);
							var Zsps = BigEndianReader.readDouble(ref payloadArray);
                            
							_huntronUtils.setStepsPerSecondMSI((int)XYsps, (int)Zsps);						
							sendPacket(handler, dataType, memoryStream);
							break;
						case DataType.GET_CAMERA_SETTINGS:
							var cameraNumberGetSettings = BigEndianReader.readInt(ref payloadArray);							
							int iGetExposure = 0;
							int iGetGain = 0;
							int iGetGamma = 0;
							int iGetHue = 0;
							int iGetSaturation = 0;

							_huntronUtils.getCameraSettings(cameraNumberGetSettings, ref iGetExposure, ref iGetGain, ref iGetGamma, ref iGetHue, ref iGetSaturation);
							// The reply puts the camera number ahead of the five settings, giving
							// six big-endian ints or 24 bytes.
							bw.Write(IPAddress.HostToNetworkOrder(cameraNumberGetSettings));
							bw.Write(IPAddress.HostToNetworkOrder(iGetExposure));
							bw.Write(IPAddress.HostToNetworkOrder(iGetGain));
							bw.Write(IPAddress.HostToNetworkOrder(iGetGamma));
							bw.Write(IPAddress.HostToNetworkOrder(iGetHue));
							bw.Write(IPAddress.HostToNetworkOrder(iGetSaturation));

							sendPacket(handler, dataType, memoryStream);
							break;
						default:
							// Codes outside the enum still cast without error and end up here,
							// where they become an error reply.
							throw new Exception("Unkown DataType:" + dataType);
					}
				}
			}
		}		

		private void sendPacket(Socket handler, DataType type, MemoryStream payloadStream)
		{
			sendPacket(handler, type, payloadStream, false);
		}

		/// <summary>
		/// A frame is a 4-byte big-endian body length, then a 4-byte big-endian type, one byte for
		/// the error flag and the raw payload. An empty INITIALIZE acknowledgement is therefore 9
		/// bytes: length 5, type 5, flag 0.
		/// </summary>
		private void sendPacket(Socket handler,DataType type,MemoryStream payloadStream, bool error)
		{
			using (var memoryStream = new MemoryStream())
			{
				var bodyLength = 0L;
				using (var bodyStream = new MemoryStream())
				{
					using (var bw = new BinaryWriter(bodyStream))
					{
						bw.Write(IPAddress.HostToNetworkOrder((int) type));
						bw.Write(error);										
						bw.Write(payloadStream.ToArray());
					
						// Read here because disposing the writer closes bodyStream, after which
						// Length throws while ToArray still works.
						bodyLength = bodyStream.Length;
					}

					using (var bw = new BinaryWriter(memoryStream))
					{
						bw.Write(IPAddress.HostToNetworkOrder((int)bodyLength));						
						bw.Write(bodyStream.ToArray());
					}
				}
				Send(handler, memoryStream.ToArray());
			}	
		}
	    /// <summary>
	    /// The returned double's bytes are reversed, so its numeric value is meaningless; it only
	    /// makes BinaryWriter emit big-endian bytes on a little-endian host.
	    /// </summary>
	    private double HostToNetworkOrder(Double value)
	    {
	        byte[] buffer = BitConverter.GetBytes(value);
	        Array.Reverse(buffer);
	        return BitConverter.ToDouble(buffer, 0);
	    }
    }
}

/// <summary>
/// Wire codes follow declaration order from 0, so IMAGE is 2 and SET_STEPS_PER_SECOND is 13;
/// reordering or inserting members changes the protocol.
/// </summary>
public enum DataType
{
	XY_QUERY,
	ZZ_QUERY,
	IMAGE,
	MOVEXY,
	MOVEZZ,
	INITIALIZE,
	INIT_XY_HOME,
	INIT_ZZ_HOME,
	RESET,
	CLOSE,
	CAMERA_CLOSE,
	SET_CAMERA_SETTINGS,
	GET_CAMERA_SETTINGS,
	SET_STEPS_PER_SECOND
}
