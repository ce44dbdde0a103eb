using System;

namespace Ralbevel
{
	// Methods with this attribute are to be called before the app is initialized (i.e. before
	//   `SceneManager.LoadScene()` is called to load the main scene.
	// This is useful for things such as re-configuring Unity's garbage collection mode.
	// Only static methods should have this attribute.
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
	public class CallableBeforeInitAttribute : Attribute
	{
	}
}
