/*
 * Places a browser prefab under a canvas, stretched to fill it minus fixed margins, and points it
 * at a local test page.
 */
using UnityEngine;
using UnityEngine.UI;
using ZenFulcrum.EmbeddedBrowser;

public class Test_CreateGUI : MonoBehaviour
{
	public GameObject prefab;
	public GameObject canvas;

	protected void Start() {
		var inst = Instantiate(prefab);
		inst.transform.SetParent(canvas.transform);
		var rt = inst.GetComponent<RectTransform>();
		rt.anchorMin = new Vector2(0, 0);
		rt.anchorMax = new Vector2(1, 1);
		// Margins are 120 left and right, 49 at the bottom and 21 at the top.
		rt.offsetMin = new Vector2(120,49);
		rt.offsetMax = new Vector2(-120,-21);
		rt.transform.localScale = Vector3.one;

		var browser = inst.GetComponent<Browser>();
		browser.Url = "localGame://test/Display_Cursors.html";
	}

}
