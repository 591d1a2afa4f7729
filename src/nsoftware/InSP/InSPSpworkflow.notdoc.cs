using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Security;
using System.Windows.Forms;

using CertStore;

namespace nsoftware.InSP {
    /// <summary>
    /// Supplies licenses for Spworkflow through its LicenseProvider attribute.
    /// </summary>
    internal sealed class SpworkflowExtraValues : LicenseProvider {

      /// <param name="context">A <see cref="System.ComponentModel.LicenseContext" /> that specifies where you can use the licensed object. </param>
      /// <param name="type">A <see cref="System.Type" /> that represents the component requesting the license. </param>
      /// <param name="instance">An <see cref="System.Object" /> that requested the license, or null if no instance was specified in the first place. </param>
      /// <param name="allowExceptions">true if a <see cref="System.ComponentModel.LicenseException" /> should be thrown when the component cannot be granted a license; otherwise, false.</param>
      /// <returns>A valid <see cref="System.ComponentModel.License" />. </returns>
      public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
        int locationId = 0;
        CertStore.LicenseBlob lic = null;
        // A null context yields no license.
        if (null == context)
            return null; 
        
        /* Check if license.licx has priority. */
        if (context.UsageMode == LicenseUsageMode.Runtime) {
          string key = null;
          try {
            key = context.GetSavedLicenseKey(type, null);
          } catch (SecurityException) {
          }
          if (key != null) {
            // The key is stored NUL-terminated in the default encoding.
            lic = new CertStore.LicenseBlob(System.Text.Encoding.Default.GetBytes(key + "\x00"));
            Spworkflow c = (Spworkflow)instance;
            c.RuntimeLicense = key;
          }
          if (lic != null) {
            return lic; /* license.licx first. */
          }
        }
        // At design time, or at runtime with no saved key, a key found here is saved into the
        // context so it can be embedded for later runtime use.
        if (lic == null) {
          string key = null;
          try {
            key = CertStore.LicenseHelper.GetLicenseKey(15, type, ref locationId);
          } catch (System.Exception) {
          }
          if (key != null) {
            context.SetSavedLicenseKey(type, key);
          }
        }
        // The returned license carries no key.
        return new CertStore.LicenseBlob(null);
      }

    }
}
