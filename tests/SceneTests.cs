using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using ZenFulcrum.EmbeddedBrowser;

// The scenes share static state (the cookie store, the frame step), so they stay in one class.
public class SceneTests {
	static SceneTests() {
		Directory.SetCurrentDirectory(Path.GetFullPath("../../../.."));
	}

	static string Play(string scene) {
		var log = new StringWriter();
		Console.SetOut(log);
		Player.Load(scene);
		Frame.Step();
		return log.ToString();
	}

	[Fact]
	public void PromiseRules() {
		var source = new Promise<int>();
		bool later = false;
		var chain = source.Then(v => throw new Exception("bad " + v)).Then(v => later = true);
		source.Resolve(1);
		Assert.False(later);
		Assert.Equal("bad 1", Assert.Throws<Exception>(() => chain.ToWaitFor().keepWaiting).Message);
		var a = new Promise<int>();
		var b = new Promise<int>();
		var all = Promise<int>.All(a, b);
		a.Resolve(1);
		Assert.True(all.ToWaitFor().keepWaiting);
		b.Resolve(2);
		Assert.Equal(new[] { 1, 2 }, all.Value);
	}
}
