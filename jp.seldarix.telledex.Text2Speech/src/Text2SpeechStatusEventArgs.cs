/*
 * Wraps an integer status code as event data.
 */
namespace jp.seldarix.telledex.Text2Speech {
	using System;

	public class Text2SpeechStatusEventArgs : EventArgs {

		public int Status;

		public Text2SpeechStatusEventArgs(int status) {
			this.Status = status;
		}
	}

}
