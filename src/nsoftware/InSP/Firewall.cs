using System;
using CertStore;
using System.ComponentModel;

namespace nsoftware.InSP {
    /// <summary>The firewall (tunnel or SOCKS server) a component connects through.</summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Firewall {
        /// <summary>
        /// No value is stored here; every property reads and writes this settings object.
        /// </summary>
        private FirewallSettings obj;

        internal Firewall(FirewallSettings obj) {
            this.obj = obj;
        }

        internal FirewallSettings Unwrap() {
            return obj;
        }

        /// <summary>
        /// DefaultValue only informs designers and serializers; it does not set the value.
        /// </summary>
        [DefaultValueAttribute(false)]
        public bool AutoDetect {
            get { return obj.GetAutoDetect(); }
            set { obj.SetAutoDetect(value); }
        }

        [DefaultValueAttribute(FirewallTypes.fwNone)]
        public FirewallTypes FirewallType {
            // The int is cast without a check, so a value with no named member passes through
            // unchanged.
            get { return (FirewallTypes)obj.GetFirewallType(); }
            set { obj.SetFirewallType((int)value); }
        }

        [DefaultValueAttribute("")]
        public string Host {
            get { return obj.GetHost(); }
            set { obj.SetHost(value); }
        }

        [DefaultValueAttribute("")]
        public string Password {
            get { return obj.GetPassword(); }
            set { obj.SetPassword(value); }
        }

        [DefaultValueAttribute(0)]
        public int Port {
            get { return obj.GetPort(); }
            set { obj.SetPort(value); }
        }

        [DefaultValueAttribute("")]
        public string User {
            get { return obj.GetUser(); }
            set { obj.SetUser(value); }
        }
    }
}
