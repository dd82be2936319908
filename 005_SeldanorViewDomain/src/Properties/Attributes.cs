/*
 * Declares two metadata attributes that only store their constructor arguments. One records a name
 * and may be placed on parameters, fields or properties. The other records a contract string and a
 * flag, and may be repeated on one method.
 */
using System;

namespace Seldanor.View.Domain.Properties
{
  [AttributeUsage(
    AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property)]
  public sealed class ValueProviderAttribute : Attribute
  {
    public ValueProviderAttribute(string name)
    {
      Name = name;
    }

    [NotNull]
    public string Name { get; private set; }
  }

  [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
  public sealed class ContractAnnotationAttribute : Attribute
  {
    /// <summary>
    /// Chains to the two-argument constructor with the flag set to false.
    /// </summary>
    public ContractAnnotationAttribute([NotNull] string contract) : this(contract, false)
    {
    }

    public ContractAnnotationAttribute([NotNull] string contract, bool forceFullStates)
    {
      Contract = contract;
      ForceFullStates = forceFullStates;
    }

    public string Contract { get; private set; }
    public bool ForceFullStates { get; private set; }
  }
}
