/*
 * Keeps one TCP connection to a game server and exchanges length-prefixed byte frames over it.
 * StartClient connects asynchronously; the connect callback takes the stream, calls
 * connectedCallback and starts a background thread that reads frames and hands each to
 * receiveCallback. Send writes frames from any thread under a lock. A failure goes through Fail,
 * which closes the socket and reports only the first error to errorCallback. The callbacks run on
 * these worker threads, not on the caller's.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace LanesNetwork {

  public class AsynchronousClient {
    public Action connectedCallback;
    public Action<byte[]> receiveCallback;
    public Action<string> errorCallback;

    public string serverIP = "127.0.0.1";
    public string UserId { get; set; }

    private readonly int port;
    private readonly object sendLock = new object();
    private TcpClient tcp;
    private NetworkStream stream;
    /// <summary>
    /// shutdown is set on one thread and read by the reader thread, hence volatile. Once true it
    /// stays true, and no later error is reported.
    /// </summary>
    private volatile bool shutdown;

    public AsynchronousClient(int port, Action<byte[]> onReceive, Action<string> onError) {
      this.port = port;
      receiveCallback = onReceive;
      errorCallback = onError;
    }

    public bool IsConnected {
      get { return tcp != null && tcp.Connected && !shutdown; }
    }

    public void StartClient(Action onConnected) {
      connectedCallback = onConnected;
      tcp = new TcpClient();
      tcp.BeginConnect(serverIP, port, OnConnect, null);
    }

    private void OnConnect(IAsyncResult result) {
      try {
        tcp.EndConnect(result);
        stream = tcp.GetStream();
      } catch (Exception e) {
        Fail(e.Message);
        return;
      }
      // Callbacks are copied to a local so that a change to the field between the check and the
      // call can't produce a call on null.
      Action callback = connectedCallback;
      if (callback != null) {
        callback();
      }
      new Thread(ReceiveLoop) { IsBackground = true, Name = "AsynchronousClient" }.Start();
    }

    public void Send(byte[] data) {
      if (stream == null) {
        return;
      }
      try {
        // The lock keeps each frame's header and body together when several threads send at once.
        lock (sendLock) {
          Framing.Write(stream, data);
        }
      } catch (Exception e) {
        Fail(e.Message);
      }
    }

    private void ReceiveLoop() {
      try {
        while (!shutdown) {
          byte[] data = Framing.Read(stream);
          // Null here means the server ended the stream, either before a frame began or partway
          // through one.
          if (data == null) {
            Fail("Connection closed by the server");
            return;
          }
          Action<byte[]> callback = receiveCallback;
          if (callback != null) {
            callback(data);
          }
        }
      } catch (Exception e) {
        Fail(e.Message);
      }
    }

    private void Fail(string message) {
      if (shutdown) {
        return;
      }
      shutdown = true;
      Close();
      Action<string> callback = errorCallback;
      if (callback != null) {
        callback(message);
      }
    }

    public void ShutdownClient() {
      // shutdown is set before closing, so the read that fails because of the close is not
      // reported as an error.
      shutdown = true;
      Close();
    }

    private void Close() {
      if (tcp != null) {
        tcp.Close();
      }
    }
  }

  public static class Framing {
    public static void Write(Stream stream, byte[] data) {
      // The length goes out big-endian: a 300-byte frame has the header 0, 0, 1, 44.
      byte[] header = {
        (byte)(data.Length >> 24), (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)data.Length
      };
      stream.Write(header, 0, 4);
      stream.Write(data, 0, data.Length);
      stream.Flush();
    }

    public static byte[] Read(Stream stream) {
      byte[] header = ReadExactly(stream, 4);
      if (header == null) {
        return null;
      }
      // A length of 0 returns an empty array, not null. A header with the top bit set gives a
      // negative length, so the allocation in ReadExactly throws and ReceiveLoop turns that into
      // Fail.
      int length = (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
      return ReadExactly(stream, length);
    }

    private static byte[] ReadExactly(Stream stream, int count) {
      byte[] buffer = new byte[count];
      int read = 0;
      // Stream.Read may return fewer bytes than asked for, so this loops. A return of 0 means the
      // stream ended, and the partial frame is dropped as null.
      while (read < count) {
        int n = stream.Read(buffer, read, count - read);
        if (n <= 0) {
          return null;
        }
        read += n;
      }
      return buffer;
    }
  }
}
