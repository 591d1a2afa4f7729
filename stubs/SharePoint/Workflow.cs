// Stand-in for a SharePoint server, used for tests and examples: the workflow web service
// (_vti_bin/Workflow.asmx) over in-memory workflow templates of lists, the workflows running on list items and their tasks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace SharePointStandIn {
	internal sealed class SpWorkflowTemplate {
		public Guid Id = Guid.NewGuid();
		public Guid BaseId = Guid.NewGuid();
		public Guid TaskListId = Guid.NewGuid();
		public SpList List;
		public string Name, Description, AssociationData;
	}

	internal sealed class SpWorkflow {
		public Guid Id = Guid.NewGuid();
		public SpWorkflowTemplate Template;
		public SpItem Item;
		public bool Running = true;
	}

	internal sealed class SpTask {
		public int Id;
		public SpWorkflow Workflow;
		public Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
	}

	public sealed partial class SharePointServer {
		private const string WorkflowNs = Ns + "workflow/";
		private const string MyNs = "http://schemas.microsoft.com/office/infopath/2003/myXSD";
		private const string NoWorkflowItem = "Value does not fall within the expected range.";
		private static readonly Regex ItemPath = new Regex("^Lists/([^/]+)/(\\d+)_\\.000$", RegexOptions.IgnoreCase);
		private static readonly string[] ReadOnlyTaskFields = { "ID", "TaskListId", "WorkflowInstanceID" };
		private readonly List<SpWorkflowTemplate> workflowTemplates = new List<SpWorkflowTemplate>();
		private readonly List<SpWorkflow> workflows = new List<SpWorkflow>();
		private readonly List<SpTask> tasks = new List<SpTask>();
		private int nextTaskId = 1;

		//seeding and reading state
		/// <summary>Associates a workflow template with a list; associationData is its my:myFields form. Returns the template's id.</summary>
		public string AddWorkflowTemplate(string list, string name, string description, string associationData) {
			lock (sync) {
				SpWorkflowTemplate template = new SpWorkflowTemplate { List = Seeded(list), Name = name, Description = description, AssociationData = associationData };
				workflowTemplates.Add(template);
				return template.Id.ToString();
			}
		}

		/// <summary>Copies of the tasks of the workflows started on an item: field name to value.</summary>
		public IList<IDictionary<string, string>> GetTasks(string list, int itemId) {
			lock (sync) {
				SpItem item = Seeded(list).Item(itemId.ToString());
				return tasks.Where(t => t.Workflow.Item == item).Select(t => (IDictionary<string, string>)new Dictionary<string, string>(t.Values, StringComparer.OrdinalIgnoreCase)).ToList();
			}
		}

		//SOAP
		private void RegisterWorkflow() {
			Soap("_vti_bin/workflow.asmx", WorkflowNs, "GetTemplatesForItem", (method, siteUrl) => {
				SpItem item;
				SpList list = WorkflowItem(method, siteUrl, out item);
				StringBuilder xml = new StringBuilder("<TemplateData><WorkflowTemplates>");
				foreach (SpWorkflowTemplate t in workflowTemplates.Where(t => t.List == list)) {
					string instantiation = siteUrl + "_layouts/IniWrkflIP.aspx?List=" + Braced(list.Id) + "&ID=" + item.Id + "&TemplateID=" + Braced(t.Id);
					xml.Append("<WorkflowTemplate Name=\"" + Escape(t.Name) + "\" Description=\"" + Escape(t.Description) + "\" InstantiationUrl=\"" + Escape(instantiation) + "\">");
					xml.Append("<WorkflowTemplateIdSet TemplateId=\"" + t.Id + "\" BaseId=\"" + t.BaseId + "\" />");
					xml.Append("<AssociationData><string>" + Escape(t.AssociationData) + "</string></AssociationData></WorkflowTemplate>");
				}
				return xml.Append("</WorkflowTemplates></TemplateData>").ToString();
			});
			Soap("_vti_bin/workflow.asmx", WorkflowNs, "StartWorkflow", (method, siteUrl) => {
				SpItem item;
				SpList list = WorkflowItem(method, siteUrl, out item);
				Guid id = Parsed<Guid>(Text(method, "templateId").Trim(), Guid.TryParse);
				SpWorkflowTemplate template = workflowTemplates.FirstOrDefault(t => t.List == list && t.Id == id) ?? throw WorkflowFault(NoWorkflowItem);
				if (workflows.Any(w => w.Item == item && w.Template == template && w.Running)) {
					throw WorkflowFault("Exception from HRESULT: 0x8102009B");
				}
				SpWorkflow workflow = new SpWorkflow { Template = template, Item = item };
				workflows.Add(workflow);
				XmlElement parameters = Parameter(method, "workflowParameters");
				XmlElement fields = parameters == null ? null : Elements(parameters).FirstOrDefault(e => e.LocalName == "myFields" && e.NamespaceURI == MyNs);
				// Tasks come only from the Reviewers/Person entries of the my:myFields parameter,
				// one per person, and the workflow counts as running only while it has a task.
				// SharePoint itself runs the logic of the template's workflow, which decides its
				// own tasks.
				foreach (XmlElement person in MyChildren(MyChildren(fields, "Reviewers").FirstOrDefault(), "Person")) {
					string account = MyText(person, "AccountId");
					string title = MyText(fields, "Title");
					SpTask task = new SpTask { Id = nextTaskId++, Workflow = workflow };
					task.Values["ID"] = task.Id.ToString();
					task.Values["TaskListId"] = Braced(template.TaskListId);
					task.Values["WorkflowInstanceID"] = Braced(workflow.Id);
					task.Values["Title"] = title.Length > 0 ? title : template.Name + ": " + Get(item.Values, "Title");
					task.Values["AssignedTo"] = account.Length > 0 ? account : MyText(person, "DisplayName");
					task.Values["Body"] = MyText(fields, "Description");
					task.Values["DueDate"] = MyText(fields, "DueDate");
					task.Values["Status"] = "Not Started";
					task.Values["PercentComplete"] = "0";
					tasks.Add(task);
				}
				workflow.Running = tasks.Any(t => t.Workflow == workflow);
				return null;
			});
			Soap("_vti_bin/workflow.asmx", WorkflowNs, "GetToDosForItem", (method, siteUrl) => {
				SpItem item;
				WorkflowItem(method, siteUrl, out item);
				List<SpTask> todos = tasks.Where(t => t.Workflow.Item == item && t.Values["Status"] != "Completed" && Same(Account(t.Values["AssignedTo"]), user)).ToList();
				StringBuilder xml = new StringBuilder("<ToDoData><xml xmlns:s=\"uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882\" xmlns:dt=\"uuid:C2F41010-65B3-11d1-A29F-00AA00C14882\"");
				xml.Append(" xmlns:rs=\"urn:schemas-microsoft-com:rowset\" xmlns:z=\"#RowsetSchema\"><rs:data ItemCount=\"" + todos.Count + "\">");
				foreach (SpTask task in todos) {
					xml.Append("<z:row" + string.Concat(task.Values.Where(v => v.Value.Length > 0).Select(v => " ows_" + v.Key + "=\"" + Escape(v.Value) + "\"")) + " />");
				}
				return xml.Append("</rs:data></xml></ToDoData>").ToString();
			});
			Soap("_vti_bin/workflow.asmx", WorkflowNs, "AlterToDo", (method, siteUrl) => {
				SpItem item;
				WorkflowItem(method, siteUrl, out item);
				int id = Parsed<int>(Text(method, "todoId").Trim(), int.TryParse);
				Guid listId = Parsed<Guid>(Text(method, "todoListId").Trim(), Guid.TryParse);
				SpTask task = tasks.FirstOrDefault(t => t.Id == id && t.Workflow.Template.TaskListId == listId && t.Workflow.Item == item) ?? throw WorkflowFault(NoWorkflowItem);
				XmlElement data = Parameter(method, "taskData");
				XmlElement row = data == null ? null : data.GetElementsByTagName("row", "#RowsetSchema").OfType<XmlElement>().FirstOrDefault();
				if (row == null) {
					throw WorkflowFault(NoWorkflowItem);
				}
				foreach (XmlAttribute attribute in row.Attributes) {
					string field = attribute.LocalName.StartsWith("ows_") ? attribute.LocalName.Substring(4) : "";
					if (task.Values.ContainsKey(field) && !ReadOnlyTaskFields.Contains(field, StringComparer.OrdinalIgnoreCase)) {
						task.Values[field] = attribute.Value;
					}
				}
				if (task.Values["Status"] == "Completed") {
					task.Values["PercentComplete"] = "1";
				}
				task.Workflow.Running = tasks.Any(t => t.Workflow == task.Workflow && t.Values["Status"] != "Completed");
				return "<fSuccess>1</fSuccess>";
			});
		}

		/// <summary>The list item at the URL in the item parameter (SITE/Lists/LIST/ID_.000, as ows_FileRef names it), and its list.</summary>
		private SpList WorkflowItem(XmlElement method, string siteUrl, out SpItem item) {
			string url = Text(method, "item").Trim();
			Match m = url.StartsWith(siteUrl, StringComparison.OrdinalIgnoreCase) ? ItemPath.Match(Uri.UnescapeDataString(url.Substring(siteUrl.Length))) : Match.Empty;
			SpList list = m.Success ? FindList(m.Groups[1].Value) : null;
			item = list == null ? null : list.Item(m.Groups[2].Value);
			return item != null ? list : throw WorkflowFault(NoWorkflowItem);
		}

		/// <summary>Workflow.asmx lets the server's exceptions through as they are, unlike Lists.asmx.</summary>
		private static SoapFault WorkflowFault(string message) {
			return new SoapFault("soap:Server", "Server was unable to process request. ---> " + message, message, null);
		}

		private delegate bool TryParse<T>(string text, out T value);

		private static T Parsed<T>(string text, TryParse<T> parse) {
			T value;
			return parse(text, out value) ? value : throw SoapFault.Client("Server was unable to read request. ---> There is an error in XML document. ---> Input string was not in a correct format.");
		}

		private static IEnumerable<XmlElement> MyChildren(XmlElement parent, string name) {
			return parent == null ? Enumerable.Empty<XmlElement>() : Elements(parent).Where(e => e.LocalName == name && e.NamespaceURI == MyNs);
		}

		private static string MyText(XmlElement parent, string name) {
			XmlElement child = MyChildren(parent, name).FirstOrDefault();
			return child == null ? "" : child.InnerText;
		}

		private static string Account(string name) {
			return name.Substring(name.LastIndexOf('\\') + 1);
		}
	}
}
