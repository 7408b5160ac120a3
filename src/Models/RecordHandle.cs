using System;
using System.Runtime.Serialization;

namespace PriraTor.Connectors.HPRecordsManager.Library.Models
{
    /// <summary>
    /// a class to represent either the record number or the record uri
    /// </summary>
    [DataContract()]
    public class RecordHandle
    {
        /// <summary>
        /// Either Number or Uri is set by the constructors; the default constructor leaves both
        /// empty.
        /// </summary>
        [DataMember()]
        public String Number { get; set; }

        /// <summary>
        /// Nullable so that "no uri" differs from a uri of zero.
        /// </summary>
        [DataMember()]
        public int? Uri { get; set; }

        public RecordHandle()
        {
        }

        public RecordHandle(string number)
        {
            this.Number = number;
        }

        public RecordHandle(int uri)
        {
            this.Uri = uri;
        }
    }
}
