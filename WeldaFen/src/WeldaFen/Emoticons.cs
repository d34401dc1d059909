using System;
using System.Collections.Generic;
using System.Linq;

namespace WeldaFen {
	/// <summary>
	/// A text code (":)") and the emoji that stands for it. The picture and its size are not kept:
	/// the client shows the emoji.
	/// </summary>
	public class Emoticon {

		public string Text { get; }
		public string Symbol { get; }

		public Emoticon(string text, Uri url, string utf8, int width, int height) {
			Text = text;
			Symbol = utf8;
		}

	}

	public class EmoticonCategory {

		public IReadOnlyList<Emoticon> Emoticons { get; }

		/// <summary>
		/// Emoticons with an empty code or symbol are left out: text replacement cannot use them.
		/// </summary>
		public EmoticonCategory(string name, Uri icon, Emoticon[] emoticons) {
			Emoticons = emoticons.Where(e => !string.IsNullOrEmpty(e.Text) && !string.IsNullOrEmpty(e.Symbol)).ToArray();
		}

	}

	public class EmoticonPack {

		public IReadOnlyList<EmoticonCategory> Categories { get; }

		public EmoticonPack(EmoticonCategory[] categories) {
			Categories = categories;
		}

	}
}
