using System;

namespace Ralbevel {

// Visible more widely than needed so that tests can reach it.
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Method)]
public class VisibleForTestsAttribute : Attribute {}

}
