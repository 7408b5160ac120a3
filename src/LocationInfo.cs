/*
 * Copies an interop location's uri, names, email address and id number into a data-contract class
 * whose properties are all serialized.
 */
using System;
using System.Runtime.Serialization;

namespace PriraTor.Connectors.HPRecordsManager.Library
{
    [DataContract]
    public class LocationInfo : ILocationInfo
    {
        #region internal methods
        /// <summary>
        /// A null location returns null rather than throwing, so callers must check the result. The
        /// uri is converted to int with Convert.ToInt32.
        /// </summary>
        internal static LocationInfo FromLocation(Interop.TRIMSDK.ILocation location)
        {
            if (location == null)
            {
                return (null);
            }

            LocationInfo location_info = new LocationInfo
            {
                Uri = Convert.ToInt32(location.Uri),
                SortName = location.SortName,
                FullFormattedName = location.FullFormattedName,
                EmailAddress = location.EmailAddress,
                IdNumber = location.IdNumber
            };

            return (location_info);
        }
        #endregion

        #region public properties
        [DataMember]
        public int Uri { get; set; }
        [DataMember]
        public string SortName { get; set; }
        [DataMember]
        public string FullFormattedName { get; set; }
        [DataMember]
        public string EmailAddress { get; set; }
        [DataMember]
        public string IdNumber { get; set; }
        #endregion
    }
}
