using System;
using CertStore;
using System.Drawing.Design;
using System.ComponentModel;

namespace nsoftware.InSP {
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class SPColumn : ICloneable, IDisposable
#if COMPACT_FRAMEWORK
 {
#else
, IPropertyDescriber {
#endif
        private DirectorySettings obj = null;

        public SPColumn() {
            obj = new DirectorySettings();
        }

        public SPColumn(string name, string displayName) {
            obj = new DirectorySettings(name, displayName);
        }

        public SPColumn(string name, string displayName, string columnType) {
            obj = new DirectorySettings(name, displayName, columnType);
        }

        public SPColumn(string name, string displayName, bool primaryKey) {
            obj = new DirectorySettings(name, displayName, primaryKey);
        }

        public SPColumn(string name, string displayName, string columnType, bool primaryKey) {
            obj = new DirectorySettings(name, displayName, columnType, primaryKey);
        }

        internal SPColumn(DirectorySettings obj) {
            this.obj = obj;
        }

        internal DirectorySettings Unwrap() {
            return obj;
        }

        [DefaultValueAttribute("")]
        public string ColumnName {
            get {
                try {
                    return obj.GetDescription();
                } catch(CertException e) {
                    throw new InSPException(e);
                }
            }
            set {
                try {
                    obj.SetDescription(value);
                } catch(CertException e) {
                    throw new InSPException(e);
                }
            }
        }

        [DefaultValueAttribute("")]
        public string ColumnType {
            get {
                try {
                    return obj.GetTableName();
                } catch(CertException e) {
                    throw new InSPException(e);
                }
            }
            set {
                try {
                    obj.SetTableName(value);
                } catch(CertException e) {
                    throw new InSPException(e);
                }
            }
        }

        [DefaultValueAttribute("")]
        public string DisplayName {
            get {
                try {
                    return obj.GetDatabase();
                } catch(CertException e) {
                    throw new InSPException(e);
                }
            }
            set {
                try {
                    obj.SetDatabase(value);
                } catch(CertException e) {
                    throw new InSPException(e);
                }
            }
        }

        [DefaultValueAttribute(false)]
        public bool FromBaseType {
            get {
                try {
                    return obj.IsEnabled();
                } catch(CertException e) {
                    throw new InSPException(e);
                }
            }
            set {
                try {
                    obj.SetEnabled(value);
                } catch(CertException e) {
                    throw new InSPException(e);
                }
            }
        }

        [DefaultValueAttribute(false)]
        public bool Hidden {
            get {
                try {
                    return obj.IsDebug();
                } catch(CertException e) {
                    throw new InSPException(e);
                }
            }
        }

        [DefaultValueAttribute(255)]
        public int MaxLength {
            get {
                try {
                    return obj.GetMode();
                } catch(CertException e) {
                    throw new InSPException(e);
                }
            }
            set {
                try {
                    obj.SetMode(value);
                } catch(CertException e) {
                    throw new InSPException(e);
                }
            }
        }

        [DefaultValueAttribute("")]
        public string Name {
            get {
                try {
                    return obj.GetServer();
                } catch(CertException e) {
                    throw new InSPException(e);
                }
            }
            set {
                try {
                    obj.SetServer(value);
                } catch(CertException e) {
                    throw new InSPException(e);
                }
            }
        }

        [DefaultValueAttribute(false)]
        public bool PrimaryKey {
            get {
                try {
                    return obj.IsSecure();
                } catch(CertException e) {
                    throw new InSPException(e);
                }
            }
            set {
                try {
                    obj.SetSecure(value);
                } catch(CertException e) {
                    throw new InSPException(e);
                }
            }
        }

        [DefaultValueAttribute("")]
        public string RawXML {
            get {
                try {
                    return obj.GetCustomValue();
                } catch(CertException e) {
                    throw new InSPException(e);
                }
            }
            set {
                try {
                    obj.SetCustomValue(value);
                } catch(CertException e) {
                    throw new InSPException(e);
                }
            }
        }

        [DefaultValueAttribute(false)]
        public bool ReadOnly {
            get {
                try {
                    return obj.IsCached();
                } catch(CertException e) {
                    throw new InSPException(e);
                }
            }
            set {
                try {
                    obj.SetCached(value);
                } catch(CertException e) {
                    throw new InSPException(e);
                }
            }
        }

        [DefaultValueAttribute(false)]
        public bool Required {
            get {
                try {
                    return obj.IsVisible();
                } catch(CertException e) {
                    throw new InSPException(e);
                }
            }
            set {
                try {
                    obj.SetVisible(value);
                } catch(CertException e) {
                    throw new InSPException(e);
                }
            }
        }

        [DefaultValueAttribute(ColumnUpdateOps.cmoAdd)]
        public ColumnUpdateOps UpdateOp {
            get {
                try {
                    return (ColumnUpdateOps)obj.GetTimeout();
                } catch(CertException e) {
                    throw new InSPException(e);
                }
            }
            set {
                try {
                    obj.SetTimeout((int)value);
                } catch(CertException e) {
                    throw new InSPException(e);
                }
            }
        }

        public void Dispose() {
            if (!(obj == null) && ((object) obj is IDisposable)) {
                ((IDisposable)((object) obj)).Dispose();
            }
            obj = null;
        }

        public object Clone() {
            return new SPColumn((DirectorySettings)obj.Clone());
        }

        #region IPropertyDescriber Members
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string[] GetDescriptiveProps() {
            if ((object) obj is IPropertyDescriber)
                return ((IPropertyDescriber) (object) obj).GetDescriptiveProps();
            return new string[0];
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool GetShouldSerialize() {
            if ((object) obj is IPropertyDescriber)
                return ((IPropertyDescriber) (object) obj).GetShouldSerialize();
            return false;
        }
        #endregion
    }
}
