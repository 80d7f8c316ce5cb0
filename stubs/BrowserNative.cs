// Stand-in for the native Chromium browser, one per Browser: AngleSharp parses the pages and runs their scripts
// (Jint), with no screen. It keeps the one cookie store of the profile.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Io;
using AngleSharp.Scripting;
using Jint;
using Jint.Native;
using Jint.Native.Json;
using Jint.Runtime.Interop;
using UnityEngine;
using ZenFulcrum.EmbeddedBrowser;

public class BrowserNative : ICookieProvider {
	public static readonly List<Cookie> cookies = new List<Cookie>();

	readonly JsScriptingService scripting = new JsScriptingService();
	readonly IBrowsingContext context;
	// Hands a registered function's name and the JSON of its arguments back to the Browser.
	readonly Action<string, string> call;
	readonly List<string> functions = new List<string>();
	IDocument document;

	public BrowserNative(Action<string, string> call) {
		this.call = call;
		context = BrowsingContext.New(Configuration.Default.With(scripting).With<ICookieProvider>(_ => this));
	}

	Engine Engine { get { return scripting.GetOrCreateJint(document); } }

	public void Load(string url) {
		string html = "";
		if (url.StartsWith("https://game.local/")) html = File.ReadAllText(Application.dataPath + "/StreamingAssets/" + url.Substring("https://game.local/".Length));
		else if (url == "about:credits") html = File.ReadAllText("stubs/credits.html");
		document = context.OpenAsync(r => r.Content(html).Address(url)).Result;
		foreach (var name in functions) Define(name);
		Debug.Log("Loaded " + url + " (" + document.Title + ")");
	}

	public void Register(string name) {
		functions.Add(name);
		Define(name);
	}

	void Define(string name) {
		var engine = Engine;
		engine.SetValue(name, new ClrFunction(engine, name, (self, args) => {
			call(name, Json(engine, new JsArray(engine, args)));
			return JsValue.Undefined;
		}));
	}

	public string Eval(string script, string scriptURL) {
		var engine = Engine;
		return Json(engine, engine.Evaluate(script, scriptURL));
	}

	static string Json(Engine engine, JsValue value) {
		var json = new JsonSerializer(engine).Serialize(value);
		return json.IsUndefined() ? "null" : json.ToString();
	}

	public string GetCookie(Url url) {
		var seen = cookies.Where(c => (url.Host == c.domain || url.Host.EndsWith("." + c.domain)) && !c.httpOnly && (!c.secure || url.Scheme == "https") && !(c.expires <= DateTime.Now));
		return string.Join("; ", seen.Select(c => c.name + "=" + c.value));
	}

	public void SetCookie(Url url, string text) {
		var pair = text.Split(';')[0].Split('=', 2);
		// AngleSharp also hands on a response's empty cookie header.
		if (pair.Length < 2) return;
		new Cookie(null) { name = pair[0].Trim(), value = pair[1].Trim(), domain = url.Host }.Update();
	}
}
