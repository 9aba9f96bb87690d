using System;

namespace Quavilor.Strings
{
    public class StringConverter
    {
        /// <summary>
        /// 소문자 문자열의 첫번째 문자를 대문자로 변환하는 메소드
        /// (예 : "abcdEfg" -> "AbcdEfg")
        /// </summary>
        /// <param name="source">변환 하려는 대상 문자열</param>
        /// <returns></returns>
        public static string LowerCaseToFirstCharUpperCase(string source)
        {
            // Throws on null or an empty string because of the index access. Only the first
            // character changes: "abcdEfg" -> "AbcdEfg".
            return Char.ToUpper(source[0]).ToString() + source.Substring(1);
        }

        /// <summary>
        /// 소문자 및 대문자가 혼합된 문자열의 경우,
        /// 첫번째 문자는 대문자로 유지하고 나머지 문자들은 소문자로 변환하는 메소드
        /// (예 : "ABCDefg" -> "Abcdefg")
        /// </summary>
        /// <param name="source">변환 하려는 대상 문자열</param>
        /// <returns></returns>
        public static string UpperCaseToFirstCharUpperCase(string source)
        {
            // The first character is kept as is, not upper-cased, and ToLower follows the current
            // culture. An empty input throws.
            return source[0].ToString() + source.Substring(1).ToLower();
        }

        /// <summary>
        /// 문자열의 첫번째 문자만 대문자로 변환하는 메소드
        /// (예 : "abcdEfg" -> "Abcdefg")
        /// </summary>
        /// <param name="source">변환 하려는 대상 문자열</param>
        /// <returns></returns>
        public static string ToFirstCharUpperCase(string source)
        {
            // Lower-cases everything first, then capitalises: "aBCD" -> "Abcd".
            return LowerCaseToFirstCharUpperCase(source.ToLower());
        }
    }
}
