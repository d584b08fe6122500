namespace Microsoft.Applications.Telemetry.External
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Contains methods for validating method arguments.
    /// </summary>
    [DebuggerNonUserCode]
    internal static class Preconditions
    {
        // Regex for EventType and EventName validation
        internal static readonly Regex EventTypeAndNameRules = new Regex(
            @"^[a-zA-Z0-9]([a-zA-Z0-9]|_){2,98}[a-zA-Z0-9]$",
            RegexOptions.Compiled);

        // Regex for Blob Name validation
        private static readonly Regex BlobNameRegex = new Regex(@"^(\w([._-]?\w)+)(/\w([._-]?\w)*)*$", RegexOptions.Compiled);

        // Regex for source name validation
        private static readonly Regex SourceNameRegex = new Regex(@"^([\w\s_]+)$", RegexOptions.Compiled);

        // Regex for property validation
        // Starts with alpha numeric ends with alpha numeric and anywhere in between supports '.' and '_'
        // Yes that is weird but is what we support today
        private static readonly Regex PropertyNameRules = 
            new Regex(@"^[a-zA-Z0-9](([a-zA-Z0-9]|_|\.){0,98}[a-zA-Z0-9])?$", RegexOptions.Compiled);

        // Hash Set of common aria properties
        private static HashSet<string> PropertyKeySet =
            new HashSet<string>()
                {
                    "EventInfo",
                    "Alert",
                    "Audit",
                    "CloudServiceInfo",
                    "CorrelationInfo",
                    "Deployment",
                    "BlobMetadata",
                    "Failure",
                    "Metering",
                    "SampledMetric",
                    "AggregatedMetric",
                    "Operation",
                    "HealthState",
                    "State",
                    "Trace",
                    "Action"
                };

        /// <summary>
        /// Checks that the given condition is true, if not then throws an ArgumentException with the given message.
        /// </summary>
        /// <param name="condition">The condition.</param>
        /// <param name="messageFormat">The message format.</param>
        /// <param name="formatParameters">The message parameters.</param>
        /// <exception cref="ArgumentException">If condition is false.</exception>
        public static void IsTrue(bool condition, string messageFormat, params object[] formatParameters)
        {
            // The message is formatted only on failure. A messageFormat with an unmatched brace
            // and no parameters therefore throws FormatException only when the condition is false.
            if (!condition)
            {
                throw new ArgumentException(string.Format(messageFormat, formatParameters));
            }
        }

        /// <summary>
        /// Checks that the given argument != null, if not then throws an ArgumentNullException with the given message.
        /// </summary>
        /// <param name="argument">The argument.</param>
        /// <param name="messageFormat">The message format.</param>
        /// <param name="formatParameters">The message parameters.</param>
        /// <exception cref="ArgumentNullException">If argument is null.</exception>
        /// <returns>The argument itself (to allow a fluent-api).</returns>
        public static T IsNotNull<T>(T argument, string messageFormat, params string[] formatParameters)
        {
            // For a non-nullable value type T this comparison is always false, so the check never
            // throws.
            if (argument == null)
            {
                throw new ArgumentNullException(string.Format(messageFormat, formatParameters));
            }

            return argument;
        }

        /// <summary>
        /// Checks that the given argument == null, if not then throws an ArgumentException with the given message.
        /// </summary>
        /// <param name="argument">The argument.</param>
        /// <param name="messageFormat">The message format.</param>
        /// <param name="formatParameters">The message parameters.</param>
        /// <exception cref="ArgumentException">If argument is not null.</exception>
        /// <returns>The argument itself (to allow a fluent-api).</returns>
        public static T IsNull<T>(T argument, string messageFormat, params string[] formatParameters) 
            where T : class
        {
            if (argument != null)
            {
                throw new ArgumentException(string.Format(messageFormat, formatParameters));
            }

            return argument;
        }

        /// <summary>
        /// Check that the given argument is neither null nor empty.
        /// </summary>
        /// <param name="argument">The intput argument.</param>
        /// <param name="messageFormat">The message format.</param>
        /// <param name="formatParameters">The args to use with the messageFormat.</param>
        /// <returns>The original string input.</returns>
        public static string IsNotNullOrEmpty(string argument, string messageFormat, params string[] formatParameters)
        {
            if (string.IsNullOrEmpty(argument))
            {
                throw new ArgumentException(string.Format(messageFormat, formatParameters));
            }

            return argument;
        }

        /// <summary>
        /// Check that sourceName contains only word characters and whitespace.
        /// </summary>
        public static string IsValidSourceName(string sourceName, string messageFormat, params string[] formatParameters)
        {
            // A null sourceName makes IsMatch throw ArgumentNullException instead of the formatted
            // message. An empty string fails because the pattern needs at least one word or
            // whitespace character.
            if (!SourceNameRegex.IsMatch(sourceName))
            {
                throw new ArgumentException(string.Format(messageFormat, formatParameters));
            }

            return sourceName;
        }

        /// <summary>
        /// Ensures the duration argument is not negative.
        /// </summary>
        /// <param name="duration">The duration.</param>
        /// <param name="argumentName">Name of the argument.</param>
        public static TimeSpan IsNotNegative(TimeSpan duration, string argumentName)
        {
            // Checked through TotalMilliseconds, so any negative TimeSpan is rejected, even a
            // single tick.
            IsNotNegative(duration.TotalMilliseconds, argumentName);
            return duration;
        }

        /// <summary>
        /// Ensures the argument is not negative.
        /// </summary>
        /// <param name="duration">The duration.</param>
        /// <param name="argumentName">Name of the argument.</param>
        public static double IsNotNegative(double duration, string argumentName)
        {
            // NaN is not less than zero, so NaN passes this check.
            if (duration < 0)
            {
                throw new ArgumentException(string.Format("Argument {0} must not be negative, was: {1}", argumentName, duration));
            }

            return duration;
        }

        /// <summary>
        /// Checks that the int argument is within the given range.
        /// </summary>
        /// <param name="value">The value to check.</param>
        /// <param name="argumentName">Name of the argument.</param>
        /// <param name="minAllowed">The min allowed.</param>
        /// <param name="maxAllowed">The max allowed.</param>
        /// <returns>The argument itself (to allow a fluent-api).</returns>
        public static int IsInRange(int value, string argumentName, int minAllowed, int maxAllowed)
        {
            // Both bounds are inclusive: IsInRange(5, "x", 1, 5) passes and 6 throws.
            if (value < minAllowed || value > maxAllowed)
            {
                throw new ArgumentException(
                    string.Format("Argument {0} must be in the interval: [{1}, {2}]. Was: {3}", argumentName, minAllowed, maxAllowed, value));
            }

            return value;
        }

        /// <summary>
        /// Checks that the long argument is within the given range.
        /// </summary>
        /// <param name="value">The value to check.</param>
        /// <param name="argumentName">Name of the argument.</param>
        /// <param name="minAllowed">The min allowed.</param>
        /// <param name="maxAllowed">The max allowed.</param>
        /// <returns>The argument itself (to allow a fluent-api).</returns>
        public static long IsInRange(long value, string argumentName, long minAllowed, long maxAllowed)
        {
            if (value < minAllowed || value > maxAllowed)
            {
                throw new ArgumentException(
                    string.Format("Argument {0} must be in the interval: [{1}, {2}]. Was: {3}", argumentName, minAllowed, maxAllowed, value));
            }

            return value;
        }

        /// <summary>
        /// Checks that the double argument is within the given range.
        /// </summary>
        /// <param name="value">The value to check.</param>
        /// <param name="argumentName">Name of the argument.</param>
        /// <param name="minAllowed">The min allowed.</param>
        /// <param name="maxAllowed">The max allowed.</param>
        /// <returns>The argument itself (to allow a fluent-api).</returns>
        public static double IsInRange(double value, string argumentName, double minAllowed, double maxAllowed)
        {
            if (value < minAllowed || value > maxAllowed)
            {
                throw new ArgumentException(
                    string.Format("Argument {0} must be in the interval: [{1}, {2}]. Was: {3}", argumentName, minAllowed, maxAllowed, value));
            }

            return value;
        }

        /// <summary>
        /// Checks that the array length is within the given range.
        /// </summary>
        /// <param name="array">The collection to check.</param>
        /// <param name="arrayName">Name of the array (for error messages).</param>
        /// <param name="minAllowed">The min length allowed.</param>
        /// <param name="maxAllowed">The max length allowed.</param>
        /// <returns>The argument itself (to allow a fluent-api).</returns>
        public static T[] IsLengthInRange<T>(T[] array, string arrayName, int minAllowed, int maxAllowed)
        {
            IsNotNull(array, arrayName);

            if (array.Length < minAllowed || array.Length > maxAllowed)
            {
                throw new ArgumentException(
                    string.Format("Array {0}'s length must be in the interval: [{1}, {2}]. Was: {3}", arrayName, minAllowed, maxAllowed, array.Length));
            }

            return array;
        }

        /// <summary>
        /// Checks that the collection count is within the given range.
        /// </summary>
        /// <param name="collection">The collection to check.</param>
        /// <param name="collectionName">Name of the collection (for error messages).</param>
        /// <param name="minAllowed">The min length allowed.</param>
        /// <param name="maxAllowed">The max length allowed.</param>
        /// <returns>The argument itself (to allow a fluent-api).</returns>
        public static ICollection<T> IsCountInRange<T>(ICollection<T> collection, string collectionName, int minAllowed, int maxAllowed)
        {
            IsNotNull(collection, collectionName);

            if (collection.Count < minAllowed || collection.Count > maxAllowed)
            {
                throw new ArgumentException(
                    string.Format(
                        "Collection {0}'s count must be in the interval: [{1}, {2}]. Was: {3}",
                        collectionName,
                        minAllowed,
                        maxAllowed,
                        collection.Count));
            }

            return collection;
        }

        /// <summary>
        /// Checks that the argument long value is equal to expected.
        /// </summary>
        public static void AreEqual(long expected, long actual, string messageFormat, params string[] formatParameters)
        {
            // messageFormat is inserted verbatim into the prefix and then formatted again with
            // formatParameters, so its placeholders still work. For example, expected 3, actual 4
            // and "{0} rows" with "batch" gives "[Failed 3==4]: batch rows".
            IsTrue(expected == actual, string.Format("[Failed {0}=={1}]: {2}", expected, actual, messageFormat), formatParameters);
        }

        /// <summary>
        /// Validates that the blob name meets the rules for a correct blob name.
        /// </summary>
        /// <param name="blobName">The blob name to validate.</param>
        public static void IsValidBlobName(string blobName)
        {
            // Blob name can be a maximum of 1024 chars
            if (blobName.Length >= 1024)
            {
                // Rejection starts at 1024, so the longest accepted name is 1023 characters. A
                // null blobName throws NullReferenceException at the Length check above.
                throw new ArgumentException(
                    string.Format(
                        "Blob name is longer than [{0}] characters. BlobNameLength=[{1}] BlobName=[{2}]",
                        1024,
                        blobName.Length,
                        blobName));
            }

            // Names are '/'-separated segments of word characters, with a single '.', '_' or '-'
            // allowed between word characters. The first segment needs at least two characters and
            // later ones at least one. Leading, trailing or doubled '/' is rejected: "a/b" fails
            // and "ab/c" passes.
            if (!BlobNameRegex.IsMatch(blobName))
            {
                throw new ArgumentException(
                    string.Format("Invalid blob name: [{0}]", blobName));
            }
        }

        /// <summary>
        /// Validates the record extension key.
        /// </summary>
        /// <param name="key">The record extension key.</param>
        public static void IsValidRecordExtensionKey(string key)
        {
            IsNotNull(key, "key");

            // Only the text before the first '.' is checked against the reserved names, and only
            // when that dot is not the first character. A key with no dot, such as "EventInfo",
            // leaves the checked text empty and is accepted. Matching is case-sensitive, so
            // "eventinfo.x" is not reserved.
            var multiLevelPropStartIndex = key.IndexOf(".", StringComparison.InvariantCulture);
            string checkThisForReservedKeywords = "";
            if (multiLevelPropStartIndex > 0)
            {
                checkThisForReservedKeywords = key.Substring(0, multiLevelPropStartIndex);
            }

            // The format check runs before the reserved-name check, so a key that breaks both
            // reports the format error.
            if (!IsPropertyNameMatchingRegexp(key))
            {
                throw new ArgumentException(string.Format("Invalid key: [{0}].", key)
                                            + @" Key does not conform to regular expression "
                                            + @"^[a-zA-Z0-9](([a-zA-Z0-9]|_|\.){0,98}[a-zA-Z0-9])?$.");
            }

            // Check in hashset, anything there is illegal
            if (PropertyKeySet.Contains(checkThisForReservedKeywords))
            {
                throw new ArgumentException(string.Format(
                        "Invalid key: [{0}]. [{1}.] is reserved by Aria.", key,
                        checkThisForReservedKeywords));
            }
        }

        /// <summary>
        /// Hand-written equivalent of PropertyNameRules. A key has 1 to 100 characters; the first
        /// and last are ASCII letters or digits, and inner ones may also be '_' or '.'. Consecutive
        /// dots pass, as in "a..b". A one-character key passes because first and last are the same
        /// character and the loop does not run.
        /// </summary>
        private static bool IsPropertyNameMatchingRegexp(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }

            if (key.Length > 100)
            {
                return false;
            }

            var first = key[0];
            var last = key[key.Length - 1];

            var firstValid = IsASCIILetterOrDigit(first);
            var lastValid = IsASCIILetterOrDigit(last);

            if (!firstValid || !lastValid)
            {
                return false;
            }

            for (int i = 1; i < key.Length - 1; i++)
            {
                var c = key[i];

                if (!IsASCIILetterOrDigit(c) && c != '_' && c != '.')
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Accepts only 0-9, A-Z and a-z, unlike char.IsLetterOrDigit, which also accepts non-ASCII
        /// letters and digits.
        /// </summary>
        private static bool IsASCIILetterOrDigit(char c)
        {
            if (c >= '0' && c <= '9')
            {
                return true;
            }

            if (c >= 'A' && c <= 'Z')
            {
                return true;
            }

            if (c >= 'a' && c <= 'z')
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks that the given string consists of alphanumerics and underscores,
        /// starts and ends with an alphanumeric, and is at least 4 chars and at most 100 chars.
        /// </summary>
        /// <param name="type">The record type.</param>
        /// <param name="message">Message in the thrown exception.</param>
        /// <exception cref="ArgumentException">If input string doesn't match the above requirement.</exception>
        public static string IsValidRecordType(string type, string message)
        {
            // The pattern demands 4 to 100 characters: one alphanumeric, then 2 to 98
            // alphanumerics or underscores, then one alphanumeric. "abc" fails and "ab_c" passes.
            // A null type makes IsMatch throw ArgumentNullException.
            if (!EventTypeAndNameRules.IsMatch(type))
            {
                throw new ArgumentException(message);
            }

            return type;
        }

        /// <summary>
        /// This function checks if a token is valid
        /// It first tries to see if checksum provided at the end
        /// matches the checksum of the rest of the input key
        /// This helps in preventing people from manually 
        /// using the input as a valid token
        /// </summary>
        /// <exception cref="ArgumentException">If the checksum does not match.</exception>
        public static string IsValidToken(string inputToken, string messageFormat, params string[] formatParameters)
        {
            // The checksum is everything after the last '-' and the key is everything before it.
            // With no '-', the whole token is compared as the checksum and the key is empty. A key
            // may itself contain '-': "a-b-302" splits into key "a-b" and checksum "302".
            var lastHyphenIndex = inputToken.LastIndexOf("-", StringComparison.Ordinal);

            var suppliedChecksum = inputToken.Substring(lastHyphenIndex + 1);
            var inputKey = inputToken.Substring(0, lastHyphenIndex < 0 ? 0 : lastHyphenIndex);

            if (suppliedChecksum != ComputeChecksum(inputKey))
            {
                throw new ArgumentException(
                    string.Format(
                        messageFormat,
                        formatParameters));
            }

            return inputToken;
        }

        /// <summary>
        /// Computes the checksum for the (input) key
        /// </summary>
        private static string ComputeChecksum(string input)
        {
            // Odd character codes are added as they are. Even codes are doubled, and the character
            // codes of the doubled number's decimal digits are added. For "a-b": 'a' 97 and '-' 45
            // are odd; 'b' 98 doubles to 196, whose digit characters give 49+57+54 = 160; the
            // total is 302.
            var allCharacters = input.Select(c => (int)c).ToList();
            var oddNumbers = allCharacters.Where(i => i % 2 != 0).ToList();

            var evenNumbers = allCharacters.Where(i => i % 2 == 0).ToList();

            var digitsSumAfterMultiplying = evenNumbers.Sum(d => (d * 2).ToString(CultureInfo.InvariantCulture).Select(c => (int)c).Sum());

            return (oddNumbers.Sum() + digitsSumAfterMultiplying).ToString(CultureInfo.InvariantCulture);
        }
    }
}
