using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CertStore;

namespace nsoftware.InSP {
	/// <summary>
	/// UITypeEditor for About editor.
	/// </summary>
  [ComVisible(false)]
  public class AboutSpdocumentsTypeEditor : CertStore.UITypeEditorBase
	{
		override public Object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, Object value) {
			// 10 is the same product identifier used for every license call in Spdocuments.
			return EditAbout(10, context, provider, value);
		}
	}
}
