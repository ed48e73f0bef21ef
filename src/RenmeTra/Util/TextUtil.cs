/*
 * Static string helpers that convert between snake_case and UpperCamelCase, change the case of the
 * first letter, and parse key=value lists into a dictionary.
 */
using System.Text.RegularExpressions;
using System;
using System.Collections.Generic;

namespace RenmeTra.Util
{
	/// <summary>
	/// 文字列ユーティリティクラス
	/// </summary>
	public class TextUtil
	{
		/// <summary>
		/// スネークケースで定義された値からキャメルケースに変換。（頭文字はUpperCamelCase）
		/// </summary>
		/// <param name="value">スネークケースで定義された値</param>
		/// <returns>キャメルケースの値</returns>
		public static string ConvertCamelCaseFromSnakeCase(string value)
		{
			// "user_id" splits into "user" and "id" and becomes "UserId"; empty segments from
			// leading, trailing or doubled underscores are skipped.
			var splittedValue = value.Split('_');
			string returnValue = string.Empty;

			for (int i = 0; i < splittedValue.Length; ++i)
			{
				if (splittedValue[i].Length > 0)
				{
					returnValue += char.ToUpper(splittedValue[i][0]) +
						splittedValue[i].Substring(1);
				}
			}

			// If every segment was empty, as with "_" or an empty input, the input is returned
			// unchanged.
			if (returnValue == string.Empty)
			{
				return value;
			}

			return returnValue;
		}

		/// <summary>
		/// "HTTPServerName" becomes "HTTP_ServerName" after the first pattern, "HTTP_Server_Name"
		/// after the second, and "http_server_name" after lowering.
		/// </summary>
		public static string ConvertSnakeCaseFromCamelCase(string targetStr)
		{
			// 大文字と大文字＋小文字は分割。かつ間に"_"を挿入
			targetStr = Regex.Replace(targetStr, @"([A-Z]+)([A-Z][a-z])", "$1_$2");

			// 小文字と大文字の組み合わせは分割し間に"_"挿入
			targetStr = Regex.Replace(targetStr, @"([a-z])([A-Z])", "$1_$2");

			// 全て小文字に変換
			return targetStr.ToLower ();
		}

		/// <summary>
		/// 先頭を大文字に変更
		/// </summary>
		/// <param name="value">変換文字</param>
		public static string ToTitleUpper (string value)
		{
			// Substring(0, 1) throws on an empty string, so value needs at least one character.
			return value.Substring (0, 1).ToUpper () + value.Substring (1);
		}

		/// <summary>
		/// 先頭を小文字に変更
		/// </summary>
		/// <param name="value">変換文字</param>
		public static string ToTitleLower (string value)
		{
			return value.Substring (0, 1).ToLower () + value.Substring (1);
		}

		/// <summary>
		/// 文字列をキーと値のディクショナリに変換
		/// </summary>
		/// <param name="isOverwriteDuplicates">キーが重複した場合に上書きするか</param>
		public static Dictionary<string, string> ConvertDictionaryFromKeyValue(
			string keyVakueFormatString, bool isOverwriteDuplicates = false)
		{
			var returnDictionary = new Dictionary<string, string>();

			if (String.IsNullOrEmpty(keyVakueFormatString)) return returnDictionary;

			keyVakueFormatString = keyVakueFormatString.Replace(" ", string.Empty);

			// Both ';' and ',' separate pairs. "a=1; b=2,a=3" gives a=1 and b=2, or a=3 and b=2
			// when isOverwriteDuplicates is true.
			string[] keyValueArray = keyVakueFormatString.Split(';', ',');
			foreach (string keyValueStr in keyValueArray)
			{
				string[] splittedKeyValue = keyValueStr.Split('=');
				// Pieces without '=' are skipped, and for "k=v=w" only "v" is kept as the value.
				if (splittedKeyValue.Length <= 1) continue;

				if (returnDictionary.ContainsKey(splittedKeyValue[0]) == false)
				{
					returnDictionary.Add(splittedKeyValue[0], splittedKeyValue[1]);
				}
				else if (isOverwriteDuplicates == true)
				{
					returnDictionary[splittedKeyValue[0]] = splittedKeyValue[1];
				}
			}

			return returnDictionary;
		}
	}
}
