using System;
using System.ComponentModel;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using CertStore;
using nsoftware.InSP;

namespace nsoftware.InSP {
// SpsiteExtraValues is used by the runtime licensing.
internal sealed class SpsiteExtraValues : System.ComponentModel.LicenseProvider
{
  /// <summary>
  /// Returns null only when context is null; every other path returns a LicenseBlob, and only a
  /// runtime saved key yields one built from key bytes.
  /// </summary>
  public override System.ComponentModel.License GetLicense(System.ComponentModel.LicenseContext context, Type type, Object instance, bool allowExceptions)
  {
    int brand = 0;
    LicenseBlob license = null;
    String key = null;
    
    if (context == null)
      return null;
    
    if (context.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime)
    {
      key = null;
      try
      {
        key = context.GetSavedLicenseKey(type, null);
      }
      catch (SecurityException)
      {
        // Ignore any potential security problems here.
      }
      
      if (key != null)
      {
        // The key is encoded with the system default code page and given a trailing NUL before
        // wrapping.
        license = new LicenseBlob(System.Text.Encoding.Default.GetBytes(key + "\0"));
        // Assumes the licensed instance is an Spsite; any other type makes this cast throw.
        Spsite obj = (Spsite)instance;
        obj.RuntimeLicense = key;
      }
      
      if (license != null)
        return license;
    }
    
    // Reached at design time, or at runtime when no saved key was found.
    if (license == null)
    {
      key = null;
      try
      {
        // A resolved key is saved into the context so a later runtime lookup can find it.
        key = LicenseHelper.GetLicenseKey(12, type, ref brand);
      }
      catch (Exception)
      {
        // Ignore any problems that occur while resolving the key.
      }
      
      if (key != null)
      {
        context.SetSavedLicenseKey(type, key);
      }
    }
    
    // Whether or not a key was resolved here, the result carries no key bytes.
    return new LicenseBlob(null);
  }
}
}
