/*
 * Describes one list with its title, description, created and modified stamps and default view
 * URL, each kept as text in a TextBuilder, plus an integer item count. Created and modified are
 * stored as whatever strings are set, with no date parsing. Clone gives a copy whose text builders
 * are separate from the original's, and the IPropertyDescriber members return fixed answers.
 */
namespace CertStore {
  using System.Net.Sockets;
  using nsoftware.InSP;

  internal sealed class ListInfo : System.IDisposable, IPropertyDescriber {
    /// <summary>
    /// Plain integer set only through SetItemCount; it starts at 0 and is not checked or derived
    /// from other fields.
    /// </summary>
    private int itemCount;
    private TextBuilder title;
    private TextBuilder description;
    private TextBuilder created;
    private TextBuilder modified;
    private TextBuilder defaultViewUrl;
    public ListInfo() {
      title = new TextBuilder();
      description = new TextBuilder();
      created = new TextBuilder();
      modified = new TextBuilder();
      defaultViewUrl = new TextBuilder();
      itemCount = 0;
    }

    public string GetTitle() {
      return this.title.GetText();
    }

    public string GetDescription() {
      return this.description.GetText();
    }

    public string GetCreated() {
      return this.created.GetText();
    }

    public string GetModified() {
      return this.modified.GetText();
    }

    public string GetDefaultViewUrl() {
      return this.defaultViewUrl.GetText();
    }

    public int GetItemCount() {
      return itemCount;
    }

    public void SetTitle(string value) {
      this.title.SetText(value);
    }

    public void SetDescription(string value) {
      this.description.SetText(value);
    }

    public void SetCreated(string value) {
      this.created.SetText(value);
    }

    public void SetModified(string value) {
      this.modified.SetText(value);
    }

    public void SetDefaultViewUrl(string value) {
      this.defaultViewUrl.SetText(value);
    }

    public void SetItemCount(int value) {
      itemCount = value;
    }

    /// <summary>
    /// Only the five builders need replacing after MemberwiseClone, each with what Copy() returns;
    /// itemCount is a value and is already copied.
    /// </summary>
    public object Clone() {
      ListInfo copy = (ListInfo)MemberwiseClone();
      copy.title = title.Copy();
      copy.description = description.Copy();
      copy.created = created.Copy();
      copy.modified = modified.Copy();
      copy.defaultViewUrl = defaultViewUrl.Copy();
      return copy;
    }

    public void Dispose() {
    }

    /// <summary>
    /// Returns an empty array, and GetShouldSerialize returns false, on every call whatever the
    /// list's contents.
    /// </summary>
    public string[] GetDescriptiveProps() {
      return new string[0];
    }

    public bool GetShouldSerialize() {
      return false;
    }

  }
}
