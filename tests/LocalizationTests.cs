/*
 * Tests that load the assembly named Localization, take its one exported type and read its public
 * static string properties by reflection, checking each text's content and the resource lookup
 * behind it. The texts are grouped by name: those ending in "Format", or listed in Values, must
 * carry placeholders numbered from zero; all others must hold no braces. One test sets the type's
 * static Culture and the thread's UI culture, and restores both in a finally block so later tests
 * see the defaults.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using Xunit;

namespace LocalizationTests {
    // Reads the library's Localization class through its public static properties, as a caller does.
    public class LocalizationTests {
        
        /// <summary>
        /// Single throws unless the assembly exports exactly one type.
        /// </summary>
        private static readonly Type Localization = Assembly.Load("Localization").GetExportedTypes().Single();
        
        /// <summary>
        /// Only string-typed properties count, so the non-string ResourceManager and Culture
        /// properties stay out of the message list.
        /// </summary>
        private static readonly PropertyInfo[] Messages = Localization.GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.PropertyType == typeof(string)).ToArray();
        
        private static ResourceManager ResourceManager => (ResourceManager)Localization.GetProperty("ResourceManager").GetValue(null);
        
        // The texts whose count of values is named outright; every other Format text takes at least one.
        private static readonly Dictionary<string, int> Values = new Dictionary<string, int> {
            ["CLI_Executor_BuildMetaData_Success_Change_Format"] = 3,
            ["CLI_Executor_SetIdentity_Success_Change_Format"] = 3,
            ["CLI_Executor_Capability_Error_TooLong_Format"] = 2,
            ["CommandLineParser_SentenceBadFormatConversionErrorOption"] = 1,
            ["CommandLineParser_SentenceSequenceOutOfRangeErrorOption"] = 1,
            ["CommandLineParser_SentenceBadFormatTokenError"] = 1,
            ["CommandLineParser_SentenceBadVerbSelectedError"] = 1,
            ["CommandLineParser_SentenceMissingRequiredOptionError"] = 1,
            ["CommandLineParser_SentenceMissingValueOptionError"] = 1,
            ["CommandLineParser_SentenceRepeatedOptionError"] = 1,
            ["CommandLineParser_SentenceUnknownOptionError"] = 1,
            ["CommandLineParser_SentenceSetValueExceptionError"] = 2,
            ["CommandLineParser_SentenceMutuallyExclusiveSetErrors"] = 2,
        };
        
        /// <summary>
        /// The null target works because the properties are static.
        /// </summary>
        private static string Text(PropertyInfo message) => (string)message.GetValue(null);
        
        [Fact]
        public void EveryPropertyGivesItsText() {
            // The count pins the set of messages, so adding or removing one must update this
            // number.
            Assert.Equal(177, Messages.Length);
            Assert.All(Messages, m => Assert.False(string.IsNullOrWhiteSpace(Text(m)), m.Name));
        }
        
        [Fact]
        public void FormatTextsTakeTheirValuesNumberedWithoutGaps() {
            foreach (var message in Messages.Where(m => m.Name.EndsWith("Format") || Values.ContainsKey(m.Name))) {
                var text = Text(message);
                // Only plain {n} holes match, so "{1} of {0} {1}" gives [0, 1].
                var numbers = Regex.Matches(text, @"\{(\d+)\}").Select(m => int.Parse(m.Groups[1].Value)).Distinct().OrderBy(n => n).ToArray();
                // Numbers [0, 2] fail here because they differ from the range [0, 1].
                Assert.True(numbers.Length > 0 && numbers.SequenceEqual(Enumerable.Range(0, numbers.Length)), message.Name);
                if (Values.TryGetValue(message.Name, out var count)) {
                    Assert.True(count == numbers.Length, message.Name);
                }
                var values = numbers.Select(n => "<value " + n + ">").ToArray();
                // Filling each hole with a distinct marker makes string.Format throw on a
                // malformed hole.
                var filled = string.Format(text, values);
                Assert.All(values, v => Assert.Contains(v, filled));
                // An escaped "{{" would leave a literal brace in the output, so such a text fails
                // here.
                Assert.True(filled.IndexOfAny(new[] { '{', '}' }) < 0, message.Name);
            }
        }
        
        [Fact]
        public void OtherTextsHoldNoBraces() {
            foreach (var message in Messages.Where(m => !m.Name.EndsWith("Format") && !Values.ContainsKey(m.Name))) {
                Assert.True(Text(message).IndexOfAny(new[] { '{', '}' }) < 0, message.Name);
            }
        }
        
        [Fact]
        public void AlignedValuesShareOneColumn() {
            // The length covers the label, its colon and the whitespace after it, so "Issuer:   x"
            // gives 10.
            var columns = Messages.Where(m => m.Name.StartsWith("CLI_CertificateSummary_") && m.Name.Contains("_Aligned")).Select(m => Regex.Match(Text(m), @"^[^:]+:\s+").Length).ToArray();
            Assert.Equal(6, columns.Length);
            // A failed match has length 0, so this catches a label without a colon.
            Assert.True(columns[0] > 0);
            Assert.All(columns, c => Assert.Equal(columns[0], c));
        }
        
        [Fact]
        public void CultureOverridesTheLookupAndNullFollowsTheThread() {
            var message = Messages[0];
            // The invariant lookup gives the neutral text that every culture here is expected to
            // fall back to.
            var neutral = ResourceManager.GetString(message.Name, CultureInfo.InvariantCulture);
            var german = new CultureInfo("de-DE");
            var thread = new CultureInfo("fr-CA");
            var threadCulture = CultureInfo.CurrentUICulture;
            try {
                Localization.GetProperty("Culture").SetValue(null, german);
                // The text equals the neutral one, so de-DE resolves to the fallback text.
                Assert.Equal(neutral, Text(message));
                // A lookup for a culture leaves that culture's resource set in the manager's cache.
                Assert.NotNull(ResourceManager.GetResourceSet(german, false, false));
                Assert.Null(ResourceManager.GetResourceSet(thread, false, false));
                
                // With Culture null, the lookup follows the thread's UI culture, which only this
                // second half can show.
                Localization.GetProperty("Culture").SetValue(null, null);
                CultureInfo.CurrentUICulture = thread;
                Assert.Equal(neutral, Text(message));
                Assert.NotNull(ResourceManager.GetResourceSet(thread, false, false));
            } finally {
                // Both the static Culture and the thread culture outlive this test, so they are
                // reset even when an assertion fails.
                Localization.GetProperty("Culture").SetValue(null, null);
                CultureInfo.CurrentUICulture = threadCulture;
            }
        }
        
        [Fact]
        public void ResourceManagerLooksUpEachMessageByName() {
            Assert.All(Messages, m => Assert.Equal(Text(m), ResourceManager.GetString(m.Name)));
            Assert.Null(ResourceManager.GetString("No_Such_Name"));
            // Passing true creates the invariant set if needed; passing false for parents keeps
            // the keys to that set alone.
            var names = ResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, false).Cast<DictionaryEntry>().Select(e => (string)e.Key);
            Assert.Equal(Messages.Select(m => m.Name).OrderBy(n => n), names.OrderBy(n => n));
        }
    }
}
