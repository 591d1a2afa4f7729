using System;
using CertStore;
using System.ComponentModel;

namespace nsoftware.InSP {
    /// <summary>The firewall (tunnel or SOCKS server) a component connects through.</summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Firewall {
        private FirewallSettings obj;

        internal Firewall(FirewallSettings obj) {
            this.obj = obj;
        }

        internal FirewallSettings Unwrap() {
            return obj;
        }

        [DefaultValueAttribute(false)]
        public bool AutoDetect {
            get { return obj.FF(); }
            set { obj.FF(value); }
        }

        [DefaultValueAttribute(FirewallTypes.fwNone)]
        public FirewallTypes FirewallType {
            get { return (FirewallTypes)obj.S(); }
            set { obj.Z((int)value); }
        }

        [DefaultValueAttribute("")]
        public string Host {
            get { return obj.W(); }
            set { obj.l(value); }
        }

        [DefaultValueAttribute("")]
        public string Password {
            get { return obj.l(); }
            set { obj.J(value); }
        }

        [DefaultValueAttribute(0)]
        public int Port {
            get { return obj.J(); }
            set { obj.S(value); }
        }

        [DefaultValueAttribute("")]
        public string User {
            get { return obj.Z(); }
            set { obj.FV(value); }
        }
    }
}
