/*
 * Wraps a ListsClient in a designer-visible Component that reads and changes list items and their
 * attachments. The constructor creates the client with a shared lock object and the same defaults
 * the DefaultValue attributes advertise, then runs a license check and records in rtk_pass whether
 * it succeeded. Public properties forward to client getters and setters, and public methods run
 * the key check once if it has not yet passed before making a single client call; both turn a
 * CertException into a component exception. The public Fire methods build event-args objects and
 * raise the matching events, either directly or marshalled through the InvokeThrough control while
 * holding syncObj. A handler that throws has its exception wrapped with code -1, raised through
 * OnError and reported back to the client.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using CertStore;

namespace nsoftware.InSP {
	/// <summary>The Splist component is used to access SharePoint lists.</summary>
	[LicenseProvider(typeof(SplistExtraValues))]
	[DefaultEvent("OnSSLStatus")]
	public class Splist : Component, IItemEvents, ISslEventSink {

		/// <summary>
		/// The client every property and method forwards to; created once in the constructor and
		/// released in MyDispose.
		/// </summary>
		private ListsClient obj;
		/// <summary>
		/// Lock object passed to the client's constructor and held by each Fire method while it
		/// waits for a marshalled handler to finish.
		/// </summary>
		private object syncObj;
		/// <summary>
		/// Runtime key, set by the constructor or the RuntimeLicense setter, or filled lazily by
		/// the RuntimeLicense getter.
		/// </summary>
		private string rtk;
private static object GetHttpContextBase() {
		return null;
	}

/// <summary>
/// Any exception from the lookup is swallowed and reported as null, which the constructor treats as
/// having no context.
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
		/// Each shorter constructor delegates to the two-argument one, passing null for whichever
		/// argument it omits.
		/// </summary>
		public Splist() : this(null, null) {
		}

		public Splist(string rtk) : this(null, rtk) {
		}

		public Splist(IContainer container) : this(container, null) {
		}

		/// <summary>
		/// Becomes true once a key check has returned without throwing; every public method tests
		/// it, so validation runs only until one attempt succeeds.
		/// </summary>
		bool rtk_pass = false;
		/// <summary>
		/// Registers with the container, sets up the client, then decides how to validate: global
		/// verification, an explicit key, a runtime license context, or plain LicenseManager
		/// validation.
		/// </summary>
		public Splist(IContainer container, string rtk) {
			// Once added to a container, the component is disposed along with that container.
			if (container != null) {
				container.Add(this);
			}
			
			// A CertException from any setter is swallowed, so the defaults after the failing call
			// are skipped and construction still continues.
			try {
				syncObj = new object();
				obj = new ListsClient(this, syncObj);
				// These defaults match the DefaultValue attributes below: NTLM, a timeout of 60
				// and empty strings.
				obj.SetAuthScheme((int) SplistAuthSchemes.authNtlm);
				obj.SetNextPage("");
				obj.SetListName("");
				obj.SetRawRequest("");
                obj.SetPassword("");
				obj.SetQuery("");
				obj.SetTimeout(60);
                obj.SetServerUrl("");
                obj.SetUsername("");
			} catch (CertException) {}

			// When verification has already succeeded, no key is stored or checked, and lob stays
			// null.
			if (IConfigSource.IsLicenseVerified()) {
				rtk_pass = true;
				return;
			}
			
			// An explicit key is stored first so RuntimeLicense returns it, and it is validated
			// against this type; rtk_pass is set only after validation returns.
			if (rtk != null) {
				this.rtk = rtk;
				LicenseHelper.ValidateRuntimeKey(11, typeof(Splist), rtk);
				rtk_pass = true;
			}
			else if (GetHttpContext() != null &&
LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime) {
				// Swaps a RuntimeLicenseContext into the process-wide LicenseManager under a lock
				// and restores the previous context in finally, so other threads never see the
				// temporary one. Validation failures in this branch are ignored and rtk_pass stays
				// false.
				lock (typeof(LicenseManager)) {
					LicenseContext licenseContext = LicenseManager.CurrentContext;
					try {
						LicenseManager.CurrentContext = new RuntimeLicenseContext();
						LicenseManager.LockContext(licenseManagerLock);
						LicenseManager.Validate(typeof(Splist), this);
					}
					catch (Exception ex) {
					}
					finally {
						LicenseManager.UnlockContext(licenseManagerLock);
						LicenseManager.CurrentContext = licenseContext;
					}
				}
			}
else
	lob = LicenseManager.Validate(typeof(Splist), this);
}

		/// <summary>
		/// Clears lob after disposing it, so a second call does not dispose the same license again.
		/// </summary>
		private void MyDispose() {
			if (lob != null) {
				lob.Dispose();
				lob = null;
			}
			if (obj != null)
				obj.Dispose();
		}

		/// <summary>Runtime license key (derived automatically from the development license).</summary>
		[Browsable(false)]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Runtime license key (derived automatically from the development license).")]
		[Category("SPList")]
		public string RuntimeLicense {
			// Returns a stored non-empty key; otherwise it asks LicenseHelper for one, ignores any
			// error and caches the result. It returns "" instead of null, so callers never receive
			// null.
			get {
				if (rtk != null && rtk.Length > 0) return rtk;
				try {
					int checksum = 0;
					rtk = LicenseHelper.GetLicenseKey(11, typeof(Splist), ref checksum);
				}
				catch (Exception ex) {}
				return rtk != null ? rtk : "";
			}
			// A null or empty value leaves the current key unchanged. "-" is first stored and then
			// cleared to null on the next line, so the following get recomputes the key.
			set {
				if (value != null && value.Length > 0) rtk = value;
				if (value == "-") rtk = null;
			}
		}

		/// <summary>
		/// License returned by LicenseManager.Validate in the constructor's last branch; null on
		/// every other path.
		/// </summary>
		private System.ComponentModel.License lob = null;
/// <summary>
/// Token for LockContext and UnlockContext. It is static, so all instances share the same lock on
/// the license context.
/// </summary>
static readonly object licenseManagerLock = new object();
		/// <summary>Releases the resources used by the component.</summary>
		protected override void Dispose(bool disposing) {
			// The finally block makes base.Dispose run even when MyDispose throws.
			try {
				MyDispose();
			} finally {
				base.Dispose(disposing);
			}
		}

		/// <summary>Information about the component. Click to visit the product web page.</summary>
		[DefaultValue("SharePoint Integrator V4 - www.nsoftware.com")]
		[Editor(typeof(AboutSplistTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Description("Information about the component. Click to visit the product web page.")]
		[ParenthesizePropertyName(true)]
		public string About {
			// Returns a constant string, and the setter discards any value assigned.
			get {
				return "SharePoint Integrator V4 [Build 4972]";
			}
			set {}
		}
		
		/// <summary>Fired for each attachment.</summary>
		[Description("Fired for each attachment.")]
		public event OnAttachmentHandler OnAttachment;
		/// <summary>Information about errors during data delivery.</summary>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		/// <summary>Fires for each item in the list.</summary>
		[Description("Fires for each item in the list.")]
		public event OnItemHandler OnItem;
		/// <summary>Fired after the server presents its certificate to the client.</summary>
		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
		/// <summary>Shows the progress of the secure connection.</summary>
		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;
	
		/// <summary>
		/// When null, or when InvokeRequired is false, events are raised on the thread that calls
		/// the Fire method.
		/// </summary>
		Control invoker;

		/// <summary>If set to a valid Control, all event calls are synchronized through it.</summary>
		[DefaultValue(null)]
		[Description("If set to a valid Control, all event calls are synchronized through it.")]
		[Browsable(true)]
		public Control InvokeThrough {
			get { return invoker; }
			set { invoker = value; }
		}
		
		/// <summary>Gets or sets an object that can be used to synchronize access to this component.</summary>
		[Browsable(false)]
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public object SyncRoot {
			// Forwards to the client only; the syncObj field used by the Fire methods is set once
			// in the constructor and does not change here.
			get { return obj.GetSyncRoot(); }
			set { obj.SetSyncRoot(value); }
		}
		
		/// <summary>Internal.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireAttachment(string URL) {
			// Nothing happens when no handler is attached; otherwise the args get the client's
			// current charset and the attachment URL.
			if (OnAttachment != null) {
				SplistAttachmentEventArgs e = new SplistAttachmentEventArgs();
				e.Charset = obj.GetCharset();
				e._URL = URL;
			try {
				// When called off the control's thread, the handler is posted with BeginInvoke and
				// completion is polled through WaitHelper.Wait on syncObj every 10 units.
				// EndInvoke then lets a handler exception surface into the catch below.
				if (invoker != null && invoker.InvokeRequired) {
					lock (syncObj) {
						IAsyncResult iar = invoker.BeginInvoke(OnAttachment, new object[] {this, e});
						while (!iar.IsCompleted) WaitHelper.Wait(syncObj, 10);
						invoker.EndInvoke(iar);
					}
				}
				else OnAttachment(this, e);
			} catch (Exception ex) {
				// A handler exception becomes a CertException with code -1 and the handler's
				// message after a fixed prefix. OnError is raised directly on this thread, not
				// through the invoker, and then the client receives the error via ReportError.
				CertException trap = new CertException(ex, -1, "External application error: " + ex.Message);
				if (OnError != null) {
					SplistErrorEventArgs errorEvent = new SplistErrorEventArgs();
					errorEvent._ErrorCode = trap.GetErrorCode();
					errorEvent._Description = trap.GetErrorMessage();
					OnError(this, errorEvent);
				}
				obj.ReportError(trap);
			}
			}
			}

		/// <summary>Internal.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			// A failing OnError handler is reported only to the client and never raised again
			// through OnError, so an error handler cannot re-enter itself.
			if (OnError != null) {
				SplistErrorEventArgs e = new SplistErrorEventArgs();
				e.Charset = obj.GetCharset();
				e._ErrorCode = errorCode;
				e._Description = description;
			try {
				if (invoker != null && invoker.InvokeRequired) {
					lock (syncObj) {
						IAsyncResult iar = invoker.BeginInvoke(OnError, new object[] {this, e});
						while (!iar.IsCompleted) WaitHelper.Wait(syncObj, 10);
						invoker.EndInvoke(iar);
					}
				}
				else OnError(this, e);
			} catch (Exception ex) {
				CertException trap = new CertException(ex, -1, "External application error: " + ex.Message);
				obj.ReportError(trap);
			}
			}
			}

		/// <summary>Internal.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireItem(int itemIndex, string itemId, string title, string created) {
			// Delivers one item's index, id, title and created value; the error path is the same
			// as in FireAttachment.
			if (OnItem != null) {
				SplistItemEventArgs e = new SplistItemEventArgs();
				e.Charset = obj.GetCharset();
				e._ItemIndex = itemIndex;
				e._ItemId = itemId;
				e._Title = title;
				e._Created = created;
			try {
				if (invoker != null && invoker.InvokeRequired) {
					lock (syncObj) {
						IAsyncResult iar = invoker.BeginInvoke(OnItem, new object[] {this, e});
						while (!iar.IsCompleted) WaitHelper.Wait(syncObj, 10);
						invoker.EndInvoke(iar);
					}
				}
				else OnItem(this, e);
			} catch (Exception ex) {
				CertException trap = new CertException(ex, -1, "External application error: " + ex.Message);
				if (OnError != null) {
					SplistErrorEventArgs errorEvent = new SplistErrorEventArgs();
					errorEvent._ErrorCode = trap.GetErrorCode();
					errorEvent._Description = trap.GetErrorMessage();
					OnError(this, errorEvent);
				}
				obj.ReportError(trap);
			}
			}
			}

		/// <summary>Internal.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			// accept is a one-element in/out array. With no handler it is left untouched;
			// otherwise the handler sees accept[0] and may change e.Accept.
			if (OnSSLServerAuthentication != null) {
				SplistSSLServerAuthenticationEventArgs e = new SplistSSLServerAuthenticationEventArgs();
				e.Charset = obj.GetCharset();
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				e._Accept = accept[0];
			try {
				if (invoker != null && invoker.InvokeRequired) {
					lock (syncObj) {
						IAsyncResult iar = invoker.BeginInvoke(OnSSLServerAuthentication, new object[] {this, e});
						while (!iar.IsCompleted) WaitHelper.Wait(syncObj, 10);
						invoker.EndInvoke(iar);
					}
				}
				else OnSSLServerAuthentication(this, e);
			} catch (Exception ex) {
				CertException trap = new CertException(ex, -1, "External application error: " + ex.Message);
				if (OnError != null) {
					SplistErrorEventArgs errorEvent = new SplistErrorEventArgs();
					errorEvent._ErrorCode = trap.GetErrorCode();
					errorEvent._Description = trap.GetErrorMessage();
					OnError(this, errorEvent);
				}
				obj.ReportError(trap);
			}
				// The handler's decision is copied back even when the handler threw, so a change
				// it made before throwing still takes effect.
				accept[0] = e._Accept;
			}
			}

		/// <summary>Internal.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			// Raises OnSSLStatus with the message; the marshalling and error handling follow the
			// other Fire methods.
			if (OnSSLStatus != null) {
				SplistSSLStatusEventArgs e = new SplistSSLStatusEventArgs();
				e.Charset = obj.GetCharset();
				e._Message = message;
			try {
				if (invoker != null && invoker.InvokeRequired) {
					lock (syncObj) {
						IAsyncResult iar = invoker.BeginInvoke(OnSSLStatus, new object[] {this, e});
						while (!iar.IsCompleted) WaitHelper.Wait(syncObj, 10);
						invoker.EndInvoke(iar);
					}
				}
				else OnSSLStatus(this, e);
			} catch (Exception ex) {
				CertException trap = new CertException(ex, -1, "External application error: " + ex.Message);
				if (OnError != null) {
					SplistErrorEventArgs errorEvent = new SplistErrorEventArgs();
					errorEvent._ErrorCode = trap.GetErrorCode();
					errorEvent._Description = trap.GetErrorMessage();
					OnError(this, errorEvent);
				}
				obj.ReportError(trap);
			}
			}
			}

		/// <summary>A set of properties related to firewall access.</summary>
		[Browsable(true)]
		[Category("SPList")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("A set of properties related to firewall access.")]
		public Firewall Firewall {
			// Each get wraps the client's settings in a new Firewall, or returns null when the
			// client has none.
			get {
				try {
					FirewallSettings xf = obj.GetFirewall();
					return xf != null ? new Firewall(xf) : null;
				} catch (CertException ex) {
					throw new InSPSplistException(ex);
				}
			}
		// Assigning null passes null to the client; otherwise the unwrapped settings are passed.
		set { try { obj.SetFirewall(value != null ? value.Unwrap() : null); } catch (CertException ex) { throw new InSPSplistException(ex); } }
		}
		/// <summary>Internal.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		bool ShouldSerializeFirewall() { return Firewall != null; }

		/// <summary>The collection of list items to use while altering or listing the items of a list.</summary>
		[Browsable(true)]
		[Category("SPList")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("The collection of list items to use while altering or listing the items of a list.")]
		public SPItemList Items {
			get {
				try {
					// Each get returns a new SPItemList over the client's items. A failure here
					// throws InSPException, not InSPSplistException like the other properties.
					return new SPItemList(obj.GetItems(), false);
				} catch (CertException ex) {
					throw new InSPException(ex);
				}
			}
		}
		
		/// <summary>A set of properties related to proxy access.</summary>
		[Browsable(true)]
		[Category("SPList")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("A set of properties related to proxy access.")]
		public Proxy Proxy {
			get {
				try {
					// Reads through an HttpRequestClient cast but writes through obj directly; a
					// null result gives a null Proxy.
					ProxySettings xe = ((HttpRequestClient)obj).GetProxySettings();
					return xe != null ? new Proxy(xe) : null;
				} catch (CertException ex) {
					throw new InSPSplistException(ex);
				}
			}
		set { try { obj.SetProxySettings(value != null ? value.Unwrap() : null); } catch (CertException ex) { throw new InSPSplistException(ex); } }
		}
		/// <summary>Internal.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		bool ShouldSerializeProxy() { return Proxy != null; }

		/// <summary>Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.</summary>
		[Browsable(true)]
		[Category("SPList")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		[Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public Certificate SSLAcceptServerCert {
			get {
				try {
					// Each get wraps the client's certificate data in a new Certificate, or
					// returns null when none is set; the setter passes null through.
					CertificateData ej = obj.GetSslAcceptServerCert();
					return ej != null ? new Certificate(ej) : null;
				} catch (CertException ex) {
					throw new InSPSplistException(ex);
				}
			}
		set { try { obj.SetSslAcceptServerCert(value != null ? value.Unwrap() : null); } catch (CertException ex) { throw new InSPSplistException(ex); } }
		}
		/// <summary>Internal.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; }

		/// <summary>The certificate to be used during SSL negotiation.</summary>
		[Browsable(true)]
		[Category("SPList")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("The certificate to be used during SSL negotiation.")]
		[Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public Certificate SSLCert {
			get {
				try {
					// Same wrapping as SSLAcceptServerCert, for the client certificate used during
					// negotiation.
					CertificateData ej = obj.GetSslCert();
					return ej != null ? new Certificate(ej) : null;
				} catch (CertException ex) {
					throw new InSPSplistException(ex);
				}
			}
		set { try { obj.SetSslCert(value != null ? value.Unwrap() : null); } catch (CertException ex) { throw new InSPSplistException(ex); } }
		}
		/// <summary>Internal.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		bool ShouldSerializeSSLCert() { return SSLCert != null; }

		/// <summary>The server certificate for the last established connection.</summary>
		[Browsable(true)]
		[Category("SPList")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("The server certificate for the last established connection.")]
		[ReadOnly(true)]
		public Certificate SSLServerCert {
			get {
				try {
					// Read-only; its ShouldSerialize method returns false, so the designer never
					// writes it out.
					CertificateData ej = obj.GetSslServerCert();
					return ej != null ? new Certificate(ej) : null;
				} catch (CertException ex) {
					throw new InSPSplistException(ex);
				}
			}
		}
		/// <summary>Internal.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		bool ShouldSerializeSSLServerCert() { return false; }

		/// <summary>The authentication scheme to be used while authenticating with the server.</summary>
		[Browsable(true)]
		[Category("SPList")]
		[DefaultValue(SplistAuthSchemes.authNtlm)]
		[Description("The authentication scheme to be used while authenticating with the server.")]
		public SplistAuthSchemes AuthScheme {
			get {
				try {
					// The int is cast straight to the enum, so a value outside SplistAuthSchemes
					// comes back unchecked.
					return (SplistAuthSchemes)obj.GetAuthScheme();
				} catch (CertException ex) {
					throw new InSPSplistException(ex);
				}
			}
		set { try { obj.SetAuthScheme((int) value); } catch (CertException ex) { throw new InSPSplistException(ex); } }
		}
		
		/// <summary>The current status of the component.</summary>
		[Browsable(true)]
		[Category("SPList")]
		[DefaultValue(true)]
		[Description("The current status of the component.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public bool Idle {
			get {
				try {
					// Reads the client's idle state through an HttpRequestClient cast.
					return ((HttpRequestClient)obj).IsIdle();
				} catch (CertException ex) {
					throw new InSPSplistException(ex);
				}
			}
		}

		/// <summary>The marker of the last item from the previous listing.</summary>
		[Browsable(true)]
		[Category("SPList")]
		[DefaultValue("")]
		[Description("The marker of the last item from the previous listing.")]
		public string ItemMarker {
			get {
				try {
					// Reads and writes the client's next-page value, which the constructor
					// initialises to "".
					return obj.GetNextPage();
				} catch (CertException ex) {
					throw new InSPSplistException(ex);
				}
			}
		set { try { obj.SetNextPage(value); } catch (CertException ex) { throw new InSPSplistException(ex); } }
		}

		/// <summary>The Id or Title of the selected list.</summary>
		[Browsable(true)]
		[Category("SPList")]
		[DefaultValue("")]
		[Description("The Id or Title of the selected list.")]
		public string List {
			get {
				try {
					// Forwards to the client's list name, which may hold either the list's Id or
					// its Title.
					return obj.GetListName();
				} catch (CertException ex) {
					throw new InSPSplistException(ex);
				}
			}
		set { try { obj.SetListName(value); } catch (CertException ex) { throw new InSPSplistException(ex); } }
		}

		/// <summary>The path to a local file for downloading.</summary>
		[Browsable(true)]
		[Category("SPList")]
		[DefaultValue("")]
		[Description("The path to a local file for downloading.")]
		public string LocalFile {
			get {
				try {
					// LocalFile is stored in and read from the client's raw-request value.
					return obj.GetRawRequest();
				} catch (CertException ex) {
					throw new InSPSplistException(ex);
				}
			}
		set { try { obj.SetRawRequest(value); } catch (CertException ex) { throw new InSPSplistException(ex); } }
		}

		/// <summary>The password to use for authentication.</summary>
		[Browsable(true)]
		[Category("SPList")]
		[DefaultValue("")]
		[Description("The password to use for authentication.")]
		public string Password {
			get {
				try {
					return obj.GetPassword();
				} catch (CertException ex) {
					throw new InSPSplistException(ex);
				}
			}
		set { try { obj.SetPassword(value); } catch (CertException ex) { throw new InSPSplistException(ex); } }
		}

		/// <summary>The query to be used while listing the list items.</summary>
		[Browsable(true)]
		[Category("SPList")]
		[DefaultValue("")]
		[Description("The query to be used while listing the list items.")]
		public string Query {
			get {
				try {
					return obj.GetQuery();
				} catch (CertException ex) {
					throw new InSPSplistException(ex);
				}
			}
		set { try { obj.SetQuery(value); } catch (CertException ex) { throw new InSPSplistException(ex); } }
		}

		/// <summary>A timeout for the component.</summary>
		[Browsable(true)]
		[Category("SPList")]
		[DefaultValue(60)]
		[Description("A timeout for the component.")]
		public int Timeout {
			get {
				try {
					// Reads through an ITimeoutSettings cast but writes through obj directly; the
					// default is 60.
					return ((ITimeoutSettings)obj).GetTimeout();
				} catch (CertException ex) {
					throw new InSPSplistException(ex);
				}
			}
		set { try { obj.SetTimeout(value); } catch (CertException ex) { throw new InSPSplistException(ex); } }
		}

		/// <summary>The base URL for the site.</summary>
		[Browsable(true)]
		[Category("SPList")]
		[DefaultValue("")]
		[Description("The base URL for the site.")]
		public string URL {
			get {
				try {
					return obj.GetServerUrl();
				} catch (CertException ex) {
					throw new InSPSplistException(ex);
				}
			}
		set { try { obj.SetServerUrl(value); } catch (CertException ex) { throw new InSPSplistException(ex); } }
		}

		/// <summary>The user account to use for authentication.</summary>
		[Browsable(true)]
		[Category("SPList")]
		[DefaultValue("")]
		[Description("The user account to use for authentication.")]
		public string User {
			get {
				try {
					return obj.GetUsername();
				} catch (CertException ex) {
					throw new InSPSplistException(ex);
				}
			}
		set { try { obj.SetUsername(value); } catch (CertException ex) { throw new InSPSplistException(ex); } }
		}

		/// <summary>Adds an attachment to an item.</summary>
		public void AddAttachment(string itemId, string fileName) {

			// If the constructor left rtk_pass false, the stored rtk is validated on the first
			// call. After success, later calls skip the check; if validation throws, rtk_pass
			// stays false and the next call retries.
			if (!rtk_pass) { LicenseHelper.ValidateRuntimeKey(11, typeof(Splist), rtk); rtk_pass = true; }
			try {
				obj.AddAttachment(itemId, fileName);
			} catch (CertException e) {
				throw new InSPSplistException(e);
			}
		}
		/// <summary>Delivers the data contained in the Items collection.</summary>
		public void AddItems() {

			if (!rtk_pass) { LicenseHelper.ValidateRuntimeKey(11, typeof(Splist), rtk); rtk_pass = true; }
			try {
				obj.NewItem();
			} catch (CertException e) {
				throw new InSPSplistException(e);
			}
		}
		/// <summary>Sets or retrieves a configuration setting.</summary>
		public string Config(string configurationString) {

			if (!rtk_pass) { LicenseHelper.ValidateRuntimeKey(11, typeof(Splist), rtk); rtk_pass = true; }
			// The exact, case-sensitive string "NodeID" is answered locally from ComponentInfo and
			// never reaches the client; any other string is passed to the client's Config.
			if (configurationString == "NodeID") return ComponentInfo.GetNodeId();
			try {
				return obj.Config(configurationString);
			} catch (CertException e) {
				throw new InSPSplistException(e);
			}
		}
		/// <summary>Deletes an attachment from an item.</summary>
		public void DeleteAttachment(string itemId, string fileName) {

			if (!rtk_pass) { LicenseHelper.ValidateRuntimeKey(11, typeof(Splist), rtk); rtk_pass = true; }
			try {
				obj.DeleteAttachment(itemId, fileName);
			} catch (CertException e) {
				throw new InSPSplistException(e);
			}
		}
		/// <summary>Deletes the specified items from the target list.</summary>
		public void DeleteItems() {

			if (!rtk_pass) { LicenseHelper.ValidateRuntimeKey(11, typeof(Splist), rtk); rtk_pass = true; }
			try {
				obj.DeleteItem();
			} catch (CertException e) {
				throw new InSPSplistException(e);
			}
		}
		/// <summary>Processes events from the internal message queue.</summary>
		public void DoEvents() {

			if (!rtk_pass) { LicenseHelper.ValidateRuntimeKey(11, typeof(Splist), rtk); rtk_pass = true; }
			try {
				((ITimeoutSettings)obj).DoEvents();
			} catch (CertException e) {
				throw new InSPSplistException(e);
			}
		}
		/// <summary>Retrieves an attachment.</summary>
		public void GetAttachment(string remoteFile) {

			if (!rtk_pass) { LicenseHelper.ValidateRuntimeKey(11, typeof(Splist), rtk); rtk_pass = true; }
			try {
				// Passes remoteFile to the client's UploadFile.
				obj.UploadFile(remoteFile);
			} catch (CertException e) {
				throw new InSPSplistException(e);
			}
		}
		/// <summary>Retrieves the specified item field's value.</summary>
		public string GetItemField(int itemIndex, string fieldName) {

			if (!rtk_pass) { LicenseHelper.ValidateRuntimeKey(11, typeof(Splist), rtk); rtk_pass = true; }
			try {
				// itemIndex and fieldName go to the client unchanged; range and name checks, if
				// any, happen there.
				return obj.GetFieldValue(itemIndex, fieldName);
			} catch (CertException e) {
				throw new InSPSplistException(e);
			}
		}
		/// <summary>Retrieves the specified attribute of the list's metadata.</summary>
		public string GetXAttribute(string xpath) {

			if (!rtk_pass) { LicenseHelper.ValidateRuntimeKey(11, typeof(Splist), rtk); rtk_pass = true; }
			try {
				// Passes the xpath to the client's ExtractResponse and returns its string result.
				return obj.ExtractResponse(xpath);
			} catch (CertException e) {
				throw new InSPSplistException(e);
			}
		}
		/// <summary>Interrupt the current method.</summary>
		public void Interrupt() {

			if (!rtk_pass) { LicenseHelper.ValidateRuntimeKey(11, typeof(Splist), rtk); rtk_pass = true; }
			try {
				obj.Interrupt();
			} catch (CertException e) {
				throw new InSPSplistException(e);
			}
		}
		/// <summary>Retrieves the list of attachments to this item.</summary>
		public void ListAttachments(string itemId) {

			if (!rtk_pass) { LicenseHelper.ValidateRuntimeKey(11, typeof(Splist), rtk); rtk_pass = true; }
			try {
				// Passes the item id to the client's GetAttachments.
				obj.GetAttachments(itemId);
			} catch (CertException e) {
				throw new InSPSplistException(e);
			}
		}
		/// <summary>Retrieves the items of the currently selected list.</summary>
		public void ListItems() {

			if (!rtk_pass) { LicenseHelper.ValidateRuntimeKey(11, typeof(Splist), rtk); rtk_pass = true; }
			try {
				// Calls the client's GetListItems.
				obj.GetListItems();
			} catch (CertException e) {
				throw new InSPSplistException(e);
			}
		}
		/// <summary>Resets the component.</summary>
		public void Reset() {

			if (!rtk_pass) { LicenseHelper.ValidateRuntimeKey(11, typeof(Splist), rtk); rtk_pass = true; }
			try {
				obj.Reset();
			} catch (CertException e) {
				throw new InSPSplistException(e);
			}
		}
		/// <summary>Sends a custom request to the server using the specified HTTP method.</summary>
		public string SendCustomRequest(string URL, string requestData, string otherHeaders) {

			if (!rtk_pass) { LicenseHelper.ValidateRuntimeKey(11, typeof(Splist), rtk); rtk_pass = true; }
			try {
				// Returns whatever string the client's RunOperation produces for the URL, body and
				// extra headers.
				return obj.RunOperation(URL, requestData, otherHeaders);
			} catch (CertException e) {
				throw new InSPSplistException(e);
			}
		}
		/// <summary>Provide a download stream.</summary>
		public void SetDownloadStream(System.IO.Stream downloadStream) {

			if (!rtk_pass) { LicenseHelper.ValidateRuntimeKey(11, typeof(Splist), rtk); rtk_pass = true; }
			try {
				// Passes the stream to the client's SetPostStream.
				obj.SetPostStream(downloadStream);
			} catch (CertException e) {
				throw new InSPSplistException(e);
			}
		}
		/// <summary>Provide an upload stream.</summary>
		public void SetUploadStream(System.IO.Stream uploadStream) {

			if (!rtk_pass) { LicenseHelper.ValidateRuntimeKey(11, typeof(Splist), rtk); rtk_pass = true; }
			try {
				// Passes the stream to the client's SetUploadStream.
				obj.SetUploadStream(uploadStream);
			} catch (CertException e) {
				throw new InSPSplistException(e);
			}
		}
		/// <summary>Updates the selected items with the values in the Items collection.</summary>
		public void UpdateItems() {

			if (!rtk_pass) { LicenseHelper.ValidateRuntimeKey(11, typeof(Splist), rtk); rtk_pass = true; }
			try {
				// Calls the client's UpdateItem.
				obj.UpdateItem();
			} catch (CertException e) {
				throw new InSPSplistException(e);
			}
		}
		/// <summary>
		/// Each event delegate receives this component as sender and a type-specific args object
		/// filled by the matching Fire method.
		/// </summary>
		public delegate void OnAttachmentHandler(object sender, SplistAttachmentEventArgs e);
		public delegate void OnErrorHandler(object sender, SplistErrorEventArgs e);
		public delegate void OnItemHandler(object sender, SplistItemEventArgs e);
		public delegate void OnSSLServerAuthenticationHandler(object sender, SplistSSLServerAuthenticationEventArgs e);
		public delegate void OnSSLStatusHandler(object sender, SplistSSLStatusEventArgs e);
	}
		
}
