using System;

namespace Ralbevel {

// Public only so that the Unity editor can set it.
[AttributeUsage(AttributeTargets.Field)]
public class PublicForEditorAttribute : Attribute {}

}
