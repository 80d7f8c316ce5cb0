/*
 * Marks a test scene as passed by logging a fixed line.
 */
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser {
	public static class InteractiveTestRunner {
		public static void Pass() {
			Debug.Log("Test scene passed.");
		}
	}
}
