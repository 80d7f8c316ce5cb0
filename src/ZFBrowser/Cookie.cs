/*
 * A cookie in the shared store BrowserNative.cookies: Update swaps any stored entry with the same
 * name and domain for a copy, so later edits need another Update, and Delete removes such entries.
 */
using System;

namespace ZenFulcrum.EmbeddedBrowser {
	public class Cookie {
		public string name, value, domain;
		public bool httpOnly, secure;
		public DateTime creation = DateTime.Now;
		public DateTime? expires;

		public Cookie(CookieManager manager) { }

		internal Cookie Copy() { return (Cookie)MemberwiseClone(); }

		public void Update() {
			Delete();
			BrowserNative.cookies.Add(Copy());
		}

		public void Delete() {
			BrowserNative.cookies.RemoveAll(c => c.name == name && c.domain == domain);
		}
	}
}
