/*
 * Tests the TorleRa helpers. DataView mirrors an observable source through a mapping, an include
 * filter, a sort key and a removal check. BindingListener follows a chain of properties and
 * collection items and stops when disposed. The Xamarin.Forms value converters are called
 * directly, with string as the target type unless another is given.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using TeldeNix;
using TorleRa.Helpers;
using WeldaFen;
using Xunit;

namespace TorleRa.Tests
{
	public class HelperTests
	{
		/// <summary>
		/// An observable item whose three properties raise change notifications through
		/// SetProperty, enough to build the nested objects and collections the listener tests
		/// follow.
		/// </summary>
		class Item : Observable
		{
			int value;
			public int Value { get => value; set => SetProperty(ref this.value, value); }
			Item inner;
			public Item Inner { get => inner; set => SetProperty(ref inner, value); }
			ObservableCollection<Item> items;
			public ObservableCollection<Item> Items { get => items; set => SetProperty(ref items, value); }
		}

		[Fact]
		public void DataView_MapsInOrderFiltersKeepsAndStopsWhenDisposed()
		{
			var source = new ObservableCollection<int> { 30, 10 };
			var include = true;
			// Arguments in order: map each int to "n" plus the number; the source; a sort key read
			// back from the mapped text; an include test on source items that reads the outer
			// include flag; and a removal check on mapped items that keeps "n10".
			var view = new DataView<int, string>(i => "n" + i, new ReadOnlyObservableCollection<int>(source), s => int.Parse(s.Substring(1)), i => include || i <= 20, s => s != "n10");

			source.Add(20);
			// 20 is placed by its sort key between 10 and 30.
			Assert.Equal(new[] { "n10", "n20", "n30" }, view);

			source.Remove(10);     // shouldRemove refuses: stays visible
			source.Remove(30);
			Assert.Equal(new[] { "n10", "n20" }, view);

			include = false;
			source.Add(40);        // excluded
			// ReloadIncludes runs the include test again: 20 still passes because 20 ≤ 20, and 40
			// stays out.
			view.ReloadIncludes(); // 20 still passes
			Assert.Equal(new[] { "n10", "n20" }, view);

			// The source now holds 20 and 40: 40 is excluded and n10 has no source item left, so
			// rebuilding in descending order leaves n20 alone.
			view.Comparer = s => -int.Parse(s.Substring(1));
			Assert.Equal(new[] { "n20" }, view); // rebuilt from the tracked items only

			// The keys now sort descending, with −20 before −15, so n20 comes first.
			var other = new ObservableCollection<int> { 20, 15 }; // shares 20 with the old source
			view.Source = new ReadOnlyObservableCollection<int>(other);
			Assert.Equal(new[] { "n20", "n15" }, view);

			view.Dispose();
			// After Dispose the view no longer follows its source.
			other.Add(5);
			Assert.Equal(new[] { "n20", "n15" }, view);
		}

		[Fact]
		public void BindingListener_FollowsTheCurrentNestedObjectOnly()
		{
			var outer = new Item { Inner = new Item() };
			var first = outer.Inner;
			var fired = 0;
			// The listener follows outer.Inner and then that object's Value, and Then runs on each
			// change it hears.
			var listener = BindingListener.FromObject(outer, o => o.Inner).Listen(i => i?.Value).Then(() => fired++);

			first.Value = 1;
			Assert.Equal(1, fired);

			outer.Inner = new Item { Value = 1 }; // same value: the listener hears the swap only
			var afterSwap = fired;
			first.Value = 2;                      // the old object is no longer followed
			Assert.Equal(afterSwap, fired);
			outer.Inner.Value = 3;
			Assert.Equal(afterSwap + 1, fired);

			listener.Dispose();
			outer.Inner.Value = 4;
			Assert.Equal(afterSwap + 1, fired);

			// A null value is not handed on when a listener with a chained one is disposed.
			var parent = BindingListener.FromObject(new Item(), o => o.Inner);
			parent.Listen(i => i?.Value);
			// The check passes if Dispose returns without error while Inner is still null.
			parent.Dispose();
		}

		[Fact]
		public void BindingListener_FollowsItemsOfACollection()
		{
			var owner = new Item();
			var items = new ObservableCollection<Item>();
			var fired = 0;
			// The selector ignores owner and returns the same collection every time, so only
			// changes to items matter here.
			BindingListener.FromObject(owner, o => items).Listen(i => i.Value).Then(() => fired++);

			var a = new Item();
			items.Add(a);
			// Adding an item can itself notify, so the counter is reset before the change under
			// test.
			fired = 0;
			a.Value = 1;
			Assert.Equal(1, fired);

			items.Remove(a);
			fired = 0;
			a.Value = 2;
			Assert.Equal(0, fired);

			// Removed and added again, an item's nested object is followed again.
			var b = new Item { Inner = new Item() };
			var nested = 0;
			// Two Listen steps follow each item's Inner and then that object's Value.
			BindingListener.FromObject(owner, o => items).Listen(i => i.Inner).Listen(i => i.Value).Then(() => nested++);
			items.Add(b);
			items.Remove(b);
			items.Add(b);
			nested = 0;
			b.Inner.Value = 1;
			Assert.Equal(1, nested);

			// Items added after registration are dropped with their collection when it is replaced.
			owner.Items = new ObservableCollection<Item>();
			var replaced = 0;
			BindingListener.FromObject(owner, o => o.Items).Listen(i => i.Value).Then(() => replaced++);
			owner.Items.Add(a);
			// a was added to the collection being replaced, so after the swap its changes are not
			// heard.
			owner.Items = new ObservableCollection<Item>();
			replaced = 0;
			a.Value = 3;
			Assert.Equal(0, replaced);
		}

		[Fact]
		public void Converters()
		{
			// A local shortcut that uses string as the default target type and passes no culture.
			object Convert(Xamarin.Forms.IValueConverter c, object value, Type target = null, object parameter = null) => c.Convert(value, target ?? typeof(string), parameter, null);

			Assert.Equal(false, Convert(new NegateConverter(), true));
			// For NegateConverter, 0 counts as false and a double between 0 and 1 becomes 1 minus
			// it (0.25 gives 0.75); 2.0 is out of range and text is refused.
			Assert.Equal(true, Convert(new NegateConverter(), 0));
			Assert.Equal(0.75, Convert(new NegateConverter(), 0.25));
			Assert.Throws<ArgumentOutOfRangeException>(() => Convert(new NegateConverter(), 2.0));
			Assert.Throws<ArgumentException>(() => Convert(new NegateConverter(), "x"));

			// With the parameter "a|null", a null value counts as equal and "b" does not.
			Assert.Equal(true, Convert(new EqualsConverter(), null, parameter: "a|null"));
			Assert.Equal(false, Convert(new EqualsConverter(), "b", parameter: "a|null"));
			// Whitespace counts as empty, and a non-string value counts as not empty.
			Assert.Equal(false, Convert(new NotEmptyConverter(), " "));
			Assert.Equal(true, Convert(new NotEmptyConverter(), 3));
			// A count other than 1 adds "s" to the parameter.
			Assert.Equal("user", Convert(new ToPluralConverter(), 1, parameter: "user"));
			Assert.Equal("users", Convert(new ToPluralConverter(), 2, parameter: "user"));
			// false gives the parameter as the opacity, and a value that is not a bool gives full
			// opacity.
			Assert.Equal(0.5f, Convert(new ToOpacityConverter(), false, parameter: "0.5"));
			Assert.Equal(1.0f, Convert(new ToOpacityConverter(), "x", parameter: "0.5"));

			Assert.Equal(0.4, Convert(new UserGenderOpacityConverter(), Gender.Hidden));
			Assert.Equal(1.0, Convert(new UserGenderOpacityConverter(), Gender.Female));
			// Audio with video shows the camera icon and audio alone the microphone icon; with a
			// bool target, the same converter answers false for OFF.
			Assert.Equal("chat_user_cam", Convert(new UserStreamIconConverter(), RoomUser.UserStreamStatus.Audio | RoomUser.UserStreamStatus.Video));
			Assert.Equal("chat_user_mic", Convert(new UserStreamIconConverter(), RoomUser.UserStreamStatus.Audio));
			Assert.Equal(false, Convert(new UserStreamIconConverter(), RoomUser.UserStreamStatus.OFF, typeof(bool)));
			Assert.Equal(0.6, Convert(new UserStreamOpacityConverter(), null));
			Assert.Null(Convert(new UserAvailabilityConverter(), RoomUser.UserAvailability.Available));
			Assert.Equal(true, Convert(new UserAvailabilityConverter(), RoomUser.UserAvailability.Left, typeof(bool)));
			Assert.Equal("chat_user_unknown", Convert(new UserAvailabilityConverter(), RoomUser.UserAvailability.Unknown));
			Assert.Equal("profile_locked", Convert(new ProfilePageStatusConverter(), ProfilePageStatus.Locked));
			Assert.Null(Convert(new ProfilePageStatusConverter(), ProfilePageStatus.Normal));
			Assert.Equal("now", Convert(new TimeAgoConverter(), DateTime.Now));
			// 150 minutes is two and a half hours, shown as "2 hours ago".
			Assert.Equal("2 hours ago", Convert(new TimeAgoConverter(), DateTime.Now.AddMinutes(-150)));
			Assert.Null(Convert(new UserBadgeConverter(), null));
			Assert.Equal("/data/pic.png", Assert.IsType<Xamarin.Forms.FileImageSource>(Convert(new ToImageSourceConverter(), "/data/pic.png")).File);
		}
	}
}
