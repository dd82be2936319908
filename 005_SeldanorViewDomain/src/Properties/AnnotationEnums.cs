// ReSharper disable once CheckNamespace

using System;

namespace Seldanor.View.Domain.Properties
{
    // Defines annotations from JetBrains for ReSharper for better static code analysis
    // https://www.jetbrains.com/help/resharper/ContractAnnotation.html
    // https://www.jetbrains.com/help/resharper/Reference__Code_Annotation_Attributes.html

    /// <summary>
    /// Indicates the condition parameter of the assertion method.
    /// </summary>
    public enum AssertionConditionType
    {
        /// <summary>
        /// The values match the annotation library's numbering, so do not renumber them.
        /// </summary>
        IS_TRUE = 0,    // Indicates that the marked parameter should be evaluated to true
        IS_FALSE = 1,   // Indicates that the marked parameter should be evaluated to false
        IS_NULL = 2,    // Indicates that the marked parameter should be evaluated to null value
        IS_NOT_NULL = 3 // Indicates that the marked parameter should be evaluated to not null value
    }

    /// <summary>
    /// Describes the type of access a collection-type parameter undergoes
    /// during usage in a called method.
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        /// <summary>
        /// Indicates that the parameter is never used for modification of target collection.
        /// </summary>
        None = 0,

        /// <summary>
        /// Indicates that the target collection object is used to read its content.
        /// </summary>
        Read = 1,

        /// <summary>
        /// Indicates that the target collection object is updated.
        /// </summary>
        ModifyExistingContent = 1 << 1,

        /// <summary>
        /// UpdatedContent includes ModifyExistingContent, so testing for that flag also matches
        /// UpdatedContent. The value is 2 | 4 = 6.
        /// </summary>
        UpdatedContent = ModifyExistingContent | 1 << 2
    }

    /// <summary>
    /// Default implicit use kind.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Flag values are powers of two so they can be combined; they must stay in step with the
        /// analysis tool.
        /// </summary>
        Access = 1,     // Elements should be implicitly used in any manner, generates type fields/properties usage references.
        Assign = 2,     // Implicit use deduced from assignment expressions (fields), places inspection warning suppressions on assignments.
        InstantiatedWithFixedConstructorSignature = 4, // Instantiation implicit use.
        InstantiatedNoFixedConstructorSignature = 8,
        /// <summary>
        /// Default is 1 | 2 | 4 = 7 and leaves out InstantiatedNoFixedConstructorSignature.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature // Default behavior.
    };

    /// <summary>
    /// Specifies the complete code element(s) which should be considered used
    /// when conditions defined in <seealso cref="ImplicitUseKindFlags"/> are met.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags   // Specify what is considered to be used implicitly when marked
    {
        /// <summary>
        /// Default refers to Itself, the member declared below it, and takes its value of 1.
        /// </summary>
        Default = Itself,           // Members of entity marked in this manner are considered used.
        Itself = 1,                 // Indicates the annotated element itself.
        Members = 2,                // Indicates the type members of the marked type.
        /// <summary>
        /// WithMembers is 1 | 2 = 3.
        /// </summary>
        WithMembers = Itself | Members  // Includes the marked type and all its members.
    }
}
