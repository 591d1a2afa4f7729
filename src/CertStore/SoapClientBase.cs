namespace CertStore
{
	/// <summary>The SOAP client under the engines' common base: SoapEnvelopeBuilder plus the response check.</summary>
	internal class SoapClientBase : SoapEnvelopeBuilder
	{
		public SoapClientBase(object owner, object options) : base(owner, options)
		{
		}

		// text of the current node (whatever the body format)
		public string GetXText()
		{
			return reader.GetXText();
		}

		/// <summary>A fault was raised while the response was parsed; what is left to catch is an empty answer.</summary>
		public void ValidateResponse()
		{
			if (GetTransferredData().Length == 0)
				throw new CertException(201, "The server returned no SOAP response.");
		}
	}
}
