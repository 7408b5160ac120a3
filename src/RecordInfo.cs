/*
 * Copies an interop record into a serializable class, and maps the record's type through
 * RecordTypeInfo.FromRecordType. A null record returns null.
 */
using System;
using System.Runtime.Serialization;

namespace PriraTor.Connectors.HPRecordsManager.Library
{
	[DataContract]
	public class RecordInfo : IRecordInfo
	{
		#region internal methods
		internal static RecordInfo FromRecord(Interop.TRIMSDK.IRecord record)
		{
			if (record == null)
			{
				return null;
			}
			else
			{
				// IsContainer is also true when the record's type does not usually behave as a
				// document, even if the record itself is not flagged as a container.
				RecordInfo record_info = new RecordInfo
				{
					Title = record.Title,
					Uri = Convert.ToInt32(record.Uri),
					Number = record.Number,
					IsElectronic = record.IsElectronic,
					IsContainer = record.IsContainer || record.RecordType.UsualBehaviour != Interop.TRIMSDK.bhRecordBehaviour.bhDocument,
					Extension = record.Extension,
					RecordType = RecordTypeInfo.FromRecordType(record.RecordType)
				};
				// The two reads are wrapped separately, so if one fails only that property keeps
				// its default (DateTime's default or a null path) and the mapping still finishes.
				try
				{
					record_info.DateModified = record.DateModified;
				}
				catch { }
				try
				{
					record_info.CheckedOutPath = record.CheckedOutPath;
				}
				catch { }
				return record_info;
			}
		}
		#endregion

		#region public properties
		[DataMember]
		public string Title { get; set; }
		[DataMember]
		public int Uri { get; set; }
		[DataMember]
		public string Number { get; set; }
		[DataMember]
		public bool IsElectronic { get; set; }
		[DataMember]
		public bool IsContainer { get; set; }
		[DataMember]
		public string Extension { get; set; }
		[DataMember]
		public RecordTypeInfo RecordType { get; set; }
		[DataMember]
		public System.DateTime DateModified { get; set; }
		[DataMember]
		public string CheckedOutPath { get; set; }
		#endregion
	}
}
