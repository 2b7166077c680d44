/*
 * Flag and value enums for assertion conditions, implicit-use kinds and targets, and collection
 * access.
 */
using System;

namespace Flex.Revit.Addin.Annotations
{
    public enum AssertionConditionType
    {
        IS_TRUE = 0,
        IS_FALSE = 1,
        IS_NULL = 2,
        IS_NOT_NULL = 3
    }
}
namespace Flex.Revit.Addin.Annotations
{
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default combines bits 1, 2 and 4, giving 7.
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
        /// <summary>
        /// WithMembers is 1 | 2, which equals 3.
        /// </summary>
        WithMembers = Itself | Members
    }
}
namespace Flex.Revit.Addin.Annotations
{
    [Flags]
    public enum CollectionAccessType
    {
        None = 0,
        Read = 1,
        ModifyExistingContent = 2,
        /// <summary>
        /// UpdatedContent is 2 | 4, which equals 6, so it also carries the ModifyExistingContent
        /// bit.
        /// </summary>
        UpdatedContent = ModifyExistingContent | 4
    }
}
