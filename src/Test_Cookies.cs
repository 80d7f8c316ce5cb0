/*
 * Drives an embedded browser's cookie store from two sides, through page functions and through the
 * browser's CookieManager, and asserts that each side sees the other's changes. DoTest runs as a
 * coroutine and yields on each promise so the steps happen in order. It clears all cookies between
 * test groups so counts start from zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ZenFulcrum.EmbeddedBrowser;

[RequireComponent(typeof(Browser))]
public class Test_Cookies : MonoBehaviour {

	Browser browser;

	public void Start() {
		browser = GetComponent<Browser>();
		// Starting only after WhenReady lets the page function calls reach the loaded page.
		browser.WhenReady(() => StartCoroutine(DoTest()));
	}

	void Assert(bool condition) {
		// A failed check throws, which ends the test before the pass call at the end.
		if (!condition) throw new Exception("Failed assertion");
	}

	IEnumerator DoTest() {
		// All waits for both page-side setCookie calls before the manager reads the cookies back.
		yield return Promise<JSONNode>.All(
			browser.CallFunction("setCookie", "cookie1=value1"),
			browser.CallFunction("setCookie", "cookie2=value2")
		).ToWaitFor();

		yield return browser.CookieManager.GetCookies().Then(cookies => {
			Assert(cookies.Count(c => c.name == "cookie1" && c.value == "value1") == 1);
			Assert(cookies.Count(c => c.name == "cookie2" && c.value == "value2") == 1);
		}).ToWaitFor();

		//clear
		browser.CookieManager.ClearAll();

		// Reading through the page right after ClearAll checks that clearing reaches what scripts
		// see.
		yield return browser.CallFunction("listCookies").Then(cookies => {
			Assert(cookies.Count == 0);
		}).ToWaitFor();

		{//create test
			var cookie = new Cookie(browser.CookieManager) {
				name = "cookie3",
				value = "value3",
				domain = "game.local",
			};
			cookie.Update();

			yield return
			browser.CallFunction("listCookies").Then(cookies => {
				Assert((string)cookies["cookie3"] == "value3");
			})
			.ToWaitFor();
		}
		browser.CookieManager.ClearAll();
		//modify and delete test
		yield return Promise<JSONNode>.All(
			browser.CallFunction("setCookie", "cookie1=value1"),
			browser.CallFunction("setCookie", "cookie2=value2")
		).Then(x => browser.CookieManager.GetCookies()).Then(cookies => {
			var cookie = cookies.First(x => x.name == "cookie2");

			cookie.Delete();

			cookie = cookies.First(x => x.name == "cookie1");

			cookie.value = "fish";
			cookie.Update();
			return browser.CallFunction("listCookies");
		}).Then(cookies => {
			Assert(cookies.Count == 1);
			Assert((string)cookies["cookie1"] == "fish");
		})
		.ToWaitFor();

		//hostname and flag tests
		browser.CookieManager.ClearAll();
		{//create test
			var cookie = new Cookie(browser.CookieManager) {
				name = "http1",
				value = "value4",
				domain = "game.local",
				httpOnly = true,
			};
			cookie.Update();

			cookie = new Cookie(browser.CookieManager) {
				name = "otherSite1",
				value = "value5",
				domain = "example.com",
			};
			cookie.Update();

			cookie = new Cookie(browser.CookieManager) {
				name = "https1",
				value = "value6",
				domain = "game.local",
				secure = true,
			};
			cookie.Update();

			// Of the three cookies, the assertions expect only https1 in the page's listing: http1
			// is httpOnly and otherSite1 has another domain.
			yield return
			browser.CallFunction("listCookies").Then(cookies => {
				Assert((string)cookies["https1"] == "value6");
				Assert(cookies.Count == 1);
			}).ToWaitFor();
		}

		//dates and expiration
		browser.CookieManager.ClearAll();
		{

			// Building both dates from the current year keeps the expiry a year ahead, so the
			// cookie has not expired when it is read back.
			DateTime cTime = new DateTime(DateTime.Now.Year - 1, 1, 2, 3, 4, 5, 6);
			DateTime expTime = new DateTime(DateTime.Now.Year + 1, 1, 2, 3, 4, 5, 6);

			var cookie = new Cookie(browser.CookieManager) {
				name = "date1",
				value = "apples",
				domain = "game.local",
				creation = cTime,
				expires = expTime,
			};
			cookie.Update();
			var p = browser.CookieManager.GetCookies();
			yield return p.ToWaitFor();

			cookie = p.Value.First(x => x.name == "date1");
			Assert(cookie.expires == expTime);

		}


		InteractiveTestRunner.Pass();
	}
}
