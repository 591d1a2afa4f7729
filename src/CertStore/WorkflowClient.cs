using nsoftware.InSP;
using CertStore;

namespace CertStore {
internal sealed class WorkflowClient : IConnectionSettings2 {
private SoapReader templateReader;
private SoapReader todoReader;
private int todoCount;
private int templateCount;
private int selectedTemplate;
private int selectedTodo;
private bool extraParameters;
private ObjectList todos = new ObjectList();
private ObjectList parameters = new ObjectList();
private ObjectList pendingParameters = new ObjectList();
private TextBuilder serviceUrl = new TextBuilder();
private TextBuilder templateDescription = new TextBuilder();
private TextBuilder templateId = new TextBuilder();
private TextBuilder templateName = new TextBuilder();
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
  Reset();
 } catch(CertException) {}
}

public string GetServiceUrl() { return serviceUrl.NH(); }

public int GetTodoCount() { return todoCount; }

public int GetSelectedTodoIndex() { return selectedTodo; }

public ObjectList GetTodos() { return todos; }

public ObjectList GetParameters() { return parameters; }

public int GetTemplateCount() { return templateCount; }

public string GetTemplateDescription() { return templateDescription.NH(); }

public string GetTemplateId() { return templateId.NH(); }

public int GetSelectedTemplateIndex() { return selectedTemplate; }

public string GetTemplateName() { return templateName.NH(); }

public string GetAssociationData() { return associationData.NH(); }

public void SetServiceUrl(string value)  { serviceUrl.NZ(value); }

public void SelectTodo(int index) {
 if(0 != todoCount || 0 != index) {
  if(index >= todoCount) {
   throw new CertException(912, "The index is out of range.");
  } else {
   selectedTodo = index;
   TextBuilder path = new TextBuilder();
   todos.Clear();
   path.NZ("/soap:Envelope/soap:Body/GetToDosForItemResponse/GetToDosForItemResult/ToDoData/xml/rs:data/z:row[");
   path.NJ(selectedTodo + 1);
   path.NW("]");
   todoReader.SetXPath(path.NH());
   int count = todoReader.NS();
   for(int k = 0; k < count; k++) {
    ParameterPair pair = new ParameterPair();
    pair.SetName(todoReader.NS(k));
    pair.SetValue(todoReader.NZ(k));
    todos.Add(pair);
   }
  }
 }
}

public void SelectTemplate(int index) {
 if(0 != templateCount || 0 != index) {
  if(index >= templateCount) {
   throw new CertException(912, "The index is out of range.");
  } else {
   selectedTemplate = index;
   TextBuilder path = new TextBuilder();
   parameters.Clear();
   associationData.NZ("");
   path.NZ("/soap:Envelope/soap:Body/GetTemplatesForItemResponse/GetTemplatesForItemResult/" + 
"TemplateData/WorkflowTemplates/WorkflowTemplate[");
   path.NJ(index + 1);
   path.NW("]");
   templateReader.SetXPath(path.NH());
   templateDescription.NZ(templateReader.IV("Description"));
   templateName.NZ(templateReader.IV("Name"));
   path.NW("/WorkflowTemplateIdSet");
   templateReader.SetXPath(path.NH());
   templateId.NZ(templateReader.IV("TemplateId"));
   LoadAssociationData();
  }
 }
}

public void SetAssociationData(string value)  { associationData.NZ(value); }

public void Reset() {
 serviceUrl.NZ("");
 templateDescription.NZ("");
 templateId.NZ("");
 templateName.NZ("");
 associationData.NZ("");
 todos.Clear();
 parameters.Clear();
 pendingParameters.Clear();
 extraParameters = false;
 todoCount = 0;
 templateCount = 0;
 selectedTemplate = 0;
 selectedTodo = 0;
 templateReader.II();
 templateReader.SetBuildDom(true);
 todoReader.II();
 todoReader.SetBuildDom(true);
 base.InitializeEndpoints();
}

public void ListTodos() {
 TextBuilder path = new TextBuilder();
 TextBuilder itemUrl = new TextBuilder();
 todoCount = 0;
 selectedTodo = 0;
 todoReader.II();
 todoReader.SetBuildDom(true);
 todos.Clear();
 base.ResetState();
 base.BuildSoapEnvelope("GetToDosForItem", "workflow/", path);
 BuildItemUrl(itemUrl);
 base.SetField("item", itemUrl.NH());
 CallService(workflowService.NH());
 todoReader.II();
 todoReader.SetBuildDom(true);
 todoReader.LoadXml(base.GetResult());
 path.NW("/ToDoData");
 todoReader.SetXPath(path.NH());
 if(todoReader.IE() > 0) {
  try {
   path.NW("/xml/rs:data");
   todoReader.SetXPath(path.NH());
   todoCount = todoReader.IE();
   SelectTodo(0);
  } catch(CertException) {}
 }
}

public void ListTemplates() {
 TextBuilder path = new TextBuilder();
 TextBuilder itemUrl = new TextBuilder();
 TextBuilder templatePath = new TextBuilder();
 templateCount = 0;
 selectedTemplate = 0;
 templateReader.II();
 templateReader.SetBuildDom(true);
 templateDescription.NZ("");
 templateId.NZ("");
 templateName.NZ("");
 parameters.Clear();
 base.ResetState();
 base.BuildSoapEnvelope("GetTemplatesForItem", "workflow/", path);
 BuildItemUrl(itemUrl);
 base.SetField("item", itemUrl.NH());
 CallService(workflowService.NH());
 templateReader.II();
 templateReader.SetBuildDom(true);
 templateReader.LoadXml(base.GetResult());
 path.NW("/TemplateData/WorkflowTemplates");
 templateReader.SetXPath(path.NH());
 templateCount = templateReader.IE();
 for(int k = 0; k < templateCount; k++) {
  templatePath.NZ(path.NH());
  templatePath.NW("/WorkflowTemplate[");
  templatePath.NJ(k + 1);
  templatePath.NW("]");
  templateReader.SetXPath(templatePath.NH());
  string name = templateReader.IV("Name");
  string description = templateReader.IV("Description");
  string instantiationUrl = templateReader.IV("InstantiationUrl");
  templatePath.NW("/WorkflowTemplateIdSet");
  templateReader.SetXPath(templatePath.NH());
  string id = templateReader.IV("TemplateId");
  string baseId = templateReader.IV("BaseId");
  RaiseWorkflowEvent(baseId, description, id, instantiationUrl, name);
 }
 SelectTemplate(0);
 Y();
}

public void StartWorkflow() {
 if(0 == templateCount)
  throw new CertException(909, "ListWorkflows must be called before attempting this operation.");
 TextBuilder workflowParameters = new TextBuilder();
 TextBuilder path = new TextBuilder();
 TextBuilder itemUrl = new TextBuilder();
 BuildWorkflowParameters(workflowParameters);
 if(extraParameters) {
  RaiseStatusLine("", -1, workflowParameters.NH());
 }
 base.ResetState();
 base.BuildSoapEnvelope("StartWorkflow", "workflow/", path);
 BuildItemUrl(itemUrl);
 base.SetField("item", itemUrl.NH());
 base.SetField("templateId", templateId.NH());
 SetFieldRaw("workflowParameters", workflowParameters.NH());
 try {
  CallService(workflowService.NH());
 } catch(CertException ex) {
  string message = ex.GetErrorMessage();
  TextBuilder text = new TextBuilder();
  text.NZ(message);
  if(text.IE("Exception from HRESULT: 0x8102009B") > -1) {
   text.NW(" The error is generally caused by there is already a running workflow instance.");
  }
  throw new CertException(ex.GetErrorCode(), text.NH());
 }
}

public void AlterTodo() {
 TextBuilder path = new TextBuilder();
 TextBuilder taskData = new TextBuilder();
 TextBuilder itemUrl = new TextBuilder();
 TextBuilder escaped = new TextBuilder();
 string todoId = "";
 string todoListId = "";
 if(0 == todos.d())
  throw new CertException(909, "No task parameters specified.");
 taskData.NZ("<ToDoData xmlns=\"http://schemas.microsoft.com/sharepoint/soap/workflow/\">");
 taskData.NW("<xml xmlns:rs=\"urn:schemas-microsoft-com:rowset\" xmlns:z=\"#RowsetSchema\">");
 taskData.NW("<rs:data ItemCount=\"1\">");
 taskData.NW("<z:row ");
 for(int k = 0; k < todos.d(); k++) {
  ParameterPair pair = (ParameterPair)todos.o(k);
  if(0 == this.Q(pair.GetName(), "ows_ID")) {
   todoId = pair.GetValue();
  } else if(0 == this.Q(pair.GetName(), "ows_TaskListId")) {
   todoListId = pair.GetValue();
  }
  taskData.NW(" ");
  taskData.NW(pair.GetName());
  taskData.NW("=\"");
  escaped.NZ(pair.GetValue());
  EscapeXml(escaped);
  taskData.NW(escaped.NH());
  taskData.NW("\" ");
 }
 taskData.NW(" />");
 taskData.NW("</rs:data>");
 taskData.NW("</xml>");
 taskData.NW("</ToDoData>");
 if(0 == this.NJ(todoId))
  throw new CertException(909, "Task id must be specified.");
 if(0 == this.NJ(todoListId))
  throw new CertException(909, "Todo list id must be specified.");
 base.ResetState();
 base.BuildSoapEnvelope("AlterToDo", "workflow/", path);
 BuildItemUrl(itemUrl);
 base.SetField("item", itemUrl.NH());
 base.SetField("todoId", todoId);
 base.SetField("todoListId", todoListId);
 SetFieldRaw("taskData", taskData.NH());
 CallService(workflowService.NH());
}

private void LoadAssociationData() {
 TextBuilder xml = new TextBuilder();
 TextBuilder path = new TextBuilder();
 path.NZ("/soap:Envelope/soap:Body/GetTemplatesForItemResponse/GetTemplatesForItemResult/" + 
"TemplateData/WorkflowTemplates/WorkflowTemplate[");
 path.NJ(selectedTemplate + 1);
 path.NW("]/AssociationData/string");
 templateReader.SetXPath(path.NH());
 xml.NZ(templateReader.GetXText());
 SoapReader reader = new SoapReader(null, kq);
 reader.SetBuildDom(true);
 reader.LoadXml(xml.NH());
 reader.SetXPath("/");
 ParseAssociationData(reader);
}

private void BuildWorkflowParameters(TextBuilder output) {
 if(0 == parameters.d()) {
  output.NZ(associationData.NH());
 } else {
  pendingParameters.Clear();
  for(int k = 0; k < parameters.d(); k++) {
   ParameterPair copy = new ParameterPair();
   ParameterPair source = (ParameterPair)parameters.o(k);
   copy.SetName(source.GetName());
   copy.SetValue(source.GetValue());
   pendingParameters.Add(copy);
  }
  output.NZ("<my:myFields xml:lang=\"en-us\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"" + 
" xmlns:my=\"http://schemas.microsoft.com/office/infopath/2003/myXSD\">");
  AppendElement("", "fieldALS", -1, "", output);
  AppendElement("", "InitiatedBy", -1, "", output);
  AppendPersons("", "Reviewers", output);
  AppendPersons("", "CC", output);
  AppendSignatureSpots("SignatureSpots", output);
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
  output.NW("</my:myFields>");
  if(0 != pendingParameters.d()) {
   ParameterPair first = (ParameterPair)pendingParameters.o(0);
   TextBuilder message = new TextBuilder();
   message.NZ("Unknown parameter [");
   message.NW(first.GetName());
   message.NW("] encountered. Please set WorkflowParamXML instead.");
   throw new CertException(909, message.NH());
  }
 }
}

private void AppendAttachments(string prefix, TextBuilder output) {
 TextBuilder key = new TextBuilder();
 key.NZ(prefix);
 key.NW("EawfAttachment");
 key.NW("AttachedFile");
 int count = CountParameters(key.NH());
 if(count <= 0)
  return;
 key.NZ(prefix);
 key.NW("EawfAttachment");
 output.NW("<my:EawfAttachments>");
 for(int k = 0; k < count; k++) {
  output.NW("<my:EawfAttachment>");
  AppendElement(key.NH(), "AttachedFile", count > 1 ? k : -1, "", output);
  output.NW("</my:EawfAttachment>");
 }
 output.NW("</my:EawfAttachments>");
}

private void AppendSignatureSpots(string prefix, TextBuilder output) {
 TextBuilder key = new TextBuilder();
 key.NZ(prefix);
 key.NW("SignatureSpotSignatureSpotID");
 int count = CountParameters(key.NH());
 if(count <= 0)
  return;
 key.NZ(prefix);
 key.NW("SignatureSpot");
 output.NW("<my:SignatureSpots>");
 for(int k = 0; k < count; k++) {
  output.NW("<my:SignatureSpot");
  int index = count > 1 ? k : -1;
  AppendAttribute(key.NH(), "SignatureSpotID", index, output);
  AppendAttribute(key.NH(), "SuggestedSigner", index, output);
  output.NW(">");
  AppendPersons(key.NH() + (index >= 0 ? "" + (index + 1) : ""), "Assignee", output);
  output.NW("</my:SignatureSpot>");
 }
 output.NW("</my:SignatureSpots>");
}

private void AppendPersons(string prefix, string name, TextBuilder output) {
 TextBuilder key = new TextBuilder();
 key.NZ(prefix);
 key.NW(name);
 key.NW("PersonDisplayName");
 int count = CountParameters(key.NH());
 if(count <= 0)
  return;
 key.NZ(prefix + name);
 key.NW("Person");
 output.NW("<my:");
 output.NW(name);
 output.NW(">");
 for(int k = 0; k < count; k++) {
  output.NW("<my:Person>");
  int index = count > 1 ? k : -1;
  AppendElement(key.NH(), "DisplayName", index, "", output);
  AppendElement(key.NH(), "AccountId", index, "", output);
  AppendElement(key.NH(), "AccountType", index, "", output);
  AppendElement(key.NH(), "ID", index, "", output);
  AppendElement(key.NH(), "Type", index, "", output);
  AppendElement(key.NH(), "EmailAddress", index, "", output);
  AppendElement(key.NH(), "Order", index, "", output);
  AppendElement(key.NH(), "Comment", index, "", output);
  AppendElement(key.NH(), "ApprovalType", index, "", output);
  AppendElement(key.NH(), "SignatureID", index, "", output);
  AppendElement(key.NH(), "Department", index, "", output);
  output.NW("</my:Person>");
 }
 output.NW("</my:");
 output.NW(name);
 output.NW(">");
}

private void AppendElement(string prefix, string name, int index, string attributes, TextBuilder output) {
 TextBuilder key = new TextBuilder();
 TextBuilder value = new TextBuilder();
 key.NZ(prefix);
 key.NW(name);
 if(index >= 0)
  key.NJ(index + 1);
 int count = CountParameters(key.NH());
 if(count <= 0)
  return;
 TakeParameter(key.NH(), value);
 output.NW("<my:");
 output.NW(name);
 if(0 < this.NJ(attributes)) {
  output.NW(" ");
  output.NW(attributes);
 }
 output.NW(">");
 output.NW(value.NH());
 output.NW("</my:");
 output.NW(name);
 output.NW(">");
}

private void AppendAttribute(string prefix, string name, int index, TextBuilder output) {
 TextBuilder key = new TextBuilder();
 TextBuilder value = new TextBuilder();
 key.NZ(prefix);
 key.NW(name);
 if(index >= 0)
  key.NJ(index + 1);
 int count = CountParameters(key.NH());
 if(count <= 0)
  return;
 TakeParameter(key.NH(), value);
 output.NW(" my:");
 output.NW(name);
 output.NW("=\"");
 output.NW(value.NH());
 output.NW("\"");
}

private int CountParameters(string prefix) {
 TextBuilder name = new TextBuilder();
 int count = 0;
 for(int k = 0; k < pendingParameters.d(); k++) {
  ParameterPair pair = (ParameterPair)pendingParameters.o(k);
  name.NZ(pair.GetName());
  if(name.IT(prefix) && (name.NH().Length == prefix.Length || char.IsDigit(name.NH()[prefix.Length])))
   count++;
 }
 return count;
}

private void TakeParameter(string prefix, TextBuilder value) {
 TextBuilder name = new TextBuilder();
 value.NZ("");
 for(int k = 0; k < pendingParameters.d(); k++) {
  ParameterPair pair = (ParameterPair)pendingParameters.o(k);
  name.NZ(pair.GetName());
  if(name.II(prefix)) {
   value.NZ(pair.GetValue());
   pendingParameters.W(k);
   break;
  }
 }
}

private void ParseAssociationData(SoapReader reader) {
 TextBuilder path = new TextBuilder();
 if(0 != this.Q(reader.IT(), "my:myFields")) {
  KeepRawAssociationData(reader);
  return;
 }
 int count = reader.IE();
 for(int k = 0; k < count; k++) {
  path.NZ("/my:myFields/[");
  path.NJ(k + 1);
  path.NW("]");
  reader.SetXPath(path.NH());
  string element = reader.IT();
  if(0 == this.Q(element, "my:Reviewers")) {
   ParsePersons(reader, path.NH(), "Reviewers");
   continue;
  }
  if(0 == this.Q(element, "my:CC")) {
   ParsePersons(reader, path.NH(), "CC");
   continue;
  }
  if(0 == this.Q(element, "my:DueDate") || 0 == this.Q(element, "my:DueDateDays") || 0 == this.Q(element, "my:TaskDescription") || 0 == this.Q(element, "my:TranslatorsList") || 0 == this.Q(element, "my:Description") || 0 == this.Q(element, "my:Title") || 0 == this.Q(element, "my:ManuallyInitiated") || 0 == this.Q(element, "my:StopOnBaseDocChange") || 0 == this.Q(element, "my:DefaultTaskType") || 0 == this.Q(element, "my:CreateTasksInSerial") || 0 == this.Q(element, "my:AllowChangeRequests") || 0 == this.Q(element, "my:AllowDelegation") || 0 == this.Q(element, "my:StopOnAnyReject") || 0 == this.Q(element, "my:WantedTasks") || 0 == this.Q(element, "my:SetMetadataOnSuccess") || 0 == this.Q(element, "my:MetadataSuccessField") || 0 == this.Q(element, "my:MetadataSuccessValue") || 0 == this.Q(element, "my:ApproveWhenComplete") || 0 == this.Q(element, "my:TimePerTaskVal") || 0 == this.Q(element, "my:TimePerTaskType") || 0 == this.Q(element, "my:Voting") || 0 == this.Q(element, "my:MetadataTriggerField") || 0 == this.Q(element, "my:MetadataTriggerValue") || 0 == this.Q(element, "my:InitLock") || 0 == this.Q(element, "my:MetadataStop") || 0 == this.Q(element, "my:ItemChangeStop") || 0 == this.Q(element, "my:GroupTasks") || 0 == this.Q(element, "my:IsSerial") || 0 == this.Q(element, "my:fieldALS") || 0 == this.Q(element, "my:InitiatedBy") || 0 == this.Q(element, "my:DefaultTaskType") || 0 == this.Q(element, "my:MySignatureURL") || 0 == this.Q(element, "my:LastSignatureID") || 0 == this.Q(element, "my:CurrentSignatureID") || 0 == this.Q(element, "my:AllowArbitraryApproval") || 0 == this.Q(element, "my:RejectedImageURL") || 0 == this.Q(element, "my:CanSubmit")) {
   ParseField(reader);
   continue;
  }
  if(0 == this.Q(element, "my:SignatureSpots")) {
   ParseSignatureSpots(reader, path.NH(), "SignatureSpots");
   continue;
  }
  if(0 == this.Q(element, "my:EawfAttachments")) {
   ParseAttachments(reader, path.NH(), "EawfAttachments");
   continue;
  }
  KeepRawAssociationData(reader);
  return;
 }
}

private void KeepRawAssociationData(SoapReader reader) {
 parameters.Clear();
 reader.SetXPath("/");
 associationData.NZ(reader.IC());
}

private void ParsePersons(SoapReader reader, string path, string prefix) {
 reader.SetXPath(path);
 int personCount = reader.IE();
 TextBuilder personPath = new TextBuilder();
 TextBuilder name = new TextBuilder();
 for(int p = 0; p < personCount; p++) {
  personPath.NZ(path);
  personPath.NW("/my:Person[");
  personPath.NJ(p + 1);
  personPath.NW("]");
  reader.SetXPath(personPath.NH());
  int fieldCount = reader.IE();
  TextBuilder fieldPath = new TextBuilder();
  for(int f = 0; f < fieldCount; f++) {
   fieldPath.NZ(personPath.NH());
   fieldPath.NW("/[");
   fieldPath.NJ(f + 1);
   fieldPath.NW("]");
   reader.SetXPath(fieldPath.NH());
   name.NZ(reader.IT());
   name.IN(3);
   string field = name.NH();
   string value = reader.GetXText();
   name.NZ(prefix);
   name.NW("Person");
   name.NW(field);
   AddIndexedParameter(name.NH(), value, (personCount > 1), p + 1);
  }
 }
}

private void ParseSignatureSpots(SoapReader reader, string path, string prefix) {
 reader.SetXPath(path);
 int spotCount = reader.IE();
 TextBuilder spotPath = new TextBuilder();
 TextBuilder name = new TextBuilder();
 for(int sp = 0; sp < spotCount; sp++) {
  spotPath.NZ(path);
  spotPath.NW("/[");
  spotPath.NJ(sp + 1);
  spotPath.NW("]");
  reader.SetXPath(spotPath.NH());
  for(int at = 0; at < reader.NS(); at++) {
   name.NZ(reader.NS(at));
   name.IN(3);
   string attribute = name.NH();
   name.NZ(prefix);
   name.NW("SignatureSpot");
   name.NW(attribute);
   AddIndexedParameter(name.NH(), reader.NZ(at), (spotCount > 1), sp + 1);
  }
  spotPath.NW("/my:Assignee");
  ParsePersons(reader, spotPath.NH(), "SignatureSpotsSignatureSpot" + (spotCount > 1 ? "" + (sp + 1) : "") + "Assignee");
 }
}

private void ParseAttachments(SoapReader reader, string path, string prefix) {
 reader.SetXPath(path);
 int count = reader.IE();
 TextBuilder itemPath = new TextBuilder();
 TextBuilder name = new TextBuilder();
 for(int k = 0; k < count; k++) {
  itemPath.NZ(path);
  itemPath.NW("/[");
  itemPath.NJ(k + 1);
  itemPath.NW("]");
  itemPath.NW("/my:AttachedFile");
  reader.SetXPath(itemPath.NH());
  name.NZ(prefix);
  name.NW("EawfAttachment");
  name.NW("AttachedFile");
  AddIndexedParameter(name.NH(), reader.GetXText(), (count > 1), k + 1);
 }
}

private void ParseField(SoapReader reader) {
 TextBuilder name = new TextBuilder();
 name.NZ(reader.IT());
 name.IN(3);
 AddParameter(name.NH(), reader.GetXText());
}

private void AddParameter(string name, string value)  {
 AddIndexedParameter(name, value, false, 1);
}

private void AddIndexedParameter(string name, string value, bool indexed, int index) {
 ParameterPair pair = new ParameterPair();
 TextBuilder key = new TextBuilder();
 key.NZ(name);
 if(indexed) {
  key.NJ(index);
 }
 pair.SetName(key.NH());
 pair.SetValue(value);
 parameters.Add(pair);
}

private void BuildItemUrl(TextBuilder url) {
 TextBuilder item = new TextBuilder();
 url.NZ(serviceUrl.NH());
 item.NZ(serviceUrl.NH());
 bool[] allowed;
 if(!(item.IT("http"))) {
  url.NZ(serverUrl.NH());
  if((!(serverUrl.Ix("/")))) {
   url.NW("/");
  }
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
  if(item.IT("/") == true) {
   item.IN(1);
  }
  url.o(item.NH(), allowed);
 }
}

public void RaiseWorkflowEvent(string baseId, string description, string id, string instantiationUrl, string name)  {
 if(events != null) events.FireWorkflow(baseId, description, id, instantiationUrl, name);
}

public override void RaiseError(int code, string description)  {
 if(events != null) events.FireError(code, description);
}

public override void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)  {
 if(events != null) events.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
}

public override void FireSSLStatus(string message)  {
 if(events != null) events.FireSSLStatus(message);
}

}
} //end of namespace CertStore
