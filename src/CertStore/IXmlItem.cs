namespace CertStore
{
	/// <summary>An item of the SOAP layer's XML model (attribute, namespace declaration, node, parameter).</summary>
	internal abstract class IXmlItem
	{
		public abstract object Clone();
	}
}
