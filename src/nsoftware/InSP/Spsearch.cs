/*
 * Wraps a single SharePointQueryEx engine and exposes its search settings, results and SSL options
 * as designer-visible properties, methods and events. The constructor creates the engine with this
 * component as its event sink and a lock object both sides share, applies defaults that match the
 * DefaultValue attributes, then settles licensing. Each public method checks the license flag
 * before calling the engine. Engine errors of type CertException come back as
 * InSPSpsearchException, or InSPException for the two list properties. The engine calls back into
 * the Fire methods, which raise the events, optionally marshalled onto the thread of the control
 * in InvokeThrough.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Security;
using CertStore;

namespace nsoftware.InSP {
	/// <summary>
	/// The Spsearch component is used to perform searches in SharePoint.
	/// </summary>
	[DefaultEvent("OnSSLStatus")]
  [LicenseProvider(typeof(SpsearchExtraValues))]
	public class Spsearch : Component, CertStore.IErrorEvents, CertStore.ISslEventSink {

    /// <summary>
    /// Engine that every property, method and event callback delegates to. It is created once in
    /// the constructor and disposed in MyDispose.
    /// </summary>
    private CertStore.SharePointQueryEx obj;
    /// <summary>
    /// Shared with the engine at construction. The Fire methods hold it while waiting for a
    /// marshalled handler to finish.
    /// </summary>
    private object syncObj;
    /// <summary>
    /// Runtime key, taken from the constructor, the RuntimeLicense setter, or the RuntimeLicense
    /// getter's lookup. The lazy check in each public method validates this value.
    /// </summary>
    private string rtk;
    /// <summary>
    /// License granted by LicenseManager.Validate in the constructor's last branch; MyDispose
    /// releases it.
    /// </summary>
    private License lob;
    /// <summary>
    /// Set once licensing has been settled. Until then, each public method validates rtk on entry.
    /// </summary>
    private bool rtk_pass = false;
    /// <summary>
    /// Backing delegates for the three events. They stay null while there are no subscribers, and
    /// the Fire methods test that to skip building event arguments.
    /// </summary>
    private OnErrorHandler myOnErrorHandler;
    private OnSSLServerAuthenticationHandler myOnSSLServerAuthenticationHandler;
    private OnSSLStatusHandler myOnSSLStatusHandler;
    /// <summary>
    /// Optional control used to marshal event handlers onto its own thread; null means handlers run
    /// on the calling thread.
    /// </summary>
    private Control invoker;

    public Spsearch() : this(null, null) {
    }

    public Spsearch(string rtk) : this(null, rtk) {
    }

    public Spsearch(IContainer container) : this(container, null) {
    }

    /// <summary>
    /// All other constructors end here with a null container and/or a null key.
    /// </summary>
    public Spsearch(IContainer container, string rtk) {
      // Registering with the container means disposing the container also disposes this component
      // and, through MyDispose, the engine.
      if (container != null) {
        container.Add(this);
      }
      // Any CertException from these setters is swallowed, so every setting after the failing one
      // keeps the engine's own value instead of the default listed here.
      try {
        syncObj = new object();
        obj = new CertStore.SharePointQueryEx(this, syncObj);
        obj.SetAuthScheme((int) SpsearchAuthSchemes.authNtlm);
        obj.SetEnableStemming(true);
        obj.SetIgnoreAllNoiseQuery(true);
        obj.SetPassword("");
        obj.SetCount(10);
        obj.SetStartAt(1);
        // Index 0 matches the DefaultValue(0) declared on ResultIndex.
        obj.SelectResult(0);
        obj.SetQueryTextType((int) SpsearchSearchTypes.stString);
        obj.SetSharePointVersion((int) SpsearchSharePointVersions.spvWSS2007);
        obj.SetTimeout(60);
        obj.SetTrimDuplicates(true);
        obj.SetServerUrl("");
        obj.SetUsername("");
      } catch (CertStore.CertException) {
      }
      // Licensing has three paths. If the license is already verified, nothing more happens. A key
      // passed in is validated at once. Otherwise LicenseManager.Validate calls
      // SpsearchExtraValues.GetLicense through the LicenseProvider attribute. At run time that can
      // store a saved key into RuntimeLicense, and rtk_pass stays false, so the first method call
      // validates it.
      if (CertStore.IConfigSource.IsLicenseVerified()) {
        rtk_pass = true;
      } else if (rtk != null) {
        this.rtk = rtk;
        CertStore.LicenseHelper.ValidateRuntimeKey(14, typeof(Spsearch), rtk);
        rtk_pass = true;
      } else {
        lob = LicenseManager.Validate(typeof(Spsearch), this);
      }
    }

    /// <summary>
    /// lob is nulled after disposal so a repeated call skips it; obj is disposed but not nulled.
    /// </summary>
    private void MyDispose() {
      if (lob != null) {
        lob.Dispose();
        lob = null;
      }
      if (obj != null) obj.Dispose();
    }

    /// <summary>
    /// The finally block makes base.Dispose run even when releasing the license or the engine
    /// throws.
    /// </summary>
    protected override void Dispose(bool disposing) {
      try {
        MyDispose();
      } finally {
        base.Dispose(disposing);
      }
    }

    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("SPSearch")]
    [Browsable(false)]
    [Description("Runtime license key (derived automatically from the development license).")]
    public string RuntimeLicense {
      get {
        // A non-empty key is returned as cached. Otherwise the key is looked up once and cached; a
        // failed lookup is swallowed and reported as an empty string.
        if (rtk != null && rtk.Length > 0) return rtk;
        try {
          int locationId = 0;
          rtk = CertStore.LicenseHelper.GetLicenseKey(14, typeof(Spsearch), ref locationId);
        } catch (Exception) {
        }
        return rtk == null ? "" : rtk;
      }
      set {
        // A null or empty value leaves the stored key unchanged. "-" has length 1, so it is first
        // stored and then cleared to null on the next line, which makes the getter look the key up
        // again.
        if (value != null && value.Length > 0) rtk = value;
        if (value == "-") rtk = null;
      }
    }

    [ParenthesizePropertyName(true)]
    [DefaultValue("SharePoint Integrator V4 - www.vendor.example")]
    [Editor(typeof(AboutSpsearchTypeEditor), typeof(UITypeEditor))]
    [Description("Information about the component. Click to visit the product web page.")]
    public string About {
      // Always returns the fixed build string. The empty setter lets the property grid show the
      // value while ignoring any edit; the editor attribute opens the About dialog instead.
      get { return "SharePoint Integrator V4 [Build 4972]"; }
      set { }
    }

    public delegate void OnErrorHandler(object sender, SpsearchErrorEventArgs e);
    public delegate void OnSSLServerAuthenticationHandler(object sender, SpsearchSSLServerAuthenticationEventArgs e);
    public delegate void OnSSLStatusHandler(object sender, SpsearchSSLStatusEventArgs e);
    
    public string Config(string configurationString) {
            	// rtk_pass is set only after validation returns, so if validation throws the flag
            	// stays false and the next call to any method validates again.
            	if (!rtk_pass) { CertStore.LicenseHelper.ValidateRuntimeKey(14, typeof(Spsearch), this.rtk); rtk_pass = true; }
      // "NodeID" is answered locally without touching the engine. Every other string goes to the
      // engine's Config.
      if (configurationString == "NodeID") {
        return CertStore.ComponentInfo.GetNodeId();
      } else {
        CertStore.IConfigSource d = this.obj;
        try {
          return d.Config(configurationString);
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);    	  
        }
      }
    }

    public void DoEvents() {
            	if (!rtk_pass) { CertStore.LicenseHelper.ValidateRuntimeKey(14, typeof(Spsearch), this.rtk); rtk_pass = true; }
      // Reached through the engine's ITimeoutSettings view.
      CertStore.ITimeoutSettings d = this.obj;
      try {
               d.DoEvents();
             } catch (CertStore.CertException e) {
               throw new InSPSpsearchException(e);    	  
             }
    }
    
    /// <summary>
    /// Both arguments go straight to the engine. Which results exist depends on the last Search
    /// call and on RangeStart, RangeCount and ResultCount.
    /// </summary>
    public string GetResultProperty(int resultIndex, string propertyName) {
            	if (!rtk_pass) { CertStore.LicenseHelper.ValidateRuntimeKey(14, typeof(Spsearch), this.rtk); rtk_pass = true; }
      CertStore.SharePointQueryEx d = this.obj;
      try {
        return d.GetPropertyValue(resultIndex, propertyName);
      } catch (CertStore.CertException e) {
        throw new InSPSpsearchException(e);    	  
      }
    }

    public string GetStatus() {
            	if (!rtk_pass) { CertStore.LicenseHelper.ValidateRuntimeKey(14, typeof(Spsearch), this.rtk); rtk_pass = true; }
      CertStore.SharePointQueryEx d = this.obj;
      try {
        // Returns whatever string the engine's BuildStatusQuery produces.
        return d.BuildStatusQuery();
      } catch (CertStore.CertException e) {
        throw new InSPSpsearchException(e);    	  
      }
    }

    public void Interrupt() {
            	if (!rtk_pass) { CertStore.LicenseHelper.ValidateRuntimeKey(14, typeof(Spsearch), this.rtk); rtk_pass = true; }
      CertStore.SharePointQueryEx d = this.obj;
      try {
               d.Interrupt();
             } catch (CertStore.CertException e) {
               throw new InSPSpsearchException(e);    	  
             }
    }
    
    public void Reset() {
            	if (!rtk_pass) { CertStore.LicenseHelper.ValidateRuntimeKey(14, typeof(Spsearch), this.rtk); rtk_pass = true; }
      CertStore.SharePointQueryEx d = this.obj;
      try {
               d.Reset();
             } catch (CertStore.CertException e) {
               throw new InSPSpsearchException(e);    	  
             }
    }
    
    public void Search(string query) {
            	if (!rtk_pass) { CertStore.LicenseHelper.ValidateRuntimeKey(14, typeof(Spsearch), this.rtk); rtk_pass = true; }
      CertStore.SharePointQueryEx d = this.obj;
      try {
        // Runs the query with the current URL, credentials, SearchType, range and filtering
        // settings. The result properties read afterwards (ResultCount, TotalResults, ResultIndex,
        // GetResultProperty) reflect this call.
        d.ExecuteQuery(query);
      } catch (CertStore.CertException e) {
        throw new InSPSpsearchException(e);    	  
      }
    }

    [Description("Information about errors during data delivery.")]
	public event OnErrorHandler OnError {
	  // Synchronized accessors lock on the instance, so concurrent subscribe and unsubscribe calls
	  // cannot lose a handler when the delegate is recombined.
	  [MethodImpl(MethodImplOptions.Synchronized)]
	  add { myOnErrorHandler += value; }
	  [MethodImpl(MethodImplOptions.Synchronized)]
	  remove { myOnErrorHandler -= value; }
	}

    [Description("Fired after the server presents its certificate to the client.")]
	public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication {
	  [MethodImpl(MethodImplOptions.Synchronized)]
	  add { myOnSSLServerAuthenticationHandler += value; }
	  [MethodImpl(MethodImplOptions.Synchronized)]
	  remove { myOnSSLServerAuthenticationHandler -= value; }
	}

    [Description("Shows the progress of the secure connection.")]
	public event OnSSLStatusHandler OnSSLStatus {
	  [MethodImpl(MethodImplOptions.Synchronized)]
	  add { myOnSSLStatusHandler += value; }
	  [MethodImpl(MethodImplOptions.Synchronized)]
	  remove { myOnSSLStatusHandler -= value; }
	}

    [Browsable(true)]
    [Description("If set to a valid Control, all event calls are synchronized through it.")]
    [DefaultValue(null)]
    public Control InvokeThrough {
      get { return invoker; }
      set { invoker = value; }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    public object SyncRoot {
      get {
        return obj.GetSyncRoot(); 
      }
      set {
        obj.SetSyncRoot(value); 
      }
    }
	
	/// <summary>
	/// Called by the engine. When invoker is set and the call is on another thread, the handler is
	/// queued with BeginInvoke. The calling thread then waits on syncObj in 10 ms slices until the
	/// handler completes, so this method returns only after the handler has run. A handler
	/// exception is wrapped with code -1 and passed to ReportError; unlike the other two Fire
	/// methods, it is not raised as OnError again.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireError(int errorCode, string description)
	{
		if (myOnErrorHandler != null) {
			SpsearchErrorEventArgs e = new SpsearchErrorEventArgs();
			// Charset is copied from the engine so the event arguments can use it for their string
			// conversions.
			e.Charset = obj.GetCharset();
			e._ErrorCode = errorCode;
			e._Description = description;
			try {
				if (invoker != null && invoker.InvokeRequired) {
					lock(syncObj) {
						IAsyncResult iaRes = invoker.BeginInvoke(myOnErrorHandler, new object[] {this, e});
						while (!iaRes.IsCompleted)
							CertStore.WaitHelper.Wait(syncObj, 10);
						invoker.EndInvoke(iaRes);
					}
				} else
					myOnErrorHandler(this, e);
			} catch (Exception objException) {
				CertStore.CertException objIPException = new CertStore.CertException(objException, -1, "External application error: " + objException.Message);
				obj.ReportError(objIPException);
			}
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
	{
		if (myOnSSLServerAuthenticationHandler != null) {
			SpsearchSSLServerAuthenticationEventArgs e = new SpsearchSSLServerAuthenticationEventArgs();
			e.Charset = obj.GetCharset();
			e._CertEncodedB = certEncoded;
			e._CertSubject = certSubject;
			e._CertIssuer = certIssuer;
			e._Status = status;
			e._Accept = accept[0];
			try {
				if (invoker != null && invoker.InvokeRequired) {
					lock(syncObj) {
						IAsyncResult iaRes = invoker.BeginInvoke(myOnSSLServerAuthenticationHandler, new object[] {this, e});
						while (!iaRes.IsCompleted)
							CertStore.WaitHelper.Wait(syncObj, 10);
						invoker.EndInvoke(iaRes);
					}
				} else
					myOnSSLServerAuthenticationHandler(this, e);
			} catch (Exception objException) {
				// A handler failure is first raised directly to OnError subscribers on the current
				// thread, without the invoker, and then reported to the engine.
				CertStore.CertException objIPException = new CertStore.CertException(objException, -1, "External application error: " + objException.Message);
				if (myOnErrorHandler != null) {
					SpsearchErrorEventArgs errorArgs = new SpsearchErrorEventArgs();
					errorArgs._ErrorCode = objIPException.GetErrorCode();
					errorArgs._Description = objIPException.GetErrorMessage();
					myOnErrorHandler(this, errorArgs);
				}
				obj.ReportError(objIPException);
			}
			// This runs after the catch block, so a handler that sets Accept and then throws still
			// has its choice written back to the engine.
			accept[0] = e._Accept;
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireSSLStatus(string message)
	{
		if (myOnSSLStatusHandler != null) {
			SpsearchSSLStatusEventArgs e = new SpsearchSSLStatusEventArgs();
			e.Charset = obj.GetCharset();
			e._Message = message;
			try {
				if (invoker != null && invoker.InvokeRequired) {
					lock(syncObj) {
						IAsyncResult iaRes = invoker.BeginInvoke(myOnSSLStatusHandler, new object[] {this, e});
						while (!iaRes.IsCompleted)
							CertStore.WaitHelper.Wait(syncObj, 10);
						invoker.EndInvoke(iaRes);
					}
				} else
					myOnSSLStatusHandler(this, e);
			} catch (Exception objException) {
				CertStore.CertException objIPException = new CertStore.CertException(objException, -1, "External application error: " + objException.Message);
				if (myOnErrorHandler != null) {
					SpsearchErrorEventArgs errorArgs = new SpsearchErrorEventArgs();
					errorArgs._ErrorCode = objIPException.GetErrorCode();
					errorArgs._Description = objIPException.GetErrorMessage();
					myOnErrorHandler(this, errorArgs);
				}
				obj.ReportError(objIPException);
			}
		}
	}

    [Description("A set of properties related to firewall access.")]
    [Category("SPSearch")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    public Firewall Firewall {
      // Each read builds a new Firewall wrapper around the engine's current settings, or returns
      // null if the engine has none. Assigning null passes null to the engine.
      get {
        try {
          CertStore.FirewallSettings settings = obj.GetFirewall();
          return settings != null ? new Firewall(settings) : null;
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
      set {
        try {
          obj.SetFirewall(value != null ? value.Unwrap() : null);
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeFirewall() {
      return this.Firewall != null;
    }

    [Description("A list of properties to return in the results.")]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("SPSearch")]
    public SPPropertyList Properties {
      // Read-only; each read wraps the engine's current list in a new SPPropertyList. Unlike most
      // members, errors surface as InSPException.
      get {
        try {
          return new SPPropertyList(obj.GetSortProperties(), false);
        } catch (CertStore.CertException e) {
          throw new InSPException(e);
        }
      }
    }

    [Category("SPSearch")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Description("A set of properties related to proxy access.")]
    [Browsable(true)]
    public Proxy Proxy {
      get {
        try {
          // The engine is cast to its HttpRequestClient view to read proxy settings, while the
          // setter calls the engine directly.
          CertStore.ProxySettings settings = ((CertStore.HttpRequestClient)obj).GetProxySettings();
          return settings != null ? new Proxy(settings) : null;
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
      set {
        try {
          obj.SetProxySettings(value != null ? value.Unwrap() : null);
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeProxy() {
      return this.Proxy != null;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("SPSearch")]
    [Description("A collection of result properties.")]
    [Browsable(true)]
    public SPParamList ResultProperties {
      get {
        try {
          // Uses Visible rather than Content serialization, and errors surface as InSPException
          // like Properties.
          return new SPParamList(obj.GetResultProperties(), true);
        } catch (CertStore.CertException e) {
          throw new InSPException(e);
        }
      }
    }

    [Category("SPSearch")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
    [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
    [Browsable(true)]
    public Certificate SSLAcceptServerCert {
      get {
        try {
          // Null when no certificate is set; assigning null passes null to the engine.
          CertStore.CertificateData cert = obj.GetSslAcceptServerCert();
          return cert != null ? new Certificate(cert) : null;
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
      set {
        try {
          obj.SetSslAcceptServerCert(value != null ? value.Unwrap() : null);
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLAcceptServerCert() {
      return SSLAcceptServerCert != null;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    [Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
    [Category("SPSearch")]
    [Description("The certificate to be used during SSL negotiation.")]
    public Certificate SSLCert {
      get {
        try {
          CertStore.CertificateData cert = obj.GetSslCert();
          return cert != null ? new Certificate(cert) : null;
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
      set {
        try {
          obj.SetSslCert(value != null ? value.Unwrap() : null);
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLCert() {
      return SSLCert != null;
    }

    /// <summary>
    /// Read-only and filled in by the engine after a connection. ShouldSerializeSSLServerCert
    /// returns false so the designer never writes it to generated code.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [ReadOnly(true)]
    [Description("The server certificate for the last established connection.")]
    [Browsable(true)]
    [Category("SPSearch")]
    public Certificate SSLServerCert {
      get {
        try {
          CertStore.CertificateData cert = obj.GetSslServerCert();
          return cert != null ? new Certificate(cert) : null;
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLServerCert() {
      return false;
    }

    [Browsable(true)]
    [Category("SPSearch")]
    [Description("The authentication scheme to be used while authenticating with the server.")]
    [DefaultValue(SpsearchAuthSchemes.authNtlm)]
    public SpsearchAuthSchemes AuthScheme {
      get {
        try {
          // The engine's integer is cast directly, so a value with no matching enum member still
          // comes back as that number.
          return (SpsearchAuthSchemes)obj.GetAuthScheme();
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
      set {
        try {
          obj.SetAuthScheme((int)value);
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
    }

    [DefaultValue(true)]
    [Category("SPSearch")]
    [Description("Enables stemming in the search.")]
    [Browsable(true)]
    public bool EnableStemming {
      get {
        try {
          return obj.GetEnableStemming();
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
      set {
        try {
          obj.SetEnableStemming(value);
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(true)]
    [Category("SPSearch")]
    [Description("The current status of the component.")]
    [DefaultValue(true)]
    [ReadOnly(true)]
    public bool Idle {
      get {
        try {
          // Read through the engine's HttpRequestClient view.
          return ((CertStore.HttpRequestClient)obj).IsIdle();
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
    }

    [Description("Whether or not to ignore noise words in the search.")]
    [Category("SPSearch")]
    [Browsable(true)]
    [DefaultValue(true)]
    public bool IgnoreNoise {
      get {
        try {
          return obj.GetIgnoreAllNoiseQuery();
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
      set {
        try {
          obj.SetIgnoreAllNoiseQuery(value);
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
    }

    [Browsable(true)]
    [DefaultValue("")]
    [Description("The password to use for authentication.")]
    [Category("SPSearch")]
    public string Password {
      get {
        try {
          return obj.GetPassword();
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
      set {
        try {
          obj.SetPassword(value);
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
    }

    /// <summary>
    /// Defaults to 10, matching the constructor, and maps to the engine's Count setting.
    /// </summary>
    [Browsable(true)]
    [Description("The number of results to return in the search.")]
    [Category("SPSearch")]
    [DefaultValue(10)]
    public int RangeCount {
      get {
        try {
          return obj.GetCount();
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
      set {
        try {
          obj.SetCount(value);
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
    }

    /// <summary>
    /// Defaults to 1, matching the constructor, and maps to the engine's StartAt setting.
    /// </summary>
    [Browsable(true)]
    [DefaultValue(1)]
    [Category("SPSearch")]
    [Description("The starting index of the results.")]
    public int RangeStart {
      get {
        try {
          return obj.GetStartAt();
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
      set {
        try {
          obj.SetStartAt(value);
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
    }

    /// <summary>
    /// The number of results the engine currently holds, which can differ from TotalResults.
    /// </summary>
    [Description("The number of results.")]
    [Category("SPSearch")]
    [DefaultValue(0)]
    [ReadOnly(true)]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public int ResultCount {
      get {
        try {
          return obj.GetResultCount();
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
    }

    [Category("SPSearch")]
    [Browsable(true)]
    [DefaultValue(0)]
    [Description("The result index.")]
    public int ResultIndex {
      // The getter reads GetCurrentIndex while the setter calls SelectResult, so the value read
      // back is whatever index the engine settled on after a selection.
      get {
        try {
          return obj.GetCurrentIndex();
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
      set {
        try {
          obj.SelectResult(value);
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
    }

    [Browsable(true)]
    [Category("SPSearch")]
    [Description("The type of query used in the search.")]
    [DefaultValue(SpsearchSearchTypes.stString)]
    public SpsearchSearchTypes SearchType {
      get {
        try {
          return (SpsearchSearchTypes)obj.GetQueryTextType();
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
      set {
        try {
          obj.SetQueryTextType((int)value);
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
    }

    [Browsable(true)]
    [DefaultValue(SpsearchSharePointVersions.spvWSS2007)]
    [Description("The SharePoint version.")]
    [Category("SPSearch")]
    public SpsearchSharePointVersions SharePointVersion {
      get {
        try {
          return (SpsearchSharePointVersions)obj.GetSharePointVersion();
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
      set {
        try {
          obj.SetSharePointVersion((int)value);
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
    }

    [Browsable(true)]
    [DefaultValue(60)]
    [Category("SPSearch")]
    [Description("A timeout for the component.")]
    public int Timeout {
      get {
        try {
          // Read through the engine's ITimeoutSettings view; the constructor sets 60 to match
          // DefaultValue.
          return ((CertStore.ITimeoutSettings)obj).GetTimeout();
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
      set {
        try {
          obj.SetTimeout(value);
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
    }

    [Description("Gets the total number of results. This property is populated after calling to Search.")]
    [ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [DefaultValue(0)]
    [Category("SPSearch")]
    [Browsable(true)]
    public int TotalResults {
      // Read from the engine's total row count; per its description it is filled only after
      // Search.
      get {
        try {
          return obj.GetTotalRows();
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
    }

    [Description("Remove duplicate results.")]
    [Category("SPSearch")]
    [DefaultValue(true)]
    [Browsable(true)]
    public bool TrimDuplicates {
      get {
        try {
          return obj.GetTrimDuplicates();
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
      set {
        try {
          obj.SetTrimDuplicates(value);
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
    }

    [Category("SPSearch")]
    [DefaultValue("")]
    [Browsable(true)]
    [Description("The base URL for the site.")]
    public string URL {
      // Empty by default, matching the constructor.
      get {
        try {
          return obj.GetServerUrl();
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
      set {
        try {
          obj.SetServerUrl(value);
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
    }

    [Category("SPSearch")]
    [Description("The user account to use for authentication.")]
    [Browsable(true)]
    [DefaultValue("")]
    public string User {
      get {
        try {
          return obj.GetUsername();
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
      set {
        try {
          obj.SetUsername(value);
        } catch (CertStore.CertException e) {
          throw new InSPSpsearchException(e);
        }
      }
    }

  }
}
