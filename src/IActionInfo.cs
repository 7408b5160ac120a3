/*
 * Exposes an action's name and the location responsible for it.
 */
namespace PriraTor.Connectors.HPRecordsManager.Library
{
    public interface IActionInfo
    {
        string ActionName { get; }
        ILocationInfo RespLocation { get; }
    }
}
