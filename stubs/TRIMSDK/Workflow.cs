// Stand-in for the records-manager server's COM SDK: workflow templates, workflows made from them,
// their activities and the records they refer to.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Interop.TRIMSDK
{
    public class WorkflowTemplate : NamedObject, IWorkflowTemplate
    {
        internal readonly List<Activity> Activities = new List<Activity>();

        public override btyBaseObjectTypes Type => btyBaseObjectTypes.btyNone;

        /// <summary>
        /// A workflow with the template's activities, the first ready to start.
        /// </summary>
        public Workflow NewWorkflow(Record reference_document)
        {
            Ok();
            var workflow = new Workflow();
            workflow.Activities.AddRange(Activities.Select((a, i) => new Activity
            {
                Name = a.Name, AssignedTo = a.AssignedTo, State = i == 0 ? wasActivityStates.wasReadyToStart : wasActivityStates.wasNotReady
            }));
            if (reference_document != null) workflow.WkfDocuments.NewReference(reference_document);
            return workflow;
        }

        internal override void LoadChild(XElement child)
        {
            var activity = new Activity();
            Store.Apply(activity, child);
            Activities.Add(activity);
        }
    }

    public class WorkflowTemplates : TrimCollection<WorkflowTemplate> { }

    public class Workflow : NamedObject
    {
        internal readonly List<Activity> Activities = new List<Activity>();

        public override btyBaseObjectTypes Type => btyBaseObjectTypes.btyWorkflow;
        public string JobNumber { get; set; }
        public WkfDocuments WkfDocuments { get; } = new WkfDocuments();
        public int ActivityCount => Activities.Count;
        internal override IEnumerable<string> Names => new[] { Name, JobNumber };

        public Activity GetActivity(int index) => Activities[index];

        /// <summary>
        /// A workflow needs a name; a new one gets its uri and job number.
        /// </summary>
        public override void Save()
        {
            if (string.IsNullOrWhiteSpace(Name))
            {
                Fail("A workflow needs a name.");
                return;
            }
            base.Save();
            if (string.IsNullOrEmpty(JobNumber)) JobNumber = "WF" + Uri;
        }

        internal override void LoadChild(XElement child)
        {
            if (child.Name.LocalName == "Document")
                WkfDocuments.NewReference(Store.Find<Record>(int.Parse((string)child.Attribute("Record"))));
            else
            {
                var activity = new Activity();
                Store.Apply(activity, child);
                Activities.Add(activity);
            }
        }
    }

    public class Workflows : TrimCollection<Workflow>
    {
        public void SelectByWorkflowRecords(Record record)
        {
            Select(Source.Where(w => w.WkfDocuments.Items.Contains(record)));
        }
    }

    public class WkfDocuments
    {
        internal readonly List<Record> Items = new List<Record>();

        public void NewReference(Record record)
        {
            Items.Add(record);
        }
    }

    public class Activity
    {
        public string Name { get; set; }
        public wasActivityStates State { get; set; }
        public Location AssignedTo { get; set; }

        /// <summary>
        /// Activities live in their workflow, which already holds the change.
        /// </summary>
        public void Save()
        {
        }
    }
}
