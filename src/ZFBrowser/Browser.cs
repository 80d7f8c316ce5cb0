/*
 * Wraps one page per component: the native browser is made on the first Url set or Native read,
 * and every load goes through it. Calls from page script to a registered name reach the C#
 * callback with parsed JSON arguments, and EvalJS and CallFunction return promises that are
 * already settled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser {
	public class Browser : MonoBehaviour {
		public delegate void JSCallback(JSONNode args);

		string url = "about:blank";
		// Made on first use, so a prefab's Browser that is only copied has none to share.
		BrowserNative native;
		Dictionary<string, JSCallback> functions;

		public string Url {
			get { return url; }
			set {
				url = value.StartsWith("localGame://") ? "https://game.local/" + value.Substring("localGame://".Length) : value;
				if (native == null) {
					functions = new Dictionary<string, JSCallback>();
					native = new BrowserNative((name, json) => functions[name](JSONNode.Parse(json)));
				}
				native.Load(url);
			}
		}

		BrowserNative Native {
			get {
				// Reading this before any Url was set makes the native browser by loading the
				// current url, so it causes a load of "about:blank".
				if (native == null) Url = url;
				return native;
			}
		}

		public CookieManager CookieManager { get { return new CookieManager(this); } }

		public void WhenReady(Action callback) {
			_ = Native;
			callback();
		}

		public void RegisterFunction(string name, JSCallback callback) {
			// Native is read first because it creates the functions dictionary; assigning into it
			// before then would hit a null dictionary.
			Native.Register(name);
			functions[name] = callback;
		}

		public Promise<JSONNode> EvalJS(string script, string scriptURL) {
			var promise = new Promise<JSONNode>();
			try {
				promise.Resolve(JSONNode.Parse(Native.Eval(script, scriptURL)));
			} catch (Exception e) {
				promise.Reject(e);
			}
			return promise;
		}

		public Promise<JSONNode> CallFunction(string name, params JSONNode[] arguments) {
			// Each argument is written as JSON, so name "f" with "x" and "y" runs f("x", "y")
			// under the script URL "CallFunction f".
			return EvalJS(name + "(" + string.Join(", ", arguments.Select(a => a.ToString())) + ")", "CallFunction " + name);
		}
	}
}
