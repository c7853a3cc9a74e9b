namespace NationalInstruments.Cvi.VS2008
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Static helper functions for managing strings.
    /// </summary>
    internal static class StringUtil
    {

        #region Constants

        private const char  NullValue       = '\0';
        private const char  Backslash       = '\\';
        private const char  SemiColon       = ';';
        private const char  SlashQuoteCh    = '"';

        private const string Space          = " ";

        private const string IncludeValue   = "#include";
        private const string SlashQuoteStr  = "\"";

        #endregion Constants

        #region Methods

        /// <summary>
        /// Convenience method for doing a case insensitive string test
        /// </summary>
        /// <param name="value1">String 1</param>
        /// <param name="value2">String 2</param>
        /// <returns>Whether the two strings are the same string, ignoring case</returns>
        public static bool CompareNoCase(string value1, string value2)
        {
            return string.Compare(value1, value2, true) == 0;
        }

        /// <summary>
        /// Convenience method for comparing a number of characters of a string with a case insensitive string test.
        /// Compares upto, but not including the nth character.
        /// </summary>
        /// <param name="value1">String 1</param>
        /// <param name="value2">String 2</param>
        /// <returns>True if both strings are the same string, ignoring case up to n characters.</returns>
        public static bool CompareNoCaseUpToN(string value1, string value2, int n)
        {
            return string.Compare(value1, 0, value2, 0, n, true) == 0;
        }

        /// <summary>
        /// Does a case insensitive test for whether a string collection contains a desired string value.
        /// </summary>
        /// <param name="values">Collection of strings to parse.</param>
        /// <param name="val">String value to search for in the collection.</param>
        /// <returns>True if the string is contained in the collection.  False otherwise.</returns>
        public static bool CollectionContainsNoCase(List<string> values, string val)
        {
            bool bContained = false;

            // Check throuh the existing str component paths to see if it's listed.
            foreach (string value in values)
            {
                if (CompareNoCase(value, val))
                {
                    bContained = true;
                    break;
                }
            }

            return bContained;
        }

        /// <summary>
        /// Remove all spaces from a string.
        /// </summary>
        /// <param name="source">The source string to parse.</param>
        /// <returns></returns>
        public static string RemoveSpace(string source)
        {
            // Removes only the space character; tabs and other whitespace stay. Each removal
            // searches again from the start of the string.
            string retVal = string.Copy(source);
            int i = -1;

            do
            {
                i = retVal.IndexOf(Space);
                if (i > -1)
                {
                    retVal = retVal.Remove(i, 1);
                }
            } while (i != -1);

            return retVal;
        }

        /// <summary>
        /// Adds a range of strings to a target string collection.
        /// </summary>
        /// <param name="target">The target string collection to add strings to.</param>
        /// <param name="source">The source string collection to get strings from.</param>
        public static void AddStringCollectionRange(List<string> target, List<string> source)
        {
            foreach (string str in source)
            {
                target.Add(str);
            }
        }

        /// <summary>
        /// Trim any null characters from a given string builder.
        /// </summary>
        /// <param name="val">A StringBuilder to parse for null characters.</param>
        public static void TrimNullCharacters(StringBuilder val)
        {
            // Cuts the builder at the first null character, dropping it and everything after it;
            // if there is no null, nothing changes.
            for (int i = 0; i < val.Length; i++)
            {
                if (val[i] == NullValue)
                {
                    val.Remove(i, val.Length-i); // Make it the length of the original string minus the matched length from the removal.
                    break;
                }
            }
        }

        /// <summary>
        /// Appends a trailing backslash to the string.
        /// </summary>
        /// <param name="path">The path to add an ending backslash to.</param>
        /// <returns>The original string with a backslash appended at the end.</returns>
        public static string EnsureTrailingBackslash (this string path) {
            // Null or empty input is returned as it is, so callers can end up with a relative path
            // if the registry value is missing.
            if (path == null || path.Length == 0) return path;
            if (path[path.Length-1]==Backslash) return path;
            return path + Backslash;
        }

        /// <summary>
        /// Checks to see if a line is an #include statement that uses quotes.
        /// </summary>
        /// <param name="inputLine">The string to search for an #include statement</param>
        /// <param name="include">The resulting string of the include, if this method found one.</param>
        /// <returns>True if inputLine is an #include statement that uses quotes.  False otherwise.</returns>
        public static bool IsIncludeLine (string inputLine, out string include)
        {
            string strLine = inputLine.Trim();
            bool bMatched = false;
            include = string.Empty;

            try
            {
                // The match is case-sensitive and needs "#include" at the very start of the
                // trimmed line, so "# include" is not matched.
                if (strLine.StartsWith(IncludeValue))
                {
                    // Holds the index just after the first quote, and 0 when there is no quote.
                    // For #include "a.h" the result is a.h.
                    int trimSlashQuote = strLine.IndexOf(SlashQuoteCh)+1;
                    if (trimSlashQuote!=0)
                    {
                        int lastSlashQuoteLoc = strLine.LastIndexOf(SlashQuoteCh);
                        // Requires a closing quote after the opening one; a lone quote or an empty
                        // pair such as "" is not a match.
                        if (lastSlashQuoteLoc != -1 && lastSlashQuoteLoc > trimSlashQuote)
                        {
                            int length = lastSlashQuoteLoc-trimSlashQuote;
                            if ((trimSlashQuote+length) <= strLine.Length)
                            {
                                include = (strLine.Substring(trimSlashQuote, length));
                                bMatched = true;
                            }
                        }
                    }
                }
            }
            catch (Exception) 
            {
                bMatched = false;
                include = string.Empty;
            }

            return bMatched;
        }

        /// <summary>
        /// Default case - uses a semicolon as the delimiter.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="val"></param>
        /// <param name="isAdding"></param>
        /// <returns></returns>
        public static string HandleDelimitedValues(string source, string val, bool isAdding)
        {
            return HandleDelimitedValues(source, val, isAdding, SemiColon);
        }

        /// <summary>
        /// Add or remove a new value from a given delimited string.
        /// </summary>
        /// <param name="source">The source string to parse.</param>
        /// <param name="val">The value to add or remove.</param>
        /// <param name="isAdding">True if we're adding the value, false if we're removing it.</param>
        /// <returns>A string that has been modified with the value.</returns>
        public static string HandleDelimitedValues(string source, string val, bool isAdding, char delimiter)
        {
            // Argument sanity checks
            if (val == null || val == String.Empty) return source;
            if (source == null) source = String.Empty;

            source = source.Trim();
            // Leading and trailing delimiters are removed before splitting, so ";a;b;" is treated
            // as "a;b".
            source = source.Trim(new char[]{delimiter});

            // Split the source into its constituent parts.
            string[] sourceParts = source.Split(new char[]{delimiter});

            // Create a StringBuilder that will hold any changes.
            // At worst case, this will be the length of the source string.
            StringBuilder retVal = new StringBuilder(source.Length);

            if (isAdding)
            {
                bool bIsContained = false;
                foreach (string sourcePart in sourceParts)
                {
                    // If the additional path already exists, just return the original string.
                    if (CompareNoCase(sourcePart, val))
                    {
                        bIsContained = true;
                        break;
                    }
                }

                // Adding to an empty source gives just the value, with no leading delimiter.
                if (source == string.Empty) {
                    retVal.Append(bIsContained ? source : val);
                } else {
                    // If the value is already there, ignoring case, the source comes back
                    // unchanged, apart from the trimming above.
                    retVal.Append(bIsContained ? source : source + delimiter + val);
                }
            }
            else
            {
                // Removes every entry that matches, ignoring case, not just the first one. Empty
                // entries between two delimiters, as in "a;;b", are kept.
                foreach (string sourcePart in sourceParts)
                {
                    // Copy only the non-val strings - effectively removing val from the source
                    if (!CompareNoCase(sourcePart, val))
                    {
                        retVal.Append(sourcePart + delimiter);
                    }
                }
                if (retVal.Length > 0) {
                    retVal.Remove(retVal.Length-1, 1);
                }
            }

            return retVal.ToString();
        }

        public static string GetDelimitedValue(string source, int offset, char delimiter)
        {
            // Split the source into its constituent parts.
            string[] sourceParts = source.Split(new char[]{delimiter});
            
            if (sourceParts.Length > 0)
            {
                // An offset of -1 means the last entry.
                if (offset == -1) offset = sourceParts.Length-1;
                
                if (offset >= 0 && offset <= sourceParts.Length-1)
                {
                    return sourceParts[offset];
                }
            }

            // Returns null when the offset is out of range. Split always returns at least one
            // element, so the Length check never fails.
            return null;
        }

        public static string GetSwitchValue(string argument, string switchArgument)
        {
            // The switch match is case-sensitive. When the switch is not there the result is
            // empty, and every double quote is removed from the value.
            string retVal = argument.StartsWith(switchArgument) ? argument.Remove(0, switchArgument.Length).Trim() : string.Empty;
            return retVal.Replace(SlashQuoteStr, string.Empty);
        }

        #endregion Methods
    }
}
