/*
 * Declares a data-free marker attribute that may be placed on properties and fields.
 */
using System;

namespace Ralbevel {

[AttributeUsage(
  AttributeTargets.Property | AttributeTargets.Field)]
public class InitOnlyAttribute : Attribute {}

}
