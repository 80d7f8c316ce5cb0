using System.Collections.Generic;
using System.Linq;

namespace ZenFulcrum.EmbeddedBrowser {
	// The store is the browser's profile: one for all browsers.
	public class CookieManager {
		public CookieManager(Browser browser) { }

		public Promise<List<Cookie>> GetCookies() {
			var promise = new Promise<List<Cookie>>();
			promise.Resolve(BrowserNative.cookies.Select(c => c.Copy()).ToList());
			return promise;
		}

		public void ClearAll() {
			BrowserNative.cookies.Clear();
		}
	}
}
