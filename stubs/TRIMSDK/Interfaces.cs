// Stand-in for the records-manager server's COM SDK: the interfaces that the client reads objects
// through, and the later SDK versions' interfaces that it casts to. Each declares only the members
// used through it.
using System;

namespace Interop.TRIMSDK
{
    public interface IBaseObject
    {
        btyBaseObjectTypes Type { get; }
        object GetProperty(int property_id);
        object GetUserField(FieldDefinition field, sdStringDisplayType display_type = sdStringDisplayType.sdDefault);
    }

    public interface IRecord
    {
        string Title { get; }
        int Uri { get; }
        string Number { get; }
        bool IsElectronic { get; }
        bool IsContainer { get; }
        string Extension { get; }
        RecordType RecordType { get; }
        DateTime DateModified { get; }
        string CheckedOutPath { get; }
        int ErrorCode { get; }
        string ErrorMessage { get; }
        void SetAsFinal(bool remove_old_revisions);
        void SetUserField(FieldDefinition field, object value);
        object GetUserField(FieldDefinition field, sdStringDisplayType display_type = sdStringDisplayType.sdDefault);
    }

    public interface ILocation
    {
        int Uri { get; }
        string SortName { get; }
        string FullFormattedName { get; }
        string EmailAddress { get; }
        string IdNumber { get; }
    }

    public interface IRecordType
    {
        string Name { get; }
        int Uri { get; }
        bool AllowReplace { get; }
        bool AllowVersions { get; }
        stStoreType StoreType { get; }
    }

    public interface IClassification
    {
        string IdNumber { get; }
        string Name { get; }
        string Title { get; }
        int Uri { get; }
    }

    public interface IActionDef
    {
        string ActionName { get; }
        Location RespLocation { get; }
    }

    public interface INamedObject
    {
        string Name { get; }
        int Uri { get; }
    }

    public interface ISchedule : INamedObject { }
    public interface ISecurityLevel : INamedObject { }
    public interface ISecurityCaveat : INamedObject { }
    public interface IWorkflowTemplate : INamedObject { }
    public interface ILookupSet : INamedObject { }
    public interface IRecordSearch : INamedObject { }
}

namespace Interop.TRIMSDK82
{
    public interface Database
    {
        Classifications MakeClassifications();
        Interop.TRIMSDK.LookupSet GetLookupSet(object name);
        LookupItems MakeLookupItems();
    }

    public interface InputDocument
    {
        string MessageId { get; set; }
    }

    public interface Classifications
    {
        string SearchString { get; set; }
        object Next();
    }

    public interface LookupItems
    {
        string SearchString { get; set; }
        Interop.TRIMSDK.LookupItem ChooseOneUI(int parent_window);
    }
}

namespace Interop.TRIMSDK92
{
    public interface Classification
    {
        PlnOnlyRecordTypes PlnOnlyRecordTypes { get; }
    }

    public interface PlnOnlyRecordTypes
    {
        int Count { get; }
        PlnOnlyRecordType Item(int index);
    }

    public interface PlnOnlyRecordType
    {
        Interop.TRIMSDK.RecordType RecordType { get; }
    }
}
