/*
 * Holds one column's descriptive text (column name, type, display name, group, description and
 * title) together with required and hidden flags, exposed through paired Get/Set methods. Each
 * text value lives in its own TextBuilder, so getters and setters go through GetText and SetText
 * rather than plain strings. Clone gives a copy whose text fields are separate from the
 * original's, and the IPropertyDescriber members return fixed answers whatever the field contents.
 */
namespace CertStore {
  using System.Net.Sockets;
  using nsoftware.InSP;

  internal sealed class ColumnDetails : System.IDisposable, IPropertyDescriber {
    private bool required;
    private bool hidden;
    private TextBuilder columnName;
    private TextBuilder columnType;
    private TextBuilder displayName;
    private TextBuilder group;
    private TextBuilder description;
    private TextBuilder title;
    /// <summary>
    /// Every text field gets its own TextBuilder here, so a getter called before any setter reads a
    /// fresh builder instead of null; both flags start false.
    /// </summary>
    public ColumnDetails() {
      columnName = new TextBuilder();
      columnType = new TextBuilder();
      displayName = new TextBuilder();
      group = new TextBuilder();
      description = new TextBuilder();
      title = new TextBuilder();
      required = false;
      hidden = false;
    }

    public string GetColumnName() {
      return this.columnName.GetText();
    }

    public string GetColumnType() {
      return this.columnType.GetText();
    }

    public string GetDisplayName() {
      return this.displayName.GetText();
    }

    public string GetGroup() {
      return this.group.GetText();
    }

    public string GetDescription() {
      return this.description.GetText();
    }

    public string GetTitle() {
      return this.title.GetText();
    }

    public bool IsRequired() {
      return required;
    }

    public bool IsHidden() {
      return hidden;
    }

    public void SetColumnName(string value) {
      this.columnName.SetText(value);
    }

    public void SetColumnType(string value) {
      this.columnType.SetText(value);
    }

    public void SetDisplayName(string value) {
      this.displayName.SetText(value);
    }

    public void SetGroup(string value) {
      this.group.SetText(value);
    }

    public void SetDescription(string value) {
      this.description.SetText(value);
    }

    public void SetTitle(string value) {
      this.title.SetText(value);
    }

    public void SetRequired(bool value) {
      required = value;
    }

    public void SetHidden(bool value) {
      hidden = value;
    }

    /// <summary>
    /// MemberwiseClone copies the two flags and the builder references; each reference is then
    /// replaced by what Copy() returns, so SetText on the clone doesn't write into the original's
    /// builders.
    /// </summary>
    public object Clone() {
      ColumnDetails copy = (ColumnDetails)MemberwiseClone();
      copy.columnName = columnName.Copy();
      copy.columnType = columnType.Copy();
      copy.displayName = displayName.Copy();
      copy.group = group.Copy();
      copy.description = description.Copy();
      copy.title = title.Copy();
      return copy;
    }

    public void Dispose() {
    }

    /// <summary>
    /// This method and GetShouldSerialize return an empty array and false on every call, regardless
    /// of which fields have been set.
    /// </summary>
    public string[] GetDescriptiveProps() {
      return new string[0];
    }

    public bool GetShouldSerialize() {
      return false;
    }

  }
}
