/*
 * Declares an empty sealed attribute type, visible only inside its own assembly.
 */
namespace Microsoft.CodeAnalysis;

internal sealed class EmbeddedAttribute : System.Attribute { }
