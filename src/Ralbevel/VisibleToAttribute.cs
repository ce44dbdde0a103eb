using System;

namespace Ralbevel {

// Internal only so that the given type can call it.
[AttributeUsage(AttributeTargets.Constructor)]
public class VisibleToAttribute : Attribute {
  public VisibleToAttribute(Type type) {}
}

}
