using System.Diagnostics;
using System.Text;
using System.Text.Json;

namespace LocationConfirm.Tests;

/// <summary>
/// The app as the launcher starts it, in a process of its own with its own data folder: commands go to its
/// standard input, and its screen is read from what it prints.
/// </summary>
public sealed class PhoneDriver : IDisposable
{
    public readonly string Data;
    readonly Process m_process;
    readonly StringBuilder m_output = new();

    /// <param name="preferences">Written to the phone's Preferences before it starts.</param>
    public PhoneDriver(string? data = null, Dictionary<string, string>? preferences = null)
    {
        Data = data ?? Directory.CreateTempSubdirectory("lc").FullName;
        if (preferences != null)
            File.WriteAllText(Path.Combine(Data, "preferences.json"), JsonSerializer.Serialize(preferences));
        ProcessStartInfo psi = new("dotnet", [Path.Combine(AppContext.BaseDirectory, "LocationConfirm.dll"), "--data", Data])
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        m_process = new Process { StartInfo = psi };
        m_process.OutputDataReceived += (_, e) => { lock (m_output) m_output.Append(e.Data + "\n"); };
        m_process.Start();
        m_process.BeginOutputReadLine();
    }

    public string Output { get { lock (m_output) return m_output.ToString(); } }

    /// <summary>The last screen printed.</summary>
    public string Screen => Output[Output.LastIndexOf("== ")..];

    public void Send(string szCommand) => m_process.StandardInput.WriteLine(szCommand);

    /// <summary>Waits until the last screen printed holds every text given.</summary>
    public string WaitFor(params string[] szTexts)
    {
        for (Stopwatch sw = Stopwatch.StartNew(); sw.Elapsed < TimeSpan.FromSeconds(30); Thread.Sleep(50))
            if (Output.Contains("== ") && szTexts.All(Screen.Contains))
                return Screen;
        throw new TimeoutException("Not seen: " + string.Join(", ", szTexts) + "\n" + Output);
    }

    /// <summary>Quits as a user does and waits for the app to end.</summary>
    public void Quit()
    {
        Send("quit");
        m_process.WaitForExit();
    }

    public void Dispose()
    {
        if (!m_process.HasExited)
            m_process.Kill();
    }
}
