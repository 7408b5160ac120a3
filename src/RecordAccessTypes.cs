/*
 * Maps access-type names to interop dxRecordAccess values, and also exposes the accepted names as
 * constants.
 */
using System;

namespace PriraTor.Connectors.HPRecordsManager.Library
{
	public static class RecordAccessTypes
	{
		public const string AddContents = "ADDCONTENTS";
		public const string ViewDocument = "VIEWDOCUMENT";
		public const string ViewRecord = "VIEWRECORD";
		public const string UpdateDocument = "UPDATEDOCUMENT";
		public const string UpdateMetadata = "UPDATEMETADATA";
		public const string ModifyAccess = "MODIFYACCESS";
		public const string DeleteRecord = "DELETERECORD";

        public static Interop.TRIMSDK.dxRecordAccess Parse(string input_value)
		{
            // Upper-casing with the invariant culture makes matching case-insensitive, so
            // "viewRecord" maps to dxViewRecord. A null input stays null through ?. and reaches
            // the default case, as any unknown name does, so both throw ArgumentException.
            switch (input_value?.ToUpperInvariant())
			{
				case AddContents:
					return Interop.TRIMSDK.dxRecordAccess.dxAddContents;

				case ViewDocument:
					return Interop.TRIMSDK.dxRecordAccess.dxViewDocument;

				case ViewRecord:
					return Interop.TRIMSDK.dxRecordAccess.dxViewRecord;

				case UpdateDocument:
					return Interop.TRIMSDK.dxRecordAccess.dxUpdateDocument;

				case UpdateMetadata:
					return Interop.TRIMSDK.dxRecordAccess.dxUpdateMetadata;

				case ModifyAccess:
					return Interop.TRIMSDK.dxRecordAccess.dxModifyAccess;

				case DeleteRecord:
					return Interop.TRIMSDK.dxRecordAccess.dxDeleteRecord;

				default:
					throw new ArgumentException($"Access type '{input_value}' is not supported");
			}
		}  
	}
}
