/*
 * Builds the local HTTPS address of the SignalR hub. The port is not fixed: GetPort connects as a
 * client to a named pipe on this machine, reads one integer from the pipe server and closes the
 * pipe.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using NLog;

namespace Zenlelio.PA.Infrastructure.SignalR.Shared;

public class SignalRServer
{
    public const string PIPE_NAME = "TRAY_ICON_API_INITIALIZER"; // pipe name must NOT match message protocol ("read with") name; otherwise consumers might receive e.g. 'TrayIconV1stHubURLUpdateFinishedZdtMessaging', instead of 'TrayIconFinished'
    public const string SCHEME = "https";
    public const string IP_ADDRESS = "127.0.0.1";
    public const string HUB_NAME = "TrayIconAPIHubV1";
    public const string HUB_ZDTCOMMUNICATION_NAME = "ZDTCommunicationAPIV1";

    public const string PIPE_SERVER_NAME = ".";
    private static readonly ILogger Log = LogManager.GetLogger(nameof(SignalRServer));

    public static async Task<string> GetDefaultURL(string pipeName = PIPE_NAME)
    {
        Log.Debug("Creating default URL");
        var uriBuilder = new UriBuilder
        {
            Scheme = SCHEME,
            Host = IP_ADDRESS,
            Port = await GetPort(pipeName)
        };
        Log.Debug("Default URL: {Uri}", uriBuilder.ToString());
        return uriBuilder.ToString();
    }

    private static async Task<int> GetPort(string pipeName)
    {
        var port = -1;
        Log.Debug("Creating pipe '{PipeName}' for port initialization.", pipeName);

        using var pipeClient = new NamedPipeClientStream(
            PIPE_SERVER_NAME,
            pipeName,
            PipeDirection.InOut,
            PipeOptions.Asynchronous);
            
        Log.Debug("Pipe connection incoming. Connecting...");

        await Task.Run((() =>
        {
            try
            {
                // Connect has no timeout, so this worker blocks until a pipe server accepts.
                // Task.Run keeps that wait off the caller's thread.
                pipeClient.Connect();
                Log.Debug("Pipe connected.");
                using var binaryReader = new BinaryReader(pipeClient);
                Log.Debug("Received pipe data");
                // Reads exactly four bytes as a little-endian Int32. If the server closes first,
                // the exception is logged below and rethrown.
                var read = binaryReader.ReadInt32();
                pipeClient.Close();
                return read;
            }
            catch (Exception e)
            {
                Log.Fatal(e, "Error connecting to pipe or receiving message.");
                throw;
            }
        })).ContinueWith((task => { port = task.Result; }));
        return port;
    }
}
