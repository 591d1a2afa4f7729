// Stand-in for a SharePoint server, used for tests and examples: the views web service
// (_vti_bin/Views.asmx) over the views it keeps for each list, the first being the list's "All Items".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace SharePointStandIn {
	internal sealed class SpView {
		public Guid Id;
		public string DisplayName, Type, Url, Query;
		public bool Default;
		public List<string> Fields = new List<string>();
		public int RowLimit = 30;
		public bool Paged = true;
	}

	public sealed partial class SharePointServer {
		private const string NoView = "The specified view is invalid.";
		private readonly Dictionary<SpList, List<SpView>> views = new Dictionary<SpList, List<SpView>>();

		//seeding and reading state
		/// <summary>Adds a view from a CAML query's inner XML (e.g. an OrderBy) and its fields; returns its GUID in braces.</summary>
		public string CreateView(string list, string displayName, string query, int rowLimit, bool makeDefault, params string[] fields) {
			lock (sync) {
				try {
					SpList found = Seeded(list);
					SpView view = NewView(found, displayName, "HTML");
					view.Query = query;
					view.RowLimit = rowLimit;
					view.Fields.AddRange(fields.Select(f => KnownField(found, f)));
					AddToList(found, view, makeDefault);
					return Braced(view.Id);
				} catch (SoapFault e) {
					throw new ArgumentException(e.ErrorString);
				}
			}
		}

		/// <summary>The list's views in order, each as Name (GUID in braces), DisplayName, Type, Url, DefaultView, Query, ViewFields (comma-separated) and RowLimit.</summary>
		public IList<IDictionary<string, string>> GetViews(string list) {
			lock (sync) {
				return ViewsOf(Seeded(list)).Select(v => (IDictionary<string, string>)new Dictionary<string, string> {
					{ "Name", Braced(v.Id) }, { "DisplayName", v.DisplayName }, { "Type", v.Type }, { "Url", v.Url }, { "DefaultView", v.Default ? "TRUE" : "FALSE" },
					{ "Query", v.Query }, { "ViewFields", string.Join(",", v.Fields) }, { "RowLimit", v.RowLimit.ToString() } }).ToList();
			}
		}

		//SOAP
		private void RegisterViews() {
			Soap("_vti_bin/views.asmx", Ns, "GetViewCollection", (method, siteUrl) =>
				"<Views>" + string.Concat(ViewsOf(ListOf(method)).Select(v => "<View" + ViewAttributes(siteUrl, v) + " />")) + "</Views>");
			Soap("_vti_bin/views.asmx", Ns, "GetView", (method, siteUrl) => ViewXml(siteUrl, ViewOf(method)));
			Soap("_vti_bin/views.asmx", Ns, "AddView", (method, siteUrl) => {
				SpList list = ListOf(method);
				string type = Text(method, "type").Trim();
				if (!new[] { "HTML", "Grid", "Calendar" }.Any(t => Same(t, type))) {
					throw SoapFault.Server("The parameter is incorrect.", "0x80070057");
				}
				SpView view = NewView(list, Required(method, "viewName"), type.ToUpperInvariant());
				ChangeView(method, list, view);
				AddToList(list, view, Same(Text(method, "makeViewDefault"), "true"));
				return ViewXml(siteUrl, view);
			});
			Soap("_vti_bin/views.asmx", Ns, "UpdateView", (method, siteUrl) => {
				SpView view = ViewOf(method);
				SpList list = ListOf(method);
				XmlElement properties = Inner(method, "viewProperties", "View");
				if (properties != null) {
					if (properties.GetAttribute("DisplayName").Length > 0) {
						view.DisplayName = properties.GetAttribute("DisplayName");
					}
					if (Same(properties.GetAttribute("DefaultView"), "TRUE")) {
						MakeDefault(list, view);
					}
				}
				ChangeView(method, list, view);
				return ViewXml(siteUrl, view);
			});
			Soap("_vti_bin/views.asmx", Ns, "DeleteView", (method, siteUrl) => {
				SpView view = ViewOf(method);
				if (view.Default) {
					throw SoapFault.Server("The default view of a list cannot be deleted.", "0x80004005");
				}
				ViewsOf(ListOf(method)).Remove(view);
				return null;
			});
		}

		/// <summary>The list's views, starting with "All Items" under the list's ViewId.</summary>
		private List<SpView> ViewsOf(SpList list) {
			List<SpView> found;
			if (!views.TryGetValue(list, out found)) {
				// Here the path is built from the list's current title, while in SharePoint a
				// view's URL sits under the list's root folder, which keeps its name when the list
				// is renamed.
				SpView all = new SpView { Id = list.ViewId, DisplayName = "All Items", Type = "HTML", Url = "Lists/" + list.Title + "/AllItems.aspx", Default = true };
				all.Query = "<OrderBy><FieldRef Name=\"ID\" /></OrderBy>";
				all.Fields.AddRange(list.Fields.Where(f => !f.ReadOnly || f.Name == "Attachments").Select(f => f.Name));
				views[list] = found = new List<SpView> { all };
			}
			return found;
		}

		/// <summary>The view named by viewName (its GUID); an empty name is the default view.</summary>
		private SpView ViewOf(XmlElement method) {
			List<SpView> all = ViewsOf(ListOf(method));
			string name = Text(method, "viewName").Trim();
			Guid id;
			if (name.Length == 0) {
				return all.First(v => v.Default);
			}
			return (Guid.TryParse(name, out id) ? all.FirstOrDefault(v => v.Id == id) : null) ?? throw SoapFault.Server(NoView, "0x80070057");
		}

		/// <summary>A view named after its display name, not yet added to the list.</summary>
		private SpView NewView(SpList list, string displayName, string type) {
			List<SpView> all = ViewsOf(list);
			string file = Regex.Replace(displayName, "[^A-Za-z0-9]", "");
			file = file.Length == 0 ? "View" : file;
			string url = "Lists/" + list.Title + "/" + file;
			for (int n = 1; all.Any(v => Same(v.Url, url + ".aspx")); n++) {
				url = "Lists/" + list.Title + "/" + file + n;
			}
			return new SpView { Id = Guid.NewGuid(), DisplayName = displayName, Type = type, Url = url + ".aspx", Query = "" };
		}

		private void AddToList(SpList list, SpView view, bool makeDefault) {
			ViewsOf(list).Add(view);
			if (makeDefault) {
				MakeDefault(list, view);
			}
		}

		private void MakeDefault(SpList list, SpView view) {
			foreach (SpView other in ViewsOf(list)) {
				other.Default = other == view;
			}
		}

		/// <summary>Applies the query, viewFields and rowLimit parameters that carry a value.</summary>
		private static void ChangeView(XmlElement method, SpList list, SpView view) {
			XmlElement query = Inner(method, "query", "Query");
			if (query != null) {
				foreach (XmlElement part in Elements(query)) {
					if (part.LocalName != "Where" && part.LocalName != "OrderBy" && part.LocalName != "GroupBy") {
						throw BadQuery();
					}
					FieldRefs(part).ToList().ForEach(f => FieldRef(list, f));
				}
				view.Query = query.InnerXml.Replace(" xmlns=\"" + Ns + "\"", "");
			}
			XmlElement fields = Inner(method, "viewFields", "ViewFields");
			if (fields != null && Elements(fields).Any()) {
				List<string> names = Elements(fields).Select(f => f.LocalName == "FieldRef" ? KnownField(list, f.GetAttribute("Name")) : throw BadQuery()).ToList();
				view.Fields = names;
			}
			XmlElement rowLimit = Inner(method, "rowLimit", "RowLimit");
			if (rowLimit != null) {
				int limit;
				if (!int.TryParse(rowLimit.InnerText.Trim(), out limit) || limit < 0) {
					throw BadQuery();
				}
				view.RowLimit = limit;
				view.Paged = !Same(rowLimit.GetAttribute("Paged"), "FALSE");
			}
		}

		/// <summary>The FieldRef elements at or under a condition.</summary>
		private static IEnumerable<XmlElement> FieldRefs(XmlElement node) {
			return node.LocalName == "FieldRef" ? new[] { node } : Elements(node).SelectMany(FieldRefs);
		}

		private static string KnownField(SpList list, string field) {
			SpField found = list.Field(field) ?? throw SoapFault.Server(BadField, "0x81020014");
			return found.Name;
		}

		private static string ViewAttributes(string siteUrl, SpView view) {
			return " Name=\"" + Braced(view.Id) + "\"" + (view.Default ? " DefaultView=\"TRUE\"" : "") + " Type=\"" + view.Type + "\" DisplayName=\"" + Escape(view.DisplayName)
				+ "\" Url=\"" + Escape(new Uri(siteUrl).AbsolutePath + view.Url) + "\" Level=\"1\" BaseViewID=\"1\" ContentTypeID=\"0x\"";
		}

		private static string ViewXml(string siteUrl, SpView view) {
			StringBuilder xml = new StringBuilder("<View" + ViewAttributes(siteUrl, view) + "><Query>" + view.Query + "</Query><ViewFields>");
			xml.Append(string.Concat(view.Fields.Select(f => "<FieldRef Name=\"" + Escape(f) + "\" />")));
			return xml.Append("</ViewFields><RowLimit Paged=\"" + (view.Paged ? "TRUE" : "FALSE") + "\">" + view.RowLimit + "</RowLimit></View>").ToString();
		}
	}
}
