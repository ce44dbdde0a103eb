using System;

namespace Ralbevel {

// The result of a function returning this type must be used.
[AttributeUsage(AttributeTargets.Class)]
public class MustUseAttribute : Attribute {}

}
