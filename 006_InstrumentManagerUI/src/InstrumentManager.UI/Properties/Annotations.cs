/*
 * Defines flag and plain enums for kinds of implicit use, assertion conditions and collection
 * access; members of the Flags enums combine by bitwise OR.
 */
using System;

namespace InstrumentManager.UI.Properties
{
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default is 1|2|4 = 7, so it covers Access, Assign and fixed-signature instantiation but
        /// not bit 8.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8
    }

    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 1,
        Members = 2,
        WithMembers = Itself | Members
    }

    public enum AssertionConditionType
    {
        IS_TRUE = 0, // ReSharper disable once InconsistentNaming
        IS_FALSE = 1, // ReSharper disable once InconsistentNaming
        IS_NULL = 2, // ReSharper disable once InconsistentNaming
        IS_NOT_NULL = 3 // ReSharper disable once InconsistentNaming
    }

    [Flags]
    public enum CollectionAccessType
    {
        None = 0,
        Read = 1,
        ModifyExistingContent = 2,
        /// <summary>
        /// UpdatedContent is 2|4 = 6, so it includes the ModifyExistingContent bit.
        /// </summary>
        UpdatedContent = 2 | 4
    }
}
