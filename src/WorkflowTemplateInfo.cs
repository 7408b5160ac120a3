/*
 * Serializable copy of a workflow template's name and Uri, made by an internal factory from the
 * SDK object.
 */
using System;
using System.Runtime.Serialization;

namespace PriraTor.Connectors.HPRecordsManager.Library
{

	[DataContract]

	public class WorkflowTemplateInfo : IWorkflowTemplateInfo
	{
		internal static WorkflowTemplateInfo FromWorkflowTemplate(Interop.TRIMSDK.IWorkflowTemplate template)
		{
			if (template==null)
			{
				return null;
			}

			WorkflowTemplateInfo result = new WorkflowTemplateInfo();

			result.Name = template.Name;
			// Convert.ToInt32 narrows the SDK Uri and throws when the value falls outside int
			// range.
			result.Uri = Convert.ToInt32(template.Uri);

			return result;
		}

		[DataMember]
		public string Name { get;set; }

		[DataMember]
		public int Uri { get;set; }
	}
}
