/*
 * Runs CEPSWACT.exe under mono from its build folder and drives its windows with xdotool. Each
 * test then checks the exit code, the user.lif file or the requests that the LicenceServer fixture
 * recorded. Before each test, the constructor clears the recorded requests, rewrites the program's
 * config so CEPServiceUrl points at the fixture, and makes a fresh temp folder. Dispose kills the
 * program and the clipboard process and deletes that folder. Every test edits the one shared
 * config file and uses the one display, so tests must not run in parallel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

/// <summary>
/// The jobs of CEPSWACT, run as the calling application runs it: CEPSWACT.exe under Mono on the
/// X display, driven with xdotool, against the licence-server stand-in.
/// </summary>
public class ActivationTests : IClassFixture<LicenceServer>, IDisposable
{
    static readonly string ExeDir = Path.Combine(LicenceServer.Root, "CEPSWACT", "bin", "Debug", "net48");
    static readonly string Example = Path.Combine(LicenceServer.Root, "stubs", "example");
    /// <summary>
    /// This is 30 characters, which the program shows as six boxes of five, as
    /// CodeOfTheLicenceFileIsFilledIn checks.
    /// </summary>
    const string Code = "ABCDEFGHIJKLMNOPQRSTUVWXY12345";
    readonly LicenceServer server;
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own folder.
    /// </summary>
    readonly string work = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    /// <summary>
    /// Each Run replaces app, so Dispose only kills the last process started.
    /// </summary>
    Process app, clipboard;

    public ActivationTests(LicenceServer server)
    {
        this.server = server;
        // Clearing here keeps an earlier test's requests from counting toward Await.
        server.Clear();
        // The config is rewritten every time because the proxy test points it at another address.
        SetServiceUrl(server.Url);
        Directory.CreateDirectory(work);
    }

    public void Dispose()
    {
        foreach (Process p in new[] { app, clipboard })
            if (p != null && !p.HasExited) p.Kill();
        Directory.Delete(work, true);
    }

    [Fact]
    public void FewerThanSixArgumentsWriteMinusThreeAndAMissingLibraryMinusTwo()
    {
        // With five arguments the program is expected to exit with -3 and write that code to
        // user.lif in its working folder.
        app = LicenceServer.Run("mono", "CEPSWACT.exe one two three four five", ExeDir);
        Assert.Equal(-3, ExitCode());
        Assert.Equal("-3", File.ReadAllText(Path.Combine(ExeDir, "user.lif")).Trim());
        // Copying every file except VRLicense.dll makes a run that lacks the library, which is
        // expected to give -2.
        foreach (string file in Directory.GetFiles(ExeDir))
            if (Path.GetFileName(file) != "VRLicense.dll") File.Copy(file, Path.Combine(work, Path.GetFileName(file)));
        app = LicenceServer.Run("mono", "CEPSWACT.exe one two three four five six", work);
        Assert.Equal(-2, ExitCode());
        Assert.Equal("-2", File.ReadAllText(Path.Combine(work, "user.lif")).Trim());
    }

    [Fact]
    public void WindowTakesItsTextsFromTheResourceFileAndShowsTheAgreement()
    {
        Start("Results.xml", Path.Combine(Example, "Default_EN.INL"), Code);
        Window("^Contoso Software Activation$");
        // %@ makes xdotool print the name of each matched window on its own line. Control labels
        // show up as window names, so each label is wrapped in newlines to match a whole name.
        string names = Xdotool("search --name . getwindowname %@");
        Assert.Contains("\nCheck and activate\n", names);
        Assert.Contains("\nCancel\n", names);
        Assert.Contains("Example License Agreement", names);
    }

    [Fact]
    public void CodeOfTheLicenceFileIsFilledIn()
    {
        // This writes a licence file of the form apps:code:hash. With an empty code argument, only
        // this file can fill the boxes.
        File.WriteAllText(Path.Combine(work, "user.lic"), "apps:" + Code + ":hash\n");
        Start("Results.xml", "", "");
        string names = Xdotool("search --name . getwindowname %@");
        Assert.All(new[] { "ABCDE", "FGHIJ", "KLMNO", "PQRST", "UVWXY", "12345" }, part => Assert.Contains("\n" + part + "\n", names));
    }

    [Fact]
    public void PastedCodeFillsTheBoxesAndFocusMovesOnToActivation()
    {
        // The code is lower case with dashes. The request is expected to carry Code in upper case
        // without dashes.
        File.WriteAllText(Path.Combine(work, "clip.txt"), "abcde-fghij-klmno-pqrst-uvwxy-12345");
        // -quiet keeps xclip in the foreground serving clip.txt, and exec makes the killed process
        // be xclip itself.
        clipboard = LicenceServer.Run("sh", "-c \"exec xclip -quiet -selection clipboard clip.txt 2>/dev/null\"", work);
        Start("Results.xml", "", "");
        Click("^Lizenzbedingungen");
        ClickFirstCodeBox();
        // Return is expected to start activation, which proves that focus left the boxes after the
        // paste.
        Xdotool("key ctrl+v Return");
        Window("^Fehler!$");
        Assert.StartsWith("ActivateSoftware(code=" + Code + ",", server.Await(1).Single());
    }

    [Fact]
    public void UntickedTermsLeaveActivationDisabled()
    {
        Start("Results.xml", "", Code);
        Click("^Lizenzbedingungen");
        Thread.Sleep(1000);
        // The second click unticks the terms, so the activation click must send nothing. Cancel
        // then gives -1.
        Click("^Lizenzbedingungen");
        Click("und aktivieren$");
        Click("^Abbrechen$");
        Assert.Equal(-1, ExitCode());
        Assert.Empty(server.Requests);
    }

    [Fact]
    public void ActivationOnAPcSendsCodeDeviceIdResultsAndVersion()
    {
        // inf is the results file's bytes as upper-case hex without separators, the same form
        // GetInf produces.
        string inf = BitConverter.ToString(File.ReadAllBytes(Path.Combine(Example, "Results.xml"))).Replace("-", "");
        string device = File.ReadAllText("/etc/machine-id").Trim();
        string version = FileVersionInfo.GetVersionInfo(Path.Combine(ExeDir, "CEPSWACT.exe")).FileVersion;
        Assert.Equal(new[] { "ActivateSoftware(code=" + Code + ", deviceId=" + device + ", inf=" + inf + ", version=" + version + ")" },
                     Activate("Results.xml", null, 1));
    }

    [Fact]
    public void ActivationFromAndroidIdsSendsTheirFirstTwoLines()
    {
        // The device id is expected to be the first two lines of ids.txt joined by a colon.
        Assert.StartsWith("ActivateSoftware(code=" + Code + ", deviceId=R58M12ABCDE:SM-G991B,", Activate("ids.txt", null, 1).Single());
    }

    [Fact]
    public void ProxyArgumentSendsTheCallsThroughThatProxy()
    {
        // .NET never sends loopback addresses through a proxy: this name is reached through it alone.
        SetServiceUrl("http://licence-server.invalid/CEPService.php");
        // The proxy argument reads host;port;user;password, with the fixture's own port acting as
        // the proxy. The first recorded line reports the proxied request and its user.
        string[] requests = Activate("Results.xml", "127.0.0.1;" + server.Port + ";alice;secret", 2);
        Assert.Equal("via proxy as alice", requests[0]);
        Assert.StartsWith("ActivateSoftware(code=" + Code, requests[1]);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("127.0.0.1;x;alice;secret")] // a port that is not a number leaves the proxy unused
    public void AbortWritesMinusOne(string proxy)
    {
        // With null the program gets six arguments. The second case adds a proxy whose port is not
        // a number.
        Start("Results.xml", "", Code, proxy);
        Click("^Abbrechen$");
        Assert.Equal(-1, ExitCode());
        Assert.Equal("-1", File.ReadAllText(Path.Combine(ExeDir, "user.lif")).Trim());
    }

    /// <summary>
    /// Ticks the terms, tries to type into the locked code boxes, activates, and waits for the
    /// error dialog of the stand-in's refusal; returns the stand-in's requests, once there are count.
    /// </summary>
    string[] Activate(string results, string proxy, int count)
    {
        Start(results, "", "abcde-fghij-klmno-pqrst-uvwxy-12345", proxy);
        Click("^Lizenzbedingungen");
        ClickFirstCodeBox();
        // If the box took this key, the sent code would differ from Code and the callers' checks
        // would fail.
        Xdotool("key BackSpace");
        Click("und aktivieren$");
        Window("^Fehler!$");
        // Await gives up after about ten seconds, and a shorter array then fails the callers'
        // checks.
        return server.Await(count);
    }

    void Start(string results, string resources, string code, string proxy = null)
    {
        // The arguments go in positional order: results file, licence file, certificate file,
        // agreement text, resource file, code, and an optional proxy.
        var args = new List<string> { Path.Combine(Example, results), Path.Combine(work, "user.lic"), Path.Combine(work, "cert.txt"),
                                      Path.Combine(Example, "License.rtf"), resources, code };
        if (proxy != null) args.Add(proxy);
        // Quoting each argument keeps paths with spaces, and empty strings such as an empty
        // resource argument, as separate arguments.
        app = LicenceServer.Run("mono", "CEPSWACT.exe " + string.Join(" ", args.Select(a => "\"" + a + "\"")), ExeDir);
        // This waits for the cancel button in either language before any input is sent.
        Window("^(Abbrechen|Cancel)$");
        Thread.Sleep(500);
    }

    static void ClickFirstCodeBox()
    {
        string main = Window("^Contoso");
        Xdotool("windowfocus " + main);
        // The point 40,438 is relative to the main window's corner and relies on the layout
        // placing the first code box there.
        Xdotool("mousemove --window " + main + " 40 438 click 1");
    }

    int ExitCode()
    {
        Assert.True(app.WaitForExit(30000));
        // Linux reports the exit status as 0 to 255, so -1 arrives as 255. The sbyte cast turns it
        // back, so 255 gives -1 and 253 gives -3.
        return (sbyte)app.ExitCode;
    }

    static void SetServiceUrl(string url)
    {
        string config = Path.Combine(ExeDir, "CEPSWACT.exe.config");
        // This replaces an empty or filled appSettings element with one holding CEPServiceUrl, the
        // key LicenseService.Prepare reads. Singleline lets .*? span lines. A config with no
        // appSettings element is left unchanged.
        File.WriteAllText(config, Regex.Replace(File.ReadAllText(config), @"<appSettings\s*/>|<appSettings>.*?</appSettings>",
            "<appSettings><add key=\"CEPServiceUrl\" value=\"" + url + "\" /></appSettings>", RegexOptions.Singleline));
    }

    static string Window(string name)
    {
        // 300 tries of 100 ms wait about 30 seconds.
        for (int i = 0; i < 300; i++)
        {
            // Only the first matching window is used. The output is empty when nothing matches.
            string found = Xdotool("search --name \"" + name + "\"").Split('\n')[0];
            if (found != "") return found;
            Thread.Sleep(100);
        }
        throw new TimeoutException("no window " + name);
    }

    static void Click(string name)
    {
        // Clicking 5,5 from the window's corner hits small controls such as buttons and the terms
        // box.
        Xdotool("mousemove --window " + Window(name) + " 5 5 click 1");
        Thread.Sleep(300);
    }

    static string Xdotool(string arguments)
    {
        // Output is read before WaitForExit so a full redirected pipe cannot stall xdotool.
        Process p = LicenceServer.Run("xdotool", arguments);
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return output;
    }
}
