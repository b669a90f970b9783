/*
 * Declares an empty internal attribute type with no usage restrictions.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}
