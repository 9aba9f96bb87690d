using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Quavilor.Strings
{
    public enum StringMaskType
    {
        All = 0, // Mask all characters
        KeepFirstCharacter = 1, // Mask characters except the first character
        KeepFirstCharacterWithSeperator = 2, // Mask characters except the first character and separators(#, :, -, ., ...)
        MaskAndHash = 3, // Mask as KeepFirstCharacterWithSeperator and add a hash, so equal values can be matched
        MaskingString = KeepFirstCharacterWithSeperator,
        Anonymize = All,
    };

    public class StringMasker
    {
        private const char MaskingCharacter = '*';
        private static readonly char[] MaskStringSeparators = new char[] { '#', ':', '-', '.', '@', '_', ' ', '\\', '/' };
        private const string AllAnonymizedMaskingString = "****";
        /// <summary>
        /// 문자열을 마스킹한다.
        /// </summary>
        /// <param name="str">마스킹 대상 문자열</param>
        /// <returns>마스킹 된 문자열</returns>
        public static string MaskString(string str)
        {
            return MaskString(str, null);
        }

        /// <summary>
        /// 구분 문자열을 제외하고 문자열을 마스킹한다.
        /// 구문 문자열(#, : ,-, ., ...)
        /// </summary>
        /// <param name="str">마스킹 대상 문자열</param>
        /// <returns>구분 문자열을 제외하고 마스킹 된 문자열</returns>
        public static string MaskStringWithSeparators(string str)
        {
            return MaskString(str, MaskStringSeparators);
        }

        /// <summary>
        /// The first character is kept, and so is the first character after each separator.
        /// Separators themselves are never masked. With separators '.': "ab.cd" -&gt; "a*.c*". With
        /// no separators: "abc" -&gt; "a**". An empty string returns empty.
        /// </summary>
        private static string MaskString(string str, params char[] separators)
        {
            var sb = new StringBuilder(str);
            var isNext = true;
            for (var i = 0; i < sb.Length; i++)
            {
                if (isNext)
                {
                    isNext = false;
                    continue;
                }

                if (separators != null && separators.Contains(sb[i]))
                {
                    isNext = true;
                    continue;
                }

                sb[i] = MaskingCharacter;
            }

            return sb.ToString();
        }

        /// <summary>
        /// 문자열의 모든 문자를 마스킹한다.
        /// </summary>
        /// <param name="str">마스킹 대상 문자열</param>
        /// <returns>마스킹 된 문자열</returns>
        public static string MaskAllString(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }

            return new string(MaskingCharacter, str.Length);
        }

        /// <summary>
        /// 문자열의 모든 문자를 '****'로 마스킹및 익명화 처리
        /// </summary>
        /// <param name="str">마스킹 대상 문자열</param>
        /// <returns>마스킹 및 익명화 처리된 문자열</returns>
        public static string MaskAndAnonymizeAllString(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }

            // Any non-empty input gives the same four characters, hiding its length.
            return AllAnonymizedMaskingString;
        }

        /// <summary>
        /// 구분 문자 이외의 모든 문자열을 마스킹 한다.
        /// 구분 문자열(#, : ,-, ., ...)
        /// </summary>
        /// <param name="str">마스킹 대상 문자열</param>
        /// <returns>구분 문자를 제외한 모든 문자열이 마스킹된 문자열</returns>
        public static string MaskAllStringWithSeparators(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }

            // Length is preserved: "12-34" -> "**-**".
            return new string(str.Select(c => Array.IndexOf(MaskStringSeparators, c) >= 0 ? c : MaskingCharacter).ToArray());
        }

        public static string MaskJsonByKeys(string json, List<string> keysToMask)
        {
            foreach(var key in keysToMask){
                json = MaskJson(json, key);
            }
            return json;
        }

        // key/value 가 아래 중 하나인 경우만 지원
        // "key":"value"
        // "key":{...}
        // "key":[...]
        // "key":정수
        // "key":true | false | null
        
        // type = All : "value" -> "****"
        // type = KeepFirstCharacter : "value" -> "v****"
        // type = KeepFirstCharacterWithSeperator : "value" -> "v*****" and "value#value2" -> "v****#v*****"
        public static string MaskJson(string json, string key, StringMaskType type = StringMaskType.All)
        {
            // Every occurrence of the key is replaced: the text after a match is masked in turn.
            // The key is inserted into the pattern as is, so regex metacharacters in it change the
            // match. Group 3 holds the whole value, quotes included, and group 4 holds the body of
            // a {...} value.
            var regex = new Regex($@"(""|\""|\\"")" + key +
                                      $@"(""|\""|\\""):({{((?>[^{{}}]+|{{(?<d>)|}}(?<-d>))*(?(d)(?!)))}}|\[(?>[^\[\]]+|\[(?<a>)|\](?<-a>))*(?(a)(?!))\]|""(.*?)""|\""(.*?)\""|\\""(.*?)\\""|([^,}}]+))");
            var match = regex.Match(json);
            if (!match.Success)
            {
                return json;
            }

            var headIndex = match.Index;
            var endIndex = match.Index + match.Length;
            // The replacement always writes the key with plain quotes, even when the match was an
            // escaped \"key\" inside a string.
            var maskedText = GetMaskJsonReplacement(key, match, type);
            return json.Substring(0, headIndex) + maskedText + MaskJson(json.Substring(endIndex), key, type);
        }
        
        internal static string GetMaskJsonReplacement(string key, Match match, StringMaskType type)
        {
            // Default output: the value is replaced by the fixed "****", so the original length is
            // not revealed.
            var maskedText = "\"" + key + "\":\"" + AllAnonymizedMaskingString + "\"";
            
            if (match?.Groups == null || match.Groups.Count < 4)
            {
                return maskedText;
            }

            // A non-empty object value is always fully hidden whatever the type. An empty {}
            // leaves group 4 empty and falls through to the string branches.
            if (!string.IsNullOrEmpty(match.Groups[4].Value))
            {
                return "\"" + key + "\":{" + AllAnonymizedMaskingString + "}";
            }

            if (type == StringMaskType.All)
            {
                return maskedText;
            }
            
            if (type == StringMaskType.MaskAndHash)
            {
                var value = RemoveBackslashesAndQuotes(match.Groups[3].Value);
                return "\"" + key + "\":\"" + MaskStringWithSeparators(value) + " (" + GetHash(value) + ")\"";
            }

            // Group 3 still carries the surrounding quotes or escape sequences, so they are
            // stripped before masking. For example \"ab.cd\" becomes ab.cd, which masks to a*.c*
            // with separators.
            return type == StringMaskType.KeepFirstCharacter
                ? "\"" + key + "\":\"" + MaskString(RemoveBackslashesAndQuotes(match.Groups[3].Value)) + "\""
                : "\"" + key + "\":\"" + MaskStringWithSeparators(RemoveBackslashesAndQuotes(match.Groups[3].Value)) + "\"";
        }
        
        private static string GetHash(string value)
        {
            using (var sha256 = SHA256.Create())
            {
                var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(value));
                return BitConverter.ToString(hash, 0, 4).Replace("-", "");
            }
        }

        private static string RemoveBackslashesAndQuotes(string input)
        {
            // Removes each backslash together with the character after it, plus every bare quote.
            // An escaped character inside the value is therefore dropped entirely.
            var regex = new Regex(@"\\.|""");
            return regex.Replace(input, "");
        }
        
        /// <summary>
        /// 파일 경로에서 사용자 이름을 마스킹합니다.
        /// </summary>
        /// <param name="filePath">원본 파일 경로</param>
        /// <returns>마스킹된 파일 경로</returns>
        public static string MaskUserNameFromFilePath(string filePath)
        {
            // Windows 사용자 폴더 패턴: C:\Users\사용자명\... 또는 D:\Users\사용자명\...
            string pattern = @"(?i)^([A-Za-z]:\\Users\\)([^\s\\/:*?""<>|]+)(\\.*)";
            
            return Regex.Replace(filePath, pattern, match =>
            {
                // 그룹 3이 비어있는 경우(마지막 항목이 폴더 이름인 경우)
                if (match.Groups[3].Length <= 0)
                {
                    return filePath;
                }
                
                // 드라이브 + \Users\ + 마스킹된 사용자명 + 나머지 경로
                return match.Groups[1].Value + AllAnonymizedMaskingString + match.Groups[3].Value;
            });
        }
    }
}
