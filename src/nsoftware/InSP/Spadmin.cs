#pragma warning disable 1591

using CertStore;
using System;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace nsoftware.InSP {
  [DefaultEvent("OnUser"), LicenseProvider(typeof(nsoftware.InSP.SpadminExtraValues))]  
  public class Spadmin : System.ComponentModel.Component, CertStore.IUserEvents, CertStore.ISslEventSink {
    /// <summary>
    /// Always returns null, so GetHttpContext never detects a web context and the temporary
    /// license-context branch in the constructor is not taken.
    /// </summary>
    private static object GetHttpContextBase() {
      return null;
    }

    /// <summary>
    /// Any exception raised while probing for a web context is treated the same as having no
    /// context.
    /// </summary>
    private static object GetHttpContext() {
      try {
        return GetHttpContextBase();
      } catch {
        return null;
      }
    }
    private static readonly object licenseManagerLock = new object();
    private CertStore.SiteDirectoryManager obj;
    private object syncObj;
    private string rtk;
    private System.ComponentModel.License lob;
    
    // Component constructors: must be usable inside an ASP.NET application
    public Spadmin() : this(null, null) {}
    public Spadmin(string rtk) : this(null, rtk) {}
    public Spadmin(System.ComponentModel.IContainer container) : this(container, null) {}

    private bool rtk_pass = false;
    /// <summary>
    /// Registers with the container first, so the designer tracks the component even if licensing
    /// throws afterwards.
    /// </summary>
    public Spadmin(System.ComponentModel.IContainer container, string rtk) { 
      if (container != null) container.Add(this);

      // Initial settings mirror the property defaults shown in the attributes, such as Timeout 60
      // and SiteLevel site collection. Any CertException raised while applying them is swallowed,
      // so the constructor still completes.
      try {
        syncObj =  new object();
        obj = new CertStore.SiteDirectoryManager(this, syncObj);
        obj.SetAuthScheme((int) SpadminAuthSchemes.authNtlm);
        obj.SetPassword("");
        obj.SetScope((int) SpadminSiteLevels.slSiteCollection);
        obj.SetTimeout(60);
                obj.SetServerUrl("");
        obj.SetUsername("");
      } catch (CertStore.CertException) {}


      // rtk_pass records that licensing has already succeeded. Every public method checks it and,
      // while it is false, validates rtk before doing any work.
      if (CertStore.IConfigSource.IsLicenseVerified()) {
        rtk_pass = true;
      } else {
        // did we get a key as a parameter?
        
          if (rtk != null) {
            this.rtk = rtk;
            // If this validation throws, construction fails and rtk_pass stays false.
            CertStore.LicenseHelper.ValidateRuntimeKey(13, typeof(Spadmin), rtk);
            rtk_pass = true;
          }
          else if ((GetHttpContext() != null && System.ComponentModel.LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime)) {
          // Inside an ASP.NET environment at runtime there is no design-time license validation
          // before the runtime license is validated, so a temporary license context is used for the validation.
          lock (typeof(System.ComponentModel.LicenseManager)) {
            System.ComponentModel.LicenseContext ctx = System.ComponentModel.LicenseManager.CurrentContext;
            try {
              // A temporary runtime license context replaces the current one. LockContext stops
              // other code from swapping it until UnlockContext runs in the finally block, which
              // then restores the saved context. A failed validation is ignored here, so rtk_pass
              // stays false and the key is checked again on the first method call.
              System.ComponentModel.LicenseManager.CurrentContext = new CertStore.RuntimeLicenseContext();
              System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
              System.ComponentModel.LicenseManager.Validate(typeof(Spadmin), this);
            }
            catch (Exception) {
            }
            finally {
              System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
              System.ComponentModel.LicenseManager.CurrentContext = ctx;
            }
          }
        } else {
          // At design time, or outside a web context, the standard LicenseManager validation is
          // used and the license it returns is kept so it can be disposed with the component.
          lob = System.ComponentModel.LicenseManager.Validate(typeof(nsoftware.InSP.Spadmin), this);
        }
      }
    }
    
    private void MyDispose() {
      // The license is nulled after disposal so a second Dispose call does not dispose it twice.
      if (lob != null) { lob.Dispose(); lob = null; }
      if (obj != null) obj.Dispose();
    }
     
    [DefaultValue(""), Category("SPAdmin"), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Description("Runtime license key (derived automatically from the development license).")] 
    public string RuntimeLicense {
      get { 
        // An explicitly set key takes precedence. Otherwise the key is derived on each read while
        // rtk is empty, and a derivation failure yields an empty string instead of an exception.
        if (rtk != null && rtk.Length > 0) return rtk;
        else {
          // If not set explicitly, obtain the key from the development license.
        
          try {
            int x = 0;
            rtk = CertStore.LicenseHelper.GetLicenseKey(13, typeof(Spadmin), ref x);
          }
          catch (Exception e) {
          }
          
          return (rtk == null) ? "" : rtk;
        }
      }
        set { 
        // Null or empty values are ignored, so an existing key cannot be cleared this way.
        if (value != null && value.Length > 0) rtk = value;
        
          // If set to "-", the key is cleared and the component runs as the evaluation version
          // without having to delete the source line. There is no reason to use it normally.
          if (value == "-") rtk = null; 
      }
    }

     
    /// <summary>
    /// The component's own resources are released before the base disposal, and base.Dispose still
    /// runs if that release throws.
    /// </summary>
    protected override void Dispose(bool disposing) {
      try {
        MyDispose();
      }
      finally {
          base.Dispose(disposing);
        }
    }
    
    [
		DefaultValue("SharePoint Integrator V4 - www.nsoftware.com"),
		ParenthesizePropertyName(true),
		Editor(typeof(AboutSpadminTypeEditor), typeof(System.Drawing.Design.UITypeEditor)),
		Description("Information about the component. Click to visit the product web page.")
	]
    public string About
    {
      // The setter ignores its value; About is fixed text shown in the designer.
      get { return  "SharePoint Integrator V4 [Build 4972]";}
      set {}
    }
    
    #region Event Handling

    public delegate void OnErrorHandler(object sender, SpadminErrorEventArgs e);
    [Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError;


    public delegate void OnGroupHandler(object sender, SpadminGroupEventArgs e);
    [Description("Fired for each group.")]
    public event OnGroupHandler OnGroup;


    public delegate void OnRoleHandler(object sender, SpadminRoleEventArgs e);
    [Description("Fired for each role.")]
    public event OnRoleHandler OnRole;


    public delegate void OnSSLServerAuthenticationHandler(object sender, SpadminSSLServerAuthenticationEventArgs e);
    [Description("Fired after the server presents its certificate to the client.")]
    public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;


    public delegate void OnSSLStatusHandler(object sender, SpadminSSLStatusEventArgs e);
    [Description("Shows the progress of the secure connection.")]
    public event OnSSLStatusHandler OnSSLStatus;


    public delegate void OnUserHandler(object sender, SpadminUserEventArgs e);
    [Description("Fired for each user.")]
    public event OnUserHandler OnUser;

    private System.Windows.Forms.Control invoker = null;
    [
		Browsable(true), 
		DefaultValue(null), 
		Description("If set to a valid Control, all event calls are synchronized through it.")
	]
    public System.Windows.Forms.Control InvokeThrough {
      get { return invoker; }
      set { invoker = value; }
    }
    [
		Browsable(false), 
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), 
		Description("Gets or sets an object that can be used to synchronize access to this component.")
	]
    public object SyncRoot {
      // Delegates to the manager's own sync root, which is separate from the private syncObj used
      // for event marshalling.
      get { return obj.GetSyncRoot(); }
      set { obj.SetSyncRoot(value); }
    }


    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
      SpadminErrorEventArgs e = null;
      if (OnError != null) {
        e = new SpadminErrorEventArgs();
        e.Charset = obj.GetCharset();
        e._ErrorCode = errorCode;
        e._Description = description;
        // The exception will be rethrown. It would not be returned to the caller, with the exception of events that have a direction parameter.
        try {
          if (invoker != null && invoker.InvokeRequired) {
            // Marshals the event onto the UI thread of the InvokeThrough control. The calling
            // thread holds syncObj and polls every 10 ms until the handler finishes, so the event
            // is delivered synchronously even though BeginInvoke is asynchronous.
            lock (syncObj) {
              IAsyncResult var_ar = null;
              var_ar = invoker.BeginInvoke(OnError, new object[] { this, e});
              while (!var_ar.IsCompleted) CertStore.WaitHelper.Wait(syncObj, 10);
              // EndInvoke rethrows any exception raised by the handler on the UI thread, so it
              // reaches the catch below just as in the direct-call path.
              invoker.EndInvoke(var_ar);
            }
          }
          else OnError(this, e);
        }catch (Exception _ex) {
          // A handler exception is wrapped with error code -1 and passed to the underlying manager
          // instead of being thrown out of this method. OnError is not raised again here, because
          // this is already the error event.
          CertException ex = new CertStore.CertException(_ex, -1, "External application error: " + _ex.Message);
          
      
          obj.ReportError(ex);
        }
      }
    }


    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireGroup(string description, string id, string name, string ownerId, string ownerType) {
      SpadminGroupEventArgs e = null;
      if (OnGroup != null) {
        e = new SpadminGroupEventArgs();
        e.Charset = obj.GetCharset();
        e._Description = description;
        e._Id = id;
        e._Name = name;
        e._OwnerId = ownerId;
        e._OwnerType = ownerType;
        // The exception will be rethrown. It would not be returned to the caller, with the exception of events that have a direction parameter.
        try {
          if (invoker != null && invoker.InvokeRequired) {
            lock (syncObj) {
              IAsyncResult var_ar = null;
              var_ar = invoker.BeginInvoke(OnGroup, new object[] { this, e});
              while (!var_ar.IsCompleted) CertStore.WaitHelper.Wait(syncObj, 10);
              invoker.EndInvoke(var_ar);
            }
          }
          else OnGroup(this, e);
        }catch (Exception _ex) {
          // Handler exceptions are first reported through OnError, if it has subscribers, and then
          // passed to the underlying manager. OnError is called directly on the current thread,
          // not through InvokeThrough.
          CertException ex = new CertStore.CertException(_ex, -1, "External application error: " + _ex.Message);
          // The exception was received in the event handler. We must send a message to the component to handle this exception.
          // It would not be received by the caller due to the way our event architecture works.
          if (OnError != null) {
            SpadminErrorEventArgs e1 = new SpadminErrorEventArgs();
            e1._ErrorCode = ex.GetErrorCode();
            e1._Description = ex.GetErrorMessage();
            OnError(this, e1);
          }
      
          obj.ReportError(ex);
        }
      }
    }



    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireRole(string description, bool hidden, string id, string name, long permissions, string roleType) {
      SpadminRoleEventArgs e = null;
      if (OnRole != null) {
        e = new SpadminRoleEventArgs();
        e.Charset = obj.GetCharset();
        e._Description = description;
        e._Hidden = hidden;
        e._Id = id;
        e._Name = name;
        e._Permissions = permissions;
        e._RoleType = roleType;
        // The exception will be rethrown. It would not be returned to the caller, with the exception of events that have a direction parameter.
        try {
          if (invoker != null && invoker.InvokeRequired) {
            lock (syncObj) {
              IAsyncResult var_ar = null;
              var_ar = invoker.BeginInvoke(OnRole, new object[] { this, e});
              while (!var_ar.IsCompleted) CertStore.WaitHelper.Wait(syncObj, 10);
              invoker.EndInvoke(var_ar);
            }
          }
          else OnRole(this, e);
        }catch (Exception _ex) {
          CertException ex = new CertStore.CertException(_ex, -1, "External application error: " + _ex.Message);
          // The exception was received in the event handler. We must send a message to the component to handle this exception.
          // It would not be received by the caller due to the way our event architecture works.
          if (OnError != null) {
            SpadminErrorEventArgs e1 = new SpadminErrorEventArgs();
            e1._ErrorCode = ex.GetErrorCode();
            e1._Description = ex.GetErrorMessage();
            OnError(this, e1);
          }
      
          obj.ReportError(ex);
        }
      }
    }



    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      SpadminSSLServerAuthenticationEventArgs e = null;
      if (OnSSLServerAuthentication != null) {
        e = new SpadminSSLServerAuthenticationEventArgs();
        e.Charset = obj.GetCharset();
        e._CertEncodedB = certEncoded;
        e._CertSubject = certSubject;
        e._CertIssuer = certIssuer;
        e._Status = status;
        // Only the first element of accept is read; the array acts as an in-out parameter so the
        // handler's choice can be returned to the component.
        e._Accept = accept[0];
        // The exception will be rethrown. It would not be returned to the caller, with the exception of events that have a direction parameter.
        try {
          if (invoker != null && invoker.InvokeRequired) {
            lock (syncObj) {
              IAsyncResult var_ar = null;
              var_ar = invoker.BeginInvoke(OnSSLServerAuthentication, new object[] { this, e});
              while (!var_ar.IsCompleted) CertStore.WaitHelper.Wait(syncObj, 10);
              invoker.EndInvoke(var_ar);
            }
          }
          else OnSSLServerAuthentication(this, e);
        }catch (Exception _ex) {
          CertException ex = new CertStore.CertException(_ex, -1, "External application error: " + _ex.Message);
          // The exception was received in the event handler. We must send a message to the component to handle this exception.
          // It would not be received by the caller due to the way our event architecture works.
          if (OnError != null) {
            SpadminErrorEventArgs e1 = new SpadminErrorEventArgs();
            e1._ErrorCode = ex.GetErrorCode();
            e1._Description = ex.GetErrorMessage();
            OnError(this, e1);
          }
      
          obj.ReportError(ex);
        }
        // The handler's decision is copied back into the caller's one-element array even when the
        // handler threw, so a handler that fails before changing Accept leaves the value the
        // component passed in.
        accept[0] = e._Accept;
      }
    }



    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(string message) {
      SpadminSSLStatusEventArgs e = null;
      if (OnSSLStatus != null) {
        e = new SpadminSSLStatusEventArgs();
        e.Charset = obj.GetCharset();
        e._Message = message;
        // The exception will be rethrown. It would not be returned to the caller, with the exception of events that have a direction parameter.
        try {
          if (invoker != null && invoker.InvokeRequired) {
            lock (syncObj) {
              IAsyncResult var_ar = null;
              var_ar = invoker.BeginInvoke(OnSSLStatus, new object[] { this, e});
              while (!var_ar.IsCompleted) CertStore.WaitHelper.Wait(syncObj, 10);
              invoker.EndInvoke(var_ar);
            }
          }
          else OnSSLStatus(this, e);
        }catch (Exception _ex) {
          CertException ex = new CertStore.CertException(_ex, -1, "External application error: " + _ex.Message);
          // The exception was received in the event handler. We must send a message to the component to handle this exception.
          // It would not be received by the caller due to the way our event architecture works.
          if (OnError != null) {
            SpadminErrorEventArgs e1 = new SpadminErrorEventArgs();
            e1._ErrorCode = ex.GetErrorCode();
            e1._Description = ex.GetErrorMessage();
            OnError(this, e1);
          }
      
          obj.ReportError(ex);
        }
      }
    }



    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireUser(string email, string id, bool isDomainGroup, bool isSiteAdmin, string loginName, string name, string notes, string sid) {
      SpadminUserEventArgs e = null;
      if (OnUser != null) {
        e = new SpadminUserEventArgs();
        e.Charset = obj.GetCharset();
        e._Email = email;
        e._Id = id;
        e._IsDomainGroup = isDomainGroup;
        e._IsSiteAdmin = isSiteAdmin;
        e._LoginName = loginName;
        e._Name = name;
        e._Notes = notes;
        e._Sid = sid;
        // The exception will be rethrown. It would not be returned to the caller, with the exception of events that have a direction parameter.
        try {
          if (invoker != null && invoker.InvokeRequired) {
            lock (syncObj) {
              IAsyncResult var_ar = null;
              var_ar = invoker.BeginInvoke(OnUser, new object[] { this, e});
              while (!var_ar.IsCompleted) CertStore.WaitHelper.Wait(syncObj, 10);
              invoker.EndInvoke(var_ar);
            }
          }
          else OnUser(this, e);
        }catch (Exception _ex) {
          CertException ex = new CertStore.CertException(_ex, -1, "External application error: " + _ex.Message);
          // The exception was received in the event handler. We must send a message to the component to handle this exception.
          // It would not be received by the caller due to the way our event architecture works.
          if (OnError != null) {
            SpadminErrorEventArgs e1 = new SpadminErrorEventArgs();
            e1._ErrorCode = ex.GetErrorCode();
            e1._Description = ex.GetErrorMessage();
            OnError(this, e1);
          }
      
          obj.ReportError(ex);
        }
      }
    }

    #endregion

    [
		Browsable(true), 
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content), 
		Category("SPAdmin"), 
		Description("A set of properties related to firewall access.")
	]
    public nsoftware.InSP.Firewall Firewall  {
      get {
        try {
          CertStore.FirewallSettings val = obj.GetFirewall();
          // Each read wraps the current settings in a new Firewall object, so two reads do not
          // return the same instance. A null from the manager becomes a null property value.
          return val != null ? new nsoftware.InSP.Firewall(val) : null;
        }
        catch (CertException ex) {
          throw new InSPSpadminException(ex);
        }
      }
      set {
        try {
          // A null value is passed through as null instead of being unwrapped.
          obj.SetFirewall(value != null ? value.Unwrap() : null);
        }
        catch (CertException ex) {
          throw new InSPSpadminException(ex);
        }
      }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeFirewall() {
      // The designer serializes the settings only when they exist. This reads the property, so it
      // can throw InSPSpadminException.
      return this.Firewall != null;
    }
    
    [
		Browsable(true), 
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content), 
		Category("SPAdmin"), 
		Description("A collection of SharePoint groups.")
	]
    public nsoftware.InSP.SPGroupList Groups  {
      get {
        try {
          // A new list wrapper is built on every read over the manager's group collection. The
          // false argument is passed on to the list constructor unchanged.
          return new SPGroupList(obj.GetGroups(), false);
        }
        catch (CertStore.CertException ex) {
          // Collection getters throw InSPException, while the other properties throw
          // InSPSpadminException.
          throw new InSPException(ex);
        }
      }
    }
    

    [
		Browsable(true), 
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content), 
		Category("SPAdmin"), 
		Description("A set of properties related to proxy access.")
	]
    public nsoftware.InSP.Proxy Proxy  {
      get {
        try {
          // The proxy settings are read through the HttpRequestClient view but written through the
          // manager directly.
          CertStore.ProxySettings val = ((CertStore.HttpRequestClient) obj).GetProxySettings();
          return val != null ? new nsoftware.InSP.Proxy(val) : null;
        }
        catch (CertException ex) {
          throw new InSPSpadminException(ex);
        }
      }
      set {
        try {
          obj.SetProxySettings(value != null ? value.Unwrap() : null);
        }
        catch (CertException ex) {
          throw new InSPSpadminException(ex);
        }
      }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeProxy() {
      return this.Proxy != null;
    }
    
    [
		Browsable(true), 
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content), 
		Category("SPAdmin"), 
		Description("A collection of SharePoint roles.")
	]
    public nsoftware.InSP.SPRoleList Roles  {
      get {
        try {
          return new SPRoleList(obj.GetRoles(), false);
        }
        catch (CertStore.CertException ex) {
          throw new InSPException(ex);
        }
      }
    }
    

    [
		Browsable(true), 
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content), 
		Category("SPAdmin"), 
		Description("The site definition.")
	]
    public nsoftware.InSP.SPSiteInfo SiteInfo  {
      get {
        try {
          CertStore.ColumnInfo val = obj.GetSiteInfo();
          return val != null ? new nsoftware.InSP.SPSiteInfo(val) : null;
        }
        catch (CertException ex) {
          throw new InSPSpadminException(ex);
        }
      }
      set {
        try {
          obj.SetSiteInfo(value != null ? value.Unwrap() : null);
        }
        catch (CertException ex) {
          throw new InSPSpadminException(ex);
        }
      }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSiteInfo() {
      return this.SiteInfo  != null;
    }
    
    [
		Browsable(true), 
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content), 
		Category("SPAdmin"), 
		Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate."),
		Editor(typeof(nsoftware.InSP.CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))
	]
    public nsoftware.InSP.Certificate SSLAcceptServerCert  {
      get {
        try {
          CertStore.CertificateData val = obj.GetSslAcceptServerCert();
          return val != null ? new nsoftware.InSP.Certificate(val) : null;
        }
        catch (CertException ex) {
          throw new InSPSpadminException(ex);
        }
      }
      set {
        try {
          obj.SetSslAcceptServerCert(value != null ? value.Unwrap() : null);
        }
        catch (CertException ex) {
          throw new InSPSpadminException(ex);
        }
      }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLAcceptServerCert() {
      return this.SSLAcceptServerCert != null;
    }
    
    [
		Browsable(true), 
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content), 
		Category("SPAdmin"), 
		Description("The certificate to be used during SSL negotiation."),
		Editor(typeof(nsoftware.InSP.CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))
	]
    public nsoftware.InSP.Certificate SSLCert  {
      get {
        try {
          CertStore.CertificateData val = obj.GetSslCert();
          return val != null ? new nsoftware.InSP.Certificate(val) : null;
        }
        catch (CertException ex) {
          throw new InSPSpadminException(ex);
        }
      }
      set {
        try {
          obj.SetSslCert(value != null ? value.Unwrap() : null);
        }
        catch (CertException ex) {
          throw new InSPSpadminException(ex);
        }
      }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLCert() {
      return this.SSLCert != null;
    }
    
    [
		Browsable(true), 
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content), 
		Category("SPAdmin"), 
		ReadOnly(true), 
		Description("The server certificate for the last established connection.")
	]
    public nsoftware.InSP.Certificate SSLServerCert  {
      get {
        try {
          CertStore.CertificateData val = obj.GetSslServerCert();
          return val != null ? new nsoftware.InSP.Certificate(val) : null;
        }
        catch (CertException ex) {
          throw new InSPSpadminException(ex);
        }
      }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLServerCert() {
      // The server certificate is read-only runtime state, so it is never serialized by the
      // designer.
      return false;
    }
    
    [
		Browsable(true), 
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content), 
		Category("SPAdmin"), 
		Description("A collection of SharePoint users.")
	]
    public nsoftware.InSP.SPUserList Users  {
      get {
        try {
          return new SPUserList(obj.GetUsers(), false);
        }
        catch (CertStore.CertException ex) {
          throw new InSPException(ex);
        }
      }
    }
    

    [
		Browsable(true), 
		Category("SPAdmin"), 
		Description("The authentication scheme to be used while authenticating with the server."), 
		DefaultValue(SpadminAuthSchemes.authNtlm)
	]
    public SpadminAuthSchemes AuthScheme {
      get {
        try {
          // The stored integer is cast straight to the enum, so a value with no named member comes
          // back unnamed rather than causing an error.
          return (SpadminAuthSchemes)obj.GetAuthScheme();
        }
        catch (CertException ex) {
          throw new InSPSpadminException(ex);
        }
      }
      set {
        try {
          obj.SetAuthScheme((int) value);
        }
        catch (CertException ex) {
          throw new InSPSpadminException(ex);
        }
      }
    }

    
    [
		Browsable(true), 
		Category("SPAdmin"), 
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), 
		ReadOnly(true), 
		Description("The current status of the component."), 
		DefaultValue(true)
	]
    public bool Idle {
      get {
        try {
          return ((CertStore.HttpRequestClient) obj).IsIdle();
        }
        catch (CertException ex) {
          throw new InSPSpadminException(ex);
        }
      }
    }

    
    [
		Browsable(true), 
		Category("SPAdmin"), 
		Description("The password to use for authentication."), 
		DefaultValue("")
	]
    public string Password {
      get {
        try {
          return obj.GetPassword();
        }
        catch (CertException ex) {
          throw new InSPSpadminException(ex);
        }
      }
      set {
        try {
          obj.SetPassword(value);
        }
        catch (CertException ex) {
          throw new InSPSpadminException(ex);
        }
      }
    }

    
    [
		Browsable(true), 
		Category("SPAdmin"), 
		Description("The site level."), 
		DefaultValue(SpadminSiteLevels.slSiteCollection)
	]
    public SpadminSiteLevels SiteLevel {
      get {
        try {
          return (SpadminSiteLevels) obj.GetScope();
        }
        catch (CertException ex) {
          throw new InSPSpadminException(ex);
        }
      }
      set {
        try {
          obj.SetScope((int) value);
        }
        catch (CertException ex) {
          throw new InSPSpadminException(ex);
        }
      }
    }

    
    [
		Browsable(true), 
		Category("SPAdmin"), 
		Description("A timeout for the component."), 
		DefaultValue(60)
	]
    public int Timeout {
      get {
        try {
          return ((CertStore.ITimeoutSettings) obj).GetTimeout();
        }
        catch (CertException ex) {
          throw new InSPSpadminException(ex);
        }
      }
      set {
        try {
          obj.SetTimeout(value);
        }
        catch (CertException ex) {
          throw new InSPSpadminException(ex);
        }
      }
    }

    
    [
		Browsable(true), 
		Category("SPAdmin"), 
		Description("The base URL for the site."), 
		DefaultValue("")
	]
    public string URL {
      get {
        try {
          return obj.GetServerUrl();
        }
        catch (CertException ex) {
          throw new InSPSpadminException(ex);
        }
      }
      set {
        try {
                    obj.SetServerUrl(value);
        }
        catch (CertException ex) {
          throw new InSPSpadminException(ex);
        }
      }
    }

    
    [
		Browsable(true), 
		Category("SPAdmin"), 
		Description("The user account to use for authentication."), 
		DefaultValue("")
	]
    public string User {
      get {
        try {
          return obj.GetUsername();
        }
        catch (CertException ex) {
          throw new InSPSpadminException(ex);
        }
      }
      set {
        try {
          obj.SetUsername(value);
        }
        catch (CertException ex) {
          throw new InSPSpadminException(ex);
        }
      }
    }
    
    /// <summary>
    /// Add new groups to the site.
    /// </summary>
    public void AddGroups() {
      // Lazy license check: if construction did not validate a key, the current rtk is validated
      // here once. A failure throws before any server call, and rtk_pass stays false so the check
      // runs again on the next call.
      if (!rtk_pass) {
        CertStore.LicenseHelper.ValidateRuntimeKey(13, typeof(Spadmin), rtk);
        rtk_pass = true;
      }
      try {
        obj.AddGroups();
      }
      catch (CertException ex) {
        throw new InSPSpadminException(ex);
      }
    }
    /// <summary>
    /// Add groups to the specified role.
    /// </summary>
    /// <param name="roleName">The role to add the groups to.</param>
    public void AddGroupsToRole(string roleName) {
      if (!rtk_pass) {
        CertStore.LicenseHelper.ValidateRuntimeKey(13, typeof(Spadmin), rtk);
        rtk_pass = true;
      }
      try {
        obj.AddGroupsToRole(roleName);
      }
      catch (CertException ex) {
        throw new InSPSpadminException(ex);
      }
    }
    /// <summary>
    /// Add role definitions to the site.
    /// </summary>
    public void AddRoles() {
      if (!rtk_pass) {
        CertStore.LicenseHelper.ValidateRuntimeKey(13, typeof(Spadmin), rtk);
        rtk_pass = true;
      }
      try {
        obj.AddRoleDefinitions();
      }
      catch (CertException ex) {
        throw new InSPSpadminException(ex);
      }
    }
    /// <summary>
    /// Add new site.
    /// </summary>
    public void AddSite() {
      if (!rtk_pass) {
        CertStore.LicenseHelper.ValidateRuntimeKey(13, typeof(Spadmin), rtk);
        rtk_pass = true;
      }
      try {
        obj.CreateSite();
      }
      catch (CertException ex) {
        throw new InSPSpadminException(ex);
      }
    }
    /// <summary>
    /// Add users to specified group.
    /// </summary>
    /// <param name="groupName">The group to add users to.</param>
    public void AddUsersToGroup(string groupName) {
      if (!rtk_pass) {
        CertStore.LicenseHelper.ValidateRuntimeKey(13, typeof(Spadmin), rtk);
        rtk_pass = true;
      }
      try {
        obj.AddUsersToGroup(groupName);
      }
      catch (CertException ex) {
        throw new InSPSpadminException(ex);
      }
    }
    /// <summary>
    /// Add users to specified role.
    /// </summary>
    /// <param name="roleName">The role to have users added to.</param>
    public void AddUsersToRole(string roleName) {
      if (!rtk_pass) {
        CertStore.LicenseHelper.ValidateRuntimeKey(13, typeof(Spadmin), rtk);
        rtk_pass = true;
      }
      try {
        obj.AddUsersToRole(roleName);
      }
      catch (CertException ex) {
        throw new InSPSpadminException(ex);
      }
    }
    public string Config(string configurationString) {
      if (rtk_pass == false) {
        CertStore.LicenseHelper.ValidateRuntimeKey(13, typeof(Spadmin), rtk);
        rtk_pass = true;
      }
      // "NodeID" is answered locally and never reaches the manager's configuration handler. The
      // license check above still runs first.
      if (configurationString == "NodeID") {
        return CertStore.ComponentInfo.GetNodeId();
      } else {
        try {
          // Any other configuration string is passed to the manager unchanged, and its
          // CertException is rethrown as InSPSpadminException.
          return obj.Config(configurationString);
        }
        catch (CertException ex) {
          throw new InSPSpadminException(ex);
        }
      }
    }
    /// <summary>
    /// Delete particular group from the SharePoint site.
    /// </summary>
    /// <param name="groupName">The group to delete.</param>
    public void DeleteGroup(string groupName) {
      if (!rtk_pass) {
        CertStore.LicenseHelper.ValidateRuntimeKey(13, typeof(Spadmin), rtk);
        rtk_pass = true;
      }
      try {
        obj.RemoveGroup(groupName);
      }
      catch (CertException ex) {
        throw new InSPSpadminException(ex);
      }
    }
    /// <summary>
    /// Deletes group from a role.
    /// </summary>
    /// <param name="roleName">The role to delete the group from.</param>
    /// <param name="groupName">The group to be removed from the role.</param>
    public void DeleteGroupFromRole(string roleName, string groupName) {
      if (!rtk_pass) {
        CertStore.LicenseHelper.ValidateRuntimeKey(13, typeof(Spadmin), rtk);
        rtk_pass = true;
      }
      try {
        obj.RemoveGroupFromRole(roleName, groupName);
      }
      catch (CertException ex) {
        throw new InSPSpadminException(ex);
      }
    }
    /// <summary>
    /// Deletes role from site.
    /// </summary>
    /// <param name="roleName">The role to delete.</param>
    public void DeleteRole(string roleName) {
      if (!rtk_pass) {
        CertStore.LicenseHelper.ValidateRuntimeKey(13, typeof(Spadmin), rtk);
        rtk_pass = true;
      }
      try {
        obj.RemoveRole(roleName);
      }
      catch (CertException ex) {
        throw new InSPSpadminException(ex);
      }
    }
    /// <summary>
    /// Delete particular site from the SharePoint instance.
    /// </summary>
    /// <param name="URL">The URL of the site to delete.</param>
    public void DeleteSite(string URL) {
      if (!rtk_pass) {
        CertStore.LicenseHelper.ValidateRuntimeKey(13, typeof(Spadmin), rtk);
        rtk_pass = true;
      }
      try {
        obj.DeleteSite(URL);
      }
      catch (CertException ex) {
        throw new InSPSpadminException(ex);
      }
    }
    /// <summary>
    /// Deletes users from the SharePoint site.
    /// </summary>
    /// <param name="userLoginName">The user to delete.</param>
    public void DeleteUser(string userLoginName) {
      if (!rtk_pass) {
        CertStore.LicenseHelper.ValidateRuntimeKey(13, typeof(Spadmin), rtk);
        rtk_pass = true;
      }
      try {
        obj.RemoveUserFromSiteOrWeb(userLoginName);
      }
      catch (CertException ex) {
        throw new InSPSpadminException(ex);
      }
    }
    /// <summary>
    /// Deletes user from a group.
    /// </summary>
    public void DeleteUserFromGroup(string groupName, string userLoginName) {
      if (!rtk_pass) {
        CertStore.LicenseHelper.ValidateRuntimeKey(13, typeof(Spadmin), rtk);
        rtk_pass = true;
      }
      try {
        obj.RemoveUserFromGroup(groupName, userLoginName);
      }
      catch (CertException ex) {
        throw new InSPSpadminException(ex);
      }
    }
    /// <summary>
    /// Deletes user from the role.
    /// </summary>
    public void DeleteUserFromRole(string roleName, string userLoginName) {
      if (!rtk_pass) {
        CertStore.LicenseHelper.ValidateRuntimeKey(13, typeof(Spadmin), rtk);
        rtk_pass = true;
      }
      try {
        obj.RemoveUserFromRole(roleName, userLoginName);
      }
      catch (CertException ex) {
        throw new InSPSpadminException(ex);
      }
    }
    /// <summary>
    /// This method processes the asynchronous data until no data remains.
    /// </summary>
    public void DoEvents() {
      if (!rtk_pass) {
        CertStore.LicenseHelper.ValidateRuntimeKey(13, typeof(Spadmin), rtk);
        rtk_pass = true;
      }
      try {
        ((CertStore.ITimeoutSettings) obj).DoEvents();
      }
      catch (CertException ex) {
        throw new InSPSpadminException(ex);
      }
    }
    /// <summary>
    /// Interrupt the current method.
    /// </summary>
    public void Interrupt() {
      if (!rtk_pass) {
        CertStore.LicenseHelper.ValidateRuntimeKey(13, typeof(Spadmin), rtk);
        rtk_pass = true;
      }
      try {
        obj.Interrupt();
      }
      catch (CertException ex) {
        throw new InSPSpadminException(ex);
      }
    }
    /// <summary>
    /// Requests a group list from the SharePoint server.
    /// </summary>
    public void ListGroups() {
      if (!rtk_pass) {
        CertStore.LicenseHelper.ValidateRuntimeKey(13, typeof(Spadmin), rtk);
        rtk_pass = true;
      }
      try {
        // Results are not returned from this call; each group is delivered through OnGroup.
        obj.GetGroupCollection();
      }
      catch (CertException ex) {
        throw new InSPSpadminException(ex);
      }
    }
    /// <summary>
    /// Requests a group list for specific user from the SharePoint server.
    /// </summary>
    public void ListGroupsOfUser(string userLogin) {
      if (!rtk_pass) {
        CertStore.LicenseHelper.ValidateRuntimeKey(13, typeof(Spadmin), rtk);
        rtk_pass = true;
      }
      try {
        obj.GetGroupCollectionFromUser(userLogin);
      }
      catch (CertException ex) {
        throw new InSPSpadminException(ex);
      }
    }
    /// <summary>
    /// Requests the role list from the SharePoint server.
    /// </summary>
    public void ListRoles() {
      if (!rtk_pass) {
        CertStore.LicenseHelper.ValidateRuntimeKey(13, typeof(Spadmin), rtk);
        rtk_pass = true;
      }
      try {
        // Each role is delivered through OnRole rather than returned from this call.
        obj.GetRolesAndPermissions();
      }
      catch (CertException ex) {
        throw new InSPSpadminException(ex);
      }
    }
    /// <summary>
    /// Requests a role list for a specific user from the SharePoint server
    /// </summary>
    public void ListRolesOfUser(string userLogin) {
      if (!rtk_pass) {
        CertStore.LicenseHelper.ValidateRuntimeKey(13, typeof(Spadmin), rtk);
        rtk_pass = true;
      }
      try {
        obj.GetRoleCollectionFromUser(userLogin);
      }
      catch (CertException ex) {
        throw new InSPSpadminException(ex);
      }
    }
    /// <summary>
    /// Requests a user list from the SharePoint server.
    /// </summary>
    public void ListUsers() {
      if (!rtk_pass) {
        CertStore.LicenseHelper.ValidateRuntimeKey(13, typeof(Spadmin), rtk);
        rtk_pass = true;
      }
      try {
        // Each user is delivered through OnUser rather than returned from this call.
        obj.GetUserCollection();
      }
      catch (CertException ex) {
        throw new InSPSpadminException(ex);
      }
    }
    /// <summary>
    /// Resets the component to its initial values.
    /// </summary>
    public void Reset() {
      if (!rtk_pass) {
        CertStore.LicenseHelper.ValidateRuntimeKey(13, typeof(Spadmin), rtk);
        rtk_pass = true;
      }
      try {
                obj.InitializeEndpoints();
      }
      catch (CertException ex) {
        throw new InSPSpadminException(ex);
      }
    }
    /// <summary>
    /// Update the group definitions on a particular site with those specified in the Groups list.
    /// </summary>
    public void UpdateGroups() {
      if (!rtk_pass) {
        CertStore.LicenseHelper.ValidateRuntimeKey(13, typeof(Spadmin), rtk);
        rtk_pass = true;
      }
      try {
        obj.UpdateGroupInfo();
      }
      catch (CertException ex) {
        throw new InSPSpadminException(ex);
      }
    }
    /// <summary>
    /// Update the roles on a particular site with those specified in the Roles list.
    /// </summary>
    public void UpdateRoles() {
      if (!rtk_pass) {
        CertStore.LicenseHelper.ValidateRuntimeKey(13, typeof(Spadmin), rtk);
        rtk_pass = true;
      }
      try {
        obj.UpdateRoleDefInfo();
      }
      catch (CertException ex) {
        throw new InSPSpadminException(ex);
      }
    }
    /// <summary>
    /// Update the users on a particular site.
    /// </summary>
    public void UpdateUsers() {
      if (!rtk_pass) {
        CertStore.LicenseHelper.ValidateRuntimeKey(13, typeof(Spadmin), rtk);
        rtk_pass = true;
      }
      try {
        obj.UpdateUserInfo();
      }
      catch (CertException ex) {
        throw new InSPSpadminException(ex);
      }
    }
  }
 }

#pragma warning restore 1591
