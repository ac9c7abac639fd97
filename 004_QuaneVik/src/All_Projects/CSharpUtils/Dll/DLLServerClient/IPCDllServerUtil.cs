/*
 * Hosts a pair of one-way named pipe servers in message mode: one receives from a client and one
 * sends to it, both named from a shared base name. ConnectToPipe starts a thread that waits for a
 * client on the read pipe and starts the receive loop. It then raises ReadPipeConnected, waits on
 * the write pipe and raises WritePipeConnected. Each incoming message is rebuilt from chunks,
 * decoded as UTF-16, unescaped and passed to HandleReceivedMessage. Outgoing Message objects go
 * out as UTF-16 JSON. CloseConnection releases both pipes, and errors are logged rather than
 * thrown.
 */
using CSharpUtils.Logger;
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
namespace CSharpUtils.IPCDllUtils {
  public sealed class IPCDllServerUtil{
    public string ReadPipeName { get; private set; }
    public string WritePipeName { get; private set; }
    private NamedPipeServerStream PipeReadServer { get; set; }
    private NamedPipeServerStream PipeWriteServer { get; set; }
    /// <summary>
    /// Sized from ReadPipeSize, so a message longer than the buffer is collected over several
    /// reads.
    /// </summary>
    private byte[] ReadBuffer { get; }
    /// <summary>
    /// Kept as a field between loop passes; a zero count means end of stream and stops the inner
    /// read loop.
    /// </summary>
    private int bytesRead { get; set; }
    public event Action<string> HandleReceivedMessage;
    public event Action ReadPipeConnected;
    public event Action WritePipeConnected;
    /// <summary>
    /// A size of zero selects the constructor overload without buffer sizes. Each pipe allows only
    /// one server instance, so a second object with the same base name fails here; the failure is
    /// logged and that pipe stays null.
    /// </summary>
    public IPCDllServerUtil (string PipeName,int ReadPipeSize=0,int WritePipeSize=0)
    {
      try
      {
        ReadPipeName = PipeName+"ServerReadPipe";
        WritePipeName = PipeName + "ServerWritePipe";
        // Math.Max keeps the buffer at least one byte; with size 0 each read takes a single byte
        // and messages are assembled byte by byte.
        ReadBuffer = new byte[Math.Max(ReadPipeSize, 1)];
        if (ReadPipeSize != 0)
        {
          PipeReadServer = new NamedPipeServerStream(ReadPipeName, PipeDirection.In, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous, ReadPipeSize, 0);
        }
        else
        {
          PipeReadServer = new NamedPipeServerStream(ReadPipeName, PipeDirection.In, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous);
        }
        if (WritePipeSize != 0)
        {
          PipeWriteServer = new NamedPipeServerStream(WritePipeName, PipeDirection.Out, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous, 0, WritePipeSize);
        }
        else
        {
          PipeWriteServer = new NamedPipeServerStream(WritePipeName, PipeDirection.Out, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous);
        }
      }
      catch(Exception e)
      {
        Logger.Logger.Instance?.Fatal("Fatal Error: "+e.StackTrace+ "\nErrorMessage: "+ e.Message);
      }
    }
    public void ConnectToPipe()
    {
      try
      {
        // WaitForConnection blocks, so it runs on its own thread and this call returns at once.
        Thread ConnectionThread = new Thread(new ThreadStart(Connect));
        ConnectionThread.Start();
      }
      catch (Exception e)
      {
        Logger.Logger.Instance?.Fatal("Fatal Error: " + e.StackTrace + "\nErrorMessage: " + e.Message);
      }
    }
    private void Connect()
    {
      try
      {
        PipeReadServer.WaitForConnection();
        // Not awaited: the loop runs to its first pending read and then returns here. Reading
        // carries on while the write pipe waits, and the client must connect the read pipe before
        // the write pipe.
        HandleRecievedMessagesAsync();
        ReadPipeConnected?.Invoke();
        PipeWriteServer.WaitForConnection();
        WritePipeConnected?.Invoke();
      }
      catch (Exception e)
      {
        Logger.Logger.Instance?.Fatal("Fatal Error: " + e.StackTrace + "\nErrorMessage: " + e.Message);
      }
    }

    public async Task SendMessage(Message MessageToBeSent)
    {
      try
      {
        // When no client is connected, the message is dropped and only logged, and the task still
        // completes normally.
        if (PipeWriteServer.IsConnected)
        {
          // Overwrites any ackForEvent already set, using the command value behind a Local\
          // prefix.
          MessageToBeSent.ackForEvent = @"Local\" + MessageToBeSent.cmd.commandVal;
          string JsonMessageToBeSent = JsonConvert.SerializeObject(MessageToBeSent);
          byte[] bytesToBeSent = System.Text.Encoding.Unicode.GetBytes(JsonMessageToBeSent);
          await PipeWriteServer.WriteAsync(bytesToBeSent, 0, bytesToBeSent.Length);
        }
        else
        {
          Logger.Logger.Instance?.Info("PipeServer not connected to send message to audio client.");
          Logger.Logger.Instance?.Debug("Message " + MessageToBeSent.messageContent);
        }
      }
      catch (Exception e)
      {
        Logger.Logger.Instance?.Fatal("Fatal Error: " + e.StackTrace + "\nErrorMessage: " + e.Message);
      }
    }
    private async Task HandleRecievedMessagesAsync()
    {
      try
      {
        while (PipeReadServer.IsConnected)
        {
          using (MemoryStream memoryStream = new MemoryStream())
          {
            do
            {
              // ReadAsync returns 0 once the client has gone, which ends both loops.
              bytesRead = await PipeReadServer.ReadAsync(ReadBuffer, 0, ReadBuffer.Length);
              if (bytesRead > 0)
              {
                memoryStream.Write(ReadBuffer, 0, bytesRead);
              }
            } while (bytesRead > 0 && !PipeReadServer.IsMessageComplete);
            if (memoryStream.Length > 0)
            {
              // Percent-escapes are undone after decoding, so "%20" becomes a space.
              string message = Uri.UnescapeDataString(System.Text.Encoding.Unicode.GetString(memoryStream.ToArray()));
              HandleReceivedMessage?.Invoke(message);
            }
          }
        }
      }
      
      catch (IOException e)
      {
        Logger.Logger.Instance?.Fatal(ReadPipeName+" pipe disconnected or error: " + e.Message);
      }
      catch(Exception e)
      {
        Logger.Logger.Instance?.Fatal(ReadPipeName + " pipe disconnected or error: " + e.Message);
      }
    }

    public void CloseConnection()
    {
      try
      {
        // Disconnect is only called on a connected pipe, since it throws otherwise.
        if (PipeReadServer != null && PipeReadServer.IsConnected)
        {
          PipeReadServer?.Disconnect();
        }
        PipeReadServer?.Close();
        PipeReadServer?.Dispose();
        PipeReadServer = null;
        if (PipeWriteServer != null && PipeWriteServer.IsConnected)
        {
          PipeWriteServer?.Disconnect();
        }
        PipeWriteServer?.Close();
        PipeWriteServer?.Dispose();
        PipeWriteServer = null;
      }
      catch (Exception e)
      {
        Logger.Logger.Instance?.Fatal("Fatal Error: " + e.StackTrace + "\nErrorMessage: " + e.Message);
      }
    }
  }
}
