/*
 * Spsite is a designer-visible component that exposes a ListsSchemaClient, held in obj, through
 * properties, methods and events. The constructor builds the client with a back reference to this
 * component and the shared syncObj, and applies defaults. It then settles licensing and caches the
 * outcome in rtk_pass. Each public method, if rtk_pass is still false, validates rtk before
 * forwarding to obj, and turns a CertException into an InSPSpsiteException. Each public Fire*
 * method checks for a subscriber, copies raw values into an event-args object and runs the
 * handler, either on the calling thread or marshalled through the InvokeThrough control. Handler
 * exceptions are not rethrown: they are wrapped, passed to OnError when it has a subscriber, and
 * reported to obj.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using System.Threading;
using CertStore;
    
namespace nsoftware.InSP {
    
    /// <summary>
    /// LicenseManager.Validate(typeof(Spsite), ...) uses SpsiteExtraValues as the license provider,
    /// as named by this attribute. DefaultEvent makes OnTemplate the event a designer selects first
    /// for the component.
    /// </summary>
    [System.ComponentModel.LicenseProviderAttribute(typeof(SpsiteExtraValues))]
    [DefaultEvent("OnTemplate")]
    public class Spsite : System.ComponentModel.Component , CertStore.ISiteEvents, CertStore.ISslEventSink {

		/// <summary>
		/// Created once in the constructor and disposed in MyDispose. Every property, method and
		/// Fire* call reads through it, so code that runs after a failed setup in the constructor
		/// depends on what state it was left in.
		/// </summary>
		private ListsSchemaClient obj;
        /// <summary>
        /// One lock object is handed to the client at construction and also used by every Fire*
        /// method while a handler is marshalled to the invoker thread. It is also passed to
        /// WaitHelper.Wait between completion checks.
        /// </summary>
        private object syncObj;

		/// <summary>
		/// The license is released before the client. lob is set to null after disposal, so a
		/// second call skips it. obj is disposed on every call while it is non-null.
		/// </summary>
		private void MyDispose() {
            if (lob != null) {
                lob.Dispose();
                lob = null;
            }
			if (obj != null)
				obj.Dispose();
        }

        /// <summary>
        /// The runtime key. It is set from the constructor argument or the RuntimeLicense setter,
        /// filled lazily by the RuntimeLicense getter, and passed to ValidateRuntimeKey whenever
        /// rtk_pass is false.
        /// </summary>
        private String rtk;

        /// <summary>
        /// Holds the License returned on the constructor's default validation path, so that Dispose
        /// can release it. It stays null when licensing was settled any other way.
        /// </summary>
        private System.ComponentModel.License lob;

        /// <summary>
        /// Backing field for InvokeThrough. While it is null, every handler runs on whatever thread
        /// called the Fire* method.
        /// </summary>
        private System.Windows.Forms.Control invoker;

		/// <summary>
		/// Always returns null. As a result, GetHttpContext also returns null and the constructor
		/// never takes its runtime-context branch.
		/// </summary>
		private static object GetHttpContextBase() {
            return null;
        }
		/// <summary>
		/// Any exception from the lookup is swallowed and treated as "no context", so the
		/// constructor falls through to the plain Validate call.
		/// </summary>
		private static object GetHttpContext() { try { return GetHttpContextBase(); } catch { return null; } }
        
        /// <summary>
        /// Every constructor chains to the two-argument form, passing null for whichever of
        /// container and key is not supplied.
        /// </summary>
        public Spsite() : this(null, null) {  }

        public Spsite(String rtk) : this(null, rtk) { }

        public Spsite(System.ComponentModel.IContainer container) : this (container, null) { }


        /// <summary>
        /// Becomes true once licensing has been accepted, either in the constructor or on the first
        /// successful ValidateRuntimeKey call in a method. While it is false, each public method
        /// validates before doing any work.
        /// </summary>
        private bool rtk_pass = false;
        /// <summary>
        /// The component joins the container first, so a designer tracks it even if licensing later
        /// throws. The client defaults set here (NTLM, empty credentials and URL, timeout 60) match
        /// the DefaultValue attributes on AuthScheme, Password, Timeout, URL and User. A
        /// CertException during setup is caught and construction goes on to the license checks.
        /// </summary>
        public Spsite(System.ComponentModel.IContainer container, String rtk) {
            System.ComponentModel.LicenseContext old = null;

            if (container != null)
                container.Add(this);

            try {
			    syncObj = new Object();
                obj = new ListsSchemaClient(this, syncObj);
                obj.SetAuthScheme((Int32)SpsiteAuthSchemes.authNtlm);
                obj.SetPassword("");
                obj.SetTimeout(60);
                obj.SetServerUrl("");
                obj.SetUsername("");
            } catch (CertException) { }

            
            // When this reports an already verified license, neither the key nor LicenseManager is
            // consulted.
            if (IConfigSource.IsLicenseVerified()) {
                rtk_pass = true;
            } else {
                // An explicit key is stored before validation, so RuntimeLicense returns it
                // afterwards. Any exception from ValidateRuntimeKey is not caught here and ends
                // construction.
                if (rtk != null) {
                    this.rtk = rtk;
				    LicenseHelper.ValidateRuntimeKey((Int32)12, typeof(Spsite), (String)rtk);
                    rtk_pass = true;
                } else {
                    
				    if (GetHttpContext() != null && System.ComponentModel.LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
                        // Other code locking the same type object is kept out while CurrentContext
                        // is swapped and restored.
                        lock (typeof(System.ComponentModel.LicenseManager)) {
                            old = System.ComponentModel.LicenseManager.CurrentContext;
                            try {
							    // A fresh RuntimeLicenseContext is installed and then locked with
							    // licenseManagerLock, so no other code can replace it while
							    // Validate runs.
							    System.ComponentModel.LicenseManager.CurrentContext = new RuntimeLicenseContext();
							    System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
							    // A failure here is swallowed and the returned License is not
							    // kept. rtk_pass stays false, so the first method call validates
							    // rtk instead.
							    System.ComponentModel.LicenseManager.Validate(typeof(Spsite), this);
						    } catch (Exception) { 
						    } finally {
							    // Unlocking must come before restoring: LicenseManager refuses to
							    // change CurrentContext while the context is locked. The finally
							    // block restores the previous context even when Validate throws.
							    System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
							    System.ComponentModel.LicenseManager.CurrentContext = old;
						    }
                        }
                    } else {
                        // On this path a failed validation throws out of the constructor. On
                        // success the License is kept in lob for disposal, but rtk_pass remains
                        // false.
                        lob = System.ComponentModel.LicenseManager.Validate(typeof(Spsite), this);
                    }
                }
            }
        }

        /// <summary>
        /// Hidden from the property browser but serialized as content, so a key obtained at design
        /// time can be written into the generated code.
        /// </summary>
        [Description("Runtime license key (derived automatically from the development license).")]
        [DefaultValue("")]
        [Category("SPSite")]
        [Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public String RuntimeLicense {
            // A non-empty cached key is returned directly. Otherwise LicenseHelper is asked for
            // one and the result is cached. Lookup failures are swallowed, and a null key is
            // reported as "", never as null.
            get {
			    if (rtk != null && rtk.Length > 0)
				    return rtk;

                try {
                    // Starts at zero on every lookup. Whatever GetLicenseKey writes back through
                    // ref is not used after the call.
                    int rtkAttemptCount = 0;
                    rtk = LicenseHelper.GetLicenseKey((Int32)12, typeof(Spsite), ref rtkAttemptCount);
                } catch (Exception) {
                }

                return (rtk == null) ? "" : rtk;
            }
            // Null or empty values leave the current key unchanged. "-" clears it: rtk is first
            // set to "-" because its length is 1, then the second check sets it to null, so the
            // next get performs a fresh lookup.
            set {
                if ((value != null) && (value.Length > 0))
                    rtk = value;

                if (value == "-")
                    rtk = null;
            }
        }
        
        /// <summary>
        /// The finally block makes sure base.Dispose runs, removing the component from its
        /// container and raising Disposed, even if releasing the license or the client throws.
        /// </summary>
        protected override void Dispose(bool disposing) {
			try {
				MyDispose();
			} finally {
				base.Dispose(disposing);
			}
        }
        
        /// <summary>
        /// The getter always returns the same fixed text, and the empty setter discards any
        /// assigned value.
        /// </summary>
        [DefaultValue("SharePoint Integrator V4 - www.nsoftware.com")]
        [Editor(typeof(AboutSpsiteTypeEditor), typeof(UITypeEditor))]
        [Description("Information about the component. Click to visit the product web page.")]
        [ParenthesizePropertyName(true)]
        public String About {
            get {
                return "SharePoint Integrator V4 [Build 4972]";
            }
            set {
            }
        }
        
        
		/// <summary>
		/// The same static object must be passed to both LockContext and UnlockContext.
		/// LicenseManager only unlocks a context for the object that locked it.
		/// </summary>
		private static readonly object licenseManagerLock = new object();

		/// <summary>
		/// Synchronized accessors lock on this instance, so concurrent subscribe and unsubscribe
		/// calls cannot lose delegates from the combined field. The Fire* methods read the backing
		/// field directly.
		/// </summary>
		[Description("Fired for each column.")]
		public event OnColumnHandler OnColumn {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { 
				this.onColumn += value;
			}
			
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { 
				this.onColumn -= value;
			}
        }

		[Description("Fired for each content type.")]
		public event OnContentTypeHandler OnContentType {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { 
				this.onContentType += value;
			}
			
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { 
				this.onContentType -= value;
			}
        }

		[Description("Fired for each document library.")]
		public event OnDocumentLibraryHandler OnDocumentLibrary {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { 
				this.onDocumentLibrary += value;
			}
			
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { 
				this.onDocumentLibrary -= value;
			}
        }

		/// <summary>
		/// Raised by FireError, and also directly by every other Fire* method when that method's
		/// handler throws.
		/// </summary>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { 
				this.onError += value;
			}
			
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { 
				this.onError -= value;
			}
        }

		[Description("Fired for each list.")]
		public event OnListHandler OnList {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { 
				this.onList += value;
			}
			
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { 
				this.onList -= value;
			}
        }

		/// <summary>
		/// Handlers may change Accept. FireSSLServerAuthentication copies the final value back to
		/// its caller's array.
		/// </summary>
		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { 
				this.onSSLServerAuthentication += value;
			}
			
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { 
				this.onSSLServerAuthentication -= value;
			}
        }

		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { 
				this.onSSLStatus += value;
			}
			
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { 
				this.onSSLStatus -= value;
			}
        }

		[Description("Fired for each subsite.")]
		public event OnSubSiteHandler OnSubSite {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { 
				this.onSubSite += value;
			}
			
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { 
				this.onSubSite -= value;
			}
        }

		[Description("Fired for each template.")]
		public event OnTemplateHandler OnTemplate {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { 
				this.onTemplate += value;
			}
			
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { 
				this.onTemplate -= value;
			}
        }

        /// <summary>
        /// Each handler receives this component as sender, plus an args object whose fields are
        /// filled by the matching Fire* method.
        /// </summary>
        public delegate void OnColumnHandler(object sender, SpsiteColumnEventArgs e);
        public delegate void OnContentTypeHandler(object sender, SpsiteContentTypeEventArgs e);
        public delegate void OnDocumentLibraryHandler(object sender, SpsiteDocumentLibraryEventArgs e);
        public delegate void OnErrorHandler(object sender, SpsiteErrorEventArgs e);
        public delegate void OnListHandler(object sender, SpsiteListEventArgs e);
        public delegate void OnSSLServerAuthenticationHandler(object sender, SpsiteSSLServerAuthenticationEventArgs e);
        public delegate void OnSSLStatusHandler(object sender, SpsiteSSLStatusEventArgs e);
        public delegate void OnSubSiteHandler(object sender, SpsiteSubSiteEventArgs e);
        public delegate void OnTemplateHandler(object sender, SpsiteTemplateEventArgs e);

        /// <summary>
        /// Backing fields for the events. A null field means there are no subscribers, and the
        /// Fire* methods then skip building arguments entirely.
        /// </summary>
        private OnColumnHandler onColumn;
        private OnContentTypeHandler onContentType;
        private OnDocumentLibraryHandler onDocumentLibrary;
        private OnErrorHandler onError;
        private OnListHandler onList;
        private OnSSLServerAuthenticationHandler onSSLServerAuthentication;
        private OnSSLStatusHandler onSSLStatus;
        private OnSubSiteHandler onSubSite;
        private OnTemplateHandler onTemplate;

		/// <summary>
		/// When set, and InvokeRequired is true on the thread raising an event, handlers are queued
		/// to this control's thread with BeginInvoke. The raising thread waits until each queued
		/// handler completes.
		/// </summary>
		[Description("If set to a valid Control, all event calls are synchronized through it.")]
        [Browsable(true)]
        [DefaultValue(null)]
		public System.Windows.Forms.Control InvokeThrough {
			get {
				return this.invoker;
			}

			set {
				this.invoker = value;
			}
		}

		/// <summary>
		/// Nothing is stored on the component; both accessors go straight to the client.
		/// </summary>
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
		public object SyncRoot {
			get {
				return obj.GetSyncRoot();
			}
			set {
				obj.SetSyncRoot(value);
			}
		}

		/// <summary>
		/// Steps shared by all Fire* methods: the charset is taken from the client, the raw values
		/// are copied into the args, and then the handler runs either directly or marshalled. On
		/// the marshalled path, syncObj is held across BeginInvoke and the completion poll, and the
		/// finally block releases it even when the wait or EndInvoke throws.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireColumn(String columnType, String name, String displayName, Boolean isRequired, String columnName) {
			if (onColumn != null) {
				SpsiteColumnEventArgs e = new SpsiteColumnEventArgs();
				e.Charset = obj.GetCharset();
				
				e._ColumnType = columnType;
				e._Name = name;
				e._DisplayName = displayName;
				e._IsRequired = isRequired;
				e._ColumnName = columnName;
				
				try {
					if (invoker != null && invoker.InvokeRequired) {
						object lockObj;
						// The locked object is captured in lockObj, so Exit releases exactly the
						// object that Enter acquired.
						Monitor.Enter(lockObj = syncObj);
						
						try {
							IAsyncResult ar = invoker.BeginInvoke(this.onColumn, this, e);
							while (!ar.IsCompleted) // preventing system lock ups by doing a non-blocking wait
								WaitHelper.Wait(syncObj, 10);// sleep for 10ms
							invoker.EndInvoke(ar);
						} finally {
							Monitor.Exit(lockObj);
						}
					} else
						onColumn(this, e);
				} catch (Exception _ex) {
					// Any exception from the handler or the marshalling becomes a CertException
					// with code -1, and its message is kept after the prefix.
					CertException exception = new CertException(_ex, -1, "External application error: " + _ex.Message);
					// OnError is called directly, even when an invoker is set. Its own exceptions
					// are not caught here and escape to the caller of FireColumn.
					if (onError != null) {
						SpsiteErrorEventArgs e1 = new SpsiteErrorEventArgs();
						e1._ErrorCode = exception.GetErrorCode();
						e1._Description = exception.GetErrorMessage();
						onError(this, e1);
					}
					// The failure is reported to the client whether or not OnError has
					// subscribers. The method then returns normally, so the caller never sees the
					// handler's exception.
					obj.ReportError(exception);
					return;
				}
				
			}
			return;
		}
		

		/// <summary>
		/// Follows the same steps as FireColumn, carrying five content-type strings.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireContentType(String id, String name, String group, String description, String version) {
			if (onContentType != null) {
				SpsiteContentTypeEventArgs e = new SpsiteContentTypeEventArgs();
				e.Charset = obj.GetCharset();
				
				e._Id = id;
				e._Name = name;
				e._Group = group;
				e._Description = description;
				e._Version = version;
				
				try {
					if (invoker != null && invoker.InvokeRequired) {
						object lockObj;
						Monitor.Enter(lockObj = syncObj);
						
						try {
							IAsyncResult ar = invoker.BeginInvoke(this.onContentType, this, e);
							while (!ar.IsCompleted) // preventing system lock ups by doing a non-blocking wait
								WaitHelper.Wait(syncObj, 10);// sleep for 10ms
							invoker.EndInvoke(ar);
						} finally {
							Monitor.Exit(lockObj);
						}
					} else
						onContentType(this, e);
				} catch (Exception _ex) {
					CertException exception = new CertException(_ex, -1, "External application error: " + _ex.Message);
					if (onError != null) {
						SpsiteErrorEventArgs e1 = new SpsiteErrorEventArgs();
						e1._ErrorCode = exception.GetErrorCode();
						e1._Description = exception.GetErrorMessage();
						onError(this, e1);
					}
					obj.ReportError(exception);
					return;
				}
				
			}
			return;
		}
		

		/// <summary>
		/// Follows the same steps as FireColumn. Here itemCount is the only non-string value
		/// copied.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireDocumentLibrary(String title, String description, String created, String modified, Int32 itemCount) {
			if (onDocumentLibrary != null) {
				SpsiteDocumentLibraryEventArgs e = new SpsiteDocumentLibraryEventArgs();
				e.Charset = obj.GetCharset();
				
				e._Title = title;
				e._Description = description;
				e._Created = created;
				e._Modified = modified;
				e._ItemCount = itemCount;
				
				try {
					if (invoker != null && invoker.InvokeRequired) {
						object lockObj;
						Monitor.Enter(lockObj = syncObj);
						
						try {
							IAsyncResult ar = invoker.BeginInvoke(this.onDocumentLibrary, this, e);
							while (!ar.IsCompleted) // preventing system lock ups by doing a non-blocking wait
								WaitHelper.Wait(syncObj, 10);// sleep for 10ms
							invoker.EndInvoke(ar);
						} finally {
							Monitor.Exit(lockObj);
						}
					} else
						onDocumentLibrary(this, e);
				} catch (Exception _ex) {
					CertException exception = new CertException(_ex, -1, "External application error: " + _ex.Message);
					if (onError != null) {
						SpsiteErrorEventArgs e1 = new SpsiteErrorEventArgs();
						e1._ErrorCode = exception.GetErrorCode();
						e1._Description = exception.GetErrorMessage();
						onError(this, e1);
					}
					obj.ReportError(exception);
					return;
				}
				
			}
			return;
		}
		

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(Int32 errorCode, String description) {
			if (onError != null) {
				SpsiteErrorEventArgs e = new SpsiteErrorEventArgs();
				e.Charset = obj.GetCharset();
				
				e._ErrorCode = errorCode;
				e._Description = description;
				
				try {
					if (invoker != null && invoker.InvokeRequired) {
						object lockObj;
						Monitor.Enter(lockObj = syncObj);
						
						try {
							IAsyncResult ar = invoker.BeginInvoke(this.onError, this, e);
							while (!ar.IsCompleted) // preventing system lock ups by doing a non-blocking wait
								WaitHelper.Wait(syncObj, 10);// sleep for 10ms
							invoker.EndInvoke(ar);
						} finally {
							Monitor.Exit(lockObj);
						}
					} else
						onError(this, e);
				} catch (Exception _ex) {
					CertException exception = new CertException(_ex, -1, "External application error: " + _ex.Message);
					obj.ReportError(exception);
					return;
				}
				
			}
			return;
		}
		

		/// <summary>
		/// Follows the same steps as FireColumn. The nine values are copied into the args
		/// unchanged, including the two integer list-type fields.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireList(String id, Int32 listType, Int32 listBaseType, String title, String description, String created, String modified, Int32 itemCount, String viewURL) {
			if (onList != null) {
				SpsiteListEventArgs e = new SpsiteListEventArgs();
				e.Charset = obj.GetCharset();
				
				e._Id = id;
				e._ListType = listType;
				e._ListBaseType = listBaseType;
				e._Title = title;
				e._Description = description;
				e._Created = created;
				e._Modified = modified;
				e._ItemCount = itemCount;
				e._ViewURL = viewURL;
				
				try {
					if (invoker != null && invoker.InvokeRequired) {
						object lockObj;
						Monitor.Enter(lockObj = syncObj);
						
						try {
							IAsyncResult ar = invoker.BeginInvoke(this.onList, this, e);
							while (!ar.IsCompleted) // preventing system lock ups by doing a non-blocking wait
								WaitHelper.Wait(syncObj, 10);// sleep for 10ms
							invoker.EndInvoke(ar);
						} finally {
							Monitor.Exit(lockObj);
						}
					} else
						onList(this, e);
				} catch (Exception _ex) {
					CertException exception = new CertException(_ex, -1, "External application error: " + _ex.Message);
					if (onError != null) {
						SpsiteErrorEventArgs e1 = new SpsiteErrorEventArgs();
						e1._ErrorCode = exception.GetErrorCode();
						e1._Description = exception.GetErrorMessage();
						onError(this, e1);
					}
					obj.ReportError(exception);
					return;
				}
				
			}
			return;
		}
		

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(Byte[] certEncoded, String certSubject, String certIssuer, String status, Boolean[] accept) {
			if (onSSLServerAuthentication != null) {
				SpsiteSSLServerAuthenticationEventArgs e = new SpsiteSSLServerAuthenticationEventArgs();
				e.Charset = obj.GetCharset();
				
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				e._Accept = accept[0];
				
				try {
					if (invoker != null && invoker.InvokeRequired) {
						object lockObj;
						Monitor.Enter(lockObj = syncObj);
						
						try {
							IAsyncResult ar = invoker.BeginInvoke(this.onSSLServerAuthentication, this, e);
							while (!ar.IsCompleted) // preventing system lock ups by doing a non-blocking wait
								WaitHelper.Wait(syncObj, 10);// sleep for 10ms
							invoker.EndInvoke(ar);
						} finally {
							Monitor.Exit(lockObj);
						}
					} else
						onSSLServerAuthentication(this, e);
				} catch (Exception _ex) {
					CertException exception = new CertException(_ex, -1, "External application error: " + _ex.Message);
					if (onError != null) {
						SpsiteErrorEventArgs e1 = new SpsiteErrorEventArgs();
						e1._ErrorCode = exception.GetErrorCode();
						e1._Description = exception.GetErrorMessage();
						onError(this, e1);
					}
					obj.ReportError(exception);
				}
				// The catch block has no return, so this write-back also happens after a handler
				// fails. For example, accept[0] false, then a handler sets Accept true and throws:
				// accept[0] ends up true.
				accept[0] = e._Accept;
			}
			return;
		}
		

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(String message) {
			if (onSSLStatus != null) {
				SpsiteSSLStatusEventArgs e = new SpsiteSSLStatusEventArgs();
				e.Charset = obj.GetCharset();
				
				e._Message = message;
				
				try {
					if (invoker != null && invoker.InvokeRequired) {
						object lockObj;
						Monitor.Enter(lockObj = syncObj);
						
						try {
							IAsyncResult ar = invoker.BeginInvoke(this.onSSLStatus, this, e);
							while (!ar.IsCompleted) // preventing system lock ups by doing a non-blocking wait
								WaitHelper.Wait(syncObj, 10);// sleep for 10ms
							invoker.EndInvoke(ar);
						} finally {
							Monitor.Exit(lockObj);
						}
					} else
						onSSLStatus(this, e);
				} catch (Exception _ex) {
					CertException exception = new CertException(_ex, -1, "External application error: " + _ex.Message);
					if (onError != null) {
						SpsiteErrorEventArgs e1 = new SpsiteErrorEventArgs();
						e1._ErrorCode = exception.GetErrorCode();
						e1._Description = exception.GetErrorMessage();
						onError(this, e1);
					}
					obj.ReportError(exception);
					return;
				}
				
			}
			return;
		}
		

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSubSite(String title, String URL) {
			if (onSubSite != null) {
				SpsiteSubSiteEventArgs e = new SpsiteSubSiteEventArgs();
				e.Charset = obj.GetCharset();
				
				e._Title = title;
				e._URL = URL;
				
				try {
					if (invoker != null && invoker.InvokeRequired) {
						object lockObj;
						Monitor.Enter(lockObj = syncObj);
						
						try {
							IAsyncResult ar = invoker.BeginInvoke(this.onSubSite, this, e);
							while (!ar.IsCompleted) // preventing system lock ups by doing a non-blocking wait
								WaitHelper.Wait(syncObj, 10);// sleep for 10ms
							invoker.EndInvoke(ar);
						} finally {
							Monitor.Exit(lockObj);
						}
					} else
						onSubSite(this, e);
				} catch (Exception _ex) {
					CertException exception = new CertException(_ex, -1, "External application error: " + _ex.Message);
					if (onError != null) {
						SpsiteErrorEventArgs e1 = new SpsiteErrorEventArgs();
						e1._ErrorCode = exception.GetErrorCode();
						e1._Description = exception.GetErrorMessage();
						onError(this, e1);
					}
					obj.ReportError(exception);
					return;
				}
				
			}
			return;
		}
		

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireTemplate(String name, String displayName, String templateId, String description) {
			if (onTemplate != null) {
				SpsiteTemplateEventArgs e = new SpsiteTemplateEventArgs();
				e.Charset = obj.GetCharset();
				
				e._Name = name;
				e._DisplayName = displayName;
				e._TemplateId = templateId;
				e._Description = description;
				
				try {
					if (invoker != null && invoker.InvokeRequired) {
						object lockObj;
						Monitor.Enter(lockObj = syncObj);
						
						try {
							IAsyncResult ar = invoker.BeginInvoke(this.onTemplate, this, e);
							while (!ar.IsCompleted) // preventing system lock ups by doing a non-blocking wait
								WaitHelper.Wait(syncObj, 10);// sleep for 10ms
							invoker.EndInvoke(ar);
						} finally {
							Monitor.Exit(lockObj);
						}
					} else
						onTemplate(this, e);
				} catch (Exception _ex) {
					CertException exception = new CertException(_ex, -1, "External application error: " + _ex.Message);
					if (onError != null) {
						SpsiteErrorEventArgs e1 = new SpsiteErrorEventArgs();
						e1._ErrorCode = exception.GetErrorCode();
						e1._Description = exception.GetErrorMessage();
						onError(this, e1);
					}
					obj.ReportError(exception);
					return;
				}
				
			}
			return;
		}
		
        
        /// <summary>
        /// Each get builds a new SPColumnList around whatever obj.GetFields returns. Failures are
        /// wrapped in InSPException, not in the InSPSpsiteException used by the other members.
        /// </summary>
        [Browsable(true)]
		[Category("SPSite")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("The column collection corresponding to the current operation.")]
		public SPColumnList Columns {
			get {
				try {
					return new SPColumnList(obj.GetFields(), false);
				} catch(CertException _ex) {
					throw new InSPException(_ex);
				}
			}
			
		}
		/// <summary>
		/// Designer convention: Firewall is written out only while the getter returns non-null. Any
		/// exception from the getter propagates out of this check.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() {
			return Firewall != null;
		}
        
        
          [Category("SPSite")]
          [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
          [Description("A set of properties related to firewall access.")]
          [Browsable(true)]
              public Firewall Firewall {
          get {
            try {
			FirewallSettings retval;
		    retval = obj.GetFirewall();
              return (retval != null) ? new Firewall(retval) : null;
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
          }
          set {
            try {
			obj.SetFirewall((value != null) ? value.Unwrap() : null);
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
          }
        }
        
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() {
			return Proxy != null;
		}
        
        
          [Category("SPSite")]
          [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
          [Description("A set of properties related to proxy access.")]
          [Browsable(true)]
              public Proxy Proxy {
          get {
            try {
            ProxySettings retval;
		    retval = ((HttpRequestClient)obj).GetProxySettings();
              return (retval != null) ? new Proxy(retval) : null;
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
          }
          set {
            try {
			obj.SetProxySettings((value != null) ? value.Unwrap() : null);
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
          }
        }
        
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() {
			return SSLAcceptServerCert != null;
		}
        
        
          [Category("SPSite")]
          [Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
          [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
          [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
          [Browsable(true)]
              public Certificate SSLAcceptServerCert {
          get {
            try {
            CertificateData retval;
		    retval = obj.GetSslAcceptServerCert();
              return (retval != null) ? new Certificate(retval) : null;
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
          }
          set {
            try {
			obj.SetSslAcceptServerCert((value != null) ? value.Unwrap() : null);
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
          }
        }
        
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() {
			return SSLCert != null;
		}
        
        
          [Category("SPSite")]
          [Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
          [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
          [Description("The certificate to be used during SSL negotiation.")]
          [Browsable(true)]
              public Certificate SSLCert {
          get {
            try {
            CertificateData retval;
		    retval = obj.GetSslCert();
              return (retval != null) ? new Certificate(retval) : null;
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
          }
          set {
            try {
			obj.SetSslCert((value != null) ? value.Unwrap() : null);
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
          }
        }
        
		/// <summary>
		/// Always false, so the read-only SSLServerCert is never written into designer-generated
		/// code.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() {
            return false;
		}
        
        [Category("SPSite")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Description("The server certificate for the last established connection.")]
		[Browsable(true)]
		[ReadOnly(true)]
		public Certificate SSLServerCert {
			get {
				try {
					CertificateData retval;
					retval = obj.GetSslServerCert();
					return (retval != null) ? new Certificate(retval) : null;
				} catch(CertException _ex) {
					throw new InSPSpsiteException(_ex);
				}
			}
		}
		
        
        [Category("SPSite")]
        [Browsable(true)]
        [DefaultValue(SpsiteAuthSchemes.authNtlm)]
		[Description("The authentication scheme to be used while authenticating with the server.")]
          public SpsiteAuthSchemes AuthScheme {
          get {
            try {
			return (SpsiteAuthSchemes)obj.GetAuthScheme();
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
          }
          set {
            try {
			obj.SetAuthScheme((int)value);
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
          }
        }
		
        [Category("SPSite")]
        [Browsable(true)]
        [DefaultValue(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("The current status of the component.")]
		[ReadOnly(true)]
		public bool Idle {
			get {
				try {
					return ((HttpRequestClient)obj).IsIdle();
				} catch(CertException _ex) {
					throw new InSPSpsiteException(_ex);
				}
			}
		}
		
        
        [Category("SPSite")]
        [Browsable(true)]
        [DefaultValue("")]
		[Description("The password to use for authentication.")]
          public string Password {
          get {
            try {
			return obj.GetPassword();
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
          }
          set {
            try {
                    obj.SetPassword(value);
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
          }
        }
		
        [Category("SPSite")]
        [Browsable(true)]
        [DefaultValue(60)]
		[Description("A timeout for the component.")]
		public int Timeout {
			get {
				try {
					return ((ITimeoutSettings)obj).GetTimeout();
				} catch(CertException _ex) {
					throw new InSPSpsiteException(_ex);
				}
			}
			set {
				try {
					obj.SetTimeout(value);
				} catch(CertException _ex) {
					throw new InSPSpsiteException(_ex);
				}
			}
		}
		
        
        [Category("SPSite")]
        [Browsable(true)]
        [DefaultValue("")]
		[Description("The base URL for the site.")]
          public string URL {
          get {
            try {
			return obj.GetServerUrl();
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
          }
          set {
            try {
                    obj.SetServerUrl(value);
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
          }
        }
		
        [Category("SPSite")]
        [Browsable(true)]
        [DefaultValue("")]
		[Description("The user account to use for authentication.")]
          public string User {
          get {
            try {
			return obj.GetUsername();
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
          }
          set {
            try {
                    obj.SetUsername(value);
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
          }
        }
        

        /// <summary>
        /// Shared method pattern: the license is checked lazily on the first call. If
        /// ValidateRuntimeKey throws, the exception escapes unwrapped and rtk_pass stays false, so
        /// the next call validates again. Only a CertException from the client is converted to
        /// InSPSpsiteException.
        /// </summary>
        public String AddContentType(String contentType, String parentContentTypeId) {
            if (!(rtk_pass)) {
				LicenseHelper.ValidateRuntimeKey((Int32)12, typeof(Spsite), (String)rtk);
                rtk_pass = true;
            }
            try {
			return obj.CreateContentType(contentType, parentContentTypeId);
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
        }
                

        public void AddContentTypeToList(String contentTypeId, String listName) {
            if (!(rtk_pass)) {
				LicenseHelper.ValidateRuntimeKey((Int32)12, typeof(Spsite), (String)rtk);
                rtk_pass = true;
            }
            try {
			obj.ApplyContentTypeToList(contentTypeId, listName);
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
        }
                

        /// <summary>
        /// Uses the client's two-argument AddList. AddList below uses AddListWithDescription
        /// instead.
        /// </summary>
        public void AddLibrary(String documentLibrary, Int32 listType) {
            if (!(rtk_pass)) {
				LicenseHelper.ValidateRuntimeKey((Int32)12, typeof(Spsite), (String)rtk);
                rtk_pass = true;
            }
            try {
			obj.AddList(documentLibrary, listType);
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
        }
                

        public void AddList(String list, String description, Int32 listType) {
            if (!(rtk_pass)) {
				LicenseHelper.ValidateRuntimeKey((Int32)12, typeof(Spsite), (String)rtk);
                rtk_pass = true;
            }
            try {
			obj.AddListWithDescription(list, description, listType);
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
        }
                

        /// <summary>
        /// The license check runs before the special key is handled, so a "NodeID" query also needs
        /// a valid license.
        /// </summary>
        public String Config(String configurationString) {
            if (!(rtk_pass)) {
				LicenseHelper.ValidateRuntimeKey((Int32)12, typeof(Spsite), (String)rtk);
                rtk_pass = true;
            }
            // An exact, case-sensitive match on "NodeID" is answered by ComponentInfo without
            // reaching the client, and outside the CertException wrapping. Every other string is
            // passed to obj.Config.
            if (configurationString == "NodeID") {
			return ComponentInfo.GetNodeId();
            }
            try {
			return obj.Config(configurationString);
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
        }
                

        public void DeleteContentType(String contentTypeId) {
            if (!(rtk_pass)) {
				LicenseHelper.ValidateRuntimeKey((Int32)12, typeof(Spsite), (String)rtk);
                rtk_pass = true;
            }
            try {
			obj.DeleteContentType(contentTypeId);
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
        }
                

        public void DeleteContentTypeFromList(String contentTypeId, String listName) {
            if (!(rtk_pass)) {
				LicenseHelper.ValidateRuntimeKey((Int32)12, typeof(Spsite), (String)rtk);
                rtk_pass = true;
            }
            try {
			obj.DeleteContentTypeFromList(contentTypeId, listName);
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
        }
                

        public void DeleteList(String list) {
            if (!(rtk_pass)) {
				LicenseHelper.ValidateRuntimeKey((Int32)12, typeof(Spsite), (String)rtk);
                rtk_pass = true;
            }
            try {
			obj.DeleteList(list);
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
        }
                

        /// <summary>
        /// The client call's outcome is not returned to the caller of this method.
        /// </summary>
        public void DescribeContentType(String contentTypeId) {
            if (!(rtk_pass)) {
				LicenseHelper.ValidateRuntimeKey((Int32)12, typeof(Spsite), (String)rtk);
                rtk_pass = true;
            }
            try {
			obj.GetContentType(contentTypeId);
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
        }
                

        public void DescribeList(String list) {
            if (!(rtk_pass)) {
				LicenseHelper.ValidateRuntimeKey((Int32)12, typeof(Spsite), (String)rtk);
                rtk_pass = true;
            }
            try {
			obj.GetList(list);
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
        }
                

        public void DescribeListContentType(String listName, String contentTypeId) {
            if (!(rtk_pass)) {
				LicenseHelper.ValidateRuntimeKey((Int32)12, typeof(Spsite), (String)rtk);
                rtk_pass = true;
            }
            try {
			obj.GetListContentType(listName, contentTypeId);
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
        }
                

        /// <summary>
        /// Reaches the client through its ITimeoutSettings interface, the same cast the Timeout
        /// getter uses.
        /// </summary>
        public void DoEvents() {
            if (!(rtk_pass)) {
				LicenseHelper.ValidateRuntimeKey((Int32)12, typeof(Spsite), (String)rtk);
                rtk_pass = true;
            }
            try {
			((ITimeoutSettings)obj).DoEvents();
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
        }
                

        /// <summary>
        /// The xpath string is passed as given to the client's ExtractResponse, and its result is
        /// returned unchanged.
        /// </summary>
        public String GetXAttribute(String xpath) {
            if (!(rtk_pass)) {
				LicenseHelper.ValidateRuntimeKey((Int32)12, typeof(Spsite), (String)rtk);
                rtk_pass = true;
            }
            try {
			return obj.ExtractResponse(xpath);
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
        }
                

        public void Interrupt() {
            if (!(rtk_pass)) {
				LicenseHelper.ValidateRuntimeKey((Int32)12, typeof(Spsite), (String)rtk);
                rtk_pass = true;
            }
            try {
			obj.Interrupt();
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
        }
                

        public void ListColumns() {
            if (!(rtk_pass)) {
				LicenseHelper.ValidateRuntimeKey((Int32)12, typeof(Spsite), (String)rtk);
                rtk_pass = true;
            }
            try {
			obj.GetColumns();
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
        }
                

        public void ListContentTypes() {
            if (!(rtk_pass)) {
				LicenseHelper.ValidateRuntimeKey((Int32)12, typeof(Spsite), (String)rtk);
                rtk_pass = true;
            }
            try {
			obj.GetContentTypes();
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
        }
                

        public void ListLibraries() {
            if (!(rtk_pass)) {
				LicenseHelper.ValidateRuntimeKey((Int32)12, typeof(Spsite), (String)rtk);
                rtk_pass = true;
            }
            try {
			obj.GetListCollection();
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
        }
                

        public void ListListContentTypes(String listName) {
            if (!(rtk_pass)) {
				LicenseHelper.ValidateRuntimeKey((Int32)12, typeof(Spsite), (String)rtk);
                rtk_pass = true;
            }
            try {
			obj.GetListContentTypes(listName);
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
        }
                

        /// <summary>
        /// Calls the client's GetVisibleLists. ListLibraries calls GetListCollection instead.
        /// </summary>
        public void ListLists() {
            if (!(rtk_pass)) {
				LicenseHelper.ValidateRuntimeKey((Int32)12, typeof(Spsite), (String)rtk);
                rtk_pass = true;
            }
            try {
			obj.GetVisibleLists();
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
        }
                

        public void ListSubSites() {
            if (!(rtk_pass)) {
				LicenseHelper.ValidateRuntimeKey((Int32)12, typeof(Spsite), (String)rtk);
                rtk_pass = true;
            }
            try {
			obj.GetWebCollection();
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
        }
                

        public void ListTemplates() {
            if (!(rtk_pass)) {
				LicenseHelper.ValidateRuntimeKey((Int32)12, typeof(Spsite), (String)rtk);
                rtk_pass = true;
            }
            try {
			obj.GetListTemplates();
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
        }
                

        /// <summary>
        /// Calls the client's InitializeEndpoints. It does not touch the fields or settings held on
        /// this component, such as the invoker, rtk or rtk_pass.
        /// </summary>
        public void Reset() {
            if (!(rtk_pass)) {
				LicenseHelper.ValidateRuntimeKey((Int32)12, typeof(Spsite), (String)rtk);
                rtk_pass = true;
            }
            try {
                obj.InitializeEndpoints();
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
        }
                

        /// <summary>
        /// The URL parameter shadows the URL property inside this method, so the value given here
        /// is what the client receives.
        /// </summary>
        public String SendCustomRequest(String URL, String requestData, String otherHeaders) {
            if (!(rtk_pass)) {
				LicenseHelper.ValidateRuntimeKey((Int32)12, typeof(Spsite), (String)rtk);
                rtk_pass = true;
            }
            try {
			return obj.RunOperation(URL, requestData, otherHeaders);
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
        }
                

        public void UpdateColumns() {
            if (!(rtk_pass)) {
				LicenseHelper.ValidateRuntimeKey((Int32)12, typeof(Spsite), (String)rtk);
                rtk_pass = true;
            }
            try {
			obj.UpdateColumns();
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
        }
                

        public void UpdateContentType(String contentTypeId) {
            if (!(rtk_pass)) {
				LicenseHelper.ValidateRuntimeKey((Int32)12, typeof(Spsite), (String)rtk);
                rtk_pass = true;
            }
            try {
			obj.UpdateContentType(contentTypeId);
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
        }
                

        /// <summary>
        /// Calls the client's UpdateListProperty. The client's UpdateList is reached from
        /// UpdateListColumns instead.
        /// </summary>
        public void UpdateList(String list, String propertyName, String propertyValue) {
            if (!(rtk_pass)) {
				LicenseHelper.ValidateRuntimeKey((Int32)12, typeof(Spsite), (String)rtk);
                rtk_pass = true;
            }
            try {
			obj.UpdateListProperty(list, propertyName, propertyValue);
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
        }
                

        /// <summary>
        /// Although named for columns, this calls the client's UpdateList with the list name.
        /// </summary>
        public void UpdateListColumns(String list) {
            if (!(rtk_pass)) {
				LicenseHelper.ValidateRuntimeKey((Int32)12, typeof(Spsite), (String)rtk);
                rtk_pass = true;
            }
            try {
			obj.UpdateList(list);
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
        }
                

        /// <summary>
        /// Calls the client's UpdateContentTypeInList, passing addToView through unchanged.
        /// </summary>
        public void UpdateListContentType(String listName, String contentTypeId, Boolean addToView) {
            if (!(rtk_pass)) {
				LicenseHelper.ValidateRuntimeKey((Int32)12, typeof(Spsite), (String)rtk);
                rtk_pass = true;
            }
            try {
			obj.UpdateContentTypeInList(listName, contentTypeId, addToView);
        } catch(CertException _ex) {
				throw new InSPSpsiteException(_ex);
			}
        }
    }
}
