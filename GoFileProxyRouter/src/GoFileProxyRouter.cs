using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;

internal static class GoFileProxyRouter {
    private const int PacPort = 17891;
    private const string PacUrl = "http://127.0.0.1:17891/proxy.pac";
    private const string InternetSettings = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
    private static int _psiphonPort = 0;

    [DllImport("wininet.dll", SetLastError = true)]
    private static extern bool InternetSetOption(IntPtr hInternet, int option, IntPtr buffer, int length);

    private static void RefreshWinInet() {
        // WinINet option 39 announces that the settings changed and 37 makes running sessions
        // reload them. Without this, open browsers keep the old proxy until they restart.
        InternetSetOption(IntPtr.Zero, 39, IntPtr.Zero, 0);
        InternetSetOption(IntPtr.Zero, 37, IntPtr.Zero, 0);
    }

    private static int ReadPsiphonPort() {
        try {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(InternetSettings)) {
                string value = Convert.ToString(key == null ? null : key.GetValue("ProxyServer")) ?? "";
                Match m = Regex.Match(value, @"(?:^|;)(?:https|http)=127\.0\.0\.1:(\d+)(?:;|$)", RegexOptions.IgnoreCase);
                int port;
                if (m.Success && int.TryParse(m.Groups[1].Value, out port) && port > 0 && port <= 65535) return port;
            }
        } catch { }
        return 0;
    }

    private static void ApplySelectiveProxy() {
        int p = ReadPsiphonPort();
        // This keeps the last good port. Once this helper turns ProxyEnable off or RestoreDirect
        // deletes ProxyServer, a later read may return 0.
        if (p > 0) _psiphonPort = p;
        try {
            bool changed = false;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(InternetSettings)) {
                int enabled = Convert.ToInt32(key.GetValue("ProxyEnable", 0));
                string pac = Convert.ToString(key.GetValue("AutoConfigURL", "")) ?? "";
                // A manual proxy has to be off, or it would send every host through the proxy
                // instead of only the ones the script picks.
                if (enabled != 0) { key.SetValue("ProxyEnable", 0, RegistryValueKind.DWord); changed = true; }
                // Writes only when the value differs, so the two-second loop does not refresh
                // WinInet every pass.
                if (!string.Equals(pac, PacUrl, StringComparison.OrdinalIgnoreCase)) { key.SetValue("AutoConfigURL", PacUrl, RegistryValueKind.String); changed = true; }
            }
            if (changed) RefreshWinInet();
        } catch { }
    }

    private static void RestoreDirect() {
        try {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(InternetSettings)) {
                key.SetValue("ProxyEnable", 0, RegistryValueKind.DWord);
                key.DeleteValue("AutoConfigURL", false);
                key.DeleteValue("ProxyServer", false);
            }
            RefreshWinInet();
        } catch { }
    }

    private static string PacScript() {
        // With no known port, the script falls back to DIRECT, so gofile.io still loads without
        // the proxy.
        int p = (_psiphonPort > 0) ? _psiphonPort : ReadPsiphonPort();
        // "; DIRECT" lets the browser connect directly if the local proxy is not running.
        string proxy = (p > 0) ? "PROXY 127.0.0.1:" + p + "; DIRECT" : "DIRECT";
        return "function FindProxyForURL(url, host) {\n" +
               "  host = host.toLowerCase();\n" +
               "  if (host === \"gofile.io\" || dnsDomainIs(host, \".gofile.io\"))\n" +
               "    return \"" + proxy + "\";\n" +
               "  return \"DIRECT\";\n" +
               "}\n";
    }

    private static void HandleClient(object state) {
        using (TcpClient client = (TcpClient)state) {
            try {
                client.ReceiveTimeout = 3000;
                client.SendTimeout = 3000;
                using (NetworkStream stream = client.GetStream()) {
                    byte[] ignored = new byte[4096];
                    // Only one read is made and the request is discarded. Every path gets the same
                    // script.
                    stream.Read(ignored, 0, ignored.Length);
                    string body = PacScript();
                    byte[] bodyBytes = Encoding.ASCII.GetBytes(body);
                    string header = "HTTP/1.1 200 OK\r\n" +
                                    "Content-Type: application/x-ns-proxy-autoconfig\r\n" +
                                    "Cache-Control: no-cache, no-store, must-revalidate\r\n" +
                                    "Pragma: no-cache\r\n" +
                                    "Expires: 0\r\n" +
                                    "Content-Length: " + bodyBytes.Length + "\r\n" +
                                    "Connection: close\r\n\r\n";
                    byte[] headerBytes = Encoding.ASCII.GetBytes(header);
                    stream.Write(headerBytes, 0, headerBytes.Length);
                    stream.Write(bodyBytes, 0, bodyBytes.Length);
                    stream.Flush();
                }
            } catch { }
        }
    }

    [STAThread]
    private static void Main(string[] args) {
        if (args.Length > 0 && string.Equals(args[0], "--restore", StringComparison.OrdinalIgnoreCase)) {
            RestoreDirect();
            return;
        }
        bool createdNew;
        // A second instance would fail to bind the port and would restore direct settings on exit,
        // so it returns at once.
        using (Mutex mutex = new Mutex(true, @"Local\GoFileProxyRouter", out createdNew)) {
            if (!createdNew) return;
            TcpListener listener = new TcpListener(IPAddress.Loopback, PacPort);
            try {
                listener.Start(20);
                ApplySelectiveProxy();
                while (true) {
                    // Reapplying every pass (roughly every two seconds) undoes other programs that
                    // change the proxy settings.
                    ApplySelectiveProxy();
                    DateTime until = DateTime.UtcNow.AddSeconds(2);
                    while (DateTime.UtcNow < until) {
                        if (listener.Pending()) {
                            TcpClient c = listener.AcceptTcpClient();
                            ThreadPool.QueueUserWorkItem(HandleClient, c);
                        } else {
                            Thread.Sleep(50);
                        }
                    }
                }
            } finally {
                listener.Stop();
                // Exiting by an exception always clears the PAC URL, so traffic is not left
                // pointed at a port with no listener.
                RestoreDirect();
            }
        }
    }
}
