/*
 * Builds a tree of workflow log entries, where each log is a named section holding plain steps and
 * nested sections, and renders it as HTML, a tag-filtered flat list of step texts, or XML that
 * Load reads back into a tree. Nested sections are attached through Create or AddNode and keep a
 * parent link, so every Add raises StepAdded on the root log. Tags on leaf steps drive the error
 * checks and filtering, and metadata added to any section is gathered upward by GetMetadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using cyviRix.Framework.Exceptions;

namespace cyviRix.Framework.Reporting 
{
  public class WorkflowLog : WorkflowLogStep
  {
    /// <summary>
    /// Null for a root log; TopLevelParent walks these links upward.
    /// </summary>
    private WorkflowLog _parentWorkflowLog;
    /// <summary>
    /// Plain steps and nested logs in insertion order; a nested log is itself a WorkflowLogStep
    /// here.
    /// </summary>
    private readonly List<WorkflowLogStep> _steps = new List<WorkflowLogStep>();
    private string _sectionName = String.Empty;
    private int _tabWidth = 2;
    private readonly List<IWorkflowLogMetadata> _metadata = new List<IWorkflowLogMetadata>();

    /// <summary>
    /// Passes empty text to the base, so the base text falls back to its placeholder; it is not
    /// shown because Text and ToXMLNode are overridden to use the section name.
    /// </summary>
    private WorkflowLog(WorkflowLog parentWorkflowLog, string sectionName)
      : base(String.Empty)
    {
      if (String.IsNullOrEmpty(sectionName))
      {
        sectionName = "Section Name Null Or Empty";
      }
      this._sectionName = sectionName;
      this._parentWorkflowLog = parentWorkflowLog;
    }

    private WorkflowLog(WorkflowLog parentWorkflowLog, string sectionName, int tabWidth)
      : this(parentWorkflowLog, sectionName)
    {
      _tabWidth = tabWidth;
    }

    public static WorkflowLog Load(string xml)
    {
      return fromXML(xml);
    }

    public static WorkflowLog Create(string sectionName, int tabWidth = 2)
    {
      return new WorkflowLog(null, sectionName, tabWidth);
    }

    /// <summary>
    /// With a parent, the new section is appended to that parent's steps and takes the parent's tab
    /// width; without one it becomes a new root with the default width of 2.
    /// </summary>
    public static WorkflowLog Create(string sectionName, WorkflowLog parentWorkflowLog)
    {
      if (parentWorkflowLog == null)
      {
        return Create(sectionName);
      }
      return parentWorkflowLog.addWorkflowLog(parentWorkflowLog, sectionName);
    }

    public WorkflowLog TopLevelParent
    {
      get
      {
        var parent = this;
        while (parent._parentWorkflowLog != null)
        {
          parent = parent._parentWorkflowLog;
        }
        return parent;
      }
    }

    /// <summary>
    /// Calling this with no tags returns false, because the tag loop in Contains never runs.
    /// </summary>
    public bool ContainsTag(params WorkflowLogStepTagEnum[] tags)
    {
      return Contains(tags);
    }

    /// <summary>
    /// this function will return true if any one of the children nodes contains the tags
    /// </summary>
    /// <param name="tags"></param>
    /// <returns></returns>
    internal override bool Contains(params WorkflowLogStepTagEnum[] tags)
    {
      foreach (var tag in tags)
      {
        foreach (var step in _steps)
        {
          if (step.Contains(tags))
          {
            return true;
          }
        }
      }
      return false;
    }

    public delegate void StepAddedDelegate(string text);
    public event StepAddedDelegate StepAdded;
    /// <summary>
    /// Raises the event on the root rather than on this section, so one subscription on the root
    /// sees steps added at any depth.
    /// </summary>
    private void notifyStepAdded(string text)
    {
      if (TopLevelParent.StepAdded != null)
      {
        TopLevelParent.StepAdded(text);
      }
    }

    public WorkflowLog AddNode(string sectionName)
    {
      var newWorkflowLog = Create(sectionName, this);

      return newWorkflowLog;
    }

    /// <summary>
    /// The step text is shortened or replaced by the step constructor, but subscribers receive
    /// stepText exactly as passed.
    /// </summary>
    public WorkflowLogStep Add(string stepText)
    {
      var step = new WorkflowLogStep(stepText);
      _steps.Add(step);
      notifyStepAdded(stepText);
      return step;
    }

    public WorkflowLogStep Add(string stepText, params WorkflowLogStepTagEnum[] stepTags)
    {
      var step = new WorkflowLogStep(stepText, stepTags);
      _steps.Add(step);
      notifyStepAdded(stepText);
      return step;
    }

    /// <summary>
    /// Adds without raising StepAdded; used while rebuilding a tree from XML.
    /// </summary>
    private void add(WorkflowLogStep wfl)
    {
      _steps.Add(wfl);
    }

    /// <summary>
    /// Nested sections are added without a StepAdded notification.
    /// </summary>
    private WorkflowLog addWorkflowLog(WorkflowLog parentWorkflowLog, string sectionName)
    {
      var wfl = new WorkflowLog(parentWorkflowLog, sectionName, _tabWidth);
      _steps.Add(wfl);
      return wfl;
    }

    public override string Text
    {
      get
      {
        return _sectionName;
      }
    }

    public string ToHTML()
    {
      var sb = new StringBuilder();
      sb.Append("<html><body>");
      sb.Append(toHTML());
      sb.Append("</body></html>");
      return sb.ToString();
    }

    /// <summary>
    /// Each section becomes a table framed by Starting and Ending rows carrying the section name,
    /// with nested logs rendered as inner tables inside a row.
    /// </summary>
    private string toHTML()
    {
      var sb = new StringBuilder();
      sb.Append("<table width=100%>");
      sb.Append("<tr><td>Starting:</td><td>" + Text + "</td></tr>");
      foreach (var step in _steps)
      {
        var workflowLog = step as WorkflowLog;
        sb.Append("<tr><td></td><td>" + (workflowLog != null ? workflowLog.toHTML() : step.Text) + "</td></tr>");
      }
      sb.Append("<tr><td>Ending:</td><td>" + Text + "</td></tr>");
      sb.Append("</table>");
      return sb.ToString();
    }

    /// <summary>
    /// The section tree is wrapped in a root WorkflowLog element, which fromXML later skips by
    /// reading the root's first child.
    /// </summary>
    public XmlDocument ToXMLDocument()
    {
      var doc = new XmlDocument();
      var element = doc.CreateElement("WorkflowLog");
      doc.AppendChild(element);
      element.AppendChild(ToXMLNode(doc));
      return doc;
    }

    public string ToXML()
    {

      var xml = ToXMLDocument().OuterXml;
      if (string.IsNullOrEmpty(xml))
      {
        xml = "<WorkflowLog><Step section=\"Null XML Found\" /></WorkflowLog>";
      }
      return xml;
    }

    public List<String> ToStepList(params WorkflowLogStepTagEnum[] tags)
    {
      var list = new List<string>();
      appendSteps(list,tags);
      return list;
    }
    /// <summary>
    /// Flattens depth-first: nested logs are recursed into and never listed themselves, and a leaf
    /// is listed only if it has at least one of the tags, so a call with no tags yields an empty
    /// list.
    /// </summary>
    private void appendSteps(List<string> stepList, params WorkflowLogStepTagEnum[] tags)
    {
      foreach (var step in _steps)
      {
        var workflowLog = step as WorkflowLog;
        if (workflowLog != null)
        {
          workflowLog.appendSteps(stepList, tags);
        }
        else
        {
          if (step.Contains(tags))
          {
            stepList.Add(step.Text);
          }
        }
      }
    }

    #region FROM XML

    private static WorkflowLog fromXML(string xml)
    {
      var doc = new XmlDocument();
      // With no resolver, external resources such as DTDs are not fetched while the document
      // loads.
      doc.XmlResolver = null;
      doc.LoadXml(xml);
      var el = doc.DocumentElement;
      if (el == null)
      {
        throw new DeveloperException("Badly Formed Workflow Xml document");
      }
      // Only the first child of the root is read, matching the single section written by
      // ToXMLDocument.
      var topLevelWorkflow = fromXMLNode(el.ChildNodes[0]);
      return topLevelWorkflow;
    }

    private static WorkflowLog fromXMLNode(XmlNode node)
    {
      if (node == null || node.Attributes == null || node.Attributes["section"] == null)
      {
        throw new DeveloperException("Badly Formed Workflow Xml document");
      }
      // Sections rebuilt here are created as roots, so a loaded nested log has no parent link and
      // its StepAdded is raised on itself.
      var wfl = Create(node.Attributes["section"].Value);
      foreach (XmlNode childNode in node.ChildNodes)
      {
        if (childNode.Attributes == null)
        {
          throw new DeveloperException("Badly Formed Workflow Xml document");
        }
        // A section attribute marks a nested log; any child element without one is read as a plain
        // step.
        var attr = childNode.Attributes["section"];
        if (attr == null)
        {
          wfl.add(WorkflowLogStep.FromXMLNode(childNode));
        }
        else
        {
          var childWfl = fromXMLNode(childNode);
          wfl.add(childWfl);
        }
      }
      return wfl;
    }
    #endregion
    #region TO XML



    /// <summary>
    /// Writes a section as a Step element distinguished from plain steps by its section attribute,
    /// which fromXMLNode relies on when reading back.
    /// </summary>
    internal override XmlNode ToXMLNode(XmlDocument doc)
    {
      var element = doc.CreateElement("Step");
      var sectionAttr = doc.CreateAttribute("section");
      sectionAttr.Value = _sectionName;
      element.Attributes.Append(sectionAttr);
      foreach (var step in _steps)
      {
        element.AppendChild(step.ToXMLNode(doc));
      }
      return element;
    }
    #endregion

    public bool ContainsErrorTag
    {
      get
      {
        // Only FinancialsError and CreditCardError count as errors, found anywhere among
        // descendant steps.
        return ContainsTag(WorkflowLogStepTagEnum.FinancialsError) || ContainsTag(WorkflowLogStepTagEnum.CreditCardError);
      }
    }

    public static bool TagsStringContainsErrors(string tags)
    {
      // A plain substring test on the tag names, so it works on a comma-joined tags attribute
      // value.
      return (tags.Contains(WorkflowLogStepTagEnum.FinancialsError.ToString()) || tags.Contains(WorkflowLogStepTagEnum.CreditCardError.ToString()));
    }

    /// <summary>
    /// Duplicates are detected with List.Contains, that is by Equals; a new entry is also recorded
    /// as a step, which raises StepAdded.
    /// </summary>
    public void AddMetadata(IWorkflowLogMetadata metadata)
    {
      if (!_metadata.Contains(metadata))
      {
        _metadata.Add(metadata);
        Add(string.Format("Added Metadata: {0}", metadata.ToMetadataStepText()));
      }
    }

    /// <summary>
    /// Metadata from nested sections comes first, in depth-first order, followed by this section's
    /// own, with duplicates dropped by Equals.
    /// </summary>
    public List<IWorkflowLogMetadata> GetMetadata()
    {
      var metadataList = new List<IWorkflowLogMetadata>();
      foreach (var step in _steps)
      {
        if (step is WorkflowLog)
        {
          foreach (var metadata in ((WorkflowLog)step).GetMetadata())
          {
            if (!metadataList.Contains(metadata))
            {
              metadataList.Add(metadata);
            }
          }
        }
      }
      foreach (var metadata in _metadata)
      {
        if (!metadataList.Contains(metadata))
        {
          metadataList.Add(metadata);
        }
      }
      return metadataList;
    }
  }

  public class WorkflowLogStep 
  {
    private readonly string _text = string.Empty;
    private readonly List<WorkflowLogStepTagEnum> _tags = new List<WorkflowLogStepTagEnum>();

    /// <summary>
    /// Text longer than 140 characters is cut to its first 100 plus " ...", so a 150-character text
    /// becomes 104 characters; texts of 101 to 140 characters are kept whole.
    /// </summary>
    internal WorkflowLogStep(string text)
    {
      if (String.IsNullOrEmpty(text))
      {
        text = "WorkflowLogStep text Null or Empty";
      }
      if (text.Length > 140)
      {
        text = text.Substring(0,100) + " ...";
      }
      _text = text;
    }

    internal WorkflowLogStep(string text, params WorkflowLogStepTagEnum[] stepTags)
      : this(text)
    {
      AddTag(stepTags);
    }

    /// <summary>
    /// Tags already present are skipped, so each tag is stored at most once and in first-seen
    /// order.
    /// </summary>
    internal void AddTag(params WorkflowLogStepTagEnum[] stepTags)
    {
      if (stepTags == null)
      {
        return;
      }
      foreach (var tag in stepTags)
      {
        if (!Contains(tag))
        {
          _tags.Add(tag);
        }
      }
    }

    /// <summary>
    /// True when the step has at least one of the given tags; an empty argument list gives false.
    /// </summary>
    internal virtual bool Contains(params WorkflowLogStepTagEnum[] tags)
    {
      foreach (var tag in tags)
      {
        if (_tags.Contains(tag))
        {
          return true;
        }
      }
      return false;
    }

    public virtual string Text
    {
      get
      {
        return _text;
      }
    }

    internal virtual XmlNode ToXMLNode(XmlDocument doc)
    {
      var element = doc.CreateElement("Step");
      element.InnerText = _text;
      if (_tags.Count > 0)
      {
        addTagsToNode(element);
      }
      return element;
    }

    /// <summary>
    /// Tag names are joined with commas, matching the split in extractTagsFromNode.
    /// </summary>
    private void addTagsToNode(XmlElement node)
    {
      var tags = new StringBuilder();
      foreach (var tag in _tags)
      {
        if (tags.Length > 0)
        {
          tags.Append(',');
        }
        tags.Append(tag.ToString());
      }
      if (node.OwnerDocument == null)
      {
        throw new DeveloperException("Badly Formed Workflow Xml document");
      }
      var attr = node.OwnerDocument.CreateAttribute("tags");
      attr.Value = tags.ToString();
      node.Attributes.Append(attr);
    }

    internal static WorkflowLogStep FromXMLNode(XmlNode node)
    {
      var text = node.InnerText;
      var wfl = new WorkflowLogStep(text);

      extractTagsFromNode(wfl, node);
      return wfl;
    }

    private static void extractTagsFromNode(WorkflowLogStep step, XmlNode node)
    {
      var tagsAttr = node.Attributes["tags"];
      if (tagsAttr != null)
      {
        string[] tags = tagsAttr.Value.Split(new[] { ',' });
        foreach (var tag in tags)
        {
          // Enum.Parse throws on a name that is not a WorkflowLogStepTagEnum member, so an unknown
          // tag makes Load fail.
          step.AddTag((WorkflowLogStepTagEnum)Enum.Parse(typeof(WorkflowLogStepTagEnum), tag));
        }
      }
    }
  }
}
