using System;
using System.Net;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using Xunit;

public class GoFileProxyRouterTests
{
    private const string InternetSettings = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
    private const string PacUrl = "http://127.0.0.1:17891/proxy.pac";

    // Main is private; the program's own entry point is reached by reflection.
    private static void RunMain(params string[] args)
    {
        MethodInfo main = Type.GetType("GoFileProxyRouter, GoFileProxyRouter", true)
            .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
        main.Invoke(null, new object[] { args });
    }

    private static RegistryKey Settings()
    {
        return Registry.CurrentUser.CreateSubKey(InternetSettings);
    }

    private static bool ProxyEnabled()
    {
        using (RegistryKey key = Settings()) return Convert.ToInt32(key.GetValue("ProxyEnable")) != 0;
    }

    private static string Fetch(string path)
    {
        using (WebClient client = new WebClient())
        {
            client.Proxy = null;
            return client.DownloadString("http://127.0.0.1:17891" + path);
        }
    }

    private static string GofileRoute(string script)
    {
        int at = script.IndexOf("return \"", StringComparison.Ordinal) + 8;
        return script.Substring(at, script.IndexOf('"', at) - at);
    }

    // The steps share one process: Mono caches the registry store and sees a named mutex only
    // inside one process.
    [Fact]
    public void RestoreThenServeScriptThenFollowProxyPortThenRefuseSecondInstance()
    {
        using (RegistryKey key = Settings())
        {
            key.SetValue("ProxyEnable", 1, RegistryValueKind.DWord);
            key.SetValue("ProxyServer", "http=127.0.0.1:8080");
            key.SetValue("AutoConfigURL", "http://example.invalid/old.pac");
        }
        RunMain("--restore");
        Assert.False(ProxyEnabled());
        using (RegistryKey key = Settings())
        {
            Assert.Null(key.GetValue("AutoConfigURL"));
            Assert.Null(key.GetValue("ProxyServer"));
            key.SetValue("ProxyServer", "socks=127.0.0.1:1080;127.0.0.1:9999");
        }

        Thread router = new Thread(() => RunMain()) { IsBackground = true };
        router.Start();
        string script = null;
        for (int i = 0; i < 50 && script == null; i++)
        {
            try { script = Fetch("/any/path"); } catch (WebException) { Thread.Sleep(100); }
        }
        Assert.NotNull(script);
        Assert.Equal("DIRECT", GofileRoute(script));
        Assert.DoesNotContain("PROXY", script);
        using (RegistryKey key = Settings())
        {
            Assert.Equal(PacUrl, key.GetValue("AutoConfigURL"));
            key.SetValue("ProxyServer", "http=127.0.0.1:18080;https=127.0.0.1:18080");
            key.SetValue("ProxyEnable", 1, RegistryValueKind.DWord);
        }
        // The next pass turns the manual proxy off again.
        for (int i = 0; i < 60 && ProxyEnabled(); i++) Thread.Sleep(100);
        Assert.False(ProxyEnabled());
        script = Fetch("/proxy.pac");
        Assert.Equal("PROXY 127.0.0.1:18080; DIRECT", GofileRoute(script));
        Assert.Contains("dnsDomainIs(host, \".gofile.io\")", script);
        Assert.EndsWith("  return \"DIRECT\";\n}\n", script);

        Thread second = new Thread(() => RunMain());
        second.Start();
        Assert.True(second.Join(5000));
        using (RegistryKey key = Settings())
        {
            Assert.Equal(PacUrl, key.GetValue("AutoConfigURL"));
        }
    }
}
