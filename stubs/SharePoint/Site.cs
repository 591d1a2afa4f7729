// Stand-in for a SharePoint server, used for tests and examples: the list-level operations of the lists web
// service (_vti_bin/Lists.asmx: list collection, list schemas and columns, list content types) and the webs web
// service (_vti_bin/Webs.asmx: sub-sites, list templates, site columns, site content types), over the same
// in-memory lists as Lists.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace SharePointStandIn {
	internal sealed class SpContentType {
		public string Id, Name, Group, Description = "";
		public int Version;
		/// <summary>Site columns for a site content type, the list's own fields for a list content type.</summary>
		public List<SpField> Fields = new List<SpField>();
	}

	internal sealed class SpTemplate {
		public int Type, BaseType;
		public string Name, DisplayName, Description, ContentType;
	}

	public sealed partial class SharePointServer {
		private const string NoContentType = "Value does not fall within the expected range.";
		private const string TitleInUse = "A list, survey, discussion board, or document library with the specified title already exists in this Web site.  Please choose another title.";
		/// <summary>
		/// Only these six templates exist in this stub, while SharePoint offers many more, so
		/// AddList with any other template ID is refused.
		/// </summary>
		private static readonly SpTemplate[] SiteTemplates = {
			new SpTemplate { Type = 100, BaseType = 0, Name = "custlist", DisplayName = "Custom List", ContentType = "0x01", Description = "Create a custom list when you want to specify your own columns." },
			new SpTemplate { Type = 101, BaseType = 1, Name = "doclib", DisplayName = "Document Library", ContentType = "0x0101", Description = "Create a document library when you have a collection of documents or other files that you want to share." },
			new SpTemplate { Type = 103, BaseType = 0, Name = "links", DisplayName = "Links", ContentType = "0x0105", Description = "Create a links list when you have links to Web pages or other resources that you want to share." },
			new SpTemplate { Type = 104, BaseType = 0, Name = "announce", DisplayName = "Announcements", ContentType = "0x0104", Description = "Create an announcements list when you want a place to share news, status or other short bits of information." },
			new SpTemplate { Type = 106, BaseType = 0, Name = "events", DisplayName = "Calendar", ContentType = "0x0102", Description = "Create a calendar when you want a calendar-based view of upcoming meetings, deadlines, and other important events." },
			new SpTemplate { Type = 107, BaseType = 0, Name = "tasks", DisplayName = "Tasks", ContentType = "0x0108", Description = "Create a tasks list when you want to track a list of work items that you or your team needs to complete." },
		};
		/// <summary>The fields every list has from its base type; they cannot be deleted.</summary>
		private static readonly HashSet<string> BaseFields = new HashSet<string>(new[] { "ID", "Title", "Created", "Modified", "Author", "Editor", "Attachments", "FileLeafRef" }, StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Field types outside this set are refused here, while SharePoint also accepts custom
		/// field types installed on the farm.
		/// </summary>
		private static readonly HashSet<string> FieldTypes = new HashSet<string>(new[] { "Text", "Note", "Number", "Currency", "Integer", "DateTime", "Boolean", "Choice",
			"MultiChoice", "User", "UserMulti", "URL", "Lookup", "LookupMulti", "Counter", "Computed", "Calculated", "Guid", "File", "Attachments", "TaxonomyFieldType" });
		/// <summary>Schema attributes kept outside SpField.Attributes, or computed on output.</summary>
		private static readonly HashSet<string> FixedAttributes = new HashSet<string>(new[] { "ID", "Name", "StaticName", "DisplayName", "Type", "ReadOnly", "ColName", "FromBaseType", "PrimaryKey", "SourceID" }, StringComparer.OrdinalIgnoreCase);
		private readonly List<SpField> siteColumns = new List<SpField>();
		private readonly List<SpContentType> contentTypes = new List<SpContentType>();
		/// <summary>Sub-sites: path below the server root (e.g. "team/docs") and title.</summary>
		private readonly List<KeyValuePair<string, string>> webs = new List<KeyValuePair<string, string>>();

		//seeding and reading state
		/// <summary>Adds a sub-site at a path below the server root ("team", "team/docs").</summary>
		public void AddSubSite(string path, string title) {
			lock (sync) webs.Add(new KeyValuePair<string, string>(path.Trim('/'), title));
		}

		/// <summary>Creates a list from a template (100 custom list, 101 document library, 103, 104, 106, 107); returns its GUID in braces.</summary>
		public string AddList(string title, int template, string description, bool hidden) {
			lock (sync) {
				try {
					SpList list = NewList(title, template, description);
					list.Hidden = hidden;
					return Braced(list.Id);
				} catch (SoapFault e) {
					throw new ArgumentException(e.ErrorString);
				}
			}
		}

		/// <summary>The titles of the site's lists and libraries.</summary>
		public IList<string> GetListTitles() {
			lock (sync) return lists.Select(l => l.Title).ToList();
		}

		/// <summary>The attributes of a list as GetList describes it (Title, Description, Hidden, ServerTemplate...).</summary>
		public IDictionary<string, string> GetListProperties(string list) {
			lock (sync) return AttributesOf(ListSchema(Seeded(list), Url, "List", false));
		}

		/// <summary>The internal names of a list's fields, or of the site columns when list is null.</summary>
		public IList<string> GetFieldNames(string list) {
			lock (sync) return (list == null ? siteColumns : Seeded(list).Fields).Select(f => f.Name).ToList();
		}

		/// <summary>The schema attributes of a list's field (a site column when list is null), or null when there is none.</summary>
		public IDictionary<string, string> GetField(string list, string field) {
			lock (sync) {
				SpList found = list == null ? null : Seeded(list);
				SpField f = (found == null ? siteColumns : found.Fields).FirstOrDefault(c => Same(c.Name, field));
				return f == null ? null : AttributesOf(FieldSchema(found, f));
			}
		}

		/// <summary>The names of a list's content types, or of the site content types when list is null.</summary>
		public IList<string> GetContentTypeNames(string list) {
			lock (sync) return (list == null ? contentTypes : ListTypes(Seeded(list))).Select(c => c.Name).ToList();
		}

		/// <summary>The field names of a content type, found by name in a list (or in the site when list is null).</summary>
		public IList<string> GetContentTypeFields(string list, string contentType) {
			lock (sync) {
				SpContentType found = (list == null ? contentTypes : ListTypes(Seeded(list))).FirstOrDefault(c => Same(c.Name, contentType));
				return found == null ? null : found.Fields.Select(f => f.Name).ToList();
			}
		}

		private static IDictionary<string, string> AttributesOf(string xml) {
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			return doc.DocumentElement.Attributes.Cast<XmlAttribute>().ToDictionary(a => a.Name, a => a.Value);
		}

		//SOAP
		private void RegisterSite() {
			SeedSite();
			Soap("_vti_bin/lists.asmx", Ns, "GetListCollection", (method, siteUrl) =>
				"<Lists xmlns=\"" + Ns + "\">" + string.Concat(lists.Select(l => ListSchema(l, siteUrl, "List", false))) + "</Lists>");
			Soap("_vti_bin/lists.asmx", Ns, "GetList", (method, siteUrl) => ListSchema(ListOf(method), siteUrl, "List", true));
			Soap("_vti_bin/lists.asmx", Ns, "AddList", (method, siteUrl) => {
				int template;
				if (!int.TryParse(Required(method, "templateID"), NumberStyles.Integer, CultureInfo.InvariantCulture, out template)) {
					throw BadQuery();
				}
				return ListSchema(NewList(Required(method, "listName"), template, Text(method, "description")), siteUrl, "List", true);
			});
			Soap("_vti_bin/lists.asmx", Ns, "DeleteList", (method, siteUrl) => {
				lists.Remove(ListOf(method));
				return null;
			});
			Soap("_vti_bin/lists.asmx", Ns, "UpdateList", (method, siteUrl) => {
				SpList list = ListOf(method);
				XmlElement properties = Inner(method, "listProperties", "List");
				if (properties != null) {
					SetListProperties(list, properties);
				}
				string results = FieldChanges(method, list, list.Fields);
				return "<Results xmlns=\"" + Ns + "\">" + results + ListSchema(list, siteUrl, "ListProperties", false) + "</Results>";
			});
			Soap("_vti_bin/lists.asmx", Ns, "GetListContentTypes", (method, siteUrl) => {
				SpList list = ListOf(method);
				return "<ContentTypes xmlns=\"" + Ns + "\">" + string.Concat(ListTypes(list).Select(c => ContentTypeXml(list, c, ListRootUrl(list, siteUrl), false))) + "</ContentTypes>";
			});
			Soap("_vti_bin/lists.asmx", Ns, "GetListContentType", (method, siteUrl) => {
				SpList list = ListOf(method);
				return ContentTypeXml(list, ContentTypeOf(ListTypes(list), method), ListRootUrl(list, siteUrl), true);
			});
			Soap("_vti_bin/lists.asmx", Ns, "ApplyContentTypeToList", (method, siteUrl) => {
				SpList list = ListOf(method);
				SpContentType parent = ContentTypeOf(contentTypes, method);
				if (ListTypes(list).Any(c => c.Id.Length == parent.Id.Length + 34 && c.Id.StartsWith(parent.Id, StringComparison.OrdinalIgnoreCase))) {
					throw SoapFault.Server("A duplicate content type \"" + parent.Name + "\" was found.", "0x81020070");
				}
				list.ContentTypes.Add(Derive(parent, parent.Name, parent.Fields.Select(f => ListField(list, f))));
				return "<Success />";
			});
			Soap("_vti_bin/lists.asmx", Ns, "UpdateContentType", (method, siteUrl) => {
				SpList list = ListOf(method);
				return ChangeContentType(method, ContentTypeOf(ListTypes(list), method), f => {
					SpField found = FindField(list.Fields, f) ?? FindField(siteColumns, f);
					return found == null ? null : ListField(list, found);
				});
			});
			Soap("_vti_bin/lists.asmx", Ns, "DeleteContentType", (method, siteUrl) => {
				SpList list = ListOf(method);
				ListTypes(list).Remove(ContentTypeOf(ListTypes(list), method));
				return "<Success />";
			});

			Soap("_vti_bin/webs.asmx", Ns, "GetWebCollection", (method, siteUrl) => {
				Uri site = new Uri(siteUrl);
				string path = site.AbsolutePath.Trim('/'), root = site.GetLeftPart(UriPartial.Authority) + "/";
				return "<Webs xmlns=\"" + Ns + "\">" + string.Concat(webs.Where(w => w.Key.LastIndexOf('/') < 0 ? path.Length == 0 : w.Key.Substring(0, w.Key.LastIndexOf('/')) == path)
					.Select(w => "<Web Title=\"" + Escape(w.Value) + "\" Url=\"" + Escape(root + w.Key) + "\" />")) + "</Webs>";
			});
			Soap("_vti_bin/webs.asmx", Ns, "GetListTemplates", (method, siteUrl) => "<ListTemplates xmlns=\"" + Ns + "\">" + string.Concat(SiteTemplates.Select(t => "<ListTemplate Name=\""
				+ t.Name + "\" DisplayName=\"" + Escape(t.DisplayName) + "\" Type=\"" + t.Type + "\" BaseType=\"" + t.BaseType + "\" Unique=\"FALSE\" Hidden=\"FALSE\" Description=\""
				+ Escape(t.Description) + "\" />")) + "</ListTemplates>");
			Soap("_vti_bin/webs.asmx", Ns, "GetColumns", (method, siteUrl) => "<Fields xmlns=\"" + Ns + "\">" + string.Concat(siteColumns.Select(f => FieldSchema(null, f))) + "</Fields>");
			Soap("_vti_bin/webs.asmx", Ns, "UpdateColumns", (method, siteUrl) => "<Results xmlns=\"" + Ns + "\">" + FieldChanges(method, null, siteColumns) + "</Results>");
			Soap("_vti_bin/webs.asmx", Ns, "GetContentTypes", (method, siteUrl) =>
				"<ContentTypes xmlns=\"" + Ns + "\">" + string.Concat(contentTypes.Select(c => ContentTypeXml(null, c, siteUrl, false))) + "</ContentTypes>");
			Soap("_vti_bin/webs.asmx", Ns, "GetContentType", (method, siteUrl) => ContentTypeXml(null, ContentTypeOf(contentTypes, method), siteUrl, true));
			Soap("_vti_bin/webs.asmx", Ns, "CreateContentType", (method, siteUrl) => {
				SpContentType parent = contentTypes.FirstOrDefault(c => Same(c.Id, Required(method, "parentType"))) ?? throw SoapFault.Server(NoContentType, "0x80070057");
				string name = Required(method, "displayName");
				if (contentTypes.Any(c => Same(c.Name, name))) {
					throw SoapFault.Server("A duplicate content type \"" + name + "\" was found.", "0x81020070");
				}
				List<SpField> added = FieldSpecs(method, "newFields").Select(m => FindField(siteColumns, m.Value) ?? throw MissingColumn(m.Value)).ToList();
				SpContentType created = Derive(parent, name, parent.Fields.Concat(added).Distinct());
				created.Group = "Custom Content Types";
				XmlElement properties = Inner(method, "contentTypeProperties", "ContentType");
				if (properties != null) {
					SetContentTypeProperties(created, properties);
				}
				contentTypes.Add(created);
				return created.Id;
			});
			Soap("_vti_bin/webs.asmx", Ns, "UpdateContentType", (method, siteUrl) => ChangeContentType(method, ContentTypeOf(contentTypes, method), f => FindField(siteColumns, f)));
			Soap("_vti_bin/webs.asmx", Ns, "DeleteContentType", (method, siteUrl) => {
				SpContentType found = ContentTypeOf(contentTypes, method);
				if (contentTypes.Concat(lists.SelectMany(l => ListTypes(l))).Any(c => c != found && c.Id.StartsWith(found.Id, StringComparison.OrdinalIgnoreCase))) {
					throw SoapFault.Server("Content type is still in use.", "0x81020071");
				}
				contentTypes.Remove(found);
				return "<Success />";
			});
		}

		/// <summary>The site columns and content types of a new team site, a small set of the real ones.</summary>
		private void SeedSite() {
			foreach (string spec in new[] { "Title|Title|Text", "FileLeafRef|Name|File", "URL|URL|URL", "Comments|Comments|Note", "Body|Body|Note", "Expires|Expires|DateTime",
				"Location|Location|Text", "EventDate|Start Time|DateTime", "EndDate|End Time|DateTime", "Priority|Priority|Choice", "Status|Status|Choice",
				"StartDate|Start Date|DateTime", "DueDate|Due Date|DateTime", "PercentComplete|% Complete|Number" }) {
				string[] parts = spec.Split('|');
				SpField column = new SpField { Name = parts[0], DisplayName = parts[1], Type = parts[2] };
				column.Attributes["Group"] = parts[0] == "Priority" || parts[0] == "Status" || parts[0].EndsWith("Date") || parts[0] == "PercentComplete" ? "Core Task and Issue Columns" : "Base Columns";
				siteColumns.Add(column);
			}
			foreach (string spec in new[] { "0x01|Item|List Content Types|Create a new list item.|Title",
				"0x0101|Document|Document Content Types|Create a new document.|FileLeafRef,Title",
				"0x0102|Event|List Content Types|Create a new meeting, deadline or other event.|Title,Location,EventDate,EndDate",
				"0x0104|Announcement|List Content Types|Create a new news item, status or other short piece of information.|Title,Body,Expires",
				"0x0105|Link|List Content Types|Create a new link to a Web page or other resource.|URL,Comments",
				"0x0108|Task|List Content Types|Track a work item that you or your team needs to complete.|Title,Priority,Status,StartDate,DueDate,PercentComplete" }) {
				string[] parts = spec.Split('|');
				contentTypes.Add(new SpContentType { Id = parts[0], Name = parts[1], Group = parts[2], Description = parts[3],
					Fields = parts[4].Split(',').Select(n => siteColumns.First(c => c.Name == n)).ToList() });
			}
		}

		//lists
		private SpList NewList(string title, int template, string description) {
			SpTemplate found = SiteTemplates.FirstOrDefault(t => t.Type == template) ?? throw BadQuery();
			if (FindList(title) != null) {
				throw SoapFault.Server(TitleInUse, "0x81020012");
			}
			SpList list = FindList(CreateList(title));
			list.Template = template;
			list.Description = description;
			SpContentType type = contentTypes.FirstOrDefault(c => c.Id == found.ContentType);
			foreach (SpField column in type == null ? new List<SpField>() : type.Fields) {
				if (list.Field(column.Name) == null) {
					list.Fields.Insert(2, CopyColumn(column));
				}
			}
			return list;
		}

		private void SetListProperties(SpList list, XmlElement properties) {
			// Only Title, Description and Hidden are applied here. Other list properties that
			// SharePoint would set, such as EnableVersioning, are ignored without error.
			foreach (XmlAttribute property in properties.Attributes) {
				if (property.Name == "Title") {
					if (property.Value.Length == 0) {
						throw SoapFault.Server("Parameter Title is missing or invalid.", "0x82000000");
					} else if (lists.Any(l => l != list && Same(l.Title, property.Value))) {
						throw SoapFault.Server(TitleInUse, "0x81020012");
					}
					list.Title = property.Value;
				} else if (property.Name == "Description") {
					list.Description = property.Value;
				} else if (property.Name == "Hidden") {
					list.Hidden = Same(property.Value, "TRUE") || property.Value == "1";
				}
			}
			list.Modified = DateTime.Now.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture);
		}

		/// <summary>The list's server-relative URL ("/site/Lists/Tasks", "/site/Shared Documents").</summary>
		private static string ListRootPath(SpList list, string siteUrl) {
			return new Uri(siteUrl).AbsolutePath + (ListBaseType(list) == 1 ? "" : "Lists/") + list.Title;
		}

		private static string ListRootUrl(SpList list, string siteUrl) {
			return new Uri(siteUrl).GetLeftPart(UriPartial.Authority) + ListRootPath(list, siteUrl);
		}

		private static int ListBaseType(SpList list) {
			SpTemplate template = SiteTemplates.FirstOrDefault(t => t.Type == list.Template);
			return template == null ? 0 : template.BaseType;
		}

		private static string ListSchema(SpList list, string siteUrl, string element, bool withFields) {
			string path = ListRootPath(list, siteUrl);
			StringBuilder xml = new StringBuilder("<" + element + " DocTemplateUrl=\"\" DefaultViewUrl=\"" + Escape(path + (ListBaseType(list) == 1 ? "/Forms" : "") + "/AllItems.aspx"));
			xml.Append("\" ID=\"" + Braced(list.Id) + "\" Title=\"" + Escape(list.Title) + "\" Description=\"" + Escape(list.Description) + "\" ImageUrl=\"/_layouts/images/"
				+ (ListBaseType(list) == 1 ? "itdl.gif" : "itgen.gif") + "\" Name=\"" + Braced(list.Id) + "\" BaseType=\"" + ListBaseType(list) + "\" ServerTemplate=\"" + list.Template);
			xml.Append("\" Created=\"" + list.Created + "\" Modified=\"" + (list.Modified ?? list.Created) + "\" ItemCount=\"" + list.Items.Count + "\" RootFolder=\"" + Escape(path));
			xml.Append("\" WebFullUrl=\"" + Escape(new Uri(siteUrl).AbsolutePath == "/" ? "/" : new Uri(siteUrl).AbsolutePath.TrimEnd('/')) + "\" EnableAttachments=\"" + (ListBaseType(list) == 1 ? "False" : "True") + "\" Hidden=\"" + (list.Hidden ? "True" : "False") + "\"");
			if (!withFields) {
				return xml.Append(" />").ToString();
			}
			return xml.Append("><Fields>" + string.Concat(list.Fields.Select(f => FieldSchema(list, f))) + "</Fields></" + element + ">").ToString();
		}

		//fields
		/// <summary>A field's schema; list is null for a site column.</summary>
		private static string FieldSchema(SpList list, SpField field) {
			StringBuilder xml = new StringBuilder("<Field ID=\"" + Braced(field.Id) + "\" Name=\"" + Escape(field.Name) + "\" StaticName=\"" + Escape(field.Name)
				+ "\" DisplayName=\"" + Escape(field.DisplayName) + "\" Type=\"" + Escape(field.Type) + "\"");
			if (list != null) {
				xml.Append(" ColName=\"" + ColName(list, field) + "\"");
			}
			if (field.ReadOnly) {
				xml.Append(" ReadOnly=\"TRUE\"");
			}
			if (list != null && BaseFields.Contains(field.Name)) {
				xml.Append(" FromBaseType=\"TRUE\"");
			}
			if (field.Name == "ID") {
				xml.Append(" PrimaryKey=\"TRUE\"");
			}
			if (field.Type == "Text" && !field.Attributes.ContainsKey("MaxLength")) {
				xml.Append(" MaxLength=\"255\"");
			}
			foreach (KeyValuePair<string, string> attribute in field.Attributes.Where(a => !FixedAttributes.Contains(a.Key))) {
				xml.Append(" " + attribute.Key + "=\"" + Escape(attribute.Value) + "\"");
			}
			return xml.Append(field.Inner.Length > 0 ? ">" + field.Inner + "</Field>" : " />").ToString();
		}

		/// <summary>The field's column in the list's table, given on first use and kept.</summary>
		private static string ColName(SpList list, SpField field) {
			string name;
			if (!field.Attributes.TryGetValue("ColName", out name)) {
				string prefix = field.Name == "Title" ? "nvarchar" : BaseFields.Contains(field.Name) ? "tp_" + field.Name
					: field.Type == "Note" ? "ntext" : field.Type == "Number" || field.Type == "Currency" ? "float" : field.Type == "DateTime" ? "datetime"
					: field.Type == "Boolean" ? "bit" : field.Type == "User" || field.Type == "Lookup" || field.Type == "Integer" ? "int" : "nvarchar";
				if (!prefix.StartsWith("tp_")) {
					int n = 1;
					while (list.Fields.Any(f => f.Attributes.ContainsKey("ColName") && f.Attributes["ColName"] == prefix + n)) {
						n++;
					}
					prefix += n;
				}
				field.Attributes["ColName"] = prefix;
			}
			return field.Attributes["ColName"];
		}

		private static SpField CopyColumn(SpField column) {
			SpField copy = new SpField { Id = column.Id, Name = column.Name, DisplayName = column.DisplayName, Type = column.Type, ReadOnly = column.ReadOnly };
			foreach (KeyValuePair<string, string> attribute in column.Attributes.Where(a => !Same(a.Key, "Group") && !Same(a.Key, "ColName"))) {
				copy.Attributes[attribute.Key] = attribute.Value;
			}
			return copy;
		}

		/// <summary>The list's field for a column, added to the list from the site column when it has none.</summary>
		private static SpField ListField(SpList list, SpField column) {
			SpField found = list.Fields.FirstOrDefault(f => f == column) ?? list.Field(column.Name);
			if (found == null) {
				list.Fields.Add(found = CopyColumn(column));
			}
			return found;
		}

		/// <summary>A field named by a request's Field element, by its ID or its Name.</summary>
		private static SpField FindField(List<SpField> fields, XmlElement spec) {
			Guid id;
			if (Guid.TryParse(spec.GetAttribute("ID"), out id)) {
				return fields.FirstOrDefault(f => f.Id == id);
			}
			return fields.FirstOrDefault(f => Same(f.Name, spec.GetAttribute("Name")));
		}

		private static SoapFault MissingColumn(XmlElement spec) {
			string name = spec.GetAttribute("Name").Length > 0 ? spec.GetAttribute("Name") : spec.GetAttribute("ID");
			return SoapFault.Server("Column '" + name + "' does not exist. It may have been deleted by another user.", "0x80070057");
		}

		/// <summary>The Method ID and Field element of each &lt;Fields&gt;&lt;Method ID="n"&gt;&lt;Field .../&gt;&lt;/Method&gt;... of a parameter.</summary>
		private static List<KeyValuePair<string, XmlElement>> FieldSpecs(XmlElement method, string parameter) {
			XmlElement fields = Inner(method, parameter, "Fields");
			return fields == null ? new List<KeyValuePair<string, XmlElement>>() : Elements(fields).Where(m => m.LocalName == "Method")
				.Select(m => new KeyValuePair<string, XmlElement>(m.GetAttribute("ID"), Child(m, "Field") ?? throw BadQuery())).ToList();
		}

		/// <summary>Applies newFields, updateFields and deleteFields to a list's fields (or the site columns when list is null); one result per Method.</summary>
		private string FieldChanges(XmlElement method, SpList list, List<SpField> fields) {
			StringBuilder xml = new StringBuilder();
			foreach (string change in new[] { "New", "Update", "Delete" }) {
				xml.Append("<" + change + "Fields>");
				foreach (KeyValuePair<string, XmlElement> spec in FieldSpecs(method, change.ToLowerInvariant() + "Fields")) {
					xml.Append("<Method ID=\"" + Escape(spec.Key) + "\">");
					try {
						SpField changed = ChangeField(list, fields, change, spec.Value);
						xml.Append("<ErrorCode>0x00000000</ErrorCode>" + (changed == null ? "" : FieldSchema(list, changed)));
					} catch (SoapFault e) {
						xml.Append("<ErrorCode>" + e.ErrorCode + "</ErrorCode><ErrorText>" + Escape(e.ErrorString) + "</ErrorText>");
					}
					xml.Append("</Method>");
				}
				xml.Append("</" + change + "Fields>");
			}
			return xml.ToString();
		}

		private SpField ChangeField(SpList list, List<SpField> fields, string change, XmlElement spec) {
			string type = spec.GetAttribute("Type");
			if (type.Length > 0 && !FieldTypes.Contains(type)) {
				throw SoapFault.Server("Field type " + type + " is not installed properly. Go to the list settings page to delete this field.", "0x81020014");
			}
			SpField field;
			if (change == "New") {
				string name = spec.GetAttribute("Name").Length > 0 ? spec.GetAttribute("Name") : spec.GetAttribute("DisplayName");
				// Internal names are not cut to 32 characters here, unlike SharePoint, which
				// truncates longer ones.
				string internalName = Regex.Replace(name, "[^A-Za-z0-9_]", c => "_x" + ((int)c.Value[0]).ToString("x4") + "_");
				string displayName = spec.GetAttribute("DisplayName").Length > 0 ? spec.GetAttribute("DisplayName") : name;
				if (name.Length == 0 || type.Length == 0) {
					throw SoapFault.Server("The parameter is incorrect.", "0x80070057");
				}
				if (fields.Any(f => Same(f.Name, internalName) || Same(f.DisplayName, displayName))) {
					throw SoapFault.Server("A duplicate field name \"" + name + "\" was found.", "0x81020050");
				}
				field = new SpField { Name = internalName, DisplayName = displayName, Type = type, ReadOnly = Same(spec.GetAttribute("ReadOnly"), "TRUE") };
				fields.Add(field);
			} else {
				field = FindField(fields, spec) ?? throw MissingColumn(spec);
				if (change == "Delete") {
					if (list != null && (BaseFields.Contains(field.Name) || field.ReadOnly)) {
						throw SoapFault.Server("The field " + field.DisplayName + " cannot be deleted: it belongs to the list's base type.", "0x81020029");
					}
					if (list == null && contentTypes.Any(c => c.Fields.Contains(field))) {
						throw SoapFault.Server("Site columns which are included in content types cannot be deleted. Remove all references to this site column prior to deleting it.", "0x81020072");
					}
					fields.Remove(field);
					foreach (SpItem item in list == null ? new List<SpItem>() : list.Items) {
						item.Values.Remove(field.Name);
					}
					foreach (SpContentType owner in list == null ? new List<SpContentType>() : ListTypes(list)) {
						owner.Fields.Remove(field);
					}
					return null;
				}
				if (type.Length > 0 && type != field.Type && (list == null ? contentTypes.Any(c => c.Fields.Contains(field)) : BaseFields.Contains(field.Name))) {
					throw SoapFault.Server("The type of the field " + field.DisplayName + " cannot be changed.", "0x81020029");
				}
				field.Type = type.Length > 0 ? type : field.Type;
				field.DisplayName = spec.GetAttribute("DisplayName").Length > 0 ? spec.GetAttribute("DisplayName") : field.DisplayName;
			}
			foreach (XmlAttribute attribute in spec.Attributes.Cast<XmlAttribute>().Where(a => !FixedAttributes.Contains(a.Name) && a.Prefix.Length == 0 && a.Name != "xmlns")) {
				field.Attributes[attribute.Name] = attribute.Value;
			}
			field.Inner = spec.HasChildNodes ? spec.InnerXml : field.Inner;
			return field;
		}

		//content types
		/// <summary>The list's content types; a list starts with a child of its template's content type.</summary>
		private List<SpContentType> ListTypes(SpList list) {
			if (list.ContentTypes == null) {
				SpTemplate template = SiteTemplates.FirstOrDefault(t => t.Type == list.Template);
				SpContentType parent = contentTypes.FirstOrDefault(c => template != null && c.Id == template.ContentType) ?? contentTypes.First(c => c.Id == "0x01");
				list.ContentTypes = new List<SpContentType> { Derive(parent, parent.Name, parent.Fields.Select(f => ListField(list, f))) };
			}
			return list.ContentTypes;
		}

		private static SpContentType Derive(SpContentType parent, string name, IEnumerable<SpField> fields) {
			return new SpContentType { Id = parent.Id + "00" + Guid.NewGuid().ToString("N").ToUpperInvariant(), Name = name, Group = parent.Group,
				Description = parent.Description, Fields = fields.ToList() };
		}

		private static SpContentType ContentTypeOf(List<SpContentType> types, XmlElement method) {
			string id = Required(method, "contentTypeId");
			return types.FirstOrDefault(c => Same(c.Id, id)) ?? throw SoapFault.Server(NoContentType, "0x80070057");
		}

		private static void SetContentTypeProperties(SpContentType type, XmlElement properties) {
			foreach (XmlAttribute property in properties.Attributes) {
				if (property.Name == "Name" && property.Value.Length > 0) {
					type.Name = property.Value;
				} else if (property.Name == "Description") {
					type.Description = property.Value;
				} else if (property.Name == "Group" && property.Value.Length > 0) {
					type.Group = property.Value;
				}
			}
		}

		/// <summary>A content type's properties and fields; resolve finds the field a new FieldRef names, or null.</summary>
		private static string ChangeContentType(XmlElement method, SpContentType type, Func<XmlElement, SpField> resolve) {
			XmlElement properties = Inner(method, "contentTypeProperties", "ContentType");
			if (properties != null) {
				SetContentTypeProperties(type, properties);
			}
			StringBuilder xml = new StringBuilder("<Results xmlns=\"" + Ns + "\">");
			foreach (string change in new[] { "New", "Update", "Delete" }) {
				xml.Append("<" + change + "Fields>");
				foreach (KeyValuePair<string, XmlElement> spec in FieldSpecs(method, change.ToLowerInvariant() + "Fields")) {
					// An updateFields entry only has to name a field of the content type. Its
					// attributes are left unchanged here, whereas SharePoint applies the
					// FieldRef's attributes.
					SpField field = change == "New" ? resolve(spec.Value) : FindField(type.Fields, spec.Value);
					string error = field == null ? MissingColumn(spec.Value).ErrorString : null;
					if (field != null && change == "New" && !type.Fields.Contains(field)) {
						type.Fields.Add(field);
					} else if (field != null && change == "Delete") {
						type.Fields.Remove(field);
					}
					xml.Append("<Method ID=\"" + Escape(spec.Key) + "\"><ErrorCode>" + (error == null ? "0x00000000</ErrorCode>" : "0x80070057</ErrorCode><ErrorText>" + Escape(error) + "</ErrorText>") + "</Method>");
				}
				xml.Append("</" + change + "Fields>");
			}
			type.Version++;
			return xml.Append("</Results>").ToString();
		}

		private static string ContentTypeXml(SpList list, SpContentType type, string scope, bool withFields) {
			string xml = "<ContentType ID=\"" + type.Id + "\" Name=\"" + Escape(type.Name) + "\" Group=\"" + Escape(type.Group) + "\" Description=\"" + Escape(type.Description)
				+ "\" Scope=\"" + Escape(scope) + "\" Version=\"" + type.Version + "\"";
			return !withFields ? xml + " />"
				: xml + "><Folder TargetName=\"\" /><Fields>" + string.Concat(type.Fields.Select(f => FieldSchema(list, f))) + "</Fields><XmlDocuments /></ContentType>";
		}
	}
}
