/*
 * Builds a third-party notices text file from two sources: a resource digest of common licenses,
 * and license entries reported by a script running in the attached browser, plus the entries in
 * MoreThirdParty.items. Each digest section goes into the footer and into a flattened lookup used
 * for matching. Each reported license is normalized, blacklisted names are dropped or trimmed, and
 * any embedded copy of a common license is replaced with a pointer to the footer. A report whose
 * first argument is null ends the run and writes the file, so Start must set up the digest and
 * blacklistNotes before reports arrive.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using ZenFulcrum.EmbeddedBrowser;
using System.Text.RegularExpressions;

//Used by a tool to generate the ThirdPartyNotices.txt
public class GenThirdParty : MonoBehaviour {
	const string sep = "-----------------------------------------------------------------------\n";

	StringBuilder output = new StringBuilder();
	StringBuilder footer = new StringBuilder();

	Dictionary<string, string> commonLicenses = new Dictionary<string, string>();
	Dictionary<string, string> commonLicensesFlat = new Dictionary<string, string>(); //unformatted file


	public void Start() {
		Browser browser = GetComponent<Browser>();

		// Working copy of the blacklist; names are checked off as they are reported, and
		// FinishOutput logs any left over.
		blacklistNotes = new List<string>(blacklist);


		{
			//this won't be included up top, so instead put all the common licenses below

			string[] sourceLines = Resources.Load<TextAsset>("LicenseDigest").text.Split(new char[] { '\n' });

			footer.Append(sep).Append(sep).Append(sep).Append("\n\n\n");
			StringBuilder digest = new StringBuilder();
			string currentTitle = "";

			for (int i = 0; i < sourceLines.Length; i++) {
				// A line starting with "!" opens a new section titled by the rest of the line, and
				// stores the previous section if there was one.
				if (sourceLines[i].StartsWith("!")) {
					if (currentTitle.Length != 0) {
						string curText = digest.ToString().Trim().Replace("\r\n", "\n");
						commonLicenses[currentTitle] = curText;
						commonLicensesFlat[currentTitle] = Flatten(curText);
						footer.Append(sep).Append(sep).Append(currentTitle + "\n").Append(sep).Append(sep).Append(digest).Append("\n\n\n");
					}
					// Clears the builder for the next section's text.
					digest.Length = 0;
					currentTitle = sourceLines[i].Substring(1);
					continue;
				}
				digest.Append(sourceLines[i]).Append("\n");
			}
		}

		//this one is an odd one with links to licenses
		for (int i=0; i<MoreThirdParty.items.Count; i++) {
			var item = MoreThirdParty.items[i];
			var parts = new List<JSONNode>();
			parts.Add(item.name);
			parts.Add(item.license);
			parts.Add(item.homepage);
			HandleLicense(new JSONNode(parts));
		}

		browser.WhenReady(() => {
			browser.Url = "about:credits";
			TextAsset script = Resources.Load<TextAsset>("ScrapeThirdParty");

			// The function is registered before the script runs so the script's calls to
			// reportLicense reach HandleLicense.
			browser.RegisterFunction("reportLicense", HandleLicense);
			browser.EvalJS(script.text, "ScrapeThirdParty.js").Done();
		});
	}

	static List<string> blacklist = new List<string>() {
	"Speech Dispatcher",
	"Android bionic libc",
	"LCOV - the LTP GCOV extension",
	"logilab",
	"pylint",
	"Google VR SDK",
	};

	List<string> blacklistNotes;

	void HandleLicense(JSONNode args) {
		// A null name is the end signal from the reporter, not a library entry.
		if (args[0].IsNull) {
			FinishOutput();
			return;
		}

		string name = (string)args[0];
		string license = (string)args[1];
		string homepage = (string)args[2];

		// Normalizes line endings so the flattened comparison and the later substrings see the
		// same text.
		license = license.Replace("\r\n", "\n").Replace("^L", string.Empty);

		if (name == "Speech Dispatcher") {
			license = license.Substring(license.IndexOf("GNU LESSER GENERAL PUBLIC LICENSE", StringComparison.Ordinal));
			blacklistNotes.Remove(name);
		} else if (name == "Google VR SDK") {
			int beginInd = license.IndexOf("Following applies to:\n  everything under ./bench/btl", StringComparison.Ordinal);
			// Math.Max keeps the search start valid when beginInd is -1, so the explicit check
			// below produces the error instead.
			int endInd = license.IndexOf("----------------------------------------------------------------------", Math.Max(beginInd, 0), StringComparison.Ordinal);
			if (beginInd < 0 || endInd < 0) {
				throw new Exception("Failed to find bad bit of eigen");
			}
			// Keeps the text up to and including the marker, inserts a note, and resumes at the
			// next dashed line, dropping the section between them.
			license = license.Substring(0, beginInd + "Following applies to:\n  everything under ./bench/btl".Length) +
				"\n\n[bench/btl is covered under the GNU GENERAL PUBLIC LICENSE, but the code\nis not used in Chromium/Chrome. (If it were, all of Chromium/Chrome\nwould be subjected too.)]\n\n" +
				license.Substring(endInd);
			blacklistNotes.Remove(name);
		}
		else if (blacklist.Contains(name)) {
			blacklistNotes.Remove(name);
			return;
		}



		string flatLicense = Flatten(license);

		//see if this license is substantially equal to any known licenses
		//copies differ in line breaks and comment markers,
		//so use system that removes this mess before checking
		//( space, \t, \n, ÿ, /, and *)
		bool foundCovered;
		// After each replacement the flattened text is recomputed, and the loop repeats until a
		// full pass over the common licenses finds no match, so several copies of one license are
		// all replaced.
		do {
			foundCovered = false;
			foreach (var kv in commonLicensesFlat) {
				string flatCommon = kv.Value;
				int pos = flatLicense.IndexOf(flatCommon, StringComparison.Ordinal);
				if (pos != -1) {
					Debug.Log("found " + kv.Key);
					//found a match, remove and reference common entry

					int beginPos = GetOriginalOffset(pos, license);
					int endPos = GetOriginalOffset(pos + flatCommon.Length, license);

					string trimmed1 = license.Substring(0, beginPos).Trim();
					string trimmed2 = license.Substring(endPos).Trim();
					license = trimmed1 + "\n\n--- See " + kv.Key + " at the end of this file ---\n\n" + trimmed2;
					foundCovered = true;
					flatLicense = Flatten(license);
				}
			}
		} while (foundCovered); //repeat, may have more than one common license


		// Makes sure the closing separator starts on its own line.
		if (!license.EndsWith("\n")) {
			license = license + "\n";
		}


		output.Append(sep).Append(name + "\n").Append(homepage + "\n").Append(sep).Append(license).Append(sep + "\n\n");
	}

	void FinishOutput() {

		// Any name still listed here was never reported.
		if (blacklistNotes.Count != 0) {
			Debug.LogError("Failed to find all blacklisted libraries, missing: " + string.Join(", ", blacklistNotes.ToArray()));
		}

		string total = @"This production is brought to you, in part, by the following libraries.

Most of the libraries listed below are parts of the Chromium web browser,
embedded using CEF:
  https://www.chromium.org/Home
  https://bitbucket.org/chromiumembedded/cef
The files that primarily contain code from CEF and Chromium are the
zf_cef.dll (aka libcef.dll) and ""Chromium Embedded Framework"" shared
libraries.

Note that some of the libraries listed below are only used as tools
during building and development and are not included with this product.
Check the Chromium source code for details.

" + output + "\n\n" + footer.ToString();

		// The verbatim literal may carry the source file's line endings, so everything is
		// normalized once more before writing.
		total = total.Replace("\r\n", "\n");
		
		File.WriteAllText(Application.dataPath + "/ZFBrowser/ThirdPartyNotices.txt", total);

		Debug.Log("License data written.");
	}


	static Regex unflatChars = new Regex(@"[ \t\n\u00FF/*]");
	string Flatten(string str) {
		return unflatChars.Replace(str, string.Empty);
	}

	//gets the offset into the original file given the offset in the flattened file
	int GetOriginalOffset(int flatOffset, string originalString) {
		// Walks the original text, counting only characters that flattening keeps, and returns the
		// index of the kept character at flatOffset; for "a b*c" and flatOffset 2 it returns 4,
		// the index of 'c'.
		int curFlatPos = 0;
		for (int i=0; i<originalString.Length; i++) {
			if (unflatChars.IsMatch(originalString[i].ToString())) {
				continue;
			}

			if (curFlatPos == flatOffset) {
				return i;
			}

			curFlatPos++;
		}

		// An offset equal to the flattened length maps to the end of the original; for "a b*c"
		// offset 3 gives 5.
		if (curFlatPos == flatOffset) {
			return originalString.Length;
		}

		// Reached only when flatOffset is larger than the flattened length.
		throw new Exception("Didn't find original offset");
	}
}
