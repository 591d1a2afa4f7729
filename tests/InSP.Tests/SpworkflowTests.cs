using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CertStore;
using nsoftware.InSP;
using SharePointStandIn;
using Xunit;

namespace InSP.Tests {
	/// <summary>
	/// One list with a single item "Lease" and three templates. ItemURL below points at that item.
	/// </summary>
	public class SpworkflowTests : IDisposable {
		/// <summary>
		/// Opening element shared by the templates. Each template appends its own children and the
		/// closing tag.
		/// </summary>
		const string Fields = "<my:myFields xml:lang=\"en-us\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:my=\"http://schemas.microsoft.com/office/infopath/2003/myXSD\">";
		/// <summary>
		/// One reviewer and a nil DueDate. The nil value surfaces as an empty parameter, not a
		/// missing one.
		/// </summary>
		static readonly string Approval = Fields
			+ "<my:Reviewers><my:Person><my:DisplayName>Alice</my:DisplayName><my:AccountId>alice</my:AccountId><my:AccountType>User</my:AccountType></my:Person></my:Reviewers>"
			+ "<my:CC></my:CC><my:DueDate xsi:nil=\"true\"></my:DueDate><my:Description>Please approve the lease.</my:Description><my:Title></my:Title>"
			+ "<my:CreateTasksInSerial>true</my:CreateTasksInSerial><my:DueDateDays>5</my:DueDateDays><my:StopOnAnyReject xsi:nil=\"true\"></my:StopOnAnyReject></my:myFields>";
		/// <summary>
		/// Two Person elements under Reviewers flatten to distinct parameter names. The test
		/// expects the first reviewer's account under "ReviewersPersonAccountId1".
		/// </summary>
		static readonly string Feedback = Fields
			+ "<my:Reviewers><my:Person><my:DisplayName>Bob</my:DisplayName><my:AccountId>bob</my:AccountId></my:Person>"
			+ "<my:Person><my:DisplayName>Alice</my:DisplayName><my:AccountId>alice</my:AccountId></my:Person></my:Reviewers>"
			+ "<my:Description>Comments?</my:Description><my:Title>Feedback on the lease</my:Title></my:myFields>";
		/// <summary>
		/// Has no my: fields, so it yields no parameters and WorkflowParamXML returns the text
		/// unchanged.
		/// </summary>
		const string Disposition = "<Data><Retention>5</Retention></Data>";
		/// <summary>
		/// Signature spots and attachments must reach the start request exactly as the template
		/// holds them.
		/// </summary>
		const string Spots = "<my:SignatureSpots><my:SignatureSpot my:SignatureSpotID=\"{5B2A6C1E-0D3F-4E8A-9C71-2F4B8D6E0A13}\" my:SuggestedSigner=\"Alice\"><my:Assignee>"
			+ "<my:Person><my:DisplayName>Alice</my:DisplayName><my:AccountId>alice</my:AccountId></my:Person></my:Assignee></my:SignatureSpot>"
			+ "<my:SignatureSpot my:SignatureSpotID=\"{8C3D1F2A-6B4E-4A9D-B0E5-7F1C2D3E4A5B}\" my:SuggestedSigner=\"Bob\"><my:Assignee>"
			+ "<my:Person><my:DisplayName>Bob</my:DisplayName><my:AccountId>bob</my:AccountId></my:Person></my:Assignee></my:SignatureSpot></my:SignatureSpots>";
		const string Attachments = "<my:EawfAttachments><my:EawfAttachment><my:AttachedFile>Lease.docx</my:AttachedFile></my:EawfAttachment>"
			+ "<my:EawfAttachment><my:AttachedFile>Terms.pdf</my:AttachedFile></my:EawfAttachment></my:EawfAttachments>";

		readonly SharePointServer server = new SharePointServer(SharePointServer.FreePort(), "alice", "secret");
		readonly Spworkflow workflow = new Spworkflow();
		readonly WorkflowClient engine;
		readonly List<SpworkflowWorkflowEventArgs> templates = new List<SpworkflowWorkflowEventArgs>();
		readonly string approvalId;

		public SpworkflowTests() {
			server.AuthMode = AuthMode.Basic;
			server.Start();
			server.CreateList("Legal Contracts");
			server.AddItem("Legal Contracts", "Title", "Lease");
			approvalId = server.AddWorkflowTemplate("Legal Contracts", "Approval", "Routes the item for approval.", Approval);
			server.AddWorkflowTemplate("Legal Contracts", "Collect Feedback", "Routes the item for feedback.", Feedback);
			server.AddWorkflowTemplate("Legal Contracts", "Disposition", "Manages expiration.", Disposition);
			workflow.URL = server.Url;
			workflow.User = "alice";
			workflow.Password = "secret";
			workflow.AuthScheme = SpworkflowAuthSchemes.authBasic;
			// Site-relative, with a space. The request carries it as an absolute URL with the
			// space encoded: server.Url + "Lists/Legal%20Contracts/1_.000".
			workflow.ItemURL = "/Lists/Legal Contracts/1_.000";
			workflow.OnWorkflow += (s, e) => templates.Add(e);
			engine = Engines.Of<WorkflowClient>(workflow);
		}

		public void Dispose() {
			workflow.Dispose();
			server.Dispose();
		}

		/// <summary>
		/// ToDictionary throws on a duplicate name, so every use also checks that the flattened
		/// names are unique.
		/// </summary>
		static Dictionary<string, string> Pairs(SPParamList list) {
			return list.ToDictionary(p => p.Name, p => p.Value);
		}

		[Fact]
		public void PublicMethodsRefuseWithoutARuntimeLicence() {
			Assert.Throws<LicenseException>(() => workflow.ListWorkflows());
			Assert.Throws<LicenseException>(() => new Spworkflow("any-key"));
		}

		[Fact]
		public void ListWorkflowsFiresOnWorkflowAndSelectsATemplatesParameters() {
			server.AuthMode = AuthMode.Ntlm;
			workflow.AuthScheme = SpworkflowAuthSchemes.authNtlm;
			engine.ListTemplates();
			Assert.Contains("<item>" + server.Url + "Lists/Legal%20Contracts/1_.000</item>", server.LastRequest);
			Assert.Equal(new[] { "Approval", "Collect Feedback", "Disposition" }, templates.Select(e => e.Name));
			Assert.Equal(approvalId, templates[0].TemplateId);
			Assert.Equal("Routes the item for approval.", templates[0].Description);
			// The template id appears upper-cased inside braces.
			Assert.Contains("TemplateID={" + approvalId.ToUpperInvariant() + "}", templates[0].InstantiationURL);
			Assert.Equal(3, workflow.TemplateCount);
			// After listing, the first template is selected and Parameters reflect it.
			Assert.Equal("Approval", workflow.TemplateName);
			Assert.Equal(approvalId, workflow.TemplateId);
			Dictionary<string, string> parameters = Pairs(workflow.Parameters);
			Assert.Equal("alice", parameters["ReviewersPersonAccountId"]);
			Assert.Equal("Please approve the lease.", parameters["Description"]);
			Assert.Equal("", parameters["DueDate"]);

			// Changing TemplateIndex switches the description and parameters to that template.
			workflow.TemplateIndex = 1;
			Assert.Equal("Routes the item for feedback.", workflow.TemplateDescription);
			Assert.Equal("bob", Pairs(workflow.Parameters)["ReviewersPersonAccountId1"]);

			workflow.TemplateIndex = 2;
			Assert.Empty(workflow.Parameters);
			Assert.Equal(Disposition, workflow.WorkflowParamXML);
		}

		[Fact]
		public void StartWorkflowWithParametersCreatesATask() {
			engine.ListTemplates();
			// Parameters are edited in place. The edited values are what the start request sends.
			workflow.Parameters.First(p => p.Name == "Title").Value = "Review the lease";
			workflow.Parameters.First(p => p.Name == "DueDate").Value = "2027-01-31";
			engine.StartWorkflow();
			IDictionary<string, string> task = server.GetTasks("Legal Contracts", 1).Single();
			Assert.Equal("Review the lease", task["Title"]);
			Assert.Equal("alice", task["AssignedTo"]);
			Assert.Equal("Please approve the lease.", task["Body"]);
			Assert.Equal("2027-01-31", task["DueDate"]);

			// A second start of the same template on the same item is refused while the first
			// instance runs. The server's code and text are passed through in the message.
			CertException e = Assert.Throws<CertException>(() => engine.StartWorkflow());
			Assert.Contains("0x8102009B", e.GetErrorMessage());
			Assert.Contains("already a running workflow instance", e.GetErrorMessage());
		}

		[Fact]
		public void StartWorkflowSendsTheTemplatesSignatureSpotsAndAttachments() {
			server.AddWorkflowTemplate("Legal Contracts", "Collect Signatures", "Gathers signatures.", Fields + Spots + Attachments + "</my:myFields>");
			engine.ListTemplates();
			workflow.TemplateIndex = 3;
			engine.StartWorkflow();
			Assert.Contains(Spots, server.LastRequest);
			Assert.Contains(Attachments, server.LastRequest);
		}

		[Fact]
		public void ListTodosListsTheUsersTasks() {
			engine.ListTemplates();
			engine.StartWorkflow();
			// A different template on the same item starts even though the approval is still
			// running.
			workflow.TemplateIndex = 1;
			engine.StartWorkflow();
			engine.ListTodos();
			Assert.Equal(2, workflow.TodoCount);
			// The approval task title joins the template and item names. The feedback task takes
			// its Title parameter instead.
			Assert.Equal("Approval: Lease", Pairs(workflow.TodoFields)["ows_Title"]);
			workflow.TodoIndex = 1;
			Assert.Equal("Feedback on the lease", Pairs(workflow.TodoFields)["ows_Title"]);
			Assert.Equal("alice", Pairs(workflow.TodoFields)["ows_AssignedTo"]);
		}

		[Fact]
		public void AlterTodoCompletesTheTask() {
			engine.ListTemplates();
			engine.StartWorkflow();
			engine.ListTodos();
			workflow.TodoFields.First(p => p.Name == "ows_Status").Value = "Completed";
			engine.AlterTodo();
			IDictionary<string, string> task = server.GetTasks("Legal Contracts", 1).Single();
			Assert.Equal("Completed", task["Status"]);
			Assert.Equal("1", task["PercentComplete"]);
			engine.ListTodos();
			// Completed tasks are no longer listed.
			Assert.Equal(0, workflow.TodoCount);
		}

		[Fact]
		public void StartWorkflowBeforeListWorkflowsIsRefused() {
			// Starting needs a selected template, so 909 is raised before any request and the
			// message points to ListWorkflows.
			CertException e = Assert.Throws<CertException>(() => engine.StartWorkflow());
			Assert.Equal(909, e.GetErrorCode());
			Assert.Contains("ListWorkflows", e.GetErrorMessage());
			Assert.Empty(server.Operations);
		}
	}
}
