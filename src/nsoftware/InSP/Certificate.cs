using System;
using System.ComponentModel;
using System.Drawing.Design;
using CertStore;

namespace nsoftware.InSP {
    /// <summary>An X.509 certificate, given by its encoded bytes.</summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Certificate : ICloneable {
        private CertificateData obj;

        internal Certificate(CertificateData obj) {
            this.obj = obj;
        }

        /// <summary>Creates a certificate from its DER-encoded bytes.</summary>
        public Certificate(byte[] encoded) {
            obj = new CertificateData(encoded);
        }

        /// <summary>Loads the certificate of the given subject from a store file (its name) of the given type, with the store's password.</summary>
        public Certificate(CertStoreTypes storeType, string store, string storePassword, string subject)
            : this(storeType, CertUtil.FG(store), storePassword, subject) {
        }

        /// <summary>Loads the certificate of the given subject from a store (a file name as bytes, or a blob) of the given type.</summary>
        public Certificate(CertStoreTypes storeType, byte[] storeB, string storePassword, string subject) {
            try {
                obj = new CertificateData((int)storeType, storeB, storePassword, subject);
            } catch (CertException ex) {
                throw new InSPException(ex);
            }
        }

        internal CertificateData Unwrap() {
            return obj;
        }

        /// <summary>The certificate's DER-encoded bytes.</summary>
        public byte[] EncodedB {
            get { return obj.Io(); }
        }

        /// <summary>The certificate's subject.</summary>
        public string Subject {
            get { return obj.ToX509().Subject; }
        }

        public object Clone() {
            return new Certificate(obj.Io());
        }
    }

    /// <summary>Design-time editor of certificate properties.</summary>
    public class CertificateUITypeEditor : UITypeEditor {
    }
}
