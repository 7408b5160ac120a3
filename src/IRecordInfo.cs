/*
 * Read-only view of a record's identity, kind, file extension, type, modified date and checkout
 * path; RecordType returns the concrete RecordTypeInfo class rather than an interface.
 */
using System;

namespace PriraTor.Connectors.HPRecordsManager.Library
{
    public interface IRecordInfo
    {
        string Title { get; }
        int Uri { get; }
        string Number { get; }
        bool IsElectronic { get; }
        bool IsContainer { get; }
        string Extension { get; }
        RecordTypeInfo RecordType { get; }
        DateTime DateModified { get; }
        string CheckedOutPath { get; }
    }
}
