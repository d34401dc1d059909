/*
 * Checks the validation helpers: error messages built from a field's display name, IsValid change
 * notifications, the email rules, and how ValidatablePicker keeps its key and value in step when
 * its options change.
 */
using System.Collections.Generic;
using Xunit;

namespace TeldeNix.Tests {
	public class ValidationTests {
		[Fact]
		public void RuleMessageNamesThePropertyAndValidityChangesAreNotified() {
			var field = new ValidatableObject<string>("Room Name");
			var changes = new List<bool>();
			field.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(field.IsValid)) changes.Add(field.IsValid); };
			// Adding the rule validates at once, so the empty value raises false; then "a" raises
			// true, "b" raises nothing because validity stays true, and "" raises false, which
			// gives the list checked below.
			field.AddValidation(Validations.FieldNotEmpty);
			Assert.Equal("Room Name can't be empty", field.Error);
			field.Value = "a";
			field.Value = "b";
			field.Value = "";
			Assert.Equal(new[] { false, true, false }, changes);
			Assert.False(field.Validate());
		}

		[Theory]
		[InlineData("", "")]
		[InlineData("ana@example.com", null)]
		[InlineData("Ana <ana@example.com>", "Invalid email address")]
		[InlineData("ana.example.com", "Invalid email address")]
		public void ValidateEmail(string email, string expected) {
			Assert.Equal(expected, Validations.ValidateEmail(email));
		}

		[Fact]
		public void SetOptionsKeepsValueThenKeyElseTakesTheFirstOption() {
			// The picker starts on the first option, key 0 with the text "Unlimited".
			var picker = new ValidatablePicker<int, string>("Max Users", options: new Dictionary<int, string> { [0] = "Unlimited", [2] = "2" });
			var keyChanges = 0;
			picker.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(picker.Key)) keyChanges++; };
			Assert.Equal((0, "Unlimited"), (picker.Key, picker.Value));

			picker.Value = "2";
			Assert.Equal(2, picker.Key);
			// Setting the text selects key 2 and raises exactly one Key change.
			Assert.Equal(1, keyChanges);

			picker.SetOptions(new[] { (5, "2"), (6, "six") });   // value survives, key follows it
			Assert.Equal((5, "2"), (picker.Key, picker.Value));
			picker.SetOptions(new[] { (5, "five") });   // value gone, key survives
			Assert.Equal((5, "five"), (picker.Key, picker.Value));
			picker.SetOptions(new[] { (7, "seven"), (8, "eight") });   // both gone
			Assert.Equal((7, "seven"), (picker.Key, picker.Value));
			Assert.True(picker.IsValid);

			// A key that matches no option leaves the text null and makes the picker invalid.
			picker.Key = 9;
			Assert.Null(picker.Value);
			Assert.False(picker.IsValid);
		}
	}
}
