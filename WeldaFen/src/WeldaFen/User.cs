using System;

namespace WeldaFen {
	/// <summary>
	/// A chat user as the room and the profile pages see it.
	/// </summary>
	public class UserInfo : Observable {

		public string Id { get; internal set; }
		public string SiteId { get; internal set; }
		public Level Level { get; internal set; }
		public Uri ProfileUrl { get; internal set; }
		public Uri ThumbnailUrl { get; internal set; }
		public bool IsCurrentUser { get; internal set; }

		private string name;
		/// <summary>
		/// Settable, because the user may change it before connecting (Settings.ChangeUser).
		/// </summary>
		public string Name {
			get => name;
			set => SetProperty(ref name, value);
		}

		private Gender gender;
		public Gender Gender {
			get => gender;
			set => SetProperty(ref gender, value);
		}

	}

	/// <summary>
	/// A user with a site account: the logged-in user (Settings.User) and every room user.
	/// </summary>
	public class User : UserInfo {

		/// <summary>
		/// The country flag and the player version come with the site's settings, but nothing
		/// here shows them.
		/// </summary>
		public User(string name, Level level, Gender gender, string siteId, Uri profileUrl, Uri thumbnailUrl, Uri profileCountryFlag, string flashVersion) {
			Name = name;
			Level = level;
			Gender = gender;
			SiteId = siteId;
			ProfileUrl = profileUrl;
			ThumbnailUrl = thumbnailUrl;
		}

	}
}
