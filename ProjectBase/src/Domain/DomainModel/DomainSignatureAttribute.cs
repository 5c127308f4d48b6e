using System;

namespace ProjectBase.Domain.DomainModel
{
    /// <summary>
    /// Marks a property as part of the entity's domain signature.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DomainSignatureAttribute : Attribute
    {
    }
}
