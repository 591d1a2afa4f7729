using System.Reflection;

namespace InSP.Tests {
	// Reaches a component's engine (its private field obj): tests call the engine method that the
	// public method calls after its licence line, since no runtime licence is installed here.
	static class Engines {
		public static T Of<T>(object component) {
			return (T)component.GetType().GetField("obj", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(component);
		}
	}
}
