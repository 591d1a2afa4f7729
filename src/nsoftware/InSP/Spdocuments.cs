/*
 * A designer-ready component that wraps a CertStore.DocumentLibraryClient held in obj. Its
 * properties forward to the client's getters and setters, and any CertException is rethrown as an
 * InSP exception. Its public methods first pass a runtime-license gate (rtk_pass, rtk) and then
 * make one client call each. The client is given this instance, which implements its transfer and
 * SSL event interfaces, along with a shared lock object. The public Fire methods turn those
 * callbacks into .NET events, optionally marshalled through the InvokeThrough control. Handler
 * exceptions are routed to OnError and back to the client through ReportError, so a failing
 * handler never escapes into the client.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using CertStore;

namespace nsoftware.InSP {
	/// <summary>
	/// LicenseManager.Validate uses the provider named here whenever the constructor has no
	/// explicit key and no prior verification; OnVersion is the event the designer wires up on
	/// double-click.
	/// </summary>
	[LicenseProvider(typeof(SpdocumentsExtraValues))]
	[DefaultEvent("OnVersion")]
	public class Spdocuments : Component, CertStore.ITransferEvents, CertStore.ISslEventSink {

		#region Member Variables

		/// <summary>
		/// The single client that every property, method and Fire helper goes through. It is
		/// assigned once in the constructor and disposed in MyDispose, and stays null if its own
		/// constructor throws the CertException that the constructor swallows.
		/// </summary>
		private CertStore.DocumentLibraryClient obj;
		/// <summary>
		/// The lock object shared with the client at construction. The Fire helpers hold it while
		/// they wait for a marshalled handler, and SyncRoot exposes the client's sync root, which
		/// is a separate accessor.
		/// </summary>
		private object syncObj;
		/// <summary>
		/// Runtime key supplied to the constructor or RuntimeLicense. It is the key
		/// ValidateRuntimeKey checks on the first gated call when the constructor did not already
		/// set rtk_pass, and it may be null there.
		/// </summary>
		private string rtk;

		/// <summary>
		/// License object returned by LicenseManager.Validate on the non-web path. It is kept out
		/// of serialization and released and cleared by MyDispose.
		/// </summary>
		[NonSerialized]
		private License lob;

		/// <summary>
		/// Backing delegates for the public events, combined and removed under a synchronized lock
		/// on this instance. A null field means no subscribers, and each Fire helper returns at
		/// once in that case.
		/// </summary>
		private OnConnectedHandler connectedHandler;
		private OnDisconnectedHandler disconnectedHandler;
		private OnDocumentHandler documentHandler;
		private OnEndTransferHandler endTransferHandler;
		private OnErrorHandler errorHandler;
		private OnSSLServerAuthenticationHandler sslServerAuthenticationHandler;
		private OnSSLStatusHandler sslStatusHandler;
		private OnStartTransferHandler startTransferHandler;
		private OnTransferHandler transferHandler;
		private OnVersionHandler versionHandler;

		/// <summary>
		/// Control used to marshal handler calls onto its thread. When it is null, handlers run on
		/// whatever thread calls the Fire helper.
		/// </summary>
		private Control invoker;

		/// <summary>
		/// Key passed to LicenseManager.LockContext and UnlockContext. It is static so every
		/// instance uses the same key when it swaps the process-wide license context.
		/// </summary>
		private static readonly object licenseManagerLock = new object();

		#endregion

		#region Constructors and Finalizer

		/// <summary>
		/// Always returns null as written, so GetHttpContext is null and the constructor's
		/// web-runtime validation branch is not taken.
		/// </summary>
		private static object GetHttpContextBase() {
			return null;
		}

		/// <summary>
		/// Turns any exception from the context lookup into null, so the constructor falls through
		/// to ordinary LicenseManager validation instead of failing.
		/// </summary>
		private static object GetHttpContext() {
			try {
				return GetHttpContextBase();
			}
			catch {
				return null;
			}
		}

		/// <summary>
		/// Chains to the full constructor with no container and no runtime key, so licensing goes
		/// through LicenseManager.
		/// </summary>
		public Spdocuments() : this(null, null)
		{}

		/// <summary>
		/// Chains with an explicit runtime key and no container, so validation goes through
		/// ValidateRuntimeKey instead of LicenseManager.
		/// </summary>
		public Spdocuments(string rtk) : this(null, rtk)
		{}

		/// <summary>
		/// Designer constructor: registers with the container and leaves the runtime key null.
		/// </summary>
		public Spdocuments(System.ComponentModel.IContainer container) : this(container, null)
		{}

		/// <summary>
		/// Set once licensing has been accepted. Every gated method checks it and validates rtk on
		/// the first call while it is still false.
		/// </summary>
		bool rtk_pass = false;
		/// <summary>
		/// Builds and configures the client first and then runs one of three licensing paths. A
		/// failing ValidateRuntimeKey or LicenseManager.Validate throws out of the constructor,
		/// except on the web branch, which swallows its errors.
		/// </summary>
		public Spdocuments(System.ComponentModel.IContainer container, string rtk)
		{
			LicenseContext validationContext;

			#region MobileTrap
			// Adding to the container first lets the container dispose this component even if
			// licensing below throws.
			if (container != null) container.Add(this);
			#endregion
			try {
				// The lock must exist before the client is built, because the client receives it
				// as a constructor argument.
				syncObj = new object();
				obj = new CertStore.DocumentLibraryClient(this, syncObj);
				// These defaults (NTLM, empty strings, a 60-second timeout) match the DefaultValue
				// attributes on AuthScheme, DocumentLibrary, LocalFile, Password, Timeout, URL and
				// User, so the designer does not serialize untouched properties.
				obj.SetAuthScheme((int) SpdocumentsAuthSchemes.authNtlm);
				obj.SetLibrary("");
				obj.SetRemoteFilename("");
                obj.SetPassword("");
				obj.SetTimeout(60);
                obj.SetServerUrl("");
                obj.SetUsername("");
			}
			catch (CertStore.CertException) {}
			// An earlier verification reported by the config source skips all key checks, and
			// every gated method then calls straight through.
			if (CertStore.IConfigSource.IsLicenseVerified()) { rtk_pass = true; }
			else
			{
			// An explicit key is stored for later use by RuntimeLicense and checked immediately.
			// If the check throws, the exception leaves the constructor and rtk_pass is never set.
			if (rtk != null) {
				this.rtk = rtk;
				CertStore.LicenseHelper.ValidateRuntimeKey(10, typeof(nsoftware.InSP.Spdocuments), rtk);
				rtk_pass = true;
			}
			else {
				// This branch runs only with an HTTP context in runtime mode. Otherwise the
				// unnumbered else calls LicenseManager.Validate directly and keeps the returned
				// License in lob for disposal.
				if ((GetHttpContext() != null) && (LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime)) {
					// LicenseManager.CurrentContext is process-wide, so swapping it is serialized
					// across threads by locking on the LicenseManager type.
					lock(typeof(LicenseManager)) {
						// Saved so the finally block can restore the caller's context whatever
						// Validate does.
						validationContext = LicenseManager.CurrentContext;
						try
						{
							// The context has to be replaced before LockContext, because a locked
							// context cannot be changed until it is unlocked with the same key.
							LicenseManager.CurrentContext = new CertStore.RuntimeLicenseContext();
							LicenseManager.LockContext(licenseManagerLock);
							// The License returned here is not kept, and a failure is swallowed,
							// which leaves rtk_pass false so the first gated method validates rtk.
							LicenseManager.Validate(typeof(nsoftware.InSP.Spdocuments), this);
						}
						catch (Exception) {}
						finally
						{
							// Unlock must come before the restore below, since CurrentContext
							// cannot be assigned while locked.
							LicenseManager.UnlockContext(licenseManagerLock);
							LicenseManager.CurrentContext = validationContext;
						}
					}
				}
				else this.lob = LicenseManager.Validate(typeof(nsoftware.InSP.Spdocuments), this);
			}
			}}

		/// <summary>
		/// Called only from Dispose(bool). Releases the license before the client. lob is cleared
		/// so a repeated call does not dispose it twice, and the null check on obj covers a client
		/// that failed to construct.
		/// </summary>
		private void MyDispose() {
			if (lob != null) {
				lob.Dispose();
				lob = null;
			}
			if (obj != null) obj.Dispose();
	

		}

		#endregion

		#region Design-Time Attributes
		/// <summary>
		/// Hidden from the property grid but serialized as content. Its getter falls back to a key
		/// derived by LicenseHelper when none was set.
		/// </summary>
		[Category("SPDocuments")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Runtime license key (derived automatically from the development license).")]
		[DefaultValue("")]
		[Browsable(false)]
		public string RuntimeLicense {
			// Returns the cached key when it is non-empty. Otherwise it asks LicenseHelper, caches
			// the result and returns "" instead of null; lookup failures are swallowed and the
			// returned status is not inspected.
			get {
				if (rtk != null && rtk.Length > 0) return rtk;
				try
				{
					int status = 0;
					this.rtk = (string)CertStore.LicenseHelper.GetLicenseKey(10, typeof(nsoftware.InSP.Spdocuments), ref status);
				}
				catch (Exception) {}
				return (rtk == null)? "" : rtk;
			}
			// Null or empty input leaves the current key unchanged, and "-" clears it. For
			// example, assigning "-" first stores "-" through the length check and then sets rtk
			// to null, so the next get asks LicenseHelper again.
			set
			{
				if (value != null && value.Length > 0) this.rtk = value;
				if (value == "-") this.rtk = null;
			}
		}

		/// <summary>
		/// The finally block makes base.Dispose run, which removes the component from its site and
		/// raises Disposed, even if releasing the license or client throws.
		/// </summary>
		protected override void Dispose(bool disposing) {
			try { MyDispose(); }
			finally { base.Dispose(disposing); }
		}
		#region Events

		/// <summary>
		/// Display-only property. The getter returns a fixed string and the setter discards writes,
		/// so serialized values have no effect.
		/// </summary>
		[Editor(typeof(AboutSpdocumentsTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[ParenthesizePropertyName(true)]
		[DefaultValue("SharePoint Integrator V4 - www.vendor.example")]
		[Description("Information about the component. Click to visit the product web page.")]
		public string About {
			get { return "SharePoint Integrator V4 [Build 4972]"; }
			set { }
		}

		/// <summary>
		/// Fired immediately after a connection completes (or fails).
		/// </summary>
		[Description("Fired immediately after a connection completes (or fails).")]
		public event OnConnectedHandler OnConnected { [MethodImpl(MethodImplOptions.Synchronized)] add{connectedHandler = (OnConnectedHandler) MulticastDelegate.Combine(connectedHandler, value);} [MethodImpl(MethodImplOptions.Synchronized)] remove{connectedHandler = (OnConnectedHandler) MulticastDelegate.Remove(connectedHandler, value);}}

		/// <summary>
		/// Fired when a connection is closed.
		/// </summary>
		[Description("Fired when a connection is closed.")]
		public event OnDisconnectedHandler OnDisconnected { [MethodImpl(MethodImplOptions.Synchronized)] add{disconnectedHandler = (OnDisconnectedHandler) MulticastDelegate.Combine(disconnectedHandler, value);} [MethodImpl(MethodImplOptions.Synchronized)] remove{disconnectedHandler = (OnDisconnectedHandler) MulticastDelegate.Remove(disconnectedHandler, value);}}

		/// <summary>
		/// Fired for each document.
		/// </summary>
		[Description("Fired for each document.")]
		public event OnDocumentHandler OnDocument { [MethodImpl(MethodImplOptions.Synchronized)] add{documentHandler = (OnDocumentHandler) MulticastDelegate.Combine(documentHandler, value);} [MethodImpl(MethodImplOptions.Synchronized)] remove{documentHandler = (OnDocumentHandler) MulticastDelegate.Remove(documentHandler, value);}}

		/// <summary>
		/// Fired when a document finishes transferring.
		/// </summary>
		[Description("Fired when a document finishes transferring.")]
		public event OnEndTransferHandler OnEndTransfer { [MethodImpl(MethodImplOptions.Synchronized)] add{endTransferHandler = (OnEndTransferHandler) MulticastDelegate.Combine(endTransferHandler, value);} [MethodImpl(MethodImplOptions.Synchronized)] remove{endTransferHandler = (OnEndTransferHandler) MulticastDelegate.Remove(endTransferHandler, value);}}

		/// <summary>
		/// Information about errors during data delivery.
		/// </summary>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError { [MethodImpl(MethodImplOptions.Synchronized)] add{errorHandler = (OnErrorHandler) MulticastDelegate.Combine(errorHandler, value);} [MethodImpl(MethodImplOptions.Synchronized)] remove{errorHandler = (OnErrorHandler) MulticastDelegate.Remove(errorHandler, value);}}

		/// <summary>
		/// Fired after the server presents its certificate to the client.
		/// </summary>
		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication { [MethodImpl(MethodImplOptions.Synchronized)] add{sslServerAuthenticationHandler = (OnSSLServerAuthenticationHandler) MulticastDelegate.Combine(sslServerAuthenticationHandler, value);} [MethodImpl(MethodImplOptions.Synchronized)] remove{sslServerAuthenticationHandler = (OnSSLServerAuthenticationHandler) MulticastDelegate.Remove(sslServerAuthenticationHandler, value);}}

		/// <summary>
		/// Shows the progress of the secure connection.
		/// </summary>
		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus { [MethodImpl(MethodImplOptions.Synchronized)] add{sslStatusHandler = (OnSSLStatusHandler) MulticastDelegate.Combine(sslStatusHandler, value);} [MethodImpl(MethodImplOptions.Synchronized)] remove{sslStatusHandler = (OnSSLStatusHandler) MulticastDelegate.Remove(sslStatusHandler, value);}}

		/// <summary>
		/// Fired when a document starts transferring (after the headers).
		/// </summary>
		[Description("Fired when a document starts transferring (after the headers).")]
		public event OnStartTransferHandler OnStartTransfer { [MethodImpl(MethodImplOptions.Synchronized)] add{startTransferHandler = (OnStartTransferHandler) MulticastDelegate.Combine(startTransferHandler, value);} [MethodImpl(MethodImplOptions.Synchronized)] remove{startTransferHandler = (OnStartTransferHandler) MulticastDelegate.Remove(startTransferHandler, value);}}

		/// <summary>
		/// Fired while a document transfers (delivers document).
		/// </summary>
		[Description("Fired while a document transfers (delivers document).")]
		public event OnTransferHandler OnTransfer { [MethodImpl(MethodImplOptions.Synchronized)] add{transferHandler = (OnTransferHandler) MulticastDelegate.Combine(transferHandler, value);} [MethodImpl(MethodImplOptions.Synchronized)] remove{transferHandler = (OnTransferHandler) MulticastDelegate.Remove(transferHandler, value);}}

		/// <summary>
		/// Fired for each version.
		/// </summary>
		[Description("Fired for each version.")]
		public event OnVersionHandler OnVersion { [MethodImpl(MethodImplOptions.Synchronized)] add{versionHandler = (OnVersionHandler) MulticastDelegate.Combine(versionHandler, value);} [MethodImpl(MethodImplOptions.Synchronized)] remove{versionHandler = (OnVersionHandler) MulticastDelegate.Remove(versionHandler, value);}}
		#endregion
		#endregion

		/// <summary>
		/// If set to a valid Control, all event calls are synchronized through it.
		/// </summary>
		[Description("If set to a valid Control, all event calls are synchronized through it.")]
		[DefaultValue(null)]
		[Browsable(true)]
		public Control InvokeThrough { get { return invoker; } set { invoker = value; } }

		/// <summary>
		/// Gets or sets an object that can be used to synchronize access to this component.
		/// </summary>
		[Browsable(false)]
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public object SyncRoot { get { return obj.GetSyncRoot(); } set { obj.SetSyncRoot(value); } }

		#region Runtime Properties

		/// <summary>
		/// A set of properties related to firewall access.
		/// </summary>
		[Category("SPDocuments")]
		[Description("A set of properties related to firewall access.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		public Firewall Firewall {
			// A new Firewall wrapper is built around the client's settings on every read; null
			// from the client stays null.
			get {
				try {
					CertStore.FirewallSettings val = obj.GetFirewall();
					return (val != null)? new Firewall(val) : null;
				}
				catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
			}
			// Hands the client the wrapped settings object, or null when null is assigned.
			set {
				try { obj.SetFirewall((value != null)? value.Unwrap() : null); } 
				catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
			}
		}
		/// <summary>
		/// Designer serialization hook found by naming convention. It reads the getter, so a client
		/// failure surfaces here as InSPSpdocumentsException.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() { return (this.Firewall != null); }


		/// <summary>
		/// A set of properties related to proxy access.
		/// </summary>
		[Category("SPDocuments")]
		[Browsable(true)]
		[Description("A set of properties related to proxy access.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Proxy Proxy {
			get {
				try {
					// The read goes through the client's HttpRequestClient view, while the setter
					// below calls the client directly; a new Proxy wrapper is built on each read.
					CertStore.ProxySettings val = ((CertStore.HttpRequestClient) obj).GetProxySettings();
					return (val != null)? new Proxy(val) : null;
				}
				catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
			}
			// Null is passed straight through to the client, and any other value is unwrapped to
			// its client-side settings.
			set {
				try { obj.SetProxySettings((value != null)? value.Unwrap() : null); } 
				catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
			}
		}
		/// <summary>
		/// Serialized only when the client reports proxy settings; reading them can throw the
		/// wrapped exception.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() { return (this.Proxy != null); }


		/// <summary>
		/// Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
		/// </summary>
		[Category("SPDocuments")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		public Certificate SSLAcceptServerCert {
			// Each read wraps the client's certificate data in a new Certificate, or returns null
			// when none is set.
			get {
				try {
					CertStore.CertificateData val = obj.GetSslAcceptServerCert();
					return (val != null)? new Certificate(val) : null;
				}
				catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
			}
			// Assigning null passes null to the client; any other certificate is unwrapped first.
			set {
				try { obj.SetSslAcceptServerCert((value != null)? value.Unwrap() : null); } 
				catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
			}
		}
		/// <summary>
		/// Serialized only while a certificate is set.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() { return (SSLAcceptServerCert != null); }


		/// <summary>
		/// The certificate to be used during SSL negotiation.
		/// </summary>
		[Category("SPDocuments")]
		[Browsable(true)]
		[Description("The certificate to be used during SSL negotiation.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public Certificate SSLCert {
			// Same wrapping as SSLAcceptServerCert, for the client's own SSL certificate.
			get {
				try {
					CertStore.CertificateData val = obj.GetSslCert();
					return (val != null)? new Certificate(val) : null;
				}
				catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
			}
			// Unwraps the certificate for the client, and passes null through unchanged.
			set {
				try { obj.SetSslCert((value != null)? value.Unwrap() : null); } 
				catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
			}
		}
		/// <summary>
		/// Serialized only while a certificate is set.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() { return (SSLCert != null); }


		/// <summary>
		/// The server certificate for the last established connection.
		/// </summary>
		[Category("SPDocuments")]
		[Browsable(true)]
		[Description("The server certificate for the last established connection.")]
		[ReadOnly(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Certificate SSLServerCert {
			// Read-only: it has only a getter, and each read wraps whatever certificate the client
			// recorded.
			get {
				try {
					CertStore.CertificateData val = obj.GetSslServerCert();
					return (val != null)? new Certificate(val) : null;
				}
				catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
			}
		}
		/// <summary>
		/// Always false, so the designer never persists this runtime-only certificate.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() { return false; }


		/// <summary>
		/// A collection of document versions.
		/// </summary>
		[Description("A collection of document versions.")]
		[Browsable(true)]
		[Category("SPDocuments")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public SPVersionList Versions { get {
			// Builds a new SPVersionList over the client's list on each read. Unlike the other
			// properties, failures here surface as the base InSPException.
			try { return new SPVersionList(obj.GetVersionList(), true); }
			catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPException(ex); }
		}
		}

		/// <summary>
		/// The authentication scheme to be used while authenticating with the server.
		/// </summary>
		[Category("SPDocuments")]
		[DefaultValue(SpdocumentsAuthSchemes.authNtlm)]
		[Browsable(true)]
		[Description("The authentication scheme to be used while authenticating with the server.")]
		public SpdocumentsAuthSchemes AuthScheme { 
			// The stored int is cast back to the enum without range checking, so a value outside
			// the enum comes back as that raw number.
			get {
				try { return (SpdocumentsAuthSchemes)obj.GetAuthScheme(); }
				catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
			}
			// The enum is stored as its underlying int, which is also how the constructor sets the
			// NTLM default.
			set {
				try { obj.SetAuthScheme((int) value); }
				catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
			}
		}


		/// <summary>
		/// The name of the selected document library.
		/// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		[Category("SPDocuments")]
		[Description("The name of the selected document library.")]
		public string DocumentLibrary { 
			// Plain pass-through to the client's library name, defaulted to "" in the constructor.
			get {
				try { return obj.GetLibrary(); }
				catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
			}
			// The value goes to the client unchanged, null included; any CertException is wrapped.
			set {
				try { obj.SetLibrary(value); }
				catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
			}
		}


		/// <summary>
		/// The current status of the component.
		/// </summary>
		[Category("SPDocuments")]
		[ReadOnly(true)]
		[Description("The current status of the component.")]
		[DefaultValue(true)]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool Idle { 
			// Read-only, and read through the client's HttpRequestClient view. It is hidden from
			// serialization because it reflects live state.
			get {
				try { return ((CertStore.HttpRequestClient) obj).IsIdle(); }
				catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
			}
	}


		/// <summary>
		/// The path to a local file for downloading.
		/// </summary>
		[DefaultValue("")]
		[Description("The path to a local file for downloading.")]
		[Browsable(true)]
		[Category("SPDocuments")]
		public string LocalFile { 
			// Backed by the client's RemoteFilename accessors, which the constructor initializes
			// to "".
			get {
				try { return obj.GetRemoteFilename(); }
				catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
			}
			// Stores the value through SetRemoteFilename, so the getter returns it unchanged.
			set {
				try { obj.SetRemoteFilename(value); }
				catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
			}
		}


		/// <summary>
		/// The password to use for authentication.
		/// </summary>
		[DefaultValue("")]
		[Description("The password to use for authentication.")]
		[Category("SPDocuments")]
		[Browsable(true)]
		public string Password { 
			// Pass-through to the client's stored password, initialized to "".
			get {
				try { return obj.GetPassword(); }
				catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
			}
			// The value goes straight to the client, which owns any validation.
			set {
				try { obj.SetPassword(value); }
				catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
			}
		}


		/// <summary>
		/// A timeout for the component.
		/// </summary>
		[Browsable(true)]
		[DefaultValue(60)]
		[Category("SPDocuments")]
		[Description("A timeout for the component.")]
		public int Timeout { 
			// Read through the client's ITimeoutSettings view; the setter calls the client
			// directly. The constructor default is 60.
			get {
				try { return ((CertStore.ITimeoutSettings) obj).GetTimeout(); }
				catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
			}
			// No range check happens here, so zero or negative values go to the client unchanged.
			set {
				try { obj.SetTimeout(value); }
				catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
			}
		}


		/// <summary>
		/// The base URL for the site.
		/// </summary>
		[Category("SPDocuments")]
		[DefaultValue("")]
		[Description("The base URL for the site.")]
		[Browsable(true)]
		public string URL { 
			// Pass-through to the client's server URL, initialized to "".
			get {
				try { return obj.GetServerUrl(); }
				catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
			}
			// Stored unchanged on the client.
			set {
				try { obj.SetServerUrl(value); }
				catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
			}
		}


		/// <summary>
		/// The user account to use for authentication.
		/// </summary>
		[Browsable(true)]
		[Category("SPDocuments")]
		[Description("The user account to use for authentication.")]
		[DefaultValue("")]
		public string User { 
			// Pass-through to the client's username, initialized to "".
			get {
				try { return obj.GetUsername(); }
				catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
			}
			// Stored unchanged on the client.
			set {
				try { obj.SetUsername(value); }
				catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
			}
		}


		#endregion
		#region Methods

		/// <summary>
		/// Adds the specified file.
		/// </summary>
		public void Add(string remoteFile)
		{
			// License gate shared by every public method. On the first call with rtk_pass false it
			// validates rtk, which may be null. A throw leaves the flag false, so the next call
			// checks again; success is never rechecked. The method then forwards to PutDocument.
			if (!rtk_pass) { CertStore.LicenseHelper.ValidateRuntimeKey(10, typeof(nsoftware.InSP.Spdocuments), rtk); rtk_pass = true;
		}
			try { obj.PutDocument(remoteFile); }
			catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
		}


		/// <summary>
		/// Adds the specified folder.
		/// </summary>
		public void AddFolder(string folderName)
		{
			// Same license gate, then CreateFolder with the given name.
			if (!rtk_pass) { CertStore.LicenseHelper.ValidateRuntimeKey(10, typeof(nsoftware.InSP.Spdocuments), rtk); rtk_pass = true;
		}
			try { obj.CreateFolder(folderName); }
			catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
		}


		/// <summary>
		/// Checks in the specified file.
		/// </summary>
		public void CheckIn(string remoteFile, string comment)
		{
			// Same license gate, then CheckInDocument with both arguments passed unchanged.
			if (!rtk_pass) { CertStore.LicenseHelper.ValidateRuntimeKey(10, typeof(nsoftware.InSP.Spdocuments), rtk); rtk_pass = true;
		}
			try { obj.CheckInDocument(remoteFile, comment); }
			catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
		}


		/// <summary>
		/// Checks out the specified file.
		/// </summary>
		public void CheckOut(string remoteFile)
		{
			// Same license gate, then CheckOutDocument.
			if (!rtk_pass) { CertStore.LicenseHelper.ValidateRuntimeKey(10, typeof(nsoftware.InSP.Spdocuments), rtk); rtk_pass = true;
		}
			try { obj.CheckOutDocument(remoteFile); }
			catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
		}


		/// <summary>
		/// Sets or retrieves a configuration setting.
		/// </summary>
		public string Config(string configurationString)
		{
		// The license gate runs even before the NodeID shortcut below.
		if (!rtk_pass) { CertStore.LicenseHelper.ValidateRuntimeKey(10, typeof(nsoftware.InSP.Spdocuments), rtk); rtk_pass = true;
		}
			// "NodeID" is answered from ComponentInfo without consulting the client, and outside
			// the try, so an exception from it is not wrapped. Any other string goes to the
			// client's Config.
			if (configurationString == "NodeID") { return CertStore.ComponentInfo.GetNodeId(); }
			try { return obj.Config(configurationString); }
			catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
		}


		/// <summary>
		/// Copies the specified document to a specified document library.
		/// </summary>
		public void Copy(string documentName, string newDocumentLibrary, string newName)
		{
			// Same license gate, then CopyDocument with all three arguments in order.
			if (!rtk_pass) { CertStore.LicenseHelper.ValidateRuntimeKey(10, typeof(nsoftware.InSP.Spdocuments), rtk); rtk_pass = true;
		}
			try { obj.CopyDocument(documentName, newDocumentLibrary, newName); }
			catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
		}


		/// <summary>
		/// Deletes the specified resource.
		/// </summary>
		public void Delete(string remoteFile)
		{
			// Same license gate, then DeleteDocument.
			if (!rtk_pass) { CertStore.LicenseHelper.ValidateRuntimeKey(10, typeof(nsoftware.InSP.Spdocuments), rtk); rtk_pass = true;
		}
			try { obj.DeleteDocument(remoteFile); }
			catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
		}


		/// <summary>
		/// Discards the checkout of a document.
		/// </summary>
		public void DiscardCheckout(string remoteFile)
		{
			// Same license gate, then the client's UndoCheckOut.
			if (!rtk_pass) { CertStore.LicenseHelper.ValidateRuntimeKey(10, typeof(nsoftware.InSP.Spdocuments), rtk); rtk_pass = true;
		}
			try { obj.UndoCheckOut(remoteFile); }
			catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
		}


		/// <summary>
		/// Processes events from the internal message queue.
		/// </summary>
		public void DoEvents()
		{
			// Same license gate, then DoEvents through the client's ITimeoutSettings view.
			if (!rtk_pass) { CertStore.LicenseHelper.ValidateRuntimeKey(10, typeof(nsoftware.InSP.Spdocuments), rtk); rtk_pass = true;
		}
			try { ((CertStore.ITimeoutSettings) obj).DoEvents(); }
			catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
		}


		/// <summary>
		/// Get the specified file.
		/// </summary>
		public void Get(string remoteFile)
		{
			// Same license gate, then the client's UploadDocument with the remote path.
			if (!rtk_pass) { CertStore.LicenseHelper.ValidateRuntimeKey(10, typeof(nsoftware.InSP.Spdocuments), rtk); rtk_pass = true;
		}
			try { obj.UploadDocument(remoteFile); }
			catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
		}


		/// <summary>
		/// Gets the SharePoint ID of the specified file.
		/// </summary>
		public string GetId(string remoteFile)
		{
			// Same license gate; returns whatever the client's GetDocumentId produces.
			if (!rtk_pass) { CertStore.LicenseHelper.ValidateRuntimeKey(10, typeof(nsoftware.InSP.Spdocuments), rtk); rtk_pass = true;
		}
			try { return obj.GetDocumentId(remoteFile); }
			catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
		}


		/// <summary>
		/// Retrieves the value of the specified SharePoint property.
		/// </summary>
		public string GetXAttribute(string xpath)
		{
			// Same license gate; the XPath goes to the client's ExtractResponse, and its string
			// result is returned as is.
			if (!rtk_pass) { CertStore.LicenseHelper.ValidateRuntimeKey(10, typeof(nsoftware.InSP.Spdocuments), rtk); rtk_pass = true;
		}
			try { return obj.ExtractResponse(xpath); }
			catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
		}


		/// <summary>
		/// Interrupt the current method.
		/// </summary>
		public void Interrupt()
		{
			// Same license gate, then the client's Interrupt. The gate can throw before the
			// interrupt is reached.
			if (!rtk_pass) { CertStore.LicenseHelper.ValidateRuntimeKey(10, typeof(nsoftware.InSP.Spdocuments), rtk); rtk_pass = true;
		}
			try { obj.Interrupt(); }
			catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
		}


		/// <summary>
		/// Return the contents of the specified location.
		/// </summary>
		public void List()
		{
			// Same license gate, then the client's LoadItems; nothing is returned here.
			if (!rtk_pass) { CertStore.LicenseHelper.ValidateRuntimeKey(10, typeof(nsoftware.InSP.Spdocuments), rtk); rtk_pass = true;
		}
			try { obj.LoadItems(); }
			catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
		}


		/// <summary>
		/// Lists the version history for the given file.
		/// </summary>
		public void ListVersions(string fileName)
		{
			// Same license gate, then LoadVersions for the given file.
			if (!rtk_pass) { CertStore.LicenseHelper.ValidateRuntimeKey(10, typeof(nsoftware.InSP.Spdocuments), rtk); rtk_pass = true;
		}
			try { obj.LoadVersions(fileName); }
			catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
		}


		/// <summary>
		/// Moves the specified document to the specified document library.
		/// </summary>
		public void Move(string documentName, string newDocumentLibrary, string newName)
		{
			// Same license gate, then the client's three-argument RenameDocument with the
			// arguments in order.
			if (!rtk_pass) { CertStore.LicenseHelper.ValidateRuntimeKey(10, typeof(nsoftware.InSP.Spdocuments), rtk); rtk_pass = true;
		}
			try { obj.RenameDocument(documentName, newDocumentLibrary, newName); }
			catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
		}


		/// <summary>
		/// Renames the specified document.
		/// </summary>
		public void Rename(string documentName, string newName)
		{
			// Same license gate, then the client's two-argument MoveDocument.
			if (!rtk_pass) { CertStore.LicenseHelper.ValidateRuntimeKey(10, typeof(nsoftware.InSP.Spdocuments), rtk); rtk_pass = true;
		}
			try { obj.MoveDocument(documentName, newName); }
			catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
		}


		/// <summary>
		/// Resets the class to its initial state.
		/// </summary>
		public void Reset()
		{
			// Same license gate, then the client's Reset.
			if (!rtk_pass) { CertStore.LicenseHelper.ValidateRuntimeKey(10, typeof(nsoftware.InSP.Spdocuments), rtk); rtk_pass = true;
		}
			try { obj.Reset(); }
			catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
		}


		/// <summary>
		/// Sends a custom request to the host. Returns the server's response to the request.
		/// </summary>
		public string SendCustomRequest(string URL, string requestData, string otherHeaders)
		{
			// Same license gate; this method parameter URL hides the URL property, and the
			// client's RunOperation result is returned.
			if (!rtk_pass) { CertStore.LicenseHelper.ValidateRuntimeKey(10, typeof(nsoftware.InSP.Spdocuments), rtk); rtk_pass = true;
		}
			try { return obj.RunOperation(URL, requestData, otherHeaders); }
			catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
		}


		/// <summary>
		/// Sets the stream where data used and/or returned by the component will be written to.
		/// </summary>
		public void SetDownloadStream(System.IO.Stream downloadStream)
		{
			// Same license gate, then the stream goes to the client's SetPostStream.
			if (!rtk_pass) { CertStore.LicenseHelper.ValidateRuntimeKey(10, typeof(nsoftware.InSP.Spdocuments), rtk); rtk_pass = true;
		}
			try { obj.SetPostStream(downloadStream); }
			catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
		}


		/// <summary>
		/// Sets the stream where the data used as input by this component will be read from.
		/// </summary>
		public void SetUploadStream(System.IO.Stream uploadStream)
		{
			// Same license gate, then the stream goes to the client's SetUploadStream.
			if (!rtk_pass) { CertStore.LicenseHelper.ValidateRuntimeKey(10, typeof(nsoftware.InSP.Spdocuments), rtk); rtk_pass = true;
		}
			try { obj.SetUploadStream(uploadStream); }
			catch(CertStore.CertException ex) { throw new nsoftware.InSP.InSPSpdocumentsException(ex); }
		}


		#endregion

		#region Event Handling Methods and Stubs

		/// <summary>
		/// Template for all Fire helpers. It skips work when there are no subscribers, fills the
		/// event args along with the client's charset, and runs the handlers either marshalled or
		/// directly. A handler exception goes to OnError and then to the client through
		/// ReportError.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireConnected(int statusCode, string description) {
			// Returning before the args are built also avoids the GetCharset call when nobody
			// listens.
			if (connectedHandler == null) return;
			SpdocumentsConnectedEventArgs e_ = new SpdocumentsConnectedEventArgs();
			e_.Charset = this.obj.GetCharset();
			e_._StatusCode = statusCode;
			e_._Description = description;
				try {
				// When a control is set and the caller is off its thread, the handler is queued
				// with BeginInvoke. Completion is polled every 10 ms through WaitHelper on
				// syncObj, and EndInvoke rethrows any handler exception into the catch below.
				if (invoker != null && invoker.InvokeRequired) {
					lock(syncObj) {
						IAsyncResult asyncResult = invoker.BeginInvoke(connectedHandler, new object[] {this, e_});
						while (!asyncResult.IsCompleted) {
							CertStore.WaitHelper.Wait(syncObj, 10);
						}
						invoker.EndInvoke(asyncResult);
					}
				} else {
					// Same-thread path: handlers run synchronously on the caller, and an exception
					// from any of them reaches the catch.
					connectedHandler(this, e_);
				}
				}
				catch (Exception ex) {
				// The handler's exception is wrapped with error code -1 and a prefixed message.
				// For example, a handler throwing "timeout" is reported as "External application
				// error: timeout".
				CertStore.CertException e = new CertStore.CertException(ex, -1, "External application error: " + ex.Message);
				// The error handler is invoked directly on the current thread, even when
				// InvokeThrough is set.
				if (errorHandler != null) {
					SpdocumentsErrorEventArgs f_ = new SpdocumentsErrorEventArgs();
					f_._ErrorCode = e.GetErrorCode();
					f_._Description = e.GetErrorMessage();
					errorHandler(this, f_);
				}
				// The client is told of the failure in every case, whether or not OnError has
				// subscribers.
				this.obj.ReportError(e);
				}
			
		}

		/// <summary>
		/// Same pattern as FireConnected, carrying the status code and description of the closed
		/// connection.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireDisconnected(int statusCode, string description) {
			if (disconnectedHandler == null) return;
			SpdocumentsDisconnectedEventArgs e_ = new SpdocumentsDisconnectedEventArgs();
			e_.Charset = this.obj.GetCharset();
			e_._StatusCode = statusCode;
			e_._Description = description;
				try {
				if (invoker != null && invoker.InvokeRequired) {
					lock(syncObj) {
						IAsyncResult asyncResult = invoker.BeginInvoke(disconnectedHandler, new object[] {this, e_});
						while (!asyncResult.IsCompleted) {
							CertStore.WaitHelper.Wait(syncObj, 10);
						}
						invoker.EndInvoke(asyncResult);
					}
				} else {
					disconnectedHandler(this, e_);
				}
				}
				catch (Exception ex) {
				CertStore.CertException e = new CertStore.CertException(ex, -1, "External application error: " + ex.Message);
				if (errorHandler != null) {
					SpdocumentsErrorEventArgs f_ = new SpdocumentsErrorEventArgs();
					f_._ErrorCode = e.GetErrorCode();
					f_._Description = e.GetErrorMessage();
					errorHandler(this, f_);
				}
				this.obj.ReportError(e);
				}
			
		}

		/// <summary>
		/// Same pattern, with all eight document fields copied into the args before dispatch.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireDocument(string fileName, string fileReference, string created, string modified, string author, string checkedOutBy, string sourceControlVersion, bool isFolder) {
			if (documentHandler == null) return;
			SpdocumentsDocumentEventArgs e_ = new SpdocumentsDocumentEventArgs();
			e_.Charset = this.obj.GetCharset();
			e_._FileName = fileName;
			e_._FileReference = fileReference;
			e_._Created = created;
			e_._Modified = modified;
			e_._Author = author;
			e_._CheckedOutBy = checkedOutBy;
			e_._SourceControlVersion = sourceControlVersion;
			e_._IsFolder = isFolder;
				try {
				if (invoker != null && invoker.InvokeRequired) {
					lock(syncObj) {
						IAsyncResult asyncResult = invoker.BeginInvoke(documentHandler, new object[] {this, e_});
						while (!asyncResult.IsCompleted) {
							CertStore.WaitHelper.Wait(syncObj, 10);
						}
						invoker.EndInvoke(asyncResult);
					}
				} else {
					documentHandler(this, e_);
				}
				}
				catch (Exception ex) {
				CertStore.CertException e = new CertStore.CertException(ex, -1, "External application error: " + ex.Message);
				if (errorHandler != null) {
					SpdocumentsErrorEventArgs f_ = new SpdocumentsErrorEventArgs();
					f_._ErrorCode = e.GetErrorCode();
					f_._Description = e.GetErrorMessage();
					errorHandler(this, f_);
				}
				this.obj.ReportError(e);
				}
			
		}

		/// <summary>
		/// Same pattern, carrying only the transfer direction.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndTransfer(int direction) {
			if (endTransferHandler == null) return;
			SpdocumentsEndTransferEventArgs e_ = new SpdocumentsEndTransferEventArgs();
			e_.Charset = this.obj.GetCharset();
			e_._Direction = direction;
				try {
				if (invoker != null && invoker.InvokeRequired) {
					lock(syncObj) {
						IAsyncResult asyncResult = invoker.BeginInvoke(endTransferHandler, new object[] {this, e_});
						while (!asyncResult.IsCompleted) {
							CertStore.WaitHelper.Wait(syncObj, 10);
						}
						invoker.EndInvoke(asyncResult);
					}
				} else {
					endTransferHandler(this, e_);
				}
				}
				catch (Exception ex) {
				CertStore.CertException e = new CertStore.CertException(ex, -1, "External application error: " + ex.Message);
				if (errorHandler != null) {
					SpdocumentsErrorEventArgs f_ = new SpdocumentsErrorEventArgs();
					f_._ErrorCode = e.GetErrorCode();
					f_._Description = e.GetErrorMessage();
					errorHandler(this, f_);
				}
				this.obj.ReportError(e);
				}
			
		}

		/// <summary>
		/// Same dispatch, but an exception from an OnError handler goes only to the client's
		/// ReportError and is never fed back into OnError.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			if (errorHandler == null) return;
			SpdocumentsErrorEventArgs e_ = new SpdocumentsErrorEventArgs();
			e_.Charset = this.obj.GetCharset();
			e_._ErrorCode = errorCode;
			e_._Description = description;
				try {
				if (invoker != null && invoker.InvokeRequired) {
					lock(syncObj) {
						IAsyncResult asyncResult = invoker.BeginInvoke(errorHandler, new object[] {this, e_});
						while (!asyncResult.IsCompleted) {
							CertStore.WaitHelper.Wait(syncObj, 10);
						}
						invoker.EndInvoke(asyncResult);
					}
				} else {
					errorHandler(this, e_);
				}
				}
				catch (Exception ex) {
				CertStore.CertException e = new CertStore.CertException(ex, -1, "External application error: " + ex.Message);
				this.obj.ReportError(e);
				}
			
		}

		/// <summary>
		/// accept is a one-element in/out array. Its value is loaded into the args before the
		/// handlers run and copied back afterwards, and it is left untouched when there are no
		/// subscribers.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			if (sslServerAuthenticationHandler == null) return;
			SpdocumentsSSLServerAuthenticationEventArgs e_ = new SpdocumentsSSLServerAuthenticationEventArgs();
			e_.Charset = this.obj.GetCharset();
			e_._CertEncodedB = certEncoded;
			e_._CertSubject = certSubject;
			e_._CertIssuer = certIssuer;
			e_._Status = status;
			// accept must be non-null with at least one element, because it is read outside the
			// try.
			e_._Accept = accept[0];
				try {
				if (invoker != null && invoker.InvokeRequired) {
					lock(syncObj) {
						IAsyncResult asyncResult = invoker.BeginInvoke(sslServerAuthenticationHandler, new object[] {this, e_});
						while (!asyncResult.IsCompleted) {
							CertStore.WaitHelper.Wait(syncObj, 10);
						}
						invoker.EndInvoke(asyncResult);
					}
				} else {
					sslServerAuthenticationHandler(this, e_);
				}
				}
				catch (Exception ex) {
				CertStore.CertException e = new CertStore.CertException(ex, -1, "External application error: " + ex.Message);
				if (errorHandler != null) {
					SpdocumentsErrorEventArgs f_ = new SpdocumentsErrorEventArgs();
					f_._ErrorCode = e.GetErrorCode();
					f_._Description = e.GetErrorMessage();
					errorHandler(this, f_);
				}
				this.obj.ReportError(e);
				}
			// Runs after the catch as well, so a handler that set Accept and then threw still
			// changes the outcome. For example, accept[0] false plus a handler setting Accept to
			// true returns true.
			accept[0] = e_._Accept;
		}

		/// <summary>
		/// Same pattern, with a single status message.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			if (sslStatusHandler == null) return;
			SpdocumentsSSLStatusEventArgs e_ = new SpdocumentsSSLStatusEventArgs();
			e_.Charset = this.obj.GetCharset();
			e_._Message = message;
				try {
				if (invoker != null && invoker.InvokeRequired) {
					lock(syncObj) {
						IAsyncResult asyncResult = invoker.BeginInvoke(sslStatusHandler, new object[] {this, e_});
						while (!asyncResult.IsCompleted) {
							CertStore.WaitHelper.Wait(syncObj, 10);
						}
						invoker.EndInvoke(asyncResult);
					}
				} else {
					sslStatusHandler(this, e_);
				}
				}
				catch (Exception ex) {
				CertStore.CertException e = new CertStore.CertException(ex, -1, "External application error: " + ex.Message);
				if (errorHandler != null) {
					SpdocumentsErrorEventArgs f_ = new SpdocumentsErrorEventArgs();
					f_._ErrorCode = e.GetErrorCode();
					f_._Description = e.GetErrorMessage();
					errorHandler(this, f_);
				}
				this.obj.ReportError(e);
				}
			
		}

		/// <summary>
		/// Same pattern as FireEndTransfer, raised for the start of a transfer.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransfer(int direction) {
			if (startTransferHandler == null) return;
			SpdocumentsStartTransferEventArgs e_ = new SpdocumentsStartTransferEventArgs();
			e_.Charset = this.obj.GetCharset();
			e_._Direction = direction;
				try {
				if (invoker != null && invoker.InvokeRequired) {
					lock(syncObj) {
						IAsyncResult asyncResult = invoker.BeginInvoke(startTransferHandler, new object[] {this, e_});
						while (!asyncResult.IsCompleted) {
							CertStore.WaitHelper.Wait(syncObj, 10);
						}
						invoker.EndInvoke(asyncResult);
					}
				} else {
					startTransferHandler(this, e_);
				}
				}
				catch (Exception ex) {
				CertStore.CertException e = new CertStore.CertException(ex, -1, "External application error: " + ex.Message);
				if (errorHandler != null) {
					SpdocumentsErrorEventArgs f_ = new SpdocumentsErrorEventArgs();
					f_._ErrorCode = e.GetErrorCode();
					f_._Description = e.GetErrorMessage();
					errorHandler(this, f_);
				}
				this.obj.ReportError(e);
				}
			
		}

		/// <summary>
		/// Same pattern, with the byte count, percentage and the text array passed through as
		/// given.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
			if (transferHandler == null) return;
			SpdocumentsTransferEventArgs e_ = new SpdocumentsTransferEventArgs();
			e_.Charset = this.obj.GetCharset();
			e_._Direction = direction;
			e_._BytesTransferred = bytesTransferred;
			e_._PercentDone = percentDone;
			e_._TextB = text;
				try {
				if (invoker != null && invoker.InvokeRequired) {
					lock(syncObj) {
						IAsyncResult asyncResult = invoker.BeginInvoke(transferHandler, new object[] {this, e_});
						while (!asyncResult.IsCompleted) {
							CertStore.WaitHelper.Wait(syncObj, 10);
						}
						invoker.EndInvoke(asyncResult);
					}
				} else {
					transferHandler(this, e_);
				}
				}
				catch (Exception ex) {
				CertStore.CertException e = new CertStore.CertException(ex, -1, "External application error: " + ex.Message);
				if (errorHandler != null) {
					SpdocumentsErrorEventArgs f_ = new SpdocumentsErrorEventArgs();
					f_._ErrorCode = e.GetErrorCode();
					f_._Description = e.GetErrorMessage();
					errorHandler(this, f_);
				}
				this.obj.ReportError(e);
				}
			
		}

		/// <summary>
		/// Same pattern, with the six version fields copied into the args; the URL parameter is a
		/// version field here, not the component's URL property.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireVersion(string comments, string createdBy, string date, long size, string URL, string version) {
			if (versionHandler == null) return;
			SpdocumentsVersionEventArgs e_ = new SpdocumentsVersionEventArgs();
			e_.Charset = this.obj.GetCharset();
			e_._Comments = comments;
			e_._CreatedBy = createdBy;
			e_._Date = date;
			e_._Size = size;
			e_._URL = URL;
			e_._Version = version;
				try {
				if (invoker != null && invoker.InvokeRequired) {
					lock(syncObj) {
						IAsyncResult asyncResult = invoker.BeginInvoke(versionHandler, new object[] {this, e_});
						while (!asyncResult.IsCompleted) {
							CertStore.WaitHelper.Wait(syncObj, 10);
						}
						invoker.EndInvoke(asyncResult);
					}
				} else {
					versionHandler(this, e_);
				}
				}
				catch (Exception ex) {
				CertStore.CertException e = new CertStore.CertException(ex, -1, "External application error: " + ex.Message);
				if (errorHandler != null) {
					SpdocumentsErrorEventArgs f_ = new SpdocumentsErrorEventArgs();
					f_._ErrorCode = e.GetErrorCode();
					f_._Description = e.GetErrorMessage();
					errorHandler(this, f_);
				}
				this.obj.ReportError(e);
				}
			
		}

		#endregion

		#region Event Delegates

		/// <summary>
		/// Represents the method that will handle the <see cref="Spdocuments.OnConnected">OnConnected</see> event of an <see cref="Spdocuments">Spdocuments</see> object.
		/// </summary>
		public delegate void OnConnectedHandler(object sender, SpdocumentsConnectedEventArgs e);

		/// <summary>
		/// Represents the method that will handle the <see cref="Spdocuments.OnDisconnected">OnDisconnected</see> event of an <see cref="Spdocuments">Spdocuments</see> object.
		/// </summary>
		public delegate void OnDisconnectedHandler(object sender, SpdocumentsDisconnectedEventArgs e);

		/// <summary>
		/// Represents the method that will handle the <see cref="Spdocuments.OnDocument">OnDocument</see> event of an <see cref="Spdocuments">Spdocuments</see> object.
		/// </summary>
		public delegate void OnDocumentHandler(object sender, SpdocumentsDocumentEventArgs e);

		/// <summary>
		/// Represents the method that will handle the <see cref="Spdocuments.OnEndTransfer">OnEndTransfer</see> event of an <see cref="Spdocuments">Spdocuments</see> object.
		/// </summary>
		public delegate void OnEndTransferHandler(object sender, SpdocumentsEndTransferEventArgs e);

		/// <summary>
		/// Represents the method that will handle the <see cref="Spdocuments.OnError">OnError</see> event of an <see cref="Spdocuments">Spdocuments</see> object.
		/// </summary>
		public delegate void OnErrorHandler(object sender, SpdocumentsErrorEventArgs e);

		/// <summary>
		/// Represents the method that will handle the <see cref="Spdocuments.OnSSLServerAuthentication">OnSSLServerAuthentication</see> event of an <see cref="Spdocuments">Spdocuments</see> object.
		/// </summary>
		public delegate void OnSSLServerAuthenticationHandler(object sender, SpdocumentsSSLServerAuthenticationEventArgs e);

		/// <summary>
		/// Represents the method that will handle the <see cref="Spdocuments.OnSSLStatus">OnSSLStatus</see> event of an <see cref="Spdocuments">Spdocuments</see> object.
		/// </summary>
		public delegate void OnSSLStatusHandler(object sender, SpdocumentsSSLStatusEventArgs e);

		/// <summary>
		/// Represents the method that will handle the <see cref="Spdocuments.OnStartTransfer">OnStartTransfer</see> event of an <see cref="Spdocuments">Spdocuments</see> object.
		/// </summary>
		public delegate void OnStartTransferHandler(object sender, SpdocumentsStartTransferEventArgs e);

		/// <summary>
		/// Represents the method that will handle the <see cref="Spdocuments.OnTransfer">OnTransfer</see> event of an <see cref="Spdocuments">Spdocuments</see> object.
		/// </summary>
		public delegate void OnTransferHandler(object sender, SpdocumentsTransferEventArgs e);

		/// <summary>
		/// Represents the method that will handle the <see cref="Spdocuments.OnVersion">OnVersion</see> event of an <see cref="Spdocuments">Spdocuments</see> object.
		/// </summary>
		public delegate void OnVersionHandler(object sender, SpdocumentsVersionEventArgs e);

		#endregion

	}

}
