namespace PriraTor.Connectors.HPRecordsManager.Library
{
    /// <summary>
    /// Workflow template name and uri.
    /// </summary>
    public interface IWorkflowTemplateInfo
    {
        string Name { get; }
        int Uri { get; }
    }
}
