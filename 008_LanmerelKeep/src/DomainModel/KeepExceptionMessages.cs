/*
 * Names error cases as members of one enum with no explicit values, so each member's number is its
 * position counted from zero: MongoInitializationFailure is 0 and InstanceDoesNotExist is 1.
 */
namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// Types of KeepExceptions.
    /// </summary>
    public enum KeepExceptionMessages
    {
        // Generic exception Messages
        MongoInitializationFailure,     
        /// <summary>
        /// Inserting a member above any line shifts the number of every member below it, so code
        /// that stores or sends these as integers would read them differently.
        /// </summary>
        InstanceDoesNotExist,           
        UserDoesNotExist,               
        NewPasswordRequired,           
        UserIsDisabled,            
        UserIsLockedOut,                
        IncorrectPassword,                            
        UserCannotChangePassword,            
        PasswordExpired,            
        CannnotChangePasswordOnLogin,        
        PasswordDoesNotMeetMinimumLength,       
        PasswordDoesNotMeetComplexityRule,         
        PasswordRecentlyUsed,
        UnableToUpdateObject,
        /// <summary>
        /// ObjectNotFound is 14, counted from MongoInitializationFailure at 0.
        /// </summary>
        ObjectNotFound,    
        CannotUpdateMissingObjectId,
        MissingFolder,     
        UnableToMoveToFolderMissingPermissions,
        IncorrectUsageKeyProvidedOnInsert,
        CannotInsertDuplicateName,
        GroupDoesNotExist,
        ArgumentNotAnObjectId,
        ValueCannotBeNull,
        MaxDownstreamExceeded,
        MaxDownstreamPeripheralsExceeded,
        MaxPeripheralsExceeded,
        /// <summary>
        /// UnexpectedGeneralException is 26 by position.
        /// </summary>
        UnexpectedGeneralException,
        PeripheralMissingDownstreamLink,
        UnableToTakeOnwershipMissingPermissions,
        UnableToSearchHiddenObjectsMissingPermissions,
        UnableToScopeObjectToInstance,
        CardIsAlreadyAssigned,
        MustSupplyTwoFactorPassword,
        IncorrectTwoFactorPassword,
        MissingPersonForUser,
        CannotInsertDuplicateUser,
        UsernameCannotBeNull,
        BadQueryFormat,
        ServiceContainerNotFoundByMacAddress,
        ServiceContainerHasAssociatedUser,
        MissingInInstanceLink,
        MissingInstance,
        DuplicateCardNumberInBatch,
        MissingInstanceScopeLink,
        CannotInsertDuplicateMoniker,
        /// <summary>
        /// PermissionsError is 45 by position.
        /// </summary>
        PermissionsError,
        InvalidAggregateOperation,
        InvalidAggregateTimeout,
        DuplicatePinCode,
        CannotMoveInstanceToItself,
        CannotMoveInstanceToNonVarInstance,
        CannotMoveSharedInstance,
        CannotMoveInstanceAlreadyInTargetInstance,
        CannotChangeEncodedCardNumber,
        DuplicateEngageDevice,
        CannotChangeCardHexValue,
        CardHexValueNotPadded,
        CardHexValueNotValid,
        UnableToFindAndUpdateIdentityCounter,
        CannotChangeRecordId,
        CurrentUserNotSet,
        CannotChangeFolder,
        CannotObliterateRootInstance,
        MissingSystemInPermissionsTest,
        MissingCurrentInstance,
        DuplicateInstanceName,
        /// <summary>
        /// QueryTooLarge is 66 by position.
        /// </summary>
        QueryTooLarge,
        DuplicateMacAddress,
        CannotUpdateControllerPackage,
        CannotSetDestinationDispatchSettings,
        CannotSetDestinationReaderSettings,
        MissingControllerLink,
        CannotDeleteCardAssignment,
        DuplicateElevatorUserSettingForController,
        MultipleUsersForPerson,
        InputScannerReportingPrioritiesIncorrect,
        IncorrectAddressingModeForInterface,
        DuplicateCardNumberInPerson,
        CurrentInstanceNotRoot,
        CannotChangeControllerType,
        CannotChangeControllerToSameType,
        CannotChangeControllerNoCompatibleType,
        CannotRemoveMultipleLinkedObjects,
        ExceedingMaximumHolidayDayLimit,
        UnableToAquireLock,
        ExceedingMaximumHolidayTypesLimit,
        /// <summary>
        /// ValidationError is 86 by position.
        /// </summary>
        ValidationError,
        AlreadyUsingHoliday2,
        ExceedingMaximumHolidayForDaysValue,
        DuplicateOrigoConfiguration,
        MasterHolidayOptInNotSet,
        NotVarInstance,
        HolidayDayAlreadySubscribed,
        NotMasterHoliday,
        CannotEditSubsribedHolidayDay,
        InvalidOperation,
        CanntoSubscribeMasterHolidayDayToItself,
        InvalidInstanceName,
        /// <summary>
        /// NoMessage is an ordinary member numbered 98, not a default; the default value 0 of this
        /// type is MongoInitializationFailure.
        /// </summary>
        NoMessage,
        CannotRemoveConfiguration,
        UnexpectedModifiedCount,
        /// <summary>
        /// VerificationError is 101 by position.
        /// </summary>
        VerificationError,
        InvalidMoniker,
        NotSupported,
        InvalidPropertySet,
        /// <summary>
        /// ArgumentError is last at 105, so the enum spans 0 to 105; members appended after it
        /// leave all existing numbers unchanged.
        /// </summary>
        ArgumentError,
    }
}
