// Stand-in for a SharePoint server, used for tests and examples: the lists web service
// (_vti_bin/Lists.asmx) over in-memory lists, items and attachments, with CAML queries and paging.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace SharePointStandIn {
	internal sealed class SpField {
		public string Name, DisplayName, Type;
		public bool ReadOnly;
		public Guid Id = Guid.NewGuid();
		public Dictionary<string, string> Attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		/// <summary>The schema's child elements (such as Customization), kept as sent.</summary>
		public string Inner = "";
	}

	internal sealed class SpItem {
		public int Id;
		public int Version = 1;
		public Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public List<KeyValuePair<string, byte[]>> Attachments = new List<KeyValuePair<string, byte[]>>();
	}

	internal sealed class SpList {
		public Guid Id = Guid.NewGuid();
		public Guid ViewId = Guid.NewGuid();
		public string Title;
		public int NextId = 1;
		public List<SpField> Fields = new List<SpField>();
		public List<SpItem> Items = new List<SpItem>();
		public string Description = "", Created = DateTime.Now.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture), Modified;
		public int Template = 100;
		public bool Hidden;
		public List<SpContentType> ContentTypes;

		public SpField Field(string name) {
			return Fields.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
		}
		public SpItem Item(string id) {
			int n;
			return int.TryParse(id, out n) ? Items.FirstOrDefault(i => i.Id == n) : null;
		}
	}

	public sealed partial class SharePointServer {
		private const string NoList = "List does not exist.\n\nThe page you selected contains a list that does not exist.  It may have been deleted by another user.";
		private const string NoItem = "Item does not exist. It may have been deleted by another user.";
		private const string BadField = "One or more field types are not installed properly. Go to the list settings page to delete these fields.";
		private const int DefaultRowLimit = 100;
		private static readonly Regex AttachmentPath = new Regex("/Lists/([^/]+)/Attachments/(\\d+)/([^/]+)$", RegexOptions.IgnoreCase);
		private readonly List<SpList> lists = new List<SpList>();

		//seeding and reading state
		/// <summary>Creates a list; each field is "Name" or "Name:Type" (Text, Number, DateTime, Boolean). Returns the list's GUID in braces.</summary>
		public string CreateList(string title, params string[] fields) {
			lock (sync) {
				if (FindList(title) != null) {
					throw new ArgumentException("There is a list " + title + " already.");
				}
				SpList list = new SpList { Title = title };
				AddField(list, "ID:Counter", true);
				AddField(list, "Title", false);
				list.Field("Title").Attributes["Required"] = "TRUE";
				foreach (string field in fields) {
					AddField(list, field, false);
				}
				foreach (string field in new string[] { "Created:DateTime", "Modified:DateTime", "Author:User", "Editor:User", "Attachments:Attachments" }) {
					AddField(list, field, true);
				}
				lists.Add(list);
				return Braced(list.Id);
			}
		}

		/// <summary>Adds an item from alternating field names and values (Created, Modified, Author and Editor may be given too); returns its ID.</summary>
		public int AddItem(string list, params string[] namesAndValues) {
			lock (sync) {
				SpList found = Seeded(list);
				Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				for (int i = 0; i + 1 < namesAndValues.Length; i += 2) {
					SpField field = found.Field(namesAndValues[i]) ?? found.Fields.FirstOrDefault(f => f.DisplayName == namesAndValues[i]);
					values[field == null ? namesAndValues[i] : field.Name] = namesAndValues[i + 1];
				}
				try {
					return Apply(found, "New", values, true).Id;
				} catch (SoapFault e) {
					throw new ArgumentException(e.ErrorString);
				}
			}
		}

		/// <summary>Adds an attachment to an item; returns its URL.</summary>
		public string AddAttachment(string list, int itemId, string fileName, byte[] data) {
			lock (sync) {
				SpList found = Seeded(list);
				try {
					return Attach(found, found.Item(itemId.ToString()) ?? throw new ArgumentException(NoItem), fileName, data, Url);
				} catch (SoapFault e) {
					throw new ArgumentException(e.ErrorString);
				}
			}
		}

		/// <summary>The GUID (in braces) of the list's only view, "All Items".</summary>
		public string GetDefaultViewId(string list) {
			lock (sync) return Braced(Seeded(list).ViewId);
		}

		/// <summary>Copies of the list's items: internal field name to value.</summary>
		public IList<IDictionary<string, string>> GetItems(string list) {
			lock (sync) return Seeded(list).Items.Select(i => (IDictionary<string, string>)new Dictionary<string, string>(i.Values, StringComparer.OrdinalIgnoreCase)).ToList();
		}

		/// <summary>A copy of one item, or null when there is no such item.</summary>
		public IDictionary<string, string> GetItem(string list, int itemId) {
			return GetItems(list).FirstOrDefault(i => i["ID"] == itemId.ToString());
		}

		public IList<string> GetAttachmentNames(string list, int itemId) {
			lock (sync) {
				SpItem item = Seeded(list).Item(itemId.ToString());
				return item == null ? new List<string>() : item.Attachments.Select(a => a.Key).ToList();
			}
		}

		/// <summary>The bytes of an attachment, or null when there is none of that name.</summary>
		public byte[] GetAttachment(string list, int itemId, string fileName) {
			lock (sync) return AttachmentBytes(Seeded(list), itemId.ToString(), fileName);
		}

		/// <summary>The bytes behind an attachment path (.../Lists/LIST/Attachments/ID/FILE), or null.</summary>
		private byte[] AttachmentByPath(string path) {
			Match m = AttachmentPath.Match(path);
			lock (sync) return m.Success ? AttachmentBytes(FindList(m.Groups[1].Value), m.Groups[2].Value, m.Groups[3].Value) : null;
		}

		private static byte[] AttachmentBytes(SpList list, string itemId, string fileName) {
			SpItem item = list == null ? null : list.Item(itemId);
			return item == null ? null : item.Attachments.Where(a => Same(a.Key, fileName)).Select(a => a.Value).FirstOrDefault();
		}

		//SOAP
		private void RegisterLists() {
			Soap("_vti_bin/lists.asmx", Ns, "GetListItems", (method, siteUrl) => GetListItems(method, ListOf(method)));
			Soap("_vti_bin/lists.asmx", Ns, "UpdateListItems", (method, siteUrl) => UpdateListItems(method, ListOf(method)));
			Soap("_vti_bin/lists.asmx", Ns, "GetAttachmentCollection", (method, siteUrl) => {
				SpList list = ListOf(method);
				SpItem item = ItemOf(method, list);
				return "<Attachments>" + string.Concat(item.Attachments.Select(a => "<Attachment>" + Escape(AttachmentUrl(siteUrl, list, item, a.Key)) + "</Attachment>")) + "</Attachments>";
			});
			Soap("_vti_bin/lists.asmx", Ns, "AddAttachment", (method, siteUrl) => {
				SpList list = ListOf(method);
				return Escape(Attach(list, ItemOf(method, list), Required(method, "fileName"), Base64(Required(method, "attachment")), siteUrl));
			});
			Soap("_vti_bin/lists.asmx", Ns, "DeleteAttachment", (method, siteUrl) => {
				SpList list = ListOf(method);
				DeleteAttachment(list, ItemOf(method, list), Required(method, "url"));
				return null;
			});
			plainHandlers.Add((request, body, path) => {
				byte[] file = request.HttpMethod == "GET" ? AttachmentByPath(path) : null;
				return file == null ? null : new Reply { Body = file };
			});
		}

		private SpList ListOf(XmlElement method) {
			return FindList(Required(method, "listName")) ?? throw SoapFault.Server(NoList, "0x82000006");
		}

		private static SpItem ItemOf(XmlElement method, SpList list) {
			return list.Item(Required(method, "listItemID")) ?? throw SoapFault.Server(NoItem, "0x81020016");
		}

		private static string GetListItems(XmlElement method, SpList list) {
			string viewName = Text(method, "viewName");
			Guid viewId;
			// This stub knows one view per list, so any other view GUID is refused. SharePoint
			// accepts the GUID of any view the list has.
			if (viewName.Length > 0 && !(Guid.TryParse(viewName, out viewId) && viewId == list.ViewId)) {
				throw SoapFault.Server("The specified view is invalid.", "0x80070057");
			}
			XmlElement query = Inner(method, "query", "Query");
			XmlElement where = Child(query, "Where"), orderBy = Child(query, "OrderBy");
			List<KeyValuePair<SpField, bool>> order = orderBy == null ? new List<KeyValuePair<SpField, bool>>()
				: Elements(orderBy).Select(f => new KeyValuePair<SpField, bool>(FieldRef(list, f), !Same(f.GetAttribute("Ascending"), "FALSE"))).ToList();
			XmlElement viewFields = Inner(method, "viewFields", "ViewFields");
			HashSet<string> wanted = null;
			if (viewFields != null && Elements(viewFields).Any()) {
				wanted = new HashSet<string>(Elements(viewFields).Select(e => e.GetAttribute("Name")), StringComparer.OrdinalIgnoreCase);
				wanted.Add("ID");
			}
			string rowLimitText = Text(method, "rowLimit").Trim();
			int rowLimit = DefaultRowLimit;
			if (rowLimitText.Length > 0 && (!int.TryParse(rowLimitText, out rowLimit) || rowLimit < 0)) {
				throw BadQuery();
			}
			rowLimit = rowLimit == 0 ? DefaultRowLimit : rowLimit;
			XmlElement paging = Child(Inner(method, "queryOptions", "QueryOptions"), "Paging");

			List<SpItem> rows = list.Items.Where(i => where == null || Matches(list, Single(where), i)).ToList();
			rows.Sort((a, b) => CompareRows(order, a.Values, b.Values));
			int start = 0;
			string position = paging == null ? "" : paging.GetAttribute("ListItemCollectionPositionNext");
			if (position.Length > 0) {
				Dictionary<string, string> marker = ParsePosition(position);
				start = rows.TakeWhile(r => CompareRows(order, r.Values, marker) <= 0).Count();
			}
			List<SpItem> page = rows.Skip(start).Take(rowLimit).ToList();
			StringBuilder xml = new StringBuilder("<listitems xmlns:s=\"uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882\" xmlns:dt=\"uuid:C2F41010-65B3-11d1-A29F-00AA00C14882\"");
			xml.Append(" xmlns:rs=\"urn:schemas-microsoft-com:rowset\" xmlns:z=\"#RowsetSchema\" xmlns=\"" + Ns + "\"><rs:data ItemCount=\"" + page.Count + "\"");
			if (start + page.Count < rows.Count) {
				SpItem last = page[page.Count - 1];
				string next = "Paged=TRUE" + string.Concat(order.Where(k => k.Key.Name != "ID").Select(k => "&p_" + k.Key.Name + "=" + Uri.EscapeDataString(Value(last, k.Key.Name))));
				xml.Append(" ListItemCollectionPositionNext=\"" + Escape(next + "&p_ID=" + last.Id) + "\"");
			}
			xml.Append(">" + string.Concat(page.Select(i => Row(list, i, wanted, false))));
			return xml.Append("</rs:data></listitems>").ToString();
		}

		private string UpdateListItems(XmlElement method, SpList list) {
			Required(method, "updates");
			XmlElement batch = Inner(method, "updates", "Batch") ?? throw BadQuery();
			bool stopOnError = !Same(batch.GetAttribute("OnError"), "Continue");
			StringBuilder xml = new StringBuilder("<Results xmlns=\"" + Ns + "\">");
			foreach (XmlElement m in Elements(batch).Where(e => e.LocalName == "Method")) {
				string cmd = m.GetAttribute("Cmd");
				xml.Append("<Result ID=\"" + Escape(m.GetAttribute("ID") + "," + cmd) + "\">");
				try {
					Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					foreach (XmlElement field in Elements(m).Where(e => e.LocalName == "Field")) {
						values[field.GetAttribute("Name")] = field.InnerText;
					}
					SpItem item = Apply(list, cmd, values, false);
					xml.Append("<ErrorCode>0x00000000</ErrorCode><ID />" + (item == null ? "" : Row(list, item, null, true)) + "</Result>");
				} catch (SoapFault e) {
					xml.Append("<ErrorCode>" + e.ErrorCode + "</ErrorCode><ErrorText>" + Escape(e.ErrorString) + "</ErrorText></Result>");
					if (stopOnError) {
						break;
					}
				}
			}
			return xml.Append("</Results>").ToString();
		}

		private static void DeleteAttachment(SpList list, SpItem item, string url) {
			Match m = AttachmentPath.Match(Uri.UnescapeDataString(url));
			int index = !m.Success || !Same(m.Groups[1].Value, list.Title) || m.Groups[2].Value != item.Id.ToString() ? -1
				: item.Attachments.FindIndex(a => Same(a.Key, m.Groups[3].Value));
			if (index < 0) {
				throw SoapFault.Server("The system cannot find the file specified.", "0x80070002");
			}
			item.Attachments.RemoveAt(index);
		}

		//state changes
		/// <summary>Applies one New, Update or Delete; seeding may also set Created, Modified, Author and Editor.</summary>
		private SpItem Apply(SpList list, string cmd, Dictionary<string, string> values, bool seeding) {
			string id;
			SpItem item = cmd == "New" ? new SpItem() : values.TryGetValue("ID", out id) ? list.Item(id) : null;
			if (cmd != "New" && cmd != "Update" && cmd != "Delete") {
				throw SoapFault.Server("The parameter is incorrect.", "0x80070057");
			} else if (item == null) {
				throw SoapFault.Server(NoItem, "0x81020016");
			} else if (cmd == "Delete") {
				// The item is removed outright here. SharePoint moves a deleted item to the
				// recycle bin when the site has one turned on.
				list.Items.Remove(item);
				return null;
			}
			Dictionary<string, string> normalized = new Dictionary<string, string>();
			foreach (KeyValuePair<string, string> pair in values) {
				SpField field = list.Field(pair.Key);
				// The stub accepts owshiddenversion and then ignores it. SharePoint compares it
				// with the item's current version and rejects an update that carries a stale one.
				if (field == null && !Same(pair.Key, "owshiddenversion")) {
					throw SoapFault.Server(BadField, "0x81020014");
				}
				if (field == null || (field.ReadOnly && !(seeding && field.Type != "Counter" && field.Type != "Attachments"))) {
					continue;
				}
				normalized[field.Name] = Normalize(field, pair.Value)
					?? throw SoapFault.Server("The operation failed because an unexpected error occurred. (Result Code: 0x80020005)", "0x80020005");
			}
			string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			if (cmd == "New") {
				item.Id = list.NextId++;
				item.Values["ID"] = item.Id.ToString();
				item.Values["Created"] = now;
				// The user lookup ID is always 1 in this stub. SharePoint records the ID that the
				// editing user has in the site.
				item.Values["Author"] = "1;#" + user;
				list.Items.Add(item);
			} else {
				item.Version++;
			}
			item.Values["Modified"] = now;
			item.Values["Editor"] = "1;#" + user;
			foreach (KeyValuePair<string, string> pair in normalized) {
				item.Values[pair.Key] = pair.Value;
			}
			return item;
		}

		private static string Attach(SpList list, SpItem item, string fileName, byte[] data, string siteUrl) {
			if (data.Length == 0 || fileName.IndexOfAny("\\/:*?\"<>|#{}%~&".ToCharArray()) >= 0 || fileName.StartsWith(".") || fileName.EndsWith(".")) {
				throw SoapFault.Server("The file name is invalid or the file is empty. A file name cannot contain any of the following characters: \\ / : * ? \" < > | # { } % ~ &", "0x81020073");
			}
			if (item.Attachments.Any(a => Same(a.Key, fileName))) {
				throw SoapFault.Server("The specified name is already in use.", "0x81020067");
			}
			item.Attachments.Add(new KeyValuePair<string, byte[]>(fileName, data));
			return AttachmentUrl(siteUrl, list, item, fileName);
		}

		//CAML
		private static bool Matches(SpList list, XmlElement condition, SpItem item) {
			List<XmlElement> parts = Elements(condition).ToList();
			string op = condition.LocalName;
			if (op == "And" || op == "Or") {
				if (parts.Count != 2) {
					throw BadQuery();
				}
				return op == "And" ? Matches(list, parts[0], item) && Matches(list, parts[1], item) : Matches(list, parts[0], item) || Matches(list, parts[1], item);
			} else if (op == "IsNull" || op == "IsNotNull") {
				return (Value(item, FieldRef(list, Single(condition)).Name).Length == 0) == (op == "IsNull");
			}
			XmlElement valueElement = parts.FirstOrDefault(e => e.LocalName == "Value") ?? throw BadQuery();
			SpField field = FieldRef(list, parts.FirstOrDefault(e => e.LocalName == "FieldRef") ?? throw BadQuery());
			string actual = Value(item, field.Name);
			string wanted = Normalize(field, valueElement.InnerText) ?? valueElement.InnerText;
			int c = CompareValues(field, actual, wanted);
			bool bothSet = actual.Length > 0 && wanted.Length > 0;
			switch (op) {
				case "Contains": return actual.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0;
				case "BeginsWith": return actual.StartsWith(wanted, StringComparison.OrdinalIgnoreCase);
				case "Neq": return c != 0;
				case "Eq": return bothSet && c == 0;
				case "Gt": return bothSet && c > 0;
				case "Lt": return bothSet && c < 0;
				case "Geq": return bothSet && c >= 0;
				case "Leq": return bothSet && c <= 0;
			}
			// Any other CAML operator ends in this fault in the stub, including In and Includes,
			// which SharePoint accepts.
			throw BadQuery();
		}

		/// <summary>Orders rows by the OrderBy fields, then by ID; the same order places a paging marker.</summary>
		private static int CompareRows(List<KeyValuePair<SpField, bool>> order, Dictionary<string, string> a, Dictionary<string, string> b) {
			foreach (KeyValuePair<SpField, bool> key in order) {
				int c = CompareValues(key.Key, Get(a, key.Key.Name), Get(b, key.Key.Name));
				if (c != 0) {
					return key.Value ? c : -c;
				}
			}
			return int.Parse(Get(a, "ID")).CompareTo(int.Parse(Get(b, "ID")));
		}

		private static int CompareValues(SpField field, string a, string b) {
			double x, y;
			DateTime s, t;
			if (a.Length == 0 || b.Length == 0) {
				return a.Length.CompareTo(b.Length);
			} else if ((field.Type == "Number" || field.Type == "Counter") && double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out x) && double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out y)) {
				return x.CompareTo(y);
			} else if (field.Type == "DateTime" && DateTime.TryParse(a, CultureInfo.InvariantCulture, DateTimeStyles.None, out s) && DateTime.TryParse(b, CultureInfo.InvariantCulture, DateTimeStyles.None, out t)) {
				return s.CompareTo(t);
			}
			return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>Reads a position such as "Paged=TRUE&amp;p_Title=b&amp;p_ID=2" into field values.</summary>
		private static Dictionary<string, string> ParsePosition(string position) {
			Dictionary<string, string> marker = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string pair in position.Split('&')) {
				int eq = pair.IndexOf('=');
				marker[eq < 0 ? pair : pair.Substring(0, eq)] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
			}
			int id;
			if (!Same(Get(marker, "Paged"), "TRUE") || !int.TryParse(Get(marker, "p_ID"), out id)) {
				throw BadQuery();
			}
			return marker.Where(p => p.Key.StartsWith("p_")).ToDictionary(p => p.Key.Substring(2), p => p.Value, StringComparer.OrdinalIgnoreCase);
		}

		private static SpField FieldRef(SpList list, XmlElement fieldRef) {
			return (fieldRef.LocalName == "FieldRef" ? list.Field(fieldRef.GetAttribute("Name")) : null) ?? throw SoapFault.Server(BadField, "0x81020014");
		}

		private static SoapFault BadQuery() {
			return SoapFault.Server("Cannot complete this action.\n\nPlease try again.", "0x80004005");
		}

		//helpers
		private static string Row(SpList list, SpItem item, HashSet<string> wanted, bool declare) {
			StringBuilder xml = new StringBuilder("<z:row");
			foreach (SpField field in list.Fields.Where(f => (wanted == null || wanted.Contains(f.Name)) && Value(item, f.Name).Length > 0)) {
				xml.Append(" ows_" + field.Name + "=\"" + Escape(Value(item, field.Name)) + "\"");
			}
			xml.Append(" ows_owshiddenversion=\"" + item.Version + "\" ows_FileRef=\"" + item.Id + ";#Lists/" + Escape(list.Title) + "/" + item.Id + "_.000\"");
			return xml.Append(declare ? " xmlns:z=\"#RowsetSchema\" />" : " />").ToString();
		}

		private static IEnumerable<XmlElement> Elements(XmlNode node) {
			return node.ChildNodes.OfType<XmlElement>();
		}

		private static XmlElement Child(XmlElement parent, string name) {
			return parent == null ? null : Elements(parent).FirstOrDefault(e => e.LocalName == name);
		}

		private static XmlElement Single(XmlElement parent) {
			List<XmlElement> children = Elements(parent).ToList();
			return children.Count == 1 ? children[0] : throw BadQuery();
		}

		/// <summary>A parameter of the operation, in the operation's own namespace, or null.</summary>
		private static XmlElement Parameter(XmlElement method, string name) {
			return Elements(method).FirstOrDefault(e => e.LocalName == name && e.NamespaceURI == method.NamespaceURI);
		}

		private static string Text(XmlElement method, string name) {
			XmlElement parameter = Parameter(method, name);
			return parameter == null ? "" : parameter.InnerText;
		}

		private static string Required(XmlElement method, string name) {
			string text = Text(method, name);
			return text.Length > 0 ? text : throw SoapFault.Server("Parameter " + name + " is missing or invalid.", "0x82000000");
		}

		/// <summary>The wrapper element (Query, ViewFields, ...) inside a parameter; a parameter holding another element is refused.</summary>
		private static XmlElement Inner(XmlElement method, string name, string wrapper) {
			XmlElement parameter = Parameter(method, name);
			XmlElement inner = parameter == null ? null : Elements(parameter).FirstOrDefault();
			return inner == null || inner.LocalName == wrapper ? inner : throw BadQuery();
		}

		private static byte[] Base64(string text) {
			try {
				return Convert.FromBase64String(text);
			} catch (FormatException) {
				throw SoapFault.Client("Server was unable to read request. ---> There is an error in XML document. ---> Invalid character in a Base-64 string.");
			}
		}

		private SpList FindList(string name) {
			Guid id;
			return Guid.TryParse(name, out id) ? lists.FirstOrDefault(l => l.Id == id) : lists.FirstOrDefault(l => Same(l.Title, name));
		}

		private SpList Seeded(string name) {
			return FindList(name) ?? throw new ArgumentException("There is no list " + name + ".");
		}

		private static void AddField(SpList list, string spec, bool readOnly) {
			int colon = spec.IndexOf(':');
			SpField field = new SpField { DisplayName = colon < 0 ? spec : spec.Substring(0, colon), Type = colon < 0 ? "Text" : spec.Substring(colon + 1), ReadOnly = readOnly };
			field.Name = Regex.Replace(field.DisplayName, "[^A-Za-z0-9_]", c => "_x" + ((int)c.Value[0]).ToString("x4") + "_");
			if (list.Field(field.Name) != null) {
				throw new ArgumentException("The list has a field " + field.DisplayName + " already.");
			}
			list.Fields.Add(field);
		}

		/// <summary>The value as stored for the field's type, or null when it is not one.</summary>
		private static string Normalize(SpField field, string value) {
			double number;
			DateTime time;
			if (value.Length == 0) {
				return value;
			} else if (field.Type == "Number" || field.Type == "Counter") {
				return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number.ToString(CultureInfo.InvariantCulture) : null;
			} else if (field.Type == "DateTime") {
				return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out time) ? time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : null;
			} else if (field.Type == "Boolean") {
				return Same(value, "1") || Same(value, "TRUE") ? "1" : Same(value, "0") || Same(value, "FALSE") ? "0" : null;
			}
			return value;
		}

		private static string Value(SpItem item, string field) {
			return field == "Attachments" ? (item.Attachments.Count > 0 ? "1" : "0") : Get(item.Values, field);
		}

		private static string Get(Dictionary<string, string> values, string key) {
			string value;
			return values.TryGetValue(key, out value) ? value : "";
		}

		private static string AttachmentUrl(string siteUrl, SpList list, SpItem item, string fileName) {
			return siteUrl + "Lists/" + list.Title + "/Attachments/" + item.Id + "/" + fileName;
		}

		private static string Braced(Guid id) {
			return "{" + id.ToString().ToUpperInvariant() + "}";
		}

		private static bool Same(string a, string b) {
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		internal static string Escape(string text) {
			return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("\r", "&#13;").Replace("\n", "&#10;").Replace("\t", "&#9;");
		}
	}
}
