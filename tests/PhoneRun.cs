using System.Diagnostics;
using System.Text;

namespace Garsaza.Tests;

// The app on the phone stand-in in a process of its own, driven as a person would: a command a line,
// answered by what the phone printed up to the screen after it.
public sealed class PhoneRun : IDisposable
{
    private readonly Process _process;

    public PhoneRun(string dataDir, params string[] extras)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
        // The test output lacks example's own Logging.Abstractions (ASP.NET's framework copy wins), so run it on the tests' frameworks.
        var config = Path.ChangeExtension(typeof(PhoneRun).Assembly.Location, ".runtimeconfig.json");
        foreach (var argument in new[] { "exec", "--runtimeconfig", config, Path.Combine(AppContext.BaseDirectory, "example.dll"), "--data", dataDir }.Concat(extras))
            start.ArgumentList.Add(argument);
        _process = Process.Start(start)!;
        Screen = ReadScreen();
    }

    // What the phone printed for the start or the last command.
    public string Screen { get; private set; }

    public string Do(string command)
    {
        _process.StandardInput.WriteLine(command);
        return Screen = ReadScreen();
    }

    // Signs in through the sign-in screen; with several databases, chooses the first.
    public string SignIn(string service, string login = "admin", string password = "admin")
    {
        Do($"type auth_server_edit {service}");
        Do($"type auth_login_edit {login}");
        Do($"type auth_password_edit {password}");
        return Do("tap auth_auth_button").Contains("items: garsaza") ? Do("choose garsaza") : Screen;
    }

    private string ReadScreen()
    {
        var output = new StringBuilder();
        while (_process.StandardOutput.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(60)).Result is { } line)
        {
            output.AppendLine(line);
            if (line is "== end ==" or "app closed")
                break;
        }

        return output.ToString();
    }

    public void Dispose()
    {
        if (!_process.HasExited)
            _process.Kill();
        _process.Dispose();
    }
}
