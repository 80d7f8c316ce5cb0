/*
 * xUnit tests that play scenes through Player.Load and Frame.Step with console output captured,
 * then check the log, the notices file written and the objects built; one test checks the promise
 * chaining and All rules directly.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using ZenFulcrum.EmbeddedBrowser;

// The scenes share static state (the cookie store, the frame step), so they stay in one class.
public class SceneTests {
	static SceneTests() {
		// Four levels up from the run folder is taken as the root, so relative paths such as src
		// and stubs/credits.html resolve.
		Directory.SetCurrentDirectory(Path.GetFullPath("../../../.."));
	}

	static string Play(string scene) {
		var log = new StringWriter();
		// Debug.Log writes to the console, so the returned text holds what this scene logs;
		// Frame.Step only starts components not yet started, so earlier scenes do not run again.
		Console.SetOut(log);
		Player.Load(scene);
		Frame.Step();
		return log.ToString();
	}

	[Fact]
	public void PromiseRules() {
		var source = new Promise<int>();
		bool later = false;
		// The first handler throws "bad 1", so its promise rejects and the second Then skips
		// setting later.
		var chain = source.Then(v => throw new Exception("bad " + v)).Then(v => later = true);
		source.Resolve(1);
		Assert.False(later);
		// Polling the wait rethrows the chain's rejection.
		Assert.Equal("bad 1", Assert.Throws<Exception>(() => chain.ToWaitFor().keepWaiting).Message);
		var a = new Promise<int>();
		var b = new Promise<int>();
		var all = Promise<int>.All(a, b);
		a.Resolve(1);
		// Only one of two inputs is resolved, so the whole is still pending.
		Assert.True(all.ToWaitFor().keepWaiting);
		b.Resolve(2);
		Assert.Equal(new[] { 1, 2 }, all.Value);
	}

	[Fact]
	public void ThirdPartyNotices() {
		Assert.Contains("License data written.", Play("thirdparty"));
		var notices = File.ReadAllText("src/ZFBrowser/ThirdPartyNotices.txt");
		// A line of 71 dashes and a newline is the separator the notices are expected to use.
		var sep = new string('-', 71) + "\n";
		Assert.Contains("Chromium Embedded Framework\nhttps://bitbucket.org/chromiumembedded/cef\n", notices);
		Assert.Contains("SQLite\nhttps://sqlite.org/\n" + sep + "The author disclaims", notices);
		Assert.Contains("six\nhttps://github.com/benjaminp/six\n---", notices);
		Assert.Matches(@"Copyright \(c\) 2010-2020 Benjamin Peterson\s+/\*\s+\*\s+--- See MIT License at the end of this file ---", notices);
		// Equal first and last positions, with the next check requiring the text, mean the MIT
		// license text is written once.
		Assert.Equal(notices.IndexOf("Permission is hereby granted"), notices.LastIndexOf("Permission is hereby granted"));
		Assert.Contains(sep + sep + "MIT License\n" + sep + sep + "Permission is hereby granted", notices);
		Assert.Contains("Speech Dispatcher\nhttps://github.com/brailcom/speechd\n" + sep + "GNU LESSER GENERAL PUBLIC LICENSE", notices);
		Assert.DoesNotContain("logilab", notices);
	}

	[Fact]
	public void CookieScenePasses() {
		Assert.Contains("Test scene passed.", Play("cookies"));
	}

	[Fact]
	public void GuiScene() {
		Play("gui");
		// Frame.components keeps every test's components, so the last ones belong to this scene.
		var test = Frame.components.OfType<Test_CreateGUI>().Last();
		// The newest Browser is taken as the panel copy; the next checks confirm it is not the
		// prefab and sits under the canvas.
		var copy = Frame.components.OfType<Browser>().Last();
		Assert.NotSame(test.prefab, copy.gameObject);
		Assert.Null(test.prefab.transform.parent);
		var rt = copy.GetComponent<RectTransform>();
		Assert.Same(test.canvas.transform, rt.parent);
		Assert.Equal((new Vector2(0, 0), new Vector2(1, 1), new Vector2(120, 49), new Vector2(-120, -21)), (rt.anchorMin, rt.anchorMax, rt.offsetMin, rt.offsetMax));
		Assert.Equal(Vector3.one, rt.localScale);
		Assert.Equal("https://game.local/test/Display_Cursors.html", copy.Url);
		// Value can be read at once because EvalJS settles before returning.
		Assert.Equal("Display Cursors", (string)copy.EvalJS("document.title", "test").Value);
		// An unknown scene name gives the usage message and exit code 2.
		Assert.Equal(2, Player.Main(new[] { "nope" }));
	}
}
