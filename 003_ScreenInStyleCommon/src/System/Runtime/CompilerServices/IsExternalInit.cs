/*
 * Defining this type lets the compiler emit init-only setters and records.
 */
namespace System.Runtime.CompilerServices;

internal sealed class IsExternalInit
{
}
