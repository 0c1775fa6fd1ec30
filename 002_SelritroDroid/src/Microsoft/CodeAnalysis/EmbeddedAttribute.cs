/*
 * An empty, sealed marker attribute, internal to the assembly, with no data.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : Attribute {
        public EmbeddedAttribute ()
        {
        }
    }
}
