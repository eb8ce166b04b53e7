/*
 * Starts the server program as a separate process on a loopback port, keeping everything it prints
 * so tests can wait on it. The Url field picks the port before the constructor body runs. The
 * constructor returns only once the server has printed "Now listening", so tests can call Url
 * straight away.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace LocationConfirm.Tests;

/// <summary>
/// The stand-in for the company's server, started on a free loopback port; what it prints is kept.
/// </summary>
public sealed class ServerFixture : IDisposable
{
    public readonly string Url = "http://127.0.0.1:" + FreePort();
    readonly Process m_process;
    readonly StringBuilder m_output = new();

    public ServerFixture()
    {
        // The server's path is found by swapping the tests' bin folder for the Server project's
        // bin folder, so both projects must be built with the same configuration and framework.
        m_process = new Process { StartInfo = new("dotnet", [AppContext.BaseDirectory.Replace("/tests/bin/", "/stubs/Server/bin/") + "Server.dll", "--urls", Url]) { RedirectStandardOutput = true } };
        m_process.OutputDataReceived += (_, e) => { lock (m_output) m_output.Append(e.Data + "\n"); };
        m_process.Start();
        m_process.BeginOutputReadLine();
        WaitFor("Now listening");
    }

    public static int FreePort()
    {
        // Port 0 lets the operating system pick a free port. Stopping the listener releases it for
        // the server to bind.
        TcpListener listener = new(IPAddress.Loopback, 0);
        listener.Start();
        int nPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return nPort;
    }

    public string Output { get { lock (m_output) return m_output.ToString(); } }

    /// <summary>
    /// Polls every 50 ms and throws a TimeoutException after 30 seconds. The exception carries the
    /// text sought and all output so far.
    /// </summary>
    public void WaitFor(string szText)
    {
        for (Stopwatch sw = Stopwatch.StartNew(); !Output.Contains(szText); Thread.Sleep(50))
            if (sw.Elapsed > TimeSpan.FromSeconds(30))
                throw new TimeoutException("Not seen: " + szText + "\n" + Output);
    }

    public void Dispose() => m_process.Kill();
}
