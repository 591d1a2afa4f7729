using System;
using System.ComponentModel;
using CertStore;

namespace nsoftware.InSP {

[System.Runtime.InteropServices.ComVisible(false)]
public class AboutSpsiteTypeEditor : UITypeEditorBase
{
  public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
  {
    // All editing is delegated to the base helper with the same selector value used for key lookup
    // in SpsiteExtraValues.
    return EditAbout(12, context, provider, value);
  }
}

}
