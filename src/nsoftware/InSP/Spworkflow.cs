using System;
using System.ComponentModel;
using CertStore;

namespace nsoftware.InSP {
	/// <summary>The Spworkflow component lists the workflows of a SharePoint item, starts them and alters their tasks.</summary>
	[LicenseProvider(typeof(SpworkflowExtraValues))]
	[DefaultEvent("OnWorkflow")]
	public class Spworkflow : Component, IWorkflowEvents, ISslEventSink {

		/// <summary>
		/// The client that all properties and methods forward to. It is given this component, which
		/// implements IWorkflowEvents and ISslEventSink, so the client's events arrive through the
		/// Fire methods below.
		/// </summary>
		private WorkflowClient obj;
		private object syncObj;
		private string rtk;
		/// <summary>
		/// True once the license has been accepted. Until then, every public method checks rtk
		/// first (see AlterTodo).
		/// </summary>
		bool rtk_pass = false;
		/// <summary>
		/// Holds the license returned by LicenseManager.Validate so that MyDispose can dispose it;
		/// it stays null on the other license paths.
		/// </summary>
		private System.ComponentModel.License lob = null;
		static readonly object licenseManagerLock = new object();

		private static object GetHttpContextBase() {
			return null;
		}

		private static object GetHttpContext() {
			try {
				return GetHttpContextBase();
			}
			catch {
				return null;
			}
		}

		public Spworkflow() : this(null, null) {
		}

		public Spworkflow(string rtk) : this(null, rtk) {
		}

		public Spworkflow(IContainer container) : this(container, null) {
		}

		/// <summary>
		/// container may be null; when it is given, the component is added to it so the container
		/// disposes it. The license is accepted in this order: an already verified configuration,
		/// then an explicit runtime key, then LicenseManager.Validate, which throws
		/// LicenseException when no license is found.
		/// </summary>
		public Spworkflow(IContainer container, string rtk) {
			if (container != null) {
				container.Add(this);
			}

			try {
				syncObj = new object();
				obj = new WorkflowClient(this, syncObj);
				// These starting values must stay equal to the DefaultValue attributes on
				// AuthScheme, WorkflowParamXML, ItemURL, Password, Timeout, URL and User.
				// Otherwise the designer treats the initial values as changes and serializes them.
				obj.SetAuthScheme((int) SpworkflowAuthSchemes.authNtlm);
				obj.SetAssociationData("");
				obj.SetServiceUrl("");
                obj.SetPassword("");
				obj.SetTimeout(60);
                obj.SetServerUrl("");
                obj.SetUsername("");
			} catch (CertException) {}

			// Returning here leaves rtk null; rtk_pass is already true, so no method checks the
			// key afterwards.
			if (IConfigSource.IsLicenseVerified()) {
				rtk_pass = true;
				return;
			}

			if (rtk != null) {
				this.rtk = rtk;
				// rtk_pass is set only if this call returns.
				LicenseHelper.ValidateRuntimeKey(15, typeof(Spworkflow), rtk);
				rtk_pass = true;
			}
			else if (GetHttpContext() != null &&
LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime) {
				lock (typeof(LicenseManager)) {
					LicenseContext licenseContext = LicenseManager.CurrentContext;
					try {
						LicenseManager.CurrentContext = new RuntimeLicenseContext();
						LicenseManager.LockContext(licenseManagerLock);
						LicenseManager.Validate(typeof(Spworkflow), this);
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
				lob = LicenseManager.Validate(typeof(Spworkflow), this);
		}

		/// <summary>
		/// lob is cleared so that a second call does not dispose it again; obj is disposed but not
		/// cleared.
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
		[Category("SPWorkflow")]
		public string RuntimeLicense {
			get {
				// An explicit or previously found key is returned as is. Otherwise a key is looked
				// up and cached in rtk. A failed lookup is swallowed and gives "", and the lookup
				// runs again on the next read.
				if (rtk != null && rtk.Length > 0) return rtk;
				try {
					int checksum = 0;
					rtk = LicenseHelper.GetLicenseKey(15, typeof(Spworkflow), ref checksum);
				}
				catch (Exception ex) {}
				return rtk != null ? rtk : "";
			}
			set {
				// Null and "" leave the key unchanged. "-" is stored first and then cleared, so
				// assigning "-" resets the key to null.
				if (value != null && value.Length > 0) rtk = value;
				if (value == "-") rtk = null;
			}
		}

		/// <summary>Releases the resources used by the component.</summary>
		protected override void Dispose(bool disposing) {
			// base.Dispose runs even if MyDispose throws, so Component still removes itself from
			// its container and raises Disposed.
			try {
				MyDispose();
			} finally {
				base.Dispose(disposing);
			}
		}

		/// <summary>Information about the component. Click to visit the product web page.</summary>
		[DefaultValue("SharePoint Integrator V4 - www.vendor.example")]
		[Editor(typeof(AboutSpworkflowTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Description("Information about the component. Click to visit the product web page.")]
		[ParenthesizePropertyName(true)]
		public string About {
			get {
				return "SharePoint Integrator V4 [Build 4972]";
			}
			// Ignored, so a value written by the designer never changes About.
			set {}
		}

		/// <summary>Information about errors during data delivery.</summary>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		/// <summary>Fired after the server presents its certificate to the client.</summary>
		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
		/// <summary>Shows the progress of the secure connection.</summary>
		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;
		/// <summary>Fires for each workflow template of the item.</summary>
		[Description("Fires for each workflow template of the item.")]
		public event OnWorkflowHandler OnWorkflow;

		// A handler's exception is reported through OnError (unless OnError itself threw) and handed to the client.
		private void Trap(Exception ex, bool report) {
			// A handler failure is reported with error code -1 and the handler's message after a
			// fixed prefix, e.g. "External application error: boom".
			CertException trap = new CertException(ex, -1, "External application error: " + ex.Message);
			if (report && OnError != null) {
				SpworkflowErrorEventArgs errorEvent = new SpworkflowErrorEventArgs();
				errorEvent._ErrorCode = trap.GetErrorCode();
				errorEvent._Description = trap.GetErrorMessage();
				OnError(this, errorEvent);
			}
			// Reached after OnError returns, or directly when report is false; an exception thrown
			// by OnError inside Trap is not caught here.
			obj.ReportError(trap);
		}

		/// <summary>Internal.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			// The handler sees the client's current charset. A handler exception goes to Trap with
			// report false, so OnError is not raised again for its own failure.
			if (OnError != null) {
				SpworkflowErrorEventArgs e = new SpworkflowErrorEventArgs();
				e.Charset = obj.GetCharset();
				e._ErrorCode = errorCode;
				e._Description = description;
				try {
					OnError(this, e);
				} catch (Exception ex) {
					Trap(ex, false);
				}
			}
		}

		/// <summary>Internal.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			// accept[0] is an in/out flag, so accept must have at least one element. The handler
			// starts from the caller's value, and whatever Accept holds afterwards is written
			// back, even when the handler threw. With no handler, accept[0] is left as it was.
			if (OnSSLServerAuthentication != null) {
				SpworkflowSSLServerAuthenticationEventArgs e = new SpworkflowSSLServerAuthenticationEventArgs();
				e.Charset = obj.GetCharset();
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				e._Accept = accept[0];
				try {
					OnSSLServerAuthentication(this, e);
				} catch (Exception ex) {
					Trap(ex, true);
				}
				accept[0] = e._Accept;
			}
		}

		/// <summary>Internal.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			// A handler exception here, as in the other Fire methods except FireError, goes to
			// Trap with report true, so OnError is raised for it.
			if (OnSSLStatus != null) {
				SpworkflowSSLStatusEventArgs e = new SpworkflowSSLStatusEventArgs();
				e.Charset = obj.GetCharset();
				e._Message = message;
				try {
					OnSSLStatus(this, e);
				} catch (Exception ex) {
					Trap(ex, true);
				}
			}
		}

		/// <summary>Internal.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireWorkflow(string baseId, string description, string templateId, string instantiationURL, string name) {
			if (OnWorkflow != null) {
				SpworkflowWorkflowEventArgs e = new SpworkflowWorkflowEventArgs();
				e.Charset = obj.GetCharset();
				e._BaseId = baseId;
				e._Description = description;
				e._TemplateId = templateId;
				e._InstantiationURL = instantiationURL;
				e._Name = name;
				try {
					OnWorkflow(this, e);
				} catch (Exception ex) {
					Trap(ex, true);
				}
			}
		}

		/// <summary>A set of properties related to firewall access.</summary>
		[Browsable(true)]
		[Category("SPWorkflow")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("A set of properties related to firewall access.")]
		public Firewall Firewall {
			// Each read builds a new Firewall wrapper, or returns null when the client has no
			// settings. Here and in every property and method below, a CertException from the
			// client is rethrown as InSPSpworkflowException, and other exceptions pass through
			// unchanged.
			get {
				try {
					FirewallSettings xf = obj.GetFirewall();
					return xf != null ? new Firewall(xf) : null;
				} catch (CertException ex) {
					throw new InSPSpworkflowException(ex);
				}
			}
		set { try { obj.SetFirewall(value != null ? value.Unwrap() : null); } catch (CertException ex) { throw new InSPSpworkflowException(ex); } }
		}
		/// <summary>Internal.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		bool ShouldSerializeFirewall() { return Firewall != null; }

		/// <summary>A set of properties related to proxy access.</summary>
		[Browsable(true)]
		[Category("SPWorkflow")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("A set of properties related to proxy access.")]
		public Proxy Proxy {
			get {
				try {
					ProxySettings xe = ((HttpRequestClient)obj).GetProxySettings();
					return xe != null ? new Proxy(xe) : null;
				} catch (CertException ex) {
					throw new InSPSpworkflowException(ex);
				}
			}
		set { try { obj.SetProxySettings(value != null ? value.Unwrap() : null); } catch (CertException ex) { throw new InSPSpworkflowException(ex); } }
		}
		/// <summary>Internal.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		bool ShouldSerializeProxy() { return Proxy != null; }

		/// <summary>Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.</summary>
		[Browsable(true)]
		[Category("SPWorkflow")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		[Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public Certificate SSLAcceptServerCert {
			get {
				try {
					CertificateData ej = obj.GetSslAcceptServerCert();
					return ej != null ? new Certificate(ej) : null;
				} catch (CertException ex) {
					throw new InSPSpworkflowException(ex);
				}
			}
		set { try { obj.SetSslAcceptServerCert(value != null ? value.Unwrap() : null); } catch (CertException ex) { throw new InSPSpworkflowException(ex); } }
		}
		/// <summary>Internal.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; }

		/// <summary>The certificate to be used during SSL negotiation.</summary>
		[Browsable(true)]
		[Category("SPWorkflow")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("The certificate to be used during SSL negotiation.")]
		[Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public Certificate SSLCert {
			get {
				try {
					CertificateData ej = obj.GetSslCert();
					return ej != null ? new Certificate(ej) : null;
				} catch (CertException ex) {
					throw new InSPSpworkflowException(ex);
				}
			}
		set { try { obj.SetSslCert(value != null ? value.Unwrap() : null); } catch (CertException ex) { throw new InSPSpworkflowException(ex); } }
		}
		/// <summary>Internal.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		bool ShouldSerializeSSLCert() { return SSLCert != null; }

		/// <summary>The server certificate for the last established connection.</summary>
		[Browsable(true)]
		[Category("SPWorkflow")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("The server certificate for the last established connection.")]
		[ReadOnly(true)]
		public Certificate SSLServerCert {
			// This holds the last connection's certificate and has no setter;
			// ShouldSerializeSSLServerCert returns false, so the designer never writes it.
			get {
				try {
					CertificateData ej = obj.GetSslServerCert();
					return ej != null ? new Certificate(ej) : null;
				} catch (CertException ex) {
					throw new InSPSpworkflowException(ex);
				}
			}
		}
		/// <summary>Internal.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		bool ShouldSerializeSSLServerCert() { return false; }

		/// <summary>The authentication scheme to be used while authenticating with the server.</summary>
		[Browsable(true)]
		[Category("SPWorkflow")]
		[DefaultValue(SpworkflowAuthSchemes.authNtlm)]
		[Description("The authentication scheme to be used while authenticating with the server.")]
		public SpworkflowAuthSchemes AuthScheme {
			get {
				try {
					return (SpworkflowAuthSchemes)obj.GetAuthScheme();
				} catch (CertException ex) {
					throw new InSPSpworkflowException(ex);
				}
			}
		set { try { obj.SetAuthScheme((int) value); } catch (CertException ex) { throw new InSPSpworkflowException(ex); } }
		}

		/// <summary>The URL of the item (list item or document) whose workflows are worked, absolute or relative to URL.</summary>
		[Browsable(true)]
		[Category("SPWorkflow")]
		[DefaultValue("")]
		[Description("The URL of the item (list item or document) whose workflows are worked, absolute or relative to URL.")]
		public string ItemURL {
			get {
				try {
					// ItemURL is stored in the client as its service URL, while URL (below) is its
					// server URL.
					return obj.GetServiceUrl();
				} catch (CertException ex) {
					throw new InSPSpworkflowException(ex);
				}
			}
		set { try { obj.SetServiceUrl(value); } catch (CertException ex) { throw new InSPSpworkflowException(ex); } }
		}

		/// <summary>The password to use for authentication.</summary>
		[Browsable(true)]
		[Category("SPWorkflow")]
		[DefaultValue("")]
		[Description("The password to use for authentication.")]
		public string Password {
			get {
				try {
					return obj.GetPassword();
				} catch (CertException ex) {
					throw new InSPSpworkflowException(ex);
				}
			}
		set { try { obj.SetPassword(value); } catch (CertException ex) { throw new InSPSpworkflowException(ex); } }
		}

		/// <summary>The parameters of the selected workflow template, sent by StartWorkflow.</summary>
		[Browsable(true)]
		[Category("SPWorkflow")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("The parameters of the selected workflow template, sent by StartWorkflow.")]
		public SPParamList Parameters {
			get {
				try {
					// Each read builds a new SPParamList over the client's parameter list; the
					// property has no setter.
					return new SPParamList(obj.GetParameters(), false);
				} catch (CertException ex) {
					throw new InSPSpworkflowException(ex);
				}
			}
		}

		/// <summary>The number of workflow templates found by ListWorkflows.</summary>
		[Browsable(true)]
		[Category("SPWorkflow")]
		[DefaultValue(0)]
		[Description("The number of workflow templates found by ListWorkflows.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public int TemplateCount {
			get {
				try {
					return obj.GetTemplateCount();
				} catch (CertException ex) {
					throw new InSPSpworkflowException(ex);
				}
			}
		}

		/// <summary>The description of the selected workflow template.</summary>
		[Browsable(true)]
		[Category("SPWorkflow")]
		[DefaultValue("")]
		[Description("The description of the selected workflow template.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public string TemplateDescription {
			get {
				try {
					return obj.GetTemplateDescription();
				} catch (CertException ex) {
					throw new InSPSpworkflowException(ex);
				}
			}
		}

		/// <summary>The Id of the selected workflow template.</summary>
		[Browsable(true)]
		[Category("SPWorkflow")]
		[DefaultValue("")]
		[Description("The Id of the selected workflow template.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public string TemplateId {
			get {
				try {
					return obj.GetTemplateId();
				} catch (CertException ex) {
					throw new InSPSpworkflowException(ex);
				}
			}
		}

		/// <summary>Selects a workflow template found by ListWorkflows.</summary>
		[Browsable(true)]
		[Category("SPWorkflow")]
		[DefaultValue(0)]
		[Description("Selects a workflow template found by ListWorkflows.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int TemplateIndex {
			get {
				try {
					return obj.GetSelectedTemplateIndex();
				} catch (CertException ex) {
					throw new InSPSpworkflowException(ex);
				}
			}
		// Selection is done by the client's SelectTemplate. TemplateName, TemplateId and
		// TemplateDescription are read back from the client, not cached here.
		set { try { obj.SelectTemplate(value); } catch (CertException ex) { throw new InSPSpworkflowException(ex); } }
		}

		/// <summary>The name of the selected workflow template.</summary>
		[Browsable(true)]
		[Category("SPWorkflow")]
		[DefaultValue("")]
		[Description("The name of the selected workflow template.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public string TemplateName {
			get {
				try {
					return obj.GetTemplateName();
				} catch (CertException ex) {
					throw new InSPSpworkflowException(ex);
				}
			}
		}

		/// <summary>A timeout for the component.</summary>
		[Browsable(true)]
		[Category("SPWorkflow")]
		[DefaultValue(60)]
		[Description("A timeout for the component.")]
		public int Timeout {
			get {
				try {
					return ((ITimeoutSettings)obj).GetTimeout();
				} catch (CertException ex) {
					throw new InSPSpworkflowException(ex);
				}
			}
		set { try { obj.SetTimeout(value); } catch (CertException ex) { throw new InSPSpworkflowException(ex); } }
		}

		/// <summary>The number of to-dos found by ListTodos.</summary>
		[Browsable(true)]
		[Category("SPWorkflow")]
		[DefaultValue(0)]
		[Description("The number of to-dos found by ListTodos.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public int TodoCount {
			get {
				try {
					return obj.GetTodoCount();
				} catch (CertException ex) {
					throw new InSPSpworkflowException(ex);
				}
			}
		}

		/// <summary>The fields of the selected to-do, sent by AlterTodo.</summary>
		[Browsable(true)]
		[Category("SPWorkflow")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("The fields of the selected to-do, sent by AlterTodo.")]
		public SPParamList TodoFields {
			get {
				try {
					return new SPParamList(obj.GetTodos(), false);
				} catch (CertException ex) {
					throw new InSPSpworkflowException(ex);
				}
			}
		}

		/// <summary>Selects a to-do found by ListTodos.</summary>
		[Browsable(true)]
		[Category("SPWorkflow")]
		[DefaultValue(0)]
		[Description("Selects a to-do found by ListTodos.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int TodoIndex {
			get {
				try {
					return obj.GetSelectedTodoIndex();
				} catch (CertException ex) {
					throw new InSPSpworkflowException(ex);
				}
			}
		set { try { obj.SelectTodo(value); } catch (CertException ex) { throw new InSPSpworkflowException(ex); } }
		}

		/// <summary>The base URL for the site.</summary>
		[Browsable(true)]
		[Category("SPWorkflow")]
		[DefaultValue("")]
		[Description("The base URL for the site.")]
		public string URL {
			get {
				try {
					return obj.GetServerUrl();
				} catch (CertException ex) {
					throw new InSPSpworkflowException(ex);
				}
			}
		set { try { obj.SetServerUrl(value); } catch (CertException ex) { throw new InSPSpworkflowException(ex); } }
		}

		/// <summary>The user account to use for authentication.</summary>
		[Browsable(true)]
		[Category("SPWorkflow")]
		[DefaultValue("")]
		[Description("The user account to use for authentication.")]
		public string User {
			get {
				try {
					return obj.GetUsername();
				} catch (CertException ex) {
					throw new InSPSpworkflowException(ex);
				}
			}
		set { try { obj.SetUsername(value); } catch (CertException ex) { throw new InSPSpworkflowException(ex); } }
		}

		/// <summary>The workflow parameters as XML, sent by StartWorkflow when Parameters is empty.</summary>
		[Browsable(true)]
		[Category("SPWorkflow")]
		[DefaultValue("")]
		[Description("The workflow parameters as XML, sent by StartWorkflow when Parameters is empty.")]
		public string WorkflowParamXML {
			get {
				try {
					// WorkflowParamXML is stored in the client as its association data.
					return obj.GetAssociationData();
				} catch (CertException ex) {
					throw new InSPSpworkflowException(ex);
				}
			}
		set { try { obj.SetAssociationData(value); } catch (CertException ex) { throw new InSPSpworkflowException(ex); } }
		}

		/// <summary>Alters the selected to-do with the values in TodoFields.</summary>
		public void AlterTodo() {
			// A component created without a verified license checks rtk, which may be null, on its
			// first method call. Once the check passes, it is skipped for the life of the
			// component. The same guard opens every public method below.
			if (!rtk_pass) { LicenseHelper.ValidateRuntimeKey(15, typeof(Spworkflow), rtk); rtk_pass = true; }
			try {
				obj.AlterTodo();
			} catch (CertException e) {
				throw new InSPSpworkflowException(e);
			}
		}
		/// <summary>Sets or retrieves a configuration setting.</summary>
		public string Config(string configurationString) {
			if (!rtk_pass) { LicenseHelper.ValidateRuntimeKey(15, typeof(Spworkflow), rtk); rtk_pass = true; }
			// "NodeID" is answered here without the client, and only for that exact,
			// case-sensitive string. Every other setting goes to the client.
			if (configurationString == "NodeID") return ComponentInfo.GetNodeId();
			try {
				return obj.Config(configurationString);
			} catch (CertException e) {
				throw new InSPSpworkflowException(e);
			}
		}
		/// <summary>Processes events from the internal message queue.</summary>
		public void DoEvents() {
			if (!rtk_pass) { LicenseHelper.ValidateRuntimeKey(15, typeof(Spworkflow), rtk); rtk_pass = true; }
			try {
				((ITimeoutSettings)obj).DoEvents();
			} catch (CertException e) {
				throw new InSPSpworkflowException(e);
			}
		}
		/// <summary>Interrupt the current method.</summary>
		public void Interrupt() {
			if (!rtk_pass) { LicenseHelper.ValidateRuntimeKey(15, typeof(Spworkflow), rtk); rtk_pass = true; }
			try {
				obj.Interrupt();
			} catch (CertException e) {
				throw new InSPSpworkflowException(e);
			}
		}
		/// <summary>Retrieves the to-dos (tasks) of the item.</summary>
		public void ListTodos() {
			if (!rtk_pass) { LicenseHelper.ValidateRuntimeKey(15, typeof(Spworkflow), rtk); rtk_pass = true; }
			try {
				obj.ListTodos();
			} catch (CertException e) {
				throw new InSPSpworkflowException(e);
			}
		}
		/// <summary>Retrieves the workflow templates available for the item.</summary>
		public void ListWorkflows() {
			if (!rtk_pass) { LicenseHelper.ValidateRuntimeKey(15, typeof(Spworkflow), rtk); rtk_pass = true; }
			try {
				obj.ListTemplates();
			} catch (CertException e) {
				throw new InSPSpworkflowException(e);
			}
		}
		/// <summary>Resets the component.</summary>
		public void Reset() {
			if (!rtk_pass) { LicenseHelper.ValidateRuntimeKey(15, typeof(Spworkflow), rtk); rtk_pass = true; }
			try {
				obj.Reset();
			} catch (CertException e) {
				throw new InSPSpworkflowException(e);
			}
		}
		/// <summary>Starts the selected workflow template on the item.</summary>
		public void StartWorkflow() {
			if (!rtk_pass) { LicenseHelper.ValidateRuntimeKey(15, typeof(Spworkflow), rtk); rtk_pass = true; }
			try {
				obj.StartWorkflow();
			} catch (CertException e) {
				throw new InSPSpworkflowException(e);
			}
		}
		/// <summary>
		/// Handler types for the four events; each handler receives this component as sender.
		/// </summary>
		public delegate void OnErrorHandler(object sender, SpworkflowErrorEventArgs e);
		public delegate void OnSSLServerAuthenticationHandler(object sender, SpworkflowSSLServerAuthenticationEventArgs e);
		public delegate void OnSSLStatusHandler(object sender, SpworkflowSSLStatusEventArgs e);
		public delegate void OnWorkflowHandler(object sender, SpworkflowWorkflowEventArgs e);
	}
}
