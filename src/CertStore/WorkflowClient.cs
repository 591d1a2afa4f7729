using nsoftware.InSP;
using CertStore;

namespace CertStore {
/// <summary>
/// Events reach the owner only when it implements IWorkflowEvents; otherwise every Raise and Fire
/// override below does nothing.
/// </summary>
internal sealed class WorkflowClient : IConnectionSettings2 {
/// <summary>
/// Holds the parsed GetTemplatesForItem response; ListTemplates, SelectTemplate and
/// LoadAssociationData each move its XPath, so its current position depends on the last call.
/// </summary>
private SoapReader templateReader;
/// <summary>
/// Holds the parsed GetToDosForItem response; SelectTodo reads one z:row from it.
/// </summary>
private SoapReader todoReader;
private int todoCount;
private int templateCount;
/// <summary>
/// Selected indexes are zero-based, while XPath positions are one-based, so every lookup adds 1.
/// </summary>
private int selectedTemplate;
private int selectedTodo;
/// <summary>
/// When true, StartWorkflow reports the built parameter XML through RaiseStatusLine before sending;
/// only Reset assigns it here.
/// </summary>
private bool extraParameters;
/// <summary>
/// Attribute name/value pairs of the selected to-do row; AlterTodo writes them back as the row's
/// attributes.
/// </summary>
private ObjectList todos = new ObjectList();
/// <summary>
/// Flattened fields of the selected template's association data, for example
/// ReviewersPersonDisplayName2; when empty, StartWorkflow sends associationData unchanged.
/// </summary>
private ObjectList parameters = new ObjectList();
/// <summary>
/// Working copy used by BuildWorkflowParameters: each emitted entry is removed, so any entry left
/// at the end has a name no builder recognised.
/// </summary>
private ObjectList pendingParameters = new ObjectList();
private TextBuilder serviceUrl = new TextBuilder();
private TextBuilder templateDescription = new TextBuilder();
private TextBuilder templateId = new TextBuilder();
private TextBuilder templateName = new TextBuilder();
/// <summary>
/// Raw association XML, kept when it cannot be flattened into parameters; SelectTemplate clears it
/// before reparsing.
/// </summary>
private TextBuilder associationData = new TextBuilder();

private IWorkflowEvents events = null;

public WorkflowClient(object owner, object config) : base(owner, config) {
 if(owner is IWorkflowEvents)
 {
  events = (IWorkflowEvents)owner;
 }
 templateReader = new SoapReader(null, config);
 todoReader = new SoapReader(null, config);
 try {
  // A CertException from Reset is swallowed, so construction completes with whatever state Reset
  // set before failing.
  Reset();
 } catch(CertException) {}
}

public string GetServiceUrl() { return serviceUrl.GetText(); }

public int GetTodoCount() { return todoCount; }

public int GetSelectedTodoIndex() { return selectedTodo; }

public ObjectList GetTodos() { return todos; }

public ObjectList GetParameters() { return parameters; }

public int GetTemplateCount() { return templateCount; }

public string GetTemplateDescription() { return templateDescription.GetText(); }

public string GetTemplateId() { return templateId.GetText(); }

public int GetSelectedTemplateIndex() { return selectedTemplate; }

public string GetTemplateName() { return templateName.GetText(); }

public string GetAssociationData() { return associationData.GetText(); }

public void SetServiceUrl(string value)  { serviceUrl.SetText(value); }

public void SelectTodo(int index) {
 if(0 != todoCount || 0 != index) {
  if(index >= todoCount) {
   throw new CertException(912, "The index is out of range.");
  } else {
   selectedTodo = index;
   TextBuilder path = new TextBuilder();
   // Cleared before refilling so attributes of a previously selected row do not mix into the new
   // one.
   todos.Clear();
   path.SetText("/soap:Envelope/soap:Body/GetToDosForItemResponse/GetToDosForItemResult/ToDoData/xml/rs:data/z:row[");
   path.Append(selectedTodo + 1);
   path.Append("]");
   todoReader.SetXPath(path.GetText());
   // Every attribute of the row, such as ows_ID, becomes one pair in order.
   int count = todoReader.GetAttributeCount();
   for(int k = 0; k < count; k++) {
    ParameterPair pair = new ParameterPair();
    pair.SetName(todoReader.GetAttributeName(k));
    pair.SetValue(todoReader.GetAttributeValue(k));
    todos.Add(pair);
   }
  }
 }
}

/// <summary>
/// Uses the same index guard as SelectTodo. It reads Description and Name from
/// WorkflowTemplate[index+1], and TemplateId from its WorkflowTemplateIdSet child.
/// </summary>
public void SelectTemplate(int index) {
 if(0 != templateCount || 0 != index) {
  if(index >= templateCount) {
   throw new CertException(912, "The index is out of range.");
  } else {
   selectedTemplate = index;
   TextBuilder path = new TextBuilder();
   // parameters and associationData are reset first so LoadAssociationData starts from empty
   // state.
   parameters.Clear();
   associationData.SetText("");
   path.SetText("/soap:Envelope/soap:Body/GetTemplatesForItemResponse/GetTemplatesForItemResult/" + 
"TemplateData/WorkflowTemplates/WorkflowTemplate[");
   path.Append(index + 1);
   path.Append("]");
   templateReader.SetXPath(path.GetText());
   templateDescription.SetText(templateReader.GetAttribute("Description"));
   templateName.SetText(templateReader.GetAttribute("Name"));
   // Appending to the same path moves from the template element to its child.
   path.Append("/WorkflowTemplateIdSet");
   templateReader.SetXPath(path.GetText());
   templateId.SetText(templateReader.GetAttribute("TemplateId"));
   // Must follow the assignment of selectedTemplate, because LoadAssociationData builds its XPath
   // from that field.
   LoadAssociationData();
  }
 }
}

public void SetAssociationData(string value)  { associationData.SetText(value); }

/// <summary>
/// Returns every field to its empty or zero state, including the service URL. Both readers are
/// reset and set to build a DOM again before the base endpoints are reinitialised.
/// </summary>
public void Reset() {
 serviceUrl.SetText("");
 templateDescription.SetText("");
 templateId.SetText("");
 templateName.SetText("");
 associationData.SetText("");
 todos.Clear();
 parameters.Clear();
 pendingParameters.Clear();
 extraParameters = false;
 todoCount = 0;
 templateCount = 0;
 selectedTemplate = 0;
 selectedTodo = 0;
 templateReader.Reset();
 templateReader.SetBuildDom(true);
 todoReader.Reset();
 todoReader.SetBuildDom(true);
 base.InitializeEndpoints();
}

public void ListTodos() {
 TextBuilder path = new TextBuilder();
 TextBuilder itemUrl = new TextBuilder();
 todoCount = 0;
 selectedTodo = 0;
 todoReader.Reset();
 todoReader.SetBuildDom(true);
 todos.Clear();
 base.ResetState();
 base.BuildSoapEnvelope("GetToDosForItem", "workflow/", path);
 BuildItemUrl(itemUrl);
 base.SetField("item", itemUrl.GetText());
 CallService(workflowService.GetText());
 // The reader is reset again right before loading the reply.
 todoReader.Reset();
 todoReader.SetBuildDom(true);
 todoReader.LoadXml(base.GetResult());
 path.Append("/ToDoData");
 todoReader.SetXPath(path.GetText());
 if(todoReader.GetChildCount() > 0) {
  try {
   path.Append("/xml/rs:data");
   todoReader.SetXPath(path.GetText());
   todoCount = todoReader.GetChildCount();
   SelectTodo(0);
  } catch(CertException) {}
 }
}

/// <summary>
/// Clears template state and sends GetTemplatesForItem. For each WorkflowTemplate child it raises a
/// workflow event with its name, description, instantiation URL and ids, then selects the first
/// template.
/// </summary>
public void ListTemplates() {
 TextBuilder path = new TextBuilder();
 TextBuilder itemUrl = new TextBuilder();
 TextBuilder templatePath = new TextBuilder();
 templateCount = 0;
 selectedTemplate = 0;
 templateReader.Reset();
 templateReader.SetBuildDom(true);
 templateDescription.SetText("");
 templateId.SetText("");
 templateName.SetText("");
 parameters.Clear();
 base.ResetState();
 base.BuildSoapEnvelope("GetTemplatesForItem", "workflow/", path);
 BuildItemUrl(itemUrl);
 base.SetField("item", itemUrl.GetText());
 CallService(workflowService.GetText());
 templateReader.Reset();
 templateReader.SetBuildDom(true);
 templateReader.LoadXml(base.GetResult());
 path.Append("/TemplateData/WorkflowTemplates");
 templateReader.SetXPath(path.GetText());
 // The template count is the number of children under WorkflowTemplates.
 templateCount = templateReader.GetChildCount();
 for(int k = 0; k < templateCount; k++) {
  // templatePath is rebuilt from path each pass, so the appended steps do not pile up across
  // templates.
  templatePath.SetText(path.GetText());
  templatePath.Append("/WorkflowTemplate[");
  templatePath.Append(k + 1);
  templatePath.Append("]");
  templateReader.SetXPath(templatePath.GetText());
  string name = templateReader.GetAttribute("Name");
  string description = templateReader.GetAttribute("Description");
  string instantiationUrl = templateReader.GetAttribute("InstantiationUrl");
  templatePath.Append("/WorkflowTemplateIdSet");
  templateReader.SetXPath(templatePath.GetText());
  string id = templateReader.GetAttribute("TemplateId");
  string baseId = templateReader.GetAttribute("BaseId");
  RaiseWorkflowEvent(baseId, description, id, instantiationUrl, name);
 }
 // With zero templates, SelectTemplate's guard leaves the cleared fields as they are.
 SelectTemplate(0);
 ThrowPendingError();
}

/// <summary>
/// Needs at least one listed template. It sends StartWorkflow with the item URL, the selected
/// template's id and the parameter XML built from parameters or associationData.
/// </summary>
public void StartWorkflow() {
 if(0 == templateCount)
  throw new CertException(909, "ListWorkflows must be called before attempting this operation.");
 TextBuilder workflowParameters = new TextBuilder();
 TextBuilder path = new TextBuilder();
 TextBuilder itemUrl = new TextBuilder();
 BuildWorkflowParameters(workflowParameters);
 if(extraParameters) {
  RaiseStatusLine("", -1, workflowParameters.GetText());
 }
 base.ResetState();
 base.BuildSoapEnvelope("StartWorkflow", "workflow/", path);
 BuildItemUrl(itemUrl);
 base.SetField("item", itemUrl.GetText());
 base.SetField("templateId", templateId.GetText());
 // The parameter XML goes through SetFieldRaw, as taskData does in AlterTodo, unlike the plain
 // string fields.
 SetFieldRaw("workflowParameters", workflowParameters.GetText());
 try {
  CallService(workflowService.GetText());
 } catch(CertException ex) {
  string message = ex.GetErrorMessage();
  TextBuilder text = new TextBuilder();
  text.SetText(message);
  if(text.IndexOf("Exception from HRESULT: 0x8102009B") > -1) {
   text.Append(" The error is generally caused by there is already a running workflow instance.");
  }
  throw new CertException(ex.GetErrorCode(), text.GetText());
 }
}

public void AlterTodo() {
 TextBuilder path = new TextBuilder();
 TextBuilder taskData = new TextBuilder();
 TextBuilder itemUrl = new TextBuilder();
 TextBuilder escaped = new TextBuilder();
 string todoId = "";
 string todoListId = "";
 if(0 == todos.GetCount())
  throw new CertException(909, "No task parameters specified.");
 taskData.SetText("<ToDoData xmlns=\"http://schemas.microsoft.com/sharepoint/soap/workflow/\">");
 taskData.Append("<xml xmlns:rs=\"urn:schemas-microsoft-com:rowset\" xmlns:z=\"#RowsetSchema\">");
 taskData.Append("<rs:data ItemCount=\"1\">");
 taskData.Append("<z:row ");
 // One pass both writes every pair as an escaped attribute and picks out the two ids.
 for(int k = 0; k < todos.GetCount(); k++) {
  ParameterPair pair = (ParameterPair)todos.GetItem(k);
  if(0 == this.CompareIgnoreCase(pair.GetName(), "ows_ID")) {
   todoId = pair.GetValue();
  } else if(0 == this.CompareIgnoreCase(pair.GetName(), "ows_TaskListId")) {
   todoListId = pair.GetValue();
  }
  taskData.Append(" ");
  taskData.Append(pair.GetName());
  taskData.Append("=\"");
  escaped.SetText(pair.GetValue());
  EscapeXml(escaped);
  taskData.Append(escaped.GetText());
  taskData.Append("\" ");
 }
 taskData.Append(" />");
 taskData.Append("</rs:data>");
 taskData.Append("</xml>");
 taskData.Append("</ToDoData>");
 // Both ids are checked after the XML is built but before any request, so a missing id throws 909
 // without a call.
 if(0 == this.LengthOf(todoId))
  throw new CertException(909, "Task id must be specified.");
 if(0 == this.LengthOf(todoListId))
  throw new CertException(909, "Todo list id must be specified.");
 base.ResetState();
 base.BuildSoapEnvelope("AlterToDo", "workflow/", path);
 BuildItemUrl(itemUrl);
 base.SetField("item", itemUrl.GetText());
 base.SetField("todoId", todoId);
 base.SetField("todoListId", todoListId);
 SetFieldRaw("taskData", taskData.GetText());
 CallService(workflowService.GetText());
}

/// <summary>
/// Takes the text of the selected template's AssociationData/string element, which holds XML as
/// text. It loads that into a separate reader and parses from the root, leaving templateReader's
/// response untouched.
/// </summary>
private void LoadAssociationData() {
 TextBuilder xml = new TextBuilder();
 TextBuilder path = new TextBuilder();
 path.SetText("/soap:Envelope/soap:Body/GetTemplatesForItemResponse/GetTemplatesForItemResult/" + 
"TemplateData/WorkflowTemplates/WorkflowTemplate[");
 path.Append(selectedTemplate + 1);
 path.Append("]/AssociationData/string");
 templateReader.SetXPath(path.GetText());
 xml.SetText(templateReader.GetXText());
 SoapReader reader = new SoapReader(null, lockObject);
 reader.SetBuildDom(true);
 reader.LoadXml(xml.GetText());
 reader.SetXPath("/");
 ParseAssociationData(reader);
}

/// <summary>
/// With no parsed parameters, the raw association data is used as is. Otherwise parameters are
/// copied into pendingParameters and a myFields document is written in a fixed element order. Each
/// element appears only if a matching parameter exists and consumes it. A leftover entry throws 909
/// naming the first one.
/// </summary>
private void BuildWorkflowParameters(TextBuilder output) {
 if(0 == parameters.GetCount()) {
  output.SetText(associationData.GetText());
 } else {
  pendingParameters.Clear();
  for(int k = 0; k < parameters.GetCount(); k++) {
   ParameterPair copy = new ParameterPair();
   ParameterPair source = (ParameterPair)parameters.GetItem(k);
   copy.SetName(source.GetName());
   copy.SetValue(source.GetValue());
   pendingParameters.Add(copy);
  }
  output.SetText("<my:myFields xml:lang=\"en-us\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"" + 
" xmlns:my=\"http://schemas.microsoft.com/office/infopath/2003/myXSD\">");
  // Output order comes from this sequence, not from the order of elements in the template's
  // association data.
  AppendElement("", "fieldALS", -1, "", output);
  AppendElement("", "InitiatedBy", -1, "", output);
  AppendPersons("", "Reviewers", output);
  AppendPersons("", "CC", output);
  AppendSignatureSpots("SignatureSpots", output);
  // Elements given an attribute string here carry xsi:nil="true" whenever they are emitted.
  AppendElement("", "DueDate", -1, "xsi:nil=\"true\"", output);
  AppendElement("", "Description", -1, "", output);
  AppendElement("", "Title", -1, "", output);
  AppendElement("", "DefaultTaskType", -1, "", output);
  AppendElement("", "CreateTasksInSerial", -1, "", output);
  AppendElement("", "AllowDelegation", -1, "", output);
  AppendElement("", "AllowChangeRequests", -1, "", output);
  AppendElement("", "StopOnAnyReject", -1, "xsi:nil=\"true\"", output);
  AppendElement("", "WantedTasks", -1, "xsi:nil=\"true\"", output);
  AppendElement("", "SetMetadataOnSuccess", -1, "", output);
  AppendElement("", "MetadataSuccessField", -1, "", output);
  AppendElement("", "MetadataSuccessValue", -1, "", output);
  AppendElement("", "ApproveWhenComplete", -1, "", output);
  AppendElement("", "TimePerTaskVal", -1, "xsi:nil=\"true\"", output);
  AppendElement("", "TimePerTaskType", -1, "xsi:nil=\"true\"", output);
  AppendElement("", "Voting", -1, "", output);
  AppendElement("", "MetadataTriggerField", -1, "", output);
  AppendElement("", "MetadataTriggerValue", -1, "", output);
  AppendElement("", "InitLock", -1, "", output);
  AppendElement("", "MetadataStop", -1, "", output);
  AppendElement("", "ItemChangeStop", -1, "", output);
  AppendElement("", "GroupTasks", -1, "", output);
  AppendElement("", "DueDateDays", -1, "", output);
  AppendElement("", "TaskDescription", -1, "", output);
  AppendElement("", "TranslatorsList", -1, "", output);
  AppendElement("", "ManuallyInitiated", -1, "", output);
  AppendElement("", "StopOnBaseDocChange", -1, "", output);
  AppendElement("", "IsSerial", -1, "", output);
  AppendElement("", "MySignatureURL", -1, "", output);
  AppendElement("", "LastSignatureID", -1, "", output);
  AppendElement("", "CurrentSignatureID", -1, "", output);
  AppendElement("", "AllowArbitraryApproval", -1, "", output);
  AppendElement("", "RejectedImageURL", -1, "", output);
  AppendElement("", "CanSubmit", -1, "", output);
  AppendAttachments("EawfAttachments", output);
  output.Append("</my:myFields>");
  if(0 != pendingParameters.GetCount()) {
   ParameterPair first = (ParameterPair)pendingParameters.GetItem(0);
   TextBuilder message = new TextBuilder();
   message.SetText("Unknown parameter [");
   message.Append(first.GetName());
   message.Append("] encountered. Please set WorkflowParamXML instead.");
   throw new CertException(909, message.GetText());
  }
 }
}

/// <summary>
/// With prefix EawfAttachments, the count key is EawfAttachmentsEawfAttachmentAttachedFile. One
/// attachment uses that exact key; two use the suffixes 1 and 2, matching ParseAttachments.
/// </summary>
private void AppendAttachments(string prefix, TextBuilder output) {
 TextBuilder key = new TextBuilder();
 key.SetText(prefix);
 key.Append("EawfAttachment");
 key.Append("AttachedFile");
 int count = CountParameters(key.GetText());
 if(count <= 0)
  return;
 key.SetText(prefix);
 key.Append("EawfAttachment");
 output.Append("<my:EawfAttachments>");
 for(int k = 0; k < count; k++) {
  output.Append("<my:EawfAttachment>");
  // Index -1 means no numeric suffix, matching AddIndexedParameter, which adds none when there is
  // only one item.
  AppendElement(key.GetText(), "AttachedFile", count > 1 ? k : -1, "", output);
  output.Append("</my:EawfAttachment>");
 }
 output.Append("</my:EawfAttachments>");
}

/// <summary>
/// Counts spots by their SignatureSpotID keys. Each spot gets SignatureSpotID and SuggestedSigner
/// attributes followed by its Assignee persons.
/// </summary>
private void AppendSignatureSpots(string prefix, TextBuilder output) {
 TextBuilder key = new TextBuilder();
 key.SetText(prefix);
 key.Append("SignatureSpotSignatureSpotID");
 int count = CountParameters(key.GetText());
 if(count <= 0)
  return;
 key.SetText(prefix);
 key.Append("SignatureSpot");
 output.Append("<my:SignatureSpots>");
 for(int k = 0; k < count; k++) {
  output.Append("<my:SignatureSpot");
  int index = count > 1 ? k : -1;
  AppendAttribute(key.GetText(), "SignatureSpotID", index, output);
  AppendAttribute(key.GetText(), "SuggestedSigner", index, output);
  output.Append(">");
  // The spot number goes into the person prefix. For spot 2 of 2, the display name key becomes
  // SignatureSpotsSignatureSpot2AssigneePersonDisplayName, as ParseSignatureSpots builds it.
  AppendPersons(key.GetText() + (index >= 0 ? "" + (index + 1) : ""), "Assignee", output);
  output.Append("</my:SignatureSpot>");
 }
 output.Append("</my:SignatureSpots>");
}

/// <summary>
/// The person count comes from the DisplayName keys. For two reviewers, ReviewersPersonDisplayName1
/// and ReviewersPersonDisplayName2 give 2, and each person emits whichever of the eleven fields
/// exist.
/// </summary>
private void AppendPersons(string prefix, string name, TextBuilder output) {
 TextBuilder key = new TextBuilder();
 key.SetText(prefix);
 key.Append(name);
 key.Append("PersonDisplayName");
 int count = CountParameters(key.GetText());
 if(count <= 0)
  return;
 key.SetText(prefix + name);
 key.Append("Person");
 output.Append("<my:");
 output.Append(name);
 output.Append(">");
 for(int k = 0; k < count; k++) {
  output.Append("<my:Person>");
  int index = count > 1 ? k : -1;
  AppendElement(key.GetText(), "DisplayName", index, "", output);
  AppendElement(key.GetText(), "AccountId", index, "", output);
  AppendElement(key.GetText(), "AccountType", index, "", output);
  AppendElement(key.GetText(), "ID", index, "", output);
  AppendElement(key.GetText(), "Type", index, "", output);
  AppendElement(key.GetText(), "EmailAddress", index, "", output);
  AppendElement(key.GetText(), "Order", index, "", output);
  AppendElement(key.GetText(), "Comment", index, "", output);
  AppendElement(key.GetText(), "ApprovalType", index, "", output);
  AppendElement(key.GetText(), "SignatureID", index, "", output);
  AppendElement(key.GetText(), "Department", index, "", output);
  output.Append("</my:Person>");
 }
 output.Append("</my:");
 output.Append(name);
 output.Append(">");
}

/// <summary>
/// The key is prefix, then name, then index+1 when index is zero or more. For example, prefix
/// ReviewersPerson, name ID and index 0 give ReviewersPersonID1. The element is written with that
/// parameter's value and extra attributes, and is skipped when nothing matches.
/// </summary>
private void AppendElement(string prefix, string name, int index, string attributes, TextBuilder output) {
 TextBuilder key = new TextBuilder();
 TextBuilder value = new TextBuilder();
 key.SetText(prefix);
 key.Append(name);
 if(index >= 0)
  key.Append(index + 1);
 int count = CountParameters(key.GetText());
 if(count <= 0)
  return;
 TakeParameter(key.GetText(), value);
 output.Append("<my:");
 output.Append(name);
 if(0 < this.LengthOf(attributes)) {
  output.Append(" ");
  output.Append(attributes);
 }
 output.Append(">");
 output.Append(value.GetText());
 output.Append("</my:");
 output.Append(name);
 output.Append(">");
}

/// <summary>
/// Works like AppendElement but writes a my: attribute into the open start tag instead of an
/// element.
/// </summary>
private void AppendAttribute(string prefix, string name, int index, TextBuilder output) {
 TextBuilder key = new TextBuilder();
 TextBuilder value = new TextBuilder();
 key.SetText(prefix);
 key.Append(name);
 if(index >= 0)
  key.Append(index + 1);
 int count = CountParameters(key.GetText());
 if(count <= 0)
  return;
 TakeParameter(key.GetText(), value);
 output.Append(" my:");
 output.Append(name);
 output.Append("=\"");
 output.Append(value.GetText());
 output.Append("\"");
}

/// <summary>
/// Counts pending names that equal prefix or continue with a digit right after it. For prefix
/// Title, the names Title and Title2 count, but TitleX does not.
/// </summary>
private int CountParameters(string prefix) {
 TextBuilder name = new TextBuilder();
 int count = 0;
 for(int k = 0; k < pendingParameters.GetCount(); k++) {
  ParameterPair pair = (ParameterPair)pendingParameters.GetItem(k);
  name.SetText(pair.GetName());
  if(name.StartsWith(prefix) && (name.GetText().Length == prefix.Length || char.IsDigit(name.GetText()[prefix.Length])))
   count++;
 }
 return count;
}

/// <summary>
/// Takes the first pending entry whose name equals prefix exactly and removes it; value stays empty
/// if none matches.
/// </summary>
private void TakeParameter(string prefix, TextBuilder value) {
 TextBuilder name = new TextBuilder();
 value.SetText("");
 for(int k = 0; k < pendingParameters.GetCount(); k++) {
  ParameterPair pair = (ParameterPair)pendingParameters.GetItem(k);
  name.SetText(pair.GetName());
  if(name.EqualsExact(prefix)) {
   value.SetText(pair.GetValue());
   // The loop stops right after the removal, so the shifted indexes are never read.
   pendingParameters.RemoveAt(k);
   break;
  }
 }
}

/// <summary>
/// If the root is not my:myFields, or any child is unrecognised, the whole XML is kept raw and the
/// pairs collected so far are discarded. Known children are dispatched by position: persons,
/// signature spots, attachments or plain fields.
/// </summary>
private void ParseAssociationData(SoapReader reader) {
 TextBuilder path = new TextBuilder();
 if(0 != this.CompareIgnoreCase(reader.GetElementName(), "my:myFields")) {
  KeepRawAssociationData(reader);
  return;
 }
 int count = reader.GetChildCount();
 for(int k = 0; k < count; k++) {
  // Positional child step: for k = 0 this is /my:myFields/[1].
  path.SetText("/my:myFields/[");
  path.Append(k + 1);
  path.Append("]");
  reader.SetXPath(path.GetText());
  string element = reader.GetElementName();
  if(0 == this.CompareIgnoreCase(element, "my:Reviewers")) {
   ParsePersons(reader, path.GetText(), "Reviewers");
   continue;
  }
  if(0 == this.CompareIgnoreCase(element, "my:CC")) {
   ParsePersons(reader, path.GetText(), "CC");
   continue;
  }
  if(0 == this.CompareIgnoreCase(element, "my:DueDate") || 0 == this.CompareIgnoreCase(element, "my:DueDateDays") || 0 == this.CompareIgnoreCase(element, "my:TaskDescription") || 0 == this.CompareIgnoreCase(element, "my:TranslatorsList") || 0 == this.CompareIgnoreCase(element, "my:Description") || 0 == this.CompareIgnoreCase(element, "my:Title") || 0 == this.CompareIgnoreCase(element, "my:ManuallyInitiated") || 0 == this.CompareIgnoreCase(element, "my:StopOnBaseDocChange") || 0 == this.CompareIgnoreCase(element, "my:DefaultTaskType") || 0 == this.CompareIgnoreCase(element, "my:CreateTasksInSerial") || 0 == this.CompareIgnoreCase(element, "my:AllowChangeRequests") || 0 == this.CompareIgnoreCase(element, "my:AllowDelegation") || 0 == this.CompareIgnoreCase(element, "my:StopOnAnyReject") || 0 == this.CompareIgnoreCase(element, "my:WantedTasks") || 0 == this.CompareIgnoreCase(element, "my:SetMetadataOnSuccess") || 0 == this.CompareIgnoreCase(element, "my:MetadataSuccessField") || 0 == this.CompareIgnoreCase(element, "my:MetadataSuccessValue") || 0 == this.CompareIgnoreCase(element, "my:ApproveWhenComplete") || 0 == this.CompareIgnoreCase(element, "my:TimePerTaskVal") || 0 == this.CompareIgnoreCase(element, "my:TimePerTaskType") || 0 == this.CompareIgnoreCase(element, "my:Voting") || 0 == this.CompareIgnoreCase(element, "my:MetadataTriggerField") || 0 == this.CompareIgnoreCase(element, "my:MetadataTriggerValue") || 0 == this.CompareIgnoreCase(element, "my:InitLock") || 0 == this.CompareIgnoreCase(element, "my:MetadataStop") || 0 == this.CompareIgnoreCase(element, "my:ItemChangeStop") || 0 == this.CompareIgnoreCase(element, "my:GroupTasks") || 0 == this.CompareIgnoreCase(element, "my:IsSerial") || 0 == this.CompareIgnoreCase(element, "my:fieldALS") || 0 == this.CompareIgnoreCase(element, "my:InitiatedBy") || 0 == this.CompareIgnoreCase(element, "my:DefaultTaskType") || 0 == this.CompareIgnoreCase(element, "my:MySignatureURL") || 0 == this.CompareIgnoreCase(element, "my:LastSignatureID") || 0 == this.CompareIgnoreCase(element, "my:CurrentSignatureID") || 0 == this.CompareIgnoreCase(element, "my:AllowArbitraryApproval") || 0 == this.CompareIgnoreCase(element, "my:RejectedImageURL") || 0 == this.CompareIgnoreCase(element, "my:CanSubmit")) {
   ParseField(reader);
   continue;
  }
  if(0 == this.CompareIgnoreCase(element, "my:SignatureSpots")) {
   ParseSignatureSpots(reader, path.GetText(), "SignatureSpots");
   continue;
  }
  if(0 == this.CompareIgnoreCase(element, "my:EawfAttachments")) {
   ParseAttachments(reader, path.GetText(), "EawfAttachments");
   continue;
  }
  KeepRawAssociationData(reader);
  return;
 }
}

/// <summary>
/// Clearing parameters makes BuildWorkflowParameters take its raw branch and send this XML
/// unchanged.
/// </summary>
private void KeepRawAssociationData(SoapReader reader) {
 parameters.Clear();
 reader.SetXPath("/");
 associationData.SetText(reader.GetOuterXml());
}

/// <summary>
/// For each child Person, every field element becomes prefix + "Person" + field, with the first
/// three characters of the element name dropped. The person number is appended when there are
/// several. For example, two reviewers give ReviewersPersonDisplayName1 and 2, and one gives
/// ReviewersPersonDisplayName.
/// </summary>
private void ParsePersons(SoapReader reader, string path, string prefix) {
 reader.SetXPath(path);
 int personCount = reader.GetChildCount();
 TextBuilder personPath = new TextBuilder();
 TextBuilder name = new TextBuilder();
 for(int p = 0; p < personCount; p++) {
  personPath.SetText(path);
  personPath.Append("/my:Person[");
  personPath.Append(p + 1);
  personPath.Append("]");
  reader.SetXPath(personPath.GetText());
  int fieldCount = reader.GetChildCount();
  TextBuilder fieldPath = new TextBuilder();
  for(int f = 0; f < fieldCount; f++) {
   fieldPath.SetText(personPath.GetText());
   fieldPath.Append("/[");
   fieldPath.Append(f + 1);
   fieldPath.Append("]");
   reader.SetXPath(fieldPath.GetText());
   name.SetText(reader.GetElementName());
   name.RemoveFirst(3);
   string field = name.GetText();
   string value = reader.GetXText();
   name.SetText(prefix);
   name.Append("Person");
   name.Append(field);
   AddIndexedParameter(name.GetText(), value, (personCount > 1), p + 1);
  }
 }
}

/// <summary>
/// Each spot's attributes become prefix + "SignatureSpot" + the attribute name, numbered when there
/// are several spots. For example, SignatureSpotID on spot 2 of 2 gives
/// SignatureSpotsSignatureSpotSignatureSpotID2. Its Assignee persons follow, with the spot number
/// in their prefix.
/// </summary>
private void ParseSignatureSpots(SoapReader reader, string path, string prefix) {
 reader.SetXPath(path);
 int spotCount = reader.GetChildCount();
 TextBuilder spotPath = new TextBuilder();
 TextBuilder name = new TextBuilder();
 for(int sp = 0; sp < spotCount; sp++) {
  spotPath.SetText(path);
  spotPath.Append("/[");
  spotPath.Append(sp + 1);
  spotPath.Append("]");
  reader.SetXPath(spotPath.GetText());
  for(int at = 0; at < reader.GetAttributeCount(); at++) {
   name.SetText(reader.GetAttributeName(at));
   name.RemoveFirst(3);
   string attribute = name.GetText();
   name.SetText(prefix);
   name.Append("SignatureSpot");
   name.Append(attribute);
   AddIndexedParameter(name.GetText(), reader.GetAttributeValue(at), (spotCount > 1), sp + 1);
  }
  spotPath.Append("/my:Assignee");
  ParsePersons(reader, spotPath.GetText(), "SignatureSpotsSignatureSpot" + (spotCount > 1 ? "" + (sp + 1) : "") + "Assignee");
 }
}

/// <summary>
/// Each child's AttachedFile text is stored under EawfAttachmentsEawfAttachmentAttachedFile,
/// numbered from 1 when there are several.
/// </summary>
private void ParseAttachments(SoapReader reader, string path, string prefix) {
 reader.SetXPath(path);
 int count = reader.GetChildCount();
 TextBuilder itemPath = new TextBuilder();
 TextBuilder name = new TextBuilder();
 for(int k = 0; k < count; k++) {
  itemPath.SetText(path);
  itemPath.Append("/[");
  itemPath.Append(k + 1);
  itemPath.Append("]");
  itemPath.Append("/my:AttachedFile");
  reader.SetXPath(itemPath.GetText());
  name.SetText(prefix);
  name.Append("EawfAttachment");
  name.Append("AttachedFile");
  AddIndexedParameter(name.GetText(), reader.GetXText(), (count > 1), k + 1);
 }
}

/// <summary>
/// The element name, minus its first three characters, becomes the parameter name, for example
/// my:Title becomes Title.
/// </summary>
private void ParseField(SoapReader reader) {
 TextBuilder name = new TextBuilder();
 name.SetText(reader.GetElementName());
 name.RemoveFirst(3);
 AddParameter(name.GetText(), reader.GetXText());
}

private void AddParameter(string name, string value)  {
 AddIndexedParameter(name, value, false, 1);
}

/// <summary>
/// The index is appended only when indexed is true, so AddParameter's index 1 never reaches the
/// name.
/// </summary>
private void AddIndexedParameter(string name, string value, bool indexed, int index) {
 ParameterPair pair = new ParameterPair();
 TextBuilder key = new TextBuilder();
 key.SetText(name);
 if(indexed) {
  key.Append(index);
 }
 pair.SetName(key.GetText());
 pair.SetValue(value);
 parameters.Add(pair);
}

/// <summary>
/// A serviceUrl beginning with "http" is used unchanged. Otherwise serverUrl gets a trailing "/" if
/// it lacks one. A leading "/" is dropped from serviceUrl, which is then appended through
/// AppendEscaped with the allowed table; for example, "/Docs/a.txt" is appended as "Docs/a.txt".
/// </summary>
private void BuildItemUrl(TextBuilder url) {
 TextBuilder item = new TextBuilder();
 url.SetText(serviceUrl.GetText());
 item.SetText(serviceUrl.GetText());
 bool[] allowed;
 if(!(item.StartsWith("http"))) {
  url.SetText(serverUrl.GetText());
  if((!(serverUrl.EndsWith("/")))) {
   url.Append("/");
  }
  // Per-index flags handed to AppendEscaped together with the item path.
  allowed = new bool[] {
   false,  // 0
   false,  // 1
   false,  // 2
   false,  // 3
   false,  // 4
   false,  // 5
   false,  // 6
   false,  // 7
   false,  // 8
   false,  // 9
   true,  // 10
   false,  // 11
   false,  // 12
   true,  // 13
   true,  // 14
   true,  // 15
   true,  // 16
   true,  // 17
   true,  // 18
   true,  // 19
   true,  // 20
   true,  // 21
   true,  // 22
   true,  // 23
   true,  // 24
   true,  // 25
   false,  // 26
   false,  // 27
   false,  // 28
   false,  // 29
   false,  // 30
   false,  // 31
   true,  // 32
   true,  // 33
   true,  // 34
   true,  // 35
   true,  // 36
   true,  // 37
   true,  // 38
   true,  // 39
   true,  // 40
   true,  // 41
   true,  // 42
   true,  // 43
   true,  // 44
   true,  // 45
   true,  // 46
   true,  // 47
   true,  // 48
   true,  // 49
   true,  // 50
   true,  // 51
   true,  // 52
   true,  // 53
   true,  // 54
   true,  // 55
   true,  // 56
   true,  // 57
   true,  // 58
   false,  // 59
   false,  // 60
   false,  // 61
   false,  // 62
   true,  // 63
   false,  // 64
   true,  // 65
   true,  // 66
   true,  // 67
   true,  // 68
   true,  // 69
   true,  // 70
   true,  // 71
   true,  // 72
   true,  // 73
   true,  // 74
   true,  // 75
   true,  // 76
   true,  // 77
   true,  // 78
   true,  // 79
   true,  // 80
   true,  // 81
   true,  // 82
   true,  // 83
   true,  // 84
   true,  // 85
   true,  // 86
   true,  // 87
   true,  // 88
   true,  // 89
   true,  // 90
   false,  // 91
   false,  // 92
   false,  // 93
   false,  // 94
   false,  // 95
  };
  if(item.StartsWith("/") == true) {
   item.RemoveFirst(1);
  }
  url.AppendEscaped(item.GetText(), allowed);
 }
}

/// <summary>
/// Passes each listed template to the owner; it is dropped when the owner does not implement
/// IWorkflowEvents.
/// </summary>
public void RaiseWorkflowEvent(string baseId, string description, string id, string instantiationUrl, string name)  {
 if(events != null) events.FireWorkflow(baseId, description, id, instantiationUrl, name);
}

public override void RaiseError(int code, string description)  {
 if(events != null) events.FireError(code, description);
}

/// <summary>
/// The accept array is passed by reference, so a value the listener sets in it is visible to the
/// caller.
/// </summary>
public override void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)  {
 if(events != null) events.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
}

public override void FireSSLStatus(string message)  {
 if(events != null) events.FireSSLStatus(message);
}

}
} //end of namespace CertStore
