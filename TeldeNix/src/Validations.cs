/*
 * Supplies validation functions that return null for a passing value and an error message
 * otherwise.
 */
using System;

namespace TeldeNix {
	public static class Validations {
		public static string FieldNotEmpty(string v)
				=> string.IsNullOrEmpty(v) ? "{property} can't be empty" : null;
		public static string ValidateEmail(string email) {
			try {
				if (String.IsNullOrEmpty(email)) {
					return "";
				}
				var addr = new System.Net.Mail.MailAddress(email);
				// Rejects input that MailAddress parses into a different address, such as a
				// display-name form.
				if (addr.Address != email) {
					return "Invalid email address";
				}
				return null;
			} catch (FormatException) {
				return "Invalid email address";
			} catch (Exception e) {
				return e.Message;
			}
		}
	}
}
