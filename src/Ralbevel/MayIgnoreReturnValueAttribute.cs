/*
 * Declares a data-free marker attribute that may be placed on methods.
 */
using System;

namespace Ralbevel {

[AttributeUsage(AttributeTargets.Method)]
public class MayIgnoreReturnValueAttribute : Attribute {}

}
