using System;
using Interop.TRIMSDK;
using Interop.TRIMSDK92;

namespace PriraTor.Connectors.HPRecordsManager.Library.Extensions
{
    static class ClassificationExtensions
    {
		/// <summary>
		/// A null record type is never usable. From SDK 92 on, true only when the type is among the
		/// classification's PlnOnlyRecordTypes; before that, only when it equals OnlyRecordType. A
		/// classification with no such restriction gives false.
		/// </summary>
		public static bool CanUseForRecordCreationOfType(this Interop.TRIMSDK.Classification classification, Interop.TRIMSDK.RecordType record_type, Logging_Class log)
		{
			if (null == record_type)
			{
				return false;
			}
            
			//For some reason, the  Classification Interop.TRIMSDK.Classification.RecordTypeIsLegalForClassification and Interop.TRIMSDK.Classification.RecordTypeIsLegalForClassificationEx methods
			//do not seem to give the expected result in newer versions of HPRM. The following two checks should mimic them.
			if( classification.Database.SdkVersion >= 92 )
			{
                // The cast to the 92 interface holds only when SdkVersion is at least 92, which
                // the check above ensures.
                Interop.TRIMSDK92.PlnOnlyRecordTypes plnOnlyRecordTypes = ( (Interop.TRIMSDK92.Classification)classification).PlnOnlyRecordTypes;
                for (int type_index = 0; type_index < plnOnlyRecordTypes.Count; type_index++)
                {
                    if (plnOnlyRecordTypes.Item(type_index).RecordType.Uri == record_type.Uri)
                    {
                        return true;
                    }
                }
                
            }
			else
			{
				if (null != classification.OnlyRecordType && (classification.OnlyRecordType.Uri == record_type.Uri))
				{
					return true;
				}
			}
            return false;
        }
    }
}
