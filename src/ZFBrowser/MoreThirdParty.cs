/*
 * Holds a shared, mutable list of (name, license text, homepage) entries, with one entry here.
 */
using System.Collections.Generic;

namespace ZenFulcrum.EmbeddedBrowser {
	// What the product holds besides Chromium's own libraries.
	public static class MoreThirdParty {
		public static List<(string name, string license, string homepage)> items = new List<(string, string, string)> {
			("Chromium Embedded Framework", "BSD license: https://bitbucket.org/chromiumembedded/cef/src/master/LICENSE.txt", "https://bitbucket.org/chromiumembedded/cef"),
		};
	}
}
