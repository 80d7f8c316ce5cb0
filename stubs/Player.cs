// Stand-in for the Unity player: builds in code the objects that each scene would hold, then runs frames.
using System;
using UnityEngine;
using ZenFulcrum.EmbeddedBrowser;

public static class Player {
	public static int Main(string[] args) {
		if (args.Length != 1 || Load(args[0]) == null) {
			Console.Error.WriteLine("usage: dotnet run -- thirdparty|cookies|gui");
			return 2;
		}
		try {
			// Unlike the Unity player, which runs frames until quit, this starts the new
			// components once and exits.
			Frame.Step();
		} catch (Exception e) {
			Debug.LogError(e);
			return 1;
		}
		return 0;
	}

	public static GameObject Load(string scene) {
		switch (scene) {
		case "thirdparty":
			return new GameObject("Third party notices", typeof(Browser), typeof(GenThirdParty));
		case "cookies":
			var cookies = new GameObject("Cookie test", typeof(Browser), typeof(Test_Cookies));
			cookies.GetComponent<Browser>().Url = "localGame://test/Cookies.html";
			return cookies;
		case "gui":
			var test = new GameObject("GUI test", typeof(Test_CreateGUI)).GetComponent<Test_CreateGUI>();
			test.canvas = new GameObject("Canvas", typeof(RectTransform));
			test.prefab = new GameObject("Browser panel", typeof(RectTransform), typeof(Browser));
			return test.gameObject;
		}
		return null;
	}
}
