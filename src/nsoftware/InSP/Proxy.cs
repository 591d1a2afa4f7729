using System;
using CertStore;
using System.ComponentModel;

namespace nsoftware.InSP {
    /// <summary>The HTTP proxy a component connects through.</summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Proxy {
        /// <summary>
        /// No value is stored here; each property reads and writes this settings object.
        /// </summary>
        private ProxySettings obj;

        internal Proxy(ProxySettings obj) {
            this.obj = obj;
        }

        internal ProxySettings Unwrap() {
            return obj;
        }

        /// <summary>
        /// DefaultValue is designer and serializer metadata only; the actual default comes from the
        /// settings object.
        /// </summary>
        [DefaultValueAttribute(ProxyAuthSchemes.authBasic)]
        public ProxyAuthSchemes AuthScheme {
            get { return (ProxyAuthSchemes)obj.GetAuthScheme(); }
            set { obj.SetAuthScheme((int)value); }
        }

        /// <summary>Whether the proxy is taken from the system settings.</summary>
        [DefaultValueAttribute(false)]
        public bool AutoDetect {
            get { return obj.GetAutoDetect(); }
            set { obj.SetAutoDetect(value); }
        }

        [DefaultValueAttribute("")]
        public string Password {
            get { return obj.GetPassword(); }
            set { obj.SetPassword(value); }
        }

        /// <summary>
        /// The designer default is 80, unlike the firewall's 0; the attribute does not set the
        /// port.
        /// </summary>
        [DefaultValueAttribute(80)]
        public int Port {
            get { return obj.GetPort(); }
            set { obj.SetPort(value); }
        }

        [DefaultValueAttribute("")]
        public string Server {
            get { return obj.GetServer(); }
            set { obj.SetServer(value); }
        }

        [DefaultValueAttribute(ProxySSLTypes.psAutomatic)]
        public ProxySSLTypes SSL {
            // The int is cast to the enum unchecked, so unnamed values come back as they are.
            get { return (ProxySSLTypes)obj.GetSslType(); }
            set { obj.SetSslType((int)value); }
        }

        [DefaultValueAttribute("")]
        public string User {
            get { return obj.GetUser(); }
            set { obj.SetUser(value); }
        }
    }
}
