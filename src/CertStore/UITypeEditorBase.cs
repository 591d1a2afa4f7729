/*
 * Base for the About property editors: GetEditStyle makes the designer open a modal editor, and
 * EditAbout shows the value's text in a message box.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace CertStore
{
	/// <summary>Base of the About property editors: shows the component's About text.</summary>
	public abstract class UITypeEditorBase : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		protected object EditAbout(int productId, ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			// A null value shows as empty text.
			MessageBox.Show(value == null ? "" : value.ToString(), "About");
			// Returning the same value leaves the property unchanged.
			return value;
		}
	}
}
