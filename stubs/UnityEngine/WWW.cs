// Stand-in for Unity's WWW: reads a local file (file:// URL or plain path) at once; there is no network.
using System;
using System.IO;
using System.Text;

namespace UnityEngine {
	public class WWW : CustomYieldInstruction, IDisposable {
		public byte[] bytes { get; private set; }
		public string error { get; private set; }
		public bool isDone { get; private set; }

		public string text {
			get { return Encoding.UTF8.GetString(bytes); }
		}

		public override bool keepWaiting {
			get { return !isDone; }
		}

		public WWW(string url) {
			bytes = new byte[0];
			if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) {
				error = "no network in this stand-in";
			} else {
				string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? url.Substring("file://".Length) : url;
				if (File.Exists(path)) {
					bytes = File.ReadAllBytes(path);
				} else {
					error = "file not found: " + path;
				}
			}
			if (error != null) Debug.Log("[www] " + url + ": " + error);
			// Done when the constructor returns, with http and https always failing; Unity's WWW
			// loads over later frames and uses the network.
			isDone = true;
		}

		public void Dispose() {
			bytes = null;
		}
	}
}
