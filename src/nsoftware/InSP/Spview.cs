using System;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;
using CertStore;

namespace nsoftware.InSP {
 /// <summary>
 ///   The Spview component is used to retrieve views from SharePoint.
 /// </summary>
 /// <remarks>
 ///   <para>Spview is a specialized component used to retrieve views from a SharePoint site using a client/server protocol.</para>
 ///   <para>Specify the Url of the SharePoint server to which you want to connect, along with the credentials to use to connect and authenticate with the server. Set ViewIsDefault to true to use the default view for the list. Otherwise, use <see cref='nsoftware.InSP.Spview.ListViews'/> to retrieve a list of all views available for the list. Then, specify the View to retrieve, and call <see cref='nsoftware.InSP.Spview.GetViewInfo'/>. The component will populate all view information parameters.</para>
 /// </remarks>
 [DefaultEvent("OnViewList")]
 [LicenseProvider(typeof(SpviewExtraValues))]
 public class Spview : System.ComponentModel.Component, IViewEvents, ISslEventSink {
  private ViewOperations obj;
  private static readonly object licenseManagerLock = new object();
  private object syncObj;

  /// <summary>
  /// This always returns null in the shown code, so GetHttpContext is null too and the
  /// runtime-context license branch is not taken.
  /// </summary>
  static object GetHttpContextBase() {
    return null;
  }

  /// <summary>
  /// Every exception from the lookup is swallowed and reported as null, meaning no web context.
  /// </summary>
  static object GetHttpContext() {
    try {
      return GetHttpContextBase();
    }
    catch {
      // Ignore all exceptions
    }

    return null;
  }

  /// <summary>
  ///   Creates an instance of Spview.
  /// </summary>
  public Spview() : this(null, null) {    
  }

  /// <summary>
  ///   Creates an instance of Spview.
  /// </summary>
  public Spview(string rtk) : this(null, rtk) {    
  }

  /// <summary>
  ///   Creates an instance of Spview.
  /// </summary>
  public Spview(System.ComponentModel.IContainer container) : this(container, null) {    
  }
  private bool rtk_pass = false;
  private string rtk;
  private System.ComponentModel.License lob = null;
  
  /// <summary>
  /// All other constructors chain here. A null container skips designer registration, and a null
  /// rtk falls back to the other license paths.
  /// </summary>
  public Spview(System.ComponentModel.IContainer container, string rtk) {
    if (container != null)
      container.Add(this);
    // A CertException from these initial settings is ignored, so construction still goes on to the
    // license checks.
    try {
      this.syncObj = new object();
      this.obj = new ViewOperations(this, this.syncObj);
      // The defaults written here should match the DefaultValue attributes on AuthScheme,
      // Password, Timeout (60), URL and User, so that designer serialization and Reset stay
      // consistent.
      this.obj.SetAuthScheme((int) SpviewAuthSchemes.authNtlm);
                obj.SetPassword("");
      this.obj.SetTimeout(60);
                obj.SetServerUrl("");
                obj.SetUsername("");
    } catch (CertException) {}
    // License checks are tried in order: the configuration source, then an explicit runtime key,
    // then a runtime license context, then normal LicenseManager validation. The first one that
    // applies decides, and only the first two set rtk_pass during construction.
    if (IConfigSource.IsLicenseVerified()) {
      rtk_pass = true;
    } else if (rtk != null) {
      this.rtk = rtk;
      LicenseHelper.ValidateRuntimeKey(16, typeof(Spview), rtk);
      rtk_pass = true;
    }
    else if (GetHttpContext() != null && System.ComponentModel.LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
      // LicenseManager.CurrentContext is process-wide, so swapping it is done under a lock on the
      // LicenseManager type. LockContext keeps other code from changing the context until the
      // finally block restores it.
      lock (typeof(System.ComponentModel.LicenseManager)) {
        System.ComponentModel.LicenseContext prevContext = (System.ComponentModel.LicenseManager.CurrentContext);
        try {
          System.ComponentModel.LicenseManager.CurrentContext = (new RuntimeLicenseContext());
          System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
          // Any validation failure in this branch is swallowed. rtk_pass stays false, so the next
          // method call checks the license again through LicenseHelper.V.
          System.ComponentModel.LicenseManager.Validate(typeof(Spview), this);
        }catch(System.Exception) {
            // Do nothing.
        }
        finally {
          // Unlock happens before the previous context is restored. The restore must always run so
          // that later license checks in the process see their own context.
          System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
          System.ComponentModel.LicenseManager.CurrentContext = prevContext;
        }
      }
    } else {
      // At design time or outside the runtime context, Validate throws LicenseException when no
      // license exists, so construction fails. The returned license is kept so it can be released
      // in MyDispose.
      lob = System.ComponentModel.LicenseManager.Validate(typeof(Spview), this);
    }
  }

  /// <summary>
  /// The license is released only once, and the field is cleared so a second Dispose does not
  /// release it again. obj is disposed but not cleared.
  /// </summary>
  void MyDispose() {
    if (lob != null) {
      lob.Dispose();
      lob = null;
    }
    if (obj != null) obj.Dispose();
  }

  // Designable properties. 
  /// <summary>
  ///   Runtime license key (derived automatically from the development license).
  /// </summary>
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  [Description("Runtime license key (derived automatically from the development license).")]
  [DefaultValue("")]
  [Category("SPView")]
  [Browsable(false)]
  public string RuntimeLicense {
    get {
      // Once a key has been stored or derived, it is returned without calling LicenseHelper again.
      if (rtk != null && rtk.Length > 0) return rtk;
      
      // Failure to derive a key from the development license is ignored, and the getter then
      // returns an empty string instead of null.
      try {
        int o = 0;
        rtk =
          LicenseHelper.GetLicenseKey(16, typeof(Spview), ref o);
      }catch(Exception) {
        
      }

      return rtk == null ? "" : rtk;
    }
	set {
      // Null or empty values are ignored, so the setter cannot clear the key that way. Only the
      // value "-" clears it back to null.
      if (value != null && value.Length > 0)
        rtk = value;
      if (value == "-")
        rtk = null;
    }
  }

 /// <summary>This method is required by the Visual Studio .NET designers.</summary>
 /// <param name="disposing">Indicates whether or not dispose all the managed resources.
 /// Set it to true if you call this explicitly.</param>
  protected override void Dispose(bool disposing) {
    // base.Dispose runs even if releasing the license or obj throws.
    try {
      MyDispose();
    } finally {
      base.Dispose(disposing);
    }
  }

  /// <summary> 
  ///   Information about the component. Click to visit the product web page.
  /// </summary>
  [DefaultValue("SharePoint Integrator V4 - www.nsoftware.com")]
  [ParenthesizePropertyName(true)]
  [Editor(typeof(AboutSpviewTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
  [Description("Information about the component. Click to visit the product web page.")]
  public string About {
    // The setter ignores every value, so designer assignments cannot change this text.
    get { return "SharePoint Integrator V4 [Build 4972]"; }
    set { }
  }

  // events
  /// <summary>
  ///   Fired for each view.
  /// </summary>
  [Description("Fired for each view.")]
  public event OnViewListHandler OnViewList;
  public delegate void OnViewListHandler(object sender, SpviewViewListEventArgs e);

  /// <summary>
  ///   Information about errors during data delivery.
  /// </summary>
  [Description("Information about errors during data delivery.")]
  public event OnErrorHandler OnError;
  public delegate void OnErrorHandler(object sender, SpviewErrorEventArgs e);

  /// <summary>
  ///   Fired after the server presents its certificate to the client.
  /// </summary>
  [Description("Fired after the server presents its certificate to the client.")]
  public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
  public delegate void OnSSLServerAuthenticationHandler(object sender, SpviewSSLServerAuthenticationEventArgs e);

  /// <summary>
  ///   Shows the progress of the secure connection.
  /// </summary>
  [Description("Shows the progress of the secure connection.")]
  public event OnSSLStatusHandler OnSSLStatus;
  public delegate void OnSSLStatusHandler(object sender, SpviewSSLStatusEventArgs e);

  private System.Windows.Forms.Control invoker = null;

  /// <summary>
  ///   If set to a valid Control, all event calls are synchronized through it.
  /// </summary>
  [Description("If set to a valid Control, all event calls are synchronized through it.")]
  [DefaultValue(null)]
  [Browsable(true)]
  public System.Windows.Forms.Control InvokeThrough {
    get { return invoker; }
    set { invoker = value; }
  }

  /// <summary>
  ///   Gets or sets an object that can be used to synchronize access to this component.
  /// </summary>
  [Browsable(false)]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  [Description("Gets or sets an object that can be used to synchronize access to this component.")]
  public object SyncRoot {
    // SyncRoot is stored in obj and is separate from syncObj, which the Fire methods lock while
    // waiting on InvokeThrough.
    get { return obj.GetSyncRoot(); }
    set { obj.SetSyncRoot(value); }
  }

  /// <summary>
  /// These Fire methods are public so that obj can raise events through the IViewEvents and
  /// ISslEventSink interfaces. They are hidden from IntelliSense because applications are not
  /// expected to call them.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireError(int errorCode, string description) {
    if (OnError != null) {
      SpviewErrorEventArgs args = new SpviewErrorEventArgs();
      // Each event's arguments carry the component's current charset so the handler can decode
      // string values consistently.
      args.Charset = obj.GetCharset();
      args._ErrorCode = errorCode;
      args._Description = description;
      try 
      {
        if (invoker != null && invoker.InvokeRequired)
        {
          lock(this.syncObj)
          {
            // When InvokeThrough belongs to another thread, the handler is queued to that
            // control's thread. This thread then polls every 10 units while holding syncObj, so
            // other events from this component wait until the handler finishes.
            IAsyncResult ct = invoker.BeginInvoke(this.OnError, new object[] {this, args});
            while (!ct.IsCompleted)
            {
              // Wait on object synchronization, while locking out other events.
              WaitHelper.Wait(this.syncObj, 10);
            }
          // EndInvoke rethrows any exception raised by the handler on the UI thread. The catch
          // below then wraps it like a direct call.
          invoker.EndInvoke(ct);
          } 
        }
        else
        {
          // The handler is called directly on the calling thread when there is no invoker or no
          // marshalling is needed.
          OnError(this, args);
        }
      }catch(Exception fireError) {
        // A handler exception never escapes to the caller. It is wrapped with code -1 and the
        // prefix "External application error: " and handed to obj.K.
        CertException fireErrorException = new CertException(fireError, -1, "External application error: " + fireError.Message);
        obj.ReportError(fireErrorException);
      }      
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
    if (OnSSLServerAuthentication != null) {
      SpviewSSLServerAuthenticationEventArgs args = new SpviewSSLServerAuthenticationEventArgs();
      args.Charset = obj.GetCharset();
      args._CertEncodedB = certEncoded;
      args._CertSubject = certSubject;
      args._CertIssuer = certIssuer;
      args._Status = status;
      // Only the first element of accept is read and written back. The caller must pass an array
      // with at least one element, or this line throws IndexOutOfRangeException before any handler
      // runs.
      args._Accept = accept[0];
      try 
      {
        if ((invoker != null) && invoker.InvokeRequired)
        {
          lock (this.syncObj)
          {
            IAsyncResult ct = invoker.BeginInvoke(this.OnSSLServerAuthentication, new object[] {this, args});
            while (!ct.IsCompleted)
            {
              // Wait on object synchronization, while locking out other events.
              WaitHelper.Wait(this.syncObj, 10);
            }
              invoker.EndInvoke(ct);
          } 
        }
        else
        {
          OnSSLServerAuthentication(this, args);
        }
      }catch(Exception fireException) {
        // Handler failures here are reported twice: first through OnError, if anyone is
        // subscribed, then through obj.K. OnError is called directly, not through InvokeThrough.
        CertException fireExc = new CertException(fireException, -1, "External application error: " + fireException.Message);
        if (OnError != null) {
          SpviewErrorEventArgs errorArgs = new SpviewErrorEventArgs();
          errorArgs._ErrorCode = fireExc.GetErrorCode();
          errorArgs._Description = fireExc.GetErrorMessage();
          OnError(this, errorArgs);
        }
        obj.ReportError(fireExc);
      }      
      // The handler's choice is copied back into the caller's one-element array, so the result
      // reaches the caller even when the handler ran on the UI thread through InvokeThrough. If
      // the handler threw, the value it had set on args before throwing is still copied back.
      accept[0] = args._Accept;
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireSSLStatus(string message) {
    if (OnSSLStatus != null) {
      SpviewSSLStatusEventArgs args = new SpviewSSLStatusEventArgs();
      args.Charset = obj.GetCharset();
      args._Message = message;
      try 
      {
        if (invoker != null && invoker.InvokeRequired)
        {
          lock(this.syncObj)
          {
            IAsyncResult ct = invoker.BeginInvoke(this.OnSSLStatus, new object[] {this, args});
            while (!ct.IsCompleted)
            {
              // Wait on object synchronization, while locking out other events.
              WaitHelper.Wait(this.syncObj, 10);
            }
            invoker.EndInvoke(ct);
          } 
        }
        else
        {
          OnSSLStatus(this, args);
        }
      }catch(Exception fireException) {
        // Failures are reported first through OnError, then through obj.K, as in the other Fire
        // methods.
        CertException fireExc = new CertException(fireException, -1, "External application error: " + fireException.Message);
        if (OnError != null) {
          SpviewErrorEventArgs errorArgs = new SpviewErrorEventArgs();
          errorArgs._ErrorCode = fireExc.GetErrorCode();
          errorArgs._Description = fireExc.GetErrorMessage();
          OnError(this, errorArgs);
        }
        obj.ReportError(fireExc);
      }      
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireViewList(string viewId, string viewName, string viewType, string viewURL, bool viewIsDefault) {
    if (OnViewList != null) {
      SpviewViewListEventArgs args = new SpviewViewListEventArgs();
      args.Charset = obj.GetCharset();
      args._ViewId = viewId;
      args._ViewName = viewName;
      args._ViewType = viewType;
      args._ViewURL = viewURL;
      args._ViewIsDefault = viewIsDefault;
      try 
      {
        if (invoker != null && invoker.InvokeRequired)
        {
          lock(this.syncObj)
          {
            IAsyncResult ct = invoker.BeginInvoke(this.OnViewList, new object[] {this, args});
            while (!ct.IsCompleted)
            {
              // Wait on object synchronization, while locking out other events.
              WaitHelper.Wait(this.syncObj, 10);
            }
              invoker.EndInvoke(ct);
          } 
        }
        else
        {
          OnViewList(this, args);
        }
      }catch(Exception fireException) {
        // Failures are reported first through OnError, then through obj.K, as in the other Fire
        // methods.
        CertException fireExc = new CertException(fireException, -1, "External application error: " + fireException.Message);
        if (OnError != null) {
          SpviewErrorEventArgs errorArgs = new SpviewErrorEventArgs();
          errorArgs._ErrorCode = fireExc.GetErrorCode();
          errorArgs._Description = fireExc.GetErrorMessage();
          OnError(this, errorArgs);
        }
        obj.ReportError(fireExc);
      }      
    }
  }

  // Runtime properties:
 
 /// <summary> A set of properties related to firewall access.</summary>
 /// <remarks>
 ///  A set of properties related to firewall access.
 /// </remarks>
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  [Description("A set of properties related to firewall access.")]
  [Category("SPView")]
  [Browsable(true)]
  public Firewall Firewall {
    get {
      // A new Firewall wrapper is built on every get. CertException from obj is rethrown as
      // InSPSpviewException, as in every other member.
      try { FirewallSettings val = obj.GetFirewall(); return (val == null) ? null : new Firewall(val); } catch (CertException e) { throw new InSPSpviewException(e); }
    }
    set {
      try { obj.SetFirewall((value == null) ? null : value.Unwrap()); } catch (CertException e) { throw new InSPSpviewException(e); }
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  bool ShouldSerializeFirewall() { return this.Firewall == null ? false : true; }
   
 /// <summary> A set of properties related to proxy access.</summary>
 /// <remarks>
 ///  A set of properties related to proxy access.
 /// </remarks>
  [Browsable(true)]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  [Description("A set of properties related to proxy access.")]
  [Category("SPView")]
  public Proxy Proxy {
    get {
      try { ProxySettings val = ((HttpRequestClient)obj).GetProxySettings(); return (val == null) ? null : new Proxy(val); } catch (CertException e) { throw new InSPSpviewException(e); }
    }
    set {
      try { obj.SetProxySettings((value == null) ? null : value.Unwrap()); } catch (CertException e) { throw new InSPSpviewException(e); }
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  bool ShouldSerializeProxy() { return this.Proxy == null ? false : true; }
   
 /// <summary> Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.</summary>
 /// <remarks>
 ///  When a certificate exchange takes place, the component performs the following tests to determine whether it should accept or reject the certificate:<LI> If this property is set, then the component checks if the received certificate matches the supplied certificate. Only if the certificate and public key match will it be accepted, and no further validation will take place on the certificate.</LI><LI> If the property is not set, the component checks the {@link OnSSLServerAuthentication} event for its acceptance. You must set the <i>Accept</i> property to accept the certificate and continue further validation procedures.</LI>
 /// </remarks>
  [Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
  [Category("SPView")]
  [Browsable(true)]
  public Certificate SSLAcceptServerCert {
    get {
      try { CertificateData val = obj.GetSslAcceptServerCert(); return (val == null) ? null : new Certificate(val); } catch (CertException e) { throw new InSPSpviewException(e); }
    }
    set {
      try { obj.SetSslAcceptServerCert((value == null) ? null : value.Unwrap()); } catch (CertException e) { throw new InSPSpviewException(e); }
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert == null ? false : true; }
   
 /// <summary> The certificate to be used during SSL negotiation.</summary>
 /// <remarks>
 ///  The certificate to be used during SSL negotiation.
 /// </remarks>
  [Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  [Description("The certificate to be used during SSL negotiation.")]
  [Category("SPView")]
  [Browsable(true)]
  public Certificate SSLCert {
    get {
      try { CertificateData val = obj.GetSslCert(); return (val == null) ? null : new Certificate(val); } catch (CertException e) { throw new InSPSpviewException(e); }
    }
    set {
      try { obj.SetSslCert((value == null) ? null : value.Unwrap()); } catch (CertException e) { throw new InSPSpviewException(e); }
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  bool ShouldSerializeSSLCert() { return SSLCert == null ? false : true; }
   
 /// <summary> The server certificate for the last established connection.</summary>
 /// <remarks>
 ///  The server certificate for the last established connection.
 /// </remarks>
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  [Description("The server certificate for the last established connection.")]
  [ReadOnly(true)]
  [Category("SPView")]
  [Browsable(true)]
  public Certificate SSLServerCert {
    get {
      try { CertificateData val = obj.GetSslServerCert(); return (val == null) ? null : new Certificate(val); } catch (CertException e) { throw new InSPSpviewException(e); }
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  bool ShouldSerializeSSLServerCert() { return false; }
  
 /// <summary> The authentication scheme to be used while authenticating with the server.</summary>
 /// <remarks>
 ///  This property is used to specify the authentication scheme to be used during user authentication with the server.
 /// </remarks>
  [Description("The authentication scheme to be used while authenticating with the server.")]
  [DefaultValue(SpviewAuthSchemes.authNtlm)]
  [Category("SPView")]
  [Browsable(true)]
  public SpviewAuthSchemes AuthScheme {
    get { 
      try {
        return (SpviewAuthSchemes)obj.GetAuthScheme();
      }
      catch (CertException e) { throw new InSPSpviewException(e); }
    }
    set { 
      try {
        obj.SetAuthScheme((int) value);
      }
      catch (CertException e) { throw new InSPSpviewException(e); }
    }
  }

 /// <summary> The current status of the component.</summary>
 /// <remarks>
 ///  The current status of the component.
 /// </remarks>
  [Description("The current status of the component.")]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  [DefaultValue(true)]
  [ReadOnly(true)]
  [Category("SPView")]
  [Browsable(true)]
  public bool Idle {
    get { 
      try {
        return ((HttpRequestClient)obj).IsIdle();
      }
      catch (CertException e) { throw new InSPSpviewException(e); }
    }
  }

 /// <summary> The name or Id of the list.</summary>
 /// <remarks>
 ///  The name or Id of the list.
 /// </remarks>
  [Description("The name or Id of the list.")]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  [DefaultValue("")]
  [Category("SPView")]
  [Browsable(false)]
  public string List {
    get { 
      try {
        return obj.GetListName();
      }
      catch (CertException e) { throw new InSPSpviewException(e); }
    }
    set { 
      try {
        obj.SetListName(value);
      }
      catch (CertException e) { throw new InSPSpviewException(e); }
    }
  }

 /// <summary> The name of the local host or user-assigned IP interface through which connections are initiated or accepted.</summary>
 /// <remarks>
 ///  Used to specify the name of the local host or user-assigned IP interface through which connections are initiated or accepted. If not specified, the default will be chosen automatically. If the machine has only one interface, it will be used. If the machine has multiple interfaces, the first one with routing enabled will be used.
 /// </remarks>
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
  [DefaultValue("")]
  [Category("SPView")]
  [Browsable(true)]
  public string LocalHost {
    get { 
      try {
        return obj.GetLocalHost();
      }
      catch (CertException e) { throw new InSPSpviewException(e); }
    }
    set { 
      try {
        obj.SetLocalHost(value);
      }
      catch (CertException e) { throw new InSPSpviewException(e); }
    }
  }

 /// <summary> The password to use for authentication.</summary>
 /// <remarks>
 ///  This property is used to specify the password to use for authentication.
 /// </remarks>
  [Browsable(true)]
  [Description("The password to use for authentication.")]
  [DefaultValue("")]
  [Category("SPView")]
  public string Password {
    get { 
      try {
        return obj.GetPassword();
      }
      catch (CertException e) { throw new InSPSpviewException(e); }
    }
    set { 
      try {
                    obj.SetPassword(value);
      }
      catch (CertException e) { throw new InSPSpviewException(e); }
    }
  }

 /// <summary> A timeout for the component.</summary>
 /// <remarks>
 ///  This timeout applies to all actions performed by the component. For Spview, a timeout is the maximum amount of time allowed for the component to deliver a view completely. 
 /// </remarks>
  [Description("A timeout for the component.")]
  [DefaultValue(60)]
  [Category("SPView")]
  [Browsable(true)]
  public int Timeout {
    get { 
      try {
        return ((ITimeoutSettings)obj).GetTimeout();
      }
      catch (CertException e) { throw new InSPSpviewException(e); }
    }
    set { 
      try {
        obj.SetTimeout(value);
      }
      catch (CertException e) { throw new InSPSpviewException(e); }
    }
  }

 /// <summary> The base URL for the site.</summary>
 /// <remarks>
 ///  The base URL for the SharePoint site.
 /// </remarks>
  [Description("The base URL for the site.")]
  [DefaultValue("")]
  [Category("SPView")]
  [Browsable(true)]
  public string URL {
    get { 
      try {
        return obj.GetServerUrl();
      }
      catch (CertException e) { throw new InSPSpviewException(e); }
    }
    set { 
      try {
                    obj.SetServerUrl(value);
      }
      catch (CertException e) { throw new InSPSpviewException(e); }
    }
  }

 /// <summary> The user account to use for authentication.</summary>
 /// <remarks>
 ///  This property is used to specify the user account to use for authentication.
 /// </remarks>
  [Description("The user account to use for authentication.")]
  [DefaultValue("")]
  [Category("SPView")]
  [Browsable(true)]
  public string User {
    get { 
      try {
        return obj.GetUsername();
      }
      catch (CertException e) { throw new InSPSpviewException(e); }
    }
    set { 
      try {
                    obj.SetUsername(value);
      }
      catch (CertException e) { throw new InSPSpviewException(e); }
    }
  }

 /// <summary> A comma separated list of included fields.</summary>
 /// <remarks>
 ///  Specifies returned columns of the view. An empty or unspecified value will retrieve all column values associated with the view.
 /// </remarks>
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  [Description("A comma separated list of included fields.")]
  [DefaultValue("")]
  [Category("SPView")]
  [Browsable(false)]
  public string ViewFields {
    get { 
      try {
        return obj.GetViewFields();
      }
      catch (CertException e) { throw new InSPSpviewException(e); }
    }
    set { 
      try {
        obj.SetViewFields(value);
      }
      catch (CertException e) { throw new InSPSpviewException(e); }
    }
  }

 /// <summary> The unique ID of the view.</summary>
 /// <remarks>
 ///  The unique ID of the view.
 /// </remarks>
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  [Description("The unique ID of the view.")]
  [DefaultValue("")]
  [Category("SPView")]
  [Browsable(false)]
  public string ViewId {
    get { 
      try {
        return obj.GetViewId();
      }
      catch (CertException e) { throw new InSPSpviewException(e); }
    }
    set { 
      try {
        obj.SetViewId(value);
      }
      catch (CertException e) { throw new InSPSpviewException(e); }
    }
  }

 /// <summary> Specifies if the current view is the default.</summary>
 /// <remarks>
 ///  Set this property to true to use the default view for the list. The View Id will be automatically chosen.
 /// </remarks>
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  [Description("Specifies if the current view is the default.")]
  [DefaultValue(false)]
  [Category("SPView")]
  [Browsable(false)]
  public bool ViewIsDefault {
    get { 
      try {
        return obj.IsDefaultView();
      }
      catch (CertException e) { throw new InSPSpviewException(e); }
    }
    set { 
      try {
        obj.SetDefaultView(value);
      }
      catch (CertException e) { throw new InSPSpviewException(e); }
    }
  }

 /// <summary> The display name of the view.</summary>
 /// <remarks>
 ///  The display name of the view.
 /// </remarks>
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  [Description("The display name of the view.")]
  [DefaultValue("")]
  [Category("SPView")]
  [Browsable(false)]
  public string ViewName {
    get { 
      try {
        return obj.GetViewName();
      }
      catch (CertException e) { throw new InSPSpviewException(e); }
    }
    set { 
      try {
        obj.SetViewName(value);
      }
      catch (CertException e) { throw new InSPSpviewException(e); }
    }
  }

 /// <summary> The CAML query associated with the view.</summary>
 /// <remarks>
 ///  The CAML query associated with the view.
 /// </remarks>
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  [Description("The CAML query associated with the view.")]
  [DefaultValue("")]
  [Category("SPView")]
  [Browsable(false)]
  public string ViewQuery {
    get { 
      try {
        return obj.GetQuery();
      }
      catch (CertException e) { throw new InSPSpviewException(e); }
    }
    set { 
      try {
        obj.SetQuery(value);
      }
      catch (CertException e) { throw new InSPSpviewException(e); }
    }
  }

 /// <summary> The type of view.</summary>
 /// <remarks>
 ///  Possible values are: "None" (or ""), "Html", "Grid", "Calendar", "Recurrence", "Chart", and "Gantt".
 /// </remarks>
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  [Description("The type of view.")]
  [DefaultValue("")]
  [Category("SPView")]
  [Browsable(false)]
  public string ViewType {
    get { 
      try {
        return obj.GetViewType();
      }
      catch (CertException e) { throw new InSPSpviewException(e); }
    }
    set { 
      try {
        obj.SetViewType(value);
      }
      catch (CertException e) { throw new InSPSpviewException(e); }
    }
  }

 /// <summary> The relative URL of the view.</summary>
 /// <remarks>
 ///  The relative URL of the view on the SharePoint server.
 /// </remarks>
  [ReadOnly(true)]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  [Description("The relative URL of the view.")]
  [DefaultValue("")]
  [Category("SPView")]
  [Browsable(false)]
  public string ViewURL {
    get { 
      try {
        return obj.GetViewUrl();
      }
      catch (CertException e) { throw new InSPSpviewException(e); }
    }
  }

  /// <summary>
  ///   Add a view.
  /// </summary>
  /// <remarks>
  ///   Add a view.
  /// </remarks>
  public void AddView() {
    // Every public method checks the license once on first use when the constructor did not settle
    // it. LicenseHelper.V throws when the key is not valid, so the operation never starts.
    if (rtk_pass == false) {
      LicenseHelper.ValidateRuntimeKey(16, typeof(Spview), rtk);
      rtk_pass = true;
    }

    try {
      obj.PrepareAddView();
    }
    catch (CertException e) { throw new InSPSpviewException(e); }
  }

  /// <summary>
  ///   Sets or retrieves component configuration settings.
  /// </summary>
  /// <remarks>
  ///   Sets or retrieves component configuration settings.
  /// </remarks>
  public string Config(string configurationString) {
    if (rtk_pass == false) {
      LicenseHelper.ValidateRuntimeKey(16, typeof(Spview), rtk);
      rtk_pass = true;
    }

    // "NodeID" is answered locally, before the license-checked configuration lookup in obj, and
    // never reaches obj.
    if (configurationString == "NodeID") {
      return ComponentInfo.GetNodeId();
	}

    try {
      // Every other configuration string is passed to obj. A CertException there is rethrown like
      // the other members.
      return obj.Config(configurationString);
    }
    catch (CertException e) { throw new InSPSpviewException(e); }
  }

  /// <summary>
  ///   Delete a view.
  /// </summary>
  /// <remarks>
  ///   Delete a view.
  /// </remarks>
  public void DeleteView() {
    if (rtk_pass == false) {
      LicenseHelper.ValidateRuntimeKey(16, typeof(Spview), rtk);
      rtk_pass = true;
    }

    try {
      obj.PrepareDeleteView();
    }
    catch (CertException e) { throw new InSPSpviewException(e); }
  }

  /// <summary>
  ///   This method processes events.
  /// </summary>
  /// <remarks>
  ///   Processes events when called.
  /// </remarks>
  public void DoEvents() {
    if (rtk_pass == false) {
      LicenseHelper.ValidateRuntimeKey(16, typeof(Spview), rtk);
      rtk_pass = true;
    }

    // Pending events are processed here. Under InvokeThrough, events are marshalled separately by
    // each Fire method.
    try {
      ((ITimeoutSettings)obj).DoEvents();
    }
    catch (CertException e) { throw new InSPSpviewException(e); }
  }

  /// <summary>
  ///   Get information about the View.
  /// </summary>
  /// <remarks>
  ///   Use this method to retrieve the unique Id of the view. Set <see cref='nsoftware.InSP.Spview.ViewIsDefault'/> to true to use the default view for the list. After the method completes, the component will have populated all view information parameters.
  /// </remarks>
  public void GetViewInfo() {
    if (rtk_pass == false) {
      LicenseHelper.ValidateRuntimeKey(16, typeof(Spview), rtk);
      rtk_pass = true;
    }

    try {
      obj.PrepareGetView();
    }
    catch (CertException e) { throw new InSPSpviewException(e); }
  }

  /// <summary>
  ///   Returns the value of the specified attribute.
  /// </summary>
  /// <remarks>
  ///   Returns the value of the specified attribute.
  /// </remarks>
  public string GetXAttribute(string xpath) {
    if (rtk_pass == false) {
      LicenseHelper.ValidateRuntimeKey(16, typeof(Spview), rtk);
      rtk_pass = true;
    }

    try {
      return obj.ExtractResponse(xpath);
    }
    catch (CertException e) { throw new InSPSpviewException(e); }
  }

  /// <summary>
  ///   Interrupt the current method.
  /// </summary>
  /// <remarks>
  ///   Stop the current method in progress.
  /// </remarks>
  public void Interrupt() {
    if (rtk_pass == false) {
      LicenseHelper.ValidateRuntimeKey(16, typeof(Spview), rtk);
      rtk_pass = true;
    }

    try {
      obj.Interrupt();
    }
    catch (CertException e) { throw new InSPSpviewException(e); }
  }

  /// <summary>
  ///   Use this method to retrieve all views for the list.
  /// </summary>
  /// <remarks>
  ///   Use this method to retrieve all views for the list. 
  /// <para>You can then determine which view you want to call and assign the properties, then call <see cref='nsoftware.InSP.Spview.GetViewInfo'/>.</para>
  /// </remarks>
  public void ListViews() {
    if (rtk_pass == false) {
      LicenseHelper.ValidateRuntimeKey(16, typeof(Spview), rtk);
      rtk_pass = true;
    }

    try {
      // Each view found is expected to be reported through FireViewList, which raises OnViewList
      // with the view's id, name, type, URL and default flag.
      obj.PrepareGetViewCollection();
    }
    catch (CertException e) { throw new InSPSpviewException(e); }
  }

  /// <summary>
  ///   Reset all properties to their default values.
  /// </summary>
  /// <remarks>
  ///   Reset all properties to their default values.
  /// </remarks>
  public void Reset() {
    if (rtk_pass == false) {
      LicenseHelper.ValidateRuntimeKey(16, typeof(Spview), rtk);
      rtk_pass = true;
    }

    try {
      // obj.Initialize is the step that restores defaults. The InvokeThrough control and the
      // stored runtime key live in this class and are left as they are.
      obj.Initialize();
    }
    catch (CertException e) { throw new InSPSpviewException(e); }
  }

  /// <summary>
  /// This method has no XML documentation, unlike the other public methods. Its three strings are
  /// passed to obj unchanged.
  /// </summary>
  public string SendCustomRequest(string URL, string requestData, string otherHeaders) {
    if (rtk_pass == false) {
      LicenseHelper.ValidateRuntimeKey(16, typeof(Spview), rtk);
      rtk_pass = true;
    }

    try {
      return obj.RunOperation(URL, requestData, otherHeaders);
    }
    catch (CertException e) { throw new InSPSpviewException(e); }
  }

  /// <summary>
  ///   Update a view.
  /// </summary>
  /// <remarks>
  ///   Update a view.
  /// </remarks>
  public void UpdateView() {
    if (rtk_pass == false) {
      LicenseHelper.ValidateRuntimeKey(16, typeof(Spview), rtk);
      rtk_pass = true;
    }

    try {
      obj.PrepareUpdateView();
    }
    catch (CertException e) { throw new InSPSpviewException(e); }
  }
  }
}
