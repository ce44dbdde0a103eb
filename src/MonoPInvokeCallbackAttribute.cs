/*
 * Declares an attribute whose constructor takes a Type and discards it, so the attribute carries
 * no data.
 */
using System;
#pragma warning disable 169
#pragma warning disable 649
// iOS only. Cast managed function to MonoPInvokeCallback delegate and pass as a function pointer to enable IL2CPP AOT compilation
public sealed class MonoPInvokeCallbackAttribute : System.Attribute
{
	public MonoPInvokeCallbackAttribute(Type type) { }
}
