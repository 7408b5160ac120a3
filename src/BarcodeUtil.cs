/*
 * Builds and parses 10-character barcodes made of a 1-character type, a 2-character database id
 * and a 7-character base-36 number. EncodeValue converts the number with IntegerToString and
 * left-pads it. DecodeValue and ExtractUri slice the string and convert the number back with
 * StringToInteger. Validate decodes a barcode, then compares its type and id case-insensitively.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PriraTor.Connectors.HPRecordsManager.Library
{
	public class BarcodeUtil
	{
		#region private constants
		//code is not case-sensitive - only upper-case is enough.
		private const string BASE36_CHARACTERS = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
		#endregion

		#region private methods
		/// <summary>
		/// Takes the remainder as the next lowest digit, then divides: 100 gives 'S' (28), then
		/// '2', so "2S". The do-while runs at least once, so 0 becomes "0".
		/// </summary>
		private static string IntegerToString(int value, char[] target_base_chars)
		{
			string result = string.Empty;
			int targetBase_value = target_base_chars.Length;

			do
			{
				result = target_base_chars[value % targetBase_value] + result;
				value = value / targetBase_value;
			}
			while (value > 0);

			return result;
		}

		private static int StringToInteger(string value, char[] original_base_chars)
		{
			int result = 0;
			int exponent = 0;

			int originalBase_value = original_base_chars.Length;

			// Upper-casing lets lower-case input match, and stripping zeros removes padding:
			// "000002S" becomes "2S". An all-zero value becomes empty and returns 0.
			value = value.ToUpper().TrimStart(new char[] { '0' });

			List<char> val_array = new List<char>(value);
			// Reversed so the lowest digit gets exponent 0: for "2S", S adds 28*1 and 2 adds 2*36,
			// which gives 100.
			val_array.Reverse();

			foreach (char c in val_array)
			{
				int index = Array.IndexOf(original_base_chars, c);

				result += index * (int)Math.Pow(originalBase_value, exponent);
				exponent++;
			}

			return result;
		}
		#endregion

		#region public methods
		public static bool DecodeValue(string barcode_value, ref string barcode_type, ref string database_id, ref int uri)
		{
			// Only the length is checked; when it is not 10, the ref arguments keep the values
			// passed in.
			bool result = barcode_value.Length == 10;
			string encoded_uri = "";

			if (result)
			{
				barcode_type = barcode_value.Substring(0, 1);
				database_id = barcode_value.Substring(1, 2);
				encoded_uri = barcode_value.Substring(3, 7);
				uri = StringToInteger(encoded_uri, BASE36_CHARACTERS.ToCharArray());
			}
			return result;
		}

		public static int ExtractUri(string barcode_value)
		{
			// Unlike DecodeValue, this does no length check, so the value needs at least 10
			// characters or Substring throws.
			return (StringToInteger(barcode_value.Substring(3, 7), BASE36_CHARACTERS.ToCharArray()));
		}

		public static string EncodeValue(string barcode_type, string database_id, int uri)
		{
			string encoded_uri = IntegerToString(uri, BASE36_CHARACTERS.ToCharArray());
			// PadLeft only adds zeros, so 100 becomes "000002S" and a longer encoding is kept
			// whole.
			return string.Format("{0}{1}{2}", barcode_type, database_id, encoded_uri.PadLeft(7, '0'));
		}

		public static bool Validate(string barcode_value, string type_code, string database_id, ref string error_message)
		{
			var result = true;
			error_message = "";
			string b_type = "";
			string b_db_id = "";
			int b_uri = 0;

			if (DecodeValue(barcode_value, ref b_type, ref b_db_id, ref b_uri))
			{
				// Both checks run; when the type and the id both differ, the DBID message replaces
				// the type message.
				if (string.Compare(b_type, type_code, true) != 0)
				{
					error_message = string.Format("The barcode type '{0}' is invalid - '{1}' is required", b_type, type_code);
					result = false;
				}

				if (string.Compare(b_db_id, database_id, true) != 0)
				{
					error_message = string.Format("The barcode DBID '{0}' is invalid - '{1}' is required", b_db_id, database_id);
					result = false;
				}
			}
			else
			{
				error_message = "Invalid barcode detected - value should be 10 characters in length";
				result = false;
			}
			return result;
		}
		#endregion		
	}
}
