using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using WeldaFen;

namespace TeldeNix.JE {
	/// <summary>
	/// A user's profile page, scraped from the site's HTML by ReloadAsync.
	/// </summary>
	public class UserProfilePageViewModel : Observable {
		public class Category : ObservableCollection<Info> {
			public string Name { get; }

			public Category(string name) {
				Name = name;
			}
		}

		public class Info {
			public string Label { get; }
			public string Value { get; }

			public Info(string label, string value) {
				Label = label;
				Value = value;
			}
		}

		readonly Func<CancellationToken, Task<string>> loadHtml;
		string name;
		string status;
		ProfilePageStatus profilePageStatus;

		public string Name {
			get => name;
			set => SetProperty(ref name, value);
		}

		public string Status {
			get => status;
			set => SetProperty(ref status, value);
		}

		public ProfilePageStatus ProfilePageStatus {
			get => profilePageStatus;
			set => SetProperty(ref profilePageStatus, value);
		}

		public ObservableCollection<Category> Categories { get; } = new ObservableCollection<Category>();

		/// <summary>
		/// For a model filled in by hand (a sample); ReloadAsync then has nothing to read.
		/// </summary>
		public UserProfilePageViewModel() {
		}

		internal UserProfilePageViewModel(Func<CancellationToken, Task<string>> loadHtml) {
			this.loadHtml = loadHtml;
		}

		/// <summary>
		/// Failures set Error and are rethrown; a cancelled read goes back to Unknown.
		/// </summary>
		public async Task ReloadAsync(CancellationToken cancellation) {
			if (loadHtml == null)
				return;
			ProfilePageStatus = ProfilePageStatus.Loading;
			try {
				var html = await loadHtml(cancellation);
				Name = Find(html, "<h1 class=\"name\">(.*?)</h1>");
				Status = Find(html, "<p class=\"status\">(.*?)</p>");
				Categories.Clear();
				// Each category runs to the next one's start.
				foreach (var part in html.Split("<div class=\"category\">").Skip(1)) {
					var category = new Category(Find(part, "<h2>(.*?)</h2>"));
					foreach (Match info in Regex.Matches(part, "<span class=\"label\">(.*?)</span>\\s*<span class=\"value\">(.*?)</span>", RegexOptions.Singleline))
						category.Add(new Info(Text(info.Groups[1].Value), Text(info.Groups[2].Value)));
					Categories.Add(category);
				}
				ProfilePageStatus = html.Contains("<div class=\"locked\">") ? ProfilePageStatus.Locked : ProfilePageStatus.Normal;
			} catch (Exception e) {
				ProfilePageStatus = e is OperationCanceledException ? ProfilePageStatus.Unknown : ProfilePageStatus.Error;
				throw;
			}
		}

		static string Find(string html, string pattern) {
			var match = Regex.Match(html, pattern, RegexOptions.Singleline);
			return match.Success ? Text(match.Groups[1].Value) : null;
		}

		/// <summary>
		/// Drops inner tags, collapses whitespace, then decodes entities.
		/// </summary>
		static string Text(string html) {
			return WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", "").TrimHtmlText());
		}
	}
}
