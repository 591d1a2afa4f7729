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
  public class AboutSpworkflowTypeEditor : CertStore.UITypeEditorBase
	{
		override public Object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, Object value) {
			// 15 is the same product identifier used for every license call in Spworkflow.
			return EditAbout(15, context, provider, value);
		}
	}
}
