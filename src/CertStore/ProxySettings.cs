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
    public string V = ""; // Proxy-Authorization value for the request
    private string server = "";
    private int port = 80;
    private int authScheme;
    private int sslType;
    private bool autoDetect;
    private string user = "";
    private string password = "";

    public string NW() { return server; }
    public void NW(string value) { server = value == null ? "" : value; }
    public int NH() { return port; }
    public void NH(int value) { port = value; }
    public int NB() { return authScheme; }
    public void NB(int value) { authScheme = value; }
    public int Nl() { return sslType; }
    public void Nl(int value) { sslType = value; }
    public string NJ() { return user; }
    public void NJ(string value) { user = value == null ? "" : value; }
    public string No() { return password; }
    public void No(string value) { password = value == null ? "" : value; }
    public string NK() { return V; }
    public void NK(string value) { V = value == null ? "" : value; }
    // take the proxy from the system settings
    public bool NS() { return autoDetect; }
    public void NS(bool value) { autoDetect = value; }

    // SSL use for a scheme, resolved to 1 always, 2 never or 3 tunnel
    public int NY(bool https)
    {
      return sslType != 0 ? sslType : https ? 3 : 2;
    }

    // the system proxy list kept under the key, as "host:port" or "scheme=host:port;..."
    public bool NZ(string key)
    {
      return IV(key).Length > 0;
    }

    public string IV(string key)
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

    public string W() { return host; }
    public void l(string value) { host = value == null ? "" : value; }
    public int J() { return port; }
    public void S(int value) { port = value; }
    public int S() { return type; }
    public void Z(int value) { type = value; }
    public string Z() { return user; }
    public void FV(string value) { user = value == null ? "" : value; }
    public string l() { return password; }
    public void J(string value) { password = value == null ? "" : value; }
    public bool FF() { return autoDetect; }
    public void FF(bool value) { autoDetect = value; }

    // A tunnel opens and closes with the connection it carries, so none is left open on its own.
    public bool FV()
    {
      return false;
    }
  }

  internal class ChannelProxy
  {
  }
}
