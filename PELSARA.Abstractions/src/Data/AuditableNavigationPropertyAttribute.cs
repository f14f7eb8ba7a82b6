/*
 * Marker attribute with no members that can only be applied to properties.
 */
using System;

namespace PELSARA.Abstractions.Data
{
    [AttributeUsage(AttributeTargets.Property)]
    public class AuditableNavigationPropertyAttribute : Attribute
    {
    }
}
