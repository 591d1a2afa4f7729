/*
 * Holds the data passed to event handlers, with one EventArgs subclass per kind of event. Each
 * class keeps its values in internal fields that code in the same assembly fills before a handler
 * sees the object. Its public properties return those fields unchanged, so handlers mostly just
 * read them. The exception is Accept on the server-authentication arguments, which a handler can
 * set so its decision travels back through the same object to the code that raised the event.
 * CertEncoded is the only computed property: it decodes the raw certificate bytes with the Charset
 * field each time it is read.
 */
using System;
using System.IO;
using System.ComponentModel;
using CertStore;

namespace nsoftware.InSP
{
	#region ColumnEventArgs
	public class SpsiteColumnEventArgs : EventArgs
	{
		/// <summary>
		/// Every class here has a Charset field, but within this file only CertEncoded in the
		/// server-authentication arguments reads it.
		/// </summary>
		internal string Charset = null;
		internal string _ColumnType = null;
		internal string _Name = null;
		internal string _DisplayName = null;
		/// <summary>
		/// Defaults to false, so a column reads as not required unless the field is set.
		/// </summary>
		internal bool _IsRequired = false;
		internal string _ColumnName = null;
	
		public string ColumnType {get { return _ColumnType; } }
		public string Name {get { return _Name; } }
		public string DisplayName {get { return _DisplayName; } }
		public bool IsRequired {get { return _IsRequired; } }
		public string ColumnName {get { return _ColumnName; } }
	}
	#endregion

	#region ContentTypeEventArgs
	public class SpsiteContentTypeEventArgs : EventArgs
	{
		internal string Charset = null;
		internal string _Id = null;
		internal string _Name = null;
		internal string _Group = null;
		internal string _Description = null;
		internal string _Version = null;
	
		public string Id {get { return _Id; } }
		public string Name {get { return _Name; } }
		public string Group {get { return _Group; } }
		public string Description {get { return _Description; } }
		public string Version {get { return _Version; } }
	}
	#endregion

	#region DocumentLibraryEventArgs
	public class SpsiteDocumentLibraryEventArgs : EventArgs
	{
		internal string Charset = null;
		internal string _Title = null;
		internal string _Description = null;
		/// <summary>
		/// Created and Modified are kept as raw strings and are not parsed here, so a handler that
		/// needs dates must parse them itself.
		/// </summary>
		internal string _Created = null;
		internal string _Modified = null;
		/// <summary>
		/// Starts at 0, so an unset count reads the same as an empty library.
		/// </summary>
		internal int _ItemCount = 0;
	
		public string Title {get { return _Title; } }
		public string Description {get { return _Description; } }
		public string Created {get { return _Created; } }
		public string Modified {get { return _Modified; } }
		public int ItemCount {get { return _ItemCount; } }
	}
	#endregion

	#region ErrorEventArgs
	public class SpsiteErrorEventArgs : EventArgs
	{
		internal string Charset = null;
		/// <summary>
		/// Starts at 0, so an error whose code was never set shows 0.
		/// </summary>
		internal int _ErrorCode = 0;
		internal string _Description = null;
	
		public int ErrorCode {get { return _ErrorCode; } }
		public string Description {get { return _Description; } }
	}
	#endregion

	#region ListEventArgs
	public class SpsiteListEventArgs : EventArgs
	{
		internal string Charset = null;
		internal string _Id = null;
		/// <summary>
		/// ListType and ListBaseType pass through as plain integers and are not mapped to named
		/// values here.
		/// </summary>
		internal int _ListType = 0;
		internal int _ListBaseType = 0;
		internal string _Title = null;
		internal string _Description = null;
		internal string _Created = null;
		internal string _Modified = null;
		internal int _ItemCount = 0;
		internal string _ViewURL = null;
	
		public string Id {get { return _Id; } }
		public int ListType {get { return _ListType; } }
		public int ListBaseType {get { return _ListBaseType; } }
		public string Title {get { return _Title; } }
		public string Description {get { return _Description; } }
		public string Created {get { return _Created; } }
		public string Modified {get { return _Modified; } }
		public int ItemCount {get { return _ItemCount; } }
		public string ViewURL {get { return _ViewURL; } }
	}
	#endregion

	#region SSLServerAuthenticationEventArgs
	public class SpsiteSSLServerAuthenticationEventArgs : EventArgs
	{
		internal string Charset = null;
		/// <summary>
		/// Holds the raw certificate bytes, and CertEncodedB returns this same array. CertEncoded
		/// is the textual form, produced from these bytes on demand.
		/// </summary>
		internal byte[] _CertEncodedB = null;
		internal string _CertSubject = null;
		internal string _CertIssuer = null;
		internal string _Status = null;
		/// <summary>
		/// Starts false, so the value read back after the handlers run stays false unless a handler
		/// sets Accept to true.
		/// </summary>
		internal bool _Accept = false;
	
		public byte[] CertEncodedB {get { return _CertEncodedB; } }
		public string CertEncoded {
			// Decodes on every access and does not cache the result, using whatever Charset holds
			// at that moment.
			get { return TextCodec.Decode(CertEncodedB, Charset); }
		}
		public string CertSubject {get { return _CertSubject; } }
		public string CertIssuer {get { return _CertIssuer; } }
		public string Status {get { return _Status; } }
		public bool Accept {
			get { return _Accept; }
			set { _Accept = value; }
		}
	}
	#endregion

	#region SSLStatusEventArgs
	public class SpsiteSSLStatusEventArgs : EventArgs
	{
		internal string Charset = null;
		internal string _Message = null;
	
		public string Message {get { return _Message; } }
	}
	#endregion

	#region SubSiteEventArgs
	public class SpsiteSubSiteEventArgs : EventArgs
	{
		internal string Charset = null;
		internal string _Title = null;
		internal string _URL = null;
	
		public string Title {get { return _Title; } }
		public string URL {get { return _URL; } }
	}
	#endregion

	#region TemplateEventArgs
	public class SpsiteTemplateEventArgs : EventArgs
	{
		internal string Charset = null;
		internal string _Name = null;
		internal string _DisplayName = null;
		internal string _TemplateId = null;
		internal string _Description = null;
	
		public string Name {get { return _Name; } }
		public string DisplayName {get { return _DisplayName; } }
		public string TemplateId {get { return _TemplateId; } }
		public string Description {get { return _Description; } }
	}
	#endregion
}
