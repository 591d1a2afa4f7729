using System;
using CertStore;
using System.ComponentModel;

namespace nsoftware.InSP {
    /// <summary>The HTTP proxy a component connects through.</summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Proxy {
        private ProxySettings obj;

        internal Proxy(ProxySettings obj) {
            this.obj = obj;
        }

        internal ProxySettings Unwrap() {
            return obj;
        }

        [DefaultValueAttribute(ProxyAuthSchemes.authBasic)]
        public ProxyAuthSchemes AuthScheme {
            get { return (ProxyAuthSchemes)obj.NB(); }
            set { obj.NB((int)value); }
        }

        /// <summary>Whether the proxy is taken from the system settings.</summary>
        [DefaultValueAttribute(false)]
        public bool AutoDetect {
            get { return obj.NS(); }
            set { obj.NS(value); }
        }

        [DefaultValueAttribute("")]
        public string Password {
            get { return obj.No(); }
            set { obj.No(value); }
        }

        [DefaultValueAttribute(80)]
        public int Port {
            get { return obj.NH(); }
            set { obj.NH(value); }
        }

        [DefaultValueAttribute("")]
        public string Server {
            get { return obj.NW(); }
            set { obj.NW(value); }
        }

        [DefaultValueAttribute(ProxySSLTypes.psAutomatic)]
        public ProxySSLTypes SSL {
            get { return (ProxySSLTypes)obj.Nl(); }
            set { obj.Nl((int)value); }
        }

        [DefaultValueAttribute("")]
        public string User {
            get { return obj.NJ(); }
            set { obj.NJ(value); }
        }
    }
}
