using System;
using Microsoft.Win32;

namespace CertStore
{
  /// <summary>
  /// The HTTP proxy: server, port, auth scheme (0 Basic, 1 Digest, 2 Proprietary, 3 None, 4 NTLM,
  /// 5 Negotiate), SSL use (0 automatic, 1 always, 2 never, 3 tunnel) and credentials.
  /// </summary>
  internal class ProxySettings
  {
    public string authorization = ""; // Proxy-Authorization value for the request
    private string server = "";
    private int port = 80;
    private int authScheme;
    private int sslType;
    private bool autoDetect;
    private string user = "";
    private string password = "";

    public string GetServer() { return server; }
    public void SetServer(string value) { server = value == null ? "" : value; }
    public int GetPort() { return port; }
    public void SetPort(int value) { port = value; }
    public int GetAuthScheme() { return authScheme; }
    public void SetAuthScheme(int value) { authScheme = value; }
    public int GetSslType() { return sslType; }
    public void SetSslType(int value) { sslType = value; }
    public string GetUser() { return user; }
    public void SetUser(string value) { user = value == null ? "" : value; }
    public string GetPassword() { return password; }
    public void SetPassword(string value) { password = value == null ? "" : value; }
    public string GetAuthorization() { return authorization; }
    public void SetAuthorization(string value) { authorization = value == null ? "" : value; }
    // take the proxy from the system settings
    public bool GetAutoDetect() { return autoDetect; }
    public void SetAutoDetect(bool value) { autoDetect = value; }

    // SSL use for a scheme, resolved to 1 always, 2 never or 3 tunnel
    public int ResolveSslType(bool https)
    {
      return sslType != 0 ? sslType : https ? 3 : 2;
    }

    // the system proxy list kept under the key, as "host:port" or "scheme=host:port;..."
    public bool HasSystemProxy(string key)
    {
      return GetSystemProxy(key).Length > 0;
    }

    public string GetSystemProxy(string key)
    {
      try
      {
        using (RegistryKey settings = Registry.CurrentUser.OpenSubKey(key))
          if (settings != null && Convert.ToInt32(settings.GetValue("ProxyEnable", 0)) != 0)
            return Convert.ToString(settings.GetValue("ProxyServer", ""));
      }
      catch (Exception ex) when (ex is System.Security.SecurityException || ex is UnauthorizedAccessException || ex is System.IO.IOException || ex is FormatException || ex is InvalidCastException)
      {
      }
      return "";
    }
  }

  /// <summary>
  /// The firewall: type (0 none, 1 tunnel, 2 SOCKS4, 3 SOCKS5, 4 tunnel with NTLM, 5 tunnel with
  /// Negotiate), host, port and credentials. A getter and its setter have different names.
  /// </summary>
  internal class FirewallSettings
  {
    private string host = "";
    private int port;
    private int type;
    private string user = "";
    private string password = "";
    private bool autoDetect;

    public string GetHost() { return host; }
    public void SetHost(string value) { host = value == null ? "" : value; }
    public int GetPort() { return port; }
    public void SetPort(int value) { port = value; }
    public int GetFirewallType() { return type; }
    public void SetFirewallType(int value) { type = value; }
    public string GetUser() { return user; }
    public void SetUser(string value) { user = value == null ? "" : value; }
    public string GetPassword() { return password; }
    public void SetPassword(string value) { password = value == null ? "" : value; }
    public bool GetAutoDetect() { return autoDetect; }
    public void SetAutoDetect(bool value) { autoDetect = value; }

    // A tunnel opens and closes with the connection it carries, so none is left open on its own.
    public bool IsTunnelOpen()
    {
      return false;
    }
  }

  internal class ChannelProxy
  {
  }
}
