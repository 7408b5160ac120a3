// Stand-in for the records-manager server's COM SDK: the enumerations that the client uses.
namespace Interop.TRIMSDK
{
    public enum asAccessControlSettings { asPublic, asInherited, asPrivate }
    public enum atAddressTypes { atStreet, atPostal }
    public enum bhRecordBehaviour { bhDocument, bhFolder }
    /// <summary>
    /// This stub lists few object types: in the SDK, schedules, security levels, caveats, action
    /// definitions and lookup sets each have their own type, but here they report btyNone.
    /// </summary>
    public enum btyBaseObjectTypes { btyNone, btyRecord, btyLocation, btyWorkflow, btyRecRendition, btyClassification, btyRecordType }
    public enum cpClassificationPurpose { cpForRecordCreation, cpRecordSelection }
    public enum ctContactType { ctAuthor, ctAddressee, ctClient, ctOther, ctRepresentative, ctCustom1, ctCustom2, ctCustom3, ctCustom4, ctCustom5, ctCustom6, ctCustom7, ctCustom8, ctCustom9, ctCustom10 }
    public enum dxRecordAccess { dxAddContents, dxViewDocument, dxViewRecord, dxUpdateDocument, dxUpdateMetadata, dxModifyAccess, dxDeleteRecord }
    public enum etEAddressType { etMail, etWeb }
    public enum gnGender { gnUnspecified, gnMale, gnFemale, gnUnknown }
    public enum lcLocationType { lcPerson, lcOrganization, lcPosition, lcUnit }
    public enum lsRecLocSubTypes { lsUnknown, lsInContainer, lsAtLocation }
    public enum nuNotesUpdateType { nuReplace, nuPrepend, nuAppendWithNewLine, nuAppendWithUserStamp }
    public enum prmUserPermissions { prmRecordAdminRestricted, prmRecordAdmin, prmLocationAdmin }
    public enum ptLocationPurpose { ptAny, ptWorkflowAssignee }
    public enum rfRecordTypeFilter { rfAll, rfAllForCreate, rfElectronicForCreate, rfFolderToCreate, rfFolderToCreateElectronic }
    public enum rlRecordLocationType { rlContact, rlCurrent, rlHome, rlOwner }
    public enum rrRecordRelationship { rrIsRelatedTo, rrRedactionOf, rrIsAttachmentOf, rrIsAltIn, rrCustom1 }
    public enum rtRenditionType { rtOcr, rtLongevity, rtNativeMail, rtMultimedia, rtOther1 }
    public enum sdStringDisplayType { sdDefault }
    public enum sfSearchFilterTypes { sfRecordType, sfFileTypes }
    public enum stStoreType { stNone, stElectronic }
    public enum ttTrayType { ttContainers, ttDocuments }
    public enum ufUserFieldFormats { ufString, ufNumber, ufBoolean, ufDate, ufDatetime, ufDecimal, ufText, ufCurrency, ufObject }
    public enum wasActivityStates { wasNotReady, wasReadyToStart, wasStarted, wasCompleted }
}
