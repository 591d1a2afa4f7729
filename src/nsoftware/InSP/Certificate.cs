using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using CertStore;

namespace nsoftware.InSP {
    /// <summary>An X.509 certificate (or a public key), from its encoded bytes or from a certificate store.</summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Certificate : ICloneable {
        private CertificateData obj;

        internal Certificate(CertificateData obj) {
            this.obj = obj;
        }

        /// <summary>Creates a certificate from its DER- or PEM-encoded bytes.</summary>
        public Certificate(byte[] encoded) {
            try {
                obj = new CertificateData(encoded);
            } catch (CertException ex) {
                throw new InSPException(ex);
            }
        }

        /// <summary>Loads the certificate of the given subject from a store file (its name) of the given type, with the store's password.</summary>
        public Certificate(CertStoreTypes storeType, string store, string storePassword, string subject)
            : this(storeType, CertUtil.GetLatin1Bytes(store), storePassword, subject) {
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
            get { return obj.GetRawData(); }
        }

        /// <summary>The certificate's subject.</summary>
        public string Subject {
            get { return obj.GetSubject(); }
        }

        public object Clone() {
            return new Certificate(obj);
        }
    }

    /// <summary>Design-time editor of certificate properties: chooses a certificate file and asks its password.</summary>
    public class CertificateUITypeEditor : UITypeEditor {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
            using (OpenFileDialog dialog = new OpenFileDialog()) {
                dialog.Filter = "Certificate stores (*.pfx;*.p12;*.pem;*.p7b;*.cer;*.crt)|*.pfx;*.p12;*.pem;*.p7b;*.cer;*.crt|All files (*.*)|*.*";
                if (dialog.ShowDialog() != DialogResult.OK) return value;
                string extension = System.IO.Path.GetExtension(dialog.FileName).ToLowerInvariant();
                CertStoreTypes type = extension == ".pfx" || extension == ".p12" ? CertStoreTypes.cstPFXFile
                    : extension == ".pem" ? CertStoreTypes.cstPEMKeyFile : extension == ".p7b" ? CertStoreTypes.cstP7BFile : CertStoreTypes.cstPublicKeyFile;
                string password = "";
                if (type == CertStoreTypes.cstPFXFile || type == CertStoreTypes.cstPEMKeyFile)
                    using (PasswordPromptForm prompt = new PasswordPromptForm()) {
                        if (prompt.ShowDialog() == DialogResult.OK) password = prompt.Password();
                    }
                try {
                    return new Certificate(type, dialog.FileName, password, "*");
                } catch (InSPException ex) {
                    MessageBox.Show(ex.Message, "Certificate");
                    return value;
                }
            }
        }
    }
}
