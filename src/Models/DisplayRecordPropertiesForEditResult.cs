/*
 * Serializable outcome of showing record properties for editing, pairing a TrimActionResult with
 * an optional error message.
 */
using System.Runtime.Serialization;

namespace PriraTor.Connectors.HPRecordsManager.Library.Models
{
    [DataContract()]
    public class DisplayRecordPropertiesForEditResult
    {
        [DataMember()]
        public TrimActionResult Result { get; set; }

        [DataMember()]
        public string ErrorMessage { get; set; }

        public DisplayRecordPropertiesForEditResult()
        {
        }

        /// <summary>
        /// The error message defaults to null, so callers reporting success can pass just the
        /// result.
        /// </summary>
        public DisplayRecordPropertiesForEditResult(TrimActionResult result, string error_message = null)
        {
            Result = result;
            ErrorMessage = error_message;
        }
    }
}
