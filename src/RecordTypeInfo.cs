/*
 * Copies an interop record type's name, uri and replace and version permissions into a
 * serializable class; null input returns null.
 */
using System;
using System.Runtime.Serialization;

namespace PriraTor.Connectors.HPRecordsManager.Library
{
	[DataContract]
	public class RecordTypeInfo : IRecordTypeInfo
	{
		#region internal methods
		internal static RecordTypeInfo FromRecordType(Interop.TRIMSDK.IRecordType record_type)
		{
			if (record_type == null)
			{
				return (null);
			}

			// HasElectronicStore is true for any non-zero StoreType and false only when it is 0.
			RecordTypeInfo record_type_info = new RecordTypeInfo
			{
				Name = record_type.Name,
				Uri = Convert.ToInt32(record_type.Uri),
				AllowReplace = record_type.AllowReplace,
				AllowVersions = record_type.AllowVersions,
				HasElectronicStore = record_type.StoreType != 0
			};

			return (record_type_info);
		}
		#endregion

		#region public properties
		[DataMember]
		public string Name { get; set; }
		[DataMember]
		public int Uri { get; set; }
		[DataMember]
		public bool AllowReplace { get; set; }
		[DataMember]
		public bool AllowVersions { get; set; }
		[DataMember]
		public bool HasElectronicStore { get; set; }
		#endregion
	}
}
