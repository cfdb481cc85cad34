/*
 * Identifies a speech voice by engine and voice name, and derives a combined key and a display
 * label from them when constructed.
 */
namespace jp.seldarix.telledex.Text2Speech {
	public struct Voice {
		private string engine;
		private string name;
		private string disp_name;
		private string key;
		public Voice(string engine, string name) {
			this.engine = engine;
			this.name = name;

			// A struct constructor must assign every field before calling an instance method, so
			// disp_name gets a temporary value before getDispName runs.
			disp_name = name;
			// For example, engine "a" and name "b" give the key "a_b".
			key = engine + "_" + name;
			disp_name = getDispName();
		}
		public string Engine {
			get {
				return engine;
			}
		}
		public string Name {
			get {
				return name;
			}
		}
		public string DispName {
			get {
				return disp_name;
			}
		}
		public string Key {
			get {
				return key;
			}
		}
		private string getDispName() {
			string disp = name;

			// Matching is exact and case-sensitive. Any name not listed keeps its raw name as the
			// label.
			switch (name) {
			case "nitech_jp_atr503_m001":
				disp = "男性(日本語) [Open JTalk]";
				break;
			case "mei_angry":
				disp = "女性(日本語：怒り気味なメイ) [Open JTalk]";
				break;
			case "mei_bashful":
				disp = "女性(日本語：内気なメイ) [Open JTalk]";
				break;
			case "mei_happy":
				disp = "女性(日本語：喜んでるメイ) [Open JTalk]";
				break;
			case "mei_normal":
				disp = "女性(日本語：普通のメイ) [Open JTalk]";
				break;
			case "mei_sad":
				disp = "女性(日本語：悲しんでるメイ) [Open JTalk]";
				break;
			case "Microsoft Haruka Desktop":
				disp = "女性(日本語) [Microsoft Haruka Desktop]";
				break;
			case "Microsoft Zira Desktop":
				disp = "女性(英語) [Microsoft Zira Desktop]";
				break;
			}

			return disp;
		}
	}
}
