/*
 * Attribute with no members that is applied to itself and to RefSafetyRulesAttribute.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    [Embedded]
    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}
