/*
 * Checks and builds C/C++ identifiers for generated code. CreateSafeName strips a name down to
 * letters, digits and underscores, and prefixes "My" when the result would be empty or would start
 * with a digit. IsSafeClassName accepts a name only if it is not in the keyword list and it
 * matches an ASCII identifier pattern. The keyword list is sorted once in the static constructor,
 * which IsCppKeyword's binary search depends on.
 */
namespace NationalInstruments.Cvi.VS2008 {
    using System;

    // Because several other programs use VcLanguage, its accessibility is set
    // to internal for the sake of easy code sharing.
    internal class VcLanguage {
        private const char UnderscoreChar = '_';
        private const string MyPrefix = "My";

        /// <summary>
        /// The pattern is anchored at both ends and requires a letter or underscore first, then
        /// only ASCII letters, digits or underscores. For example, "_Foo1" matches, while "1Foo"
        /// and "Foo-Bar" do not.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex ClassMatcher = new System.Text.RegularExpressions.Regex("^[_a-zA-Z][_a-zA-Z0-9]*$");

        /// <summary>
        /// The entries are not listed in sorted order; the static constructor sorts them before any
        /// lookup runs.
        /// </summary>
        private static readonly string[] CppKeywords = {
                "__abstract",
                "__alignof",
                "__asm",
                "__assume",
                "__based",
                "__box",
                "__cdecl",
                "__declspec",
                "__delegate",
                "__event",
                "__except",
                "__fastcall",
                "__finally",
                "__forceinline",
                "__gc",
                "__hook",
                "__identifier",
                "__if_exists",
                "__if_not_exists",
                "__inline",
                "__int8",
                "__int64",
                "__interface",
                "__leave",
                "__m64",
                "__multiple_inheritance",
                "__nogc",
                "__noop",
                "__pin",
                "__property",
                "__raise",
                "__sealed",
                "__single_inheritance",
                "__stdcall",
                "__super",
                "__try_cast",
                "__try",
                "__unhook",
                "__uuidof",
                "__value",
                "__virtual_inheritance",
                "__w64",
                "bool",
                "break",
                "case",
                "catch",
                "char",
                "class",
                "const",
                "const_cast",
                "continue",
                "default",
                "delete",
                "deprecated",
                "dllexport",
                "dllimport",
                "do",
                "double",
                "dynamic_cast",
                "else",
                "enum",
                "explicit",
                "extern",
                "false",
                "float",
                "for",
                "friend",
                "goto",
                "if",
                "inline",
                "int",
                "long",
                "mutable",
                "naked",
                "namespace",
                "new",
                "noinline",
                "noreturn",
                "nothrow",
                "novtable",
                "operator",
                "private",
                "property",
                "protected",
                "public",
                "register",
                "reinterpret_cast",
                "return",
                "selectany",
                "short",
                "signed",
                "sizeof",
                "static",
                "static_cast",
                "struct",
                "switch",
                "template",
                "this",
                "thread",
                "throw",
                "true",
                "try",
                "typedef",
                "typeid",
                "typename",
                "union",
                "unsigned",
                "using",
                "uuid",
                "virtual",
                "void",
                "volatile",
                "__wchar_t",
                "wchar_t",
                "while"
            };

        static VcLanguage()
        {
            // Array.BinarySearch gives correct answers only on a sorted array. Sorting and
            // searching both use the default string comparer, so the two orders agree.
            Array.Sort(CppKeywords);
        }

        private VcLanguage()
        {
        }

        // Sanitize a name to only include alphanumeric characters and underscores.
        public static string CreateSafeName(string name)
        {
            System.Text.StringBuilder sanitizedName = new System.Text.StringBuilder();

            // Only alphanumeric characters (and underscores) are valid.
            foreach (char currentChar in name) {
                // char.IsLetterOrDigit accepts any Unicode letter or digit, so a character such as
                // 'é' survives here even though ClassMatcher admits only ASCII letters.
                if (char.IsLetterOrDigit(currentChar) || currentChar == UnderscoreChar) {
                    sanitizedName.Append(currentChar);
                }
            }

            string sanitizedString = sanitizedName.ToString();
            // A name with no usable characters becomes "My", and "3d-view!" becomes "3dview" and
            // then "My3dview". No keyword check is done here, so "class" is returned unchanged.
            if (sanitizedString == string.Empty) {
                sanitizedString = MyPrefix;
            }
            else if (char.IsDigit(sanitizedString[0])) {
                // C/C++ names cannot start with numbers.
                // Preprend the name with an alpha character in this case.
                sanitizedString = MyPrefix + sanitizedString;
            }

            return sanitizedString;
        }

        // Confirm whether the specified class name is safe and usable in code that
        // this wizard/add-in generates. 1) Reject any C++-keywords. 2) Compare it
        // against ClassMatcher.
        public static bool IsSafeClassName(string className)
        {
            if (className == null || className == string.Empty) {
                return false;
            }

            // Null and empty names are already rejected above. A name passes only if it is both a
            // non-keyword and a full match of ClassMatcher.
            return !IsCppKeyword(className) && ClassMatcher.IsMatch(className);
        }

        public static bool IsCppKeyword(string keyword)
        {
            // The search is case-sensitive, so "class" is found as a keyword while "Class" is not.
            return Array.BinarySearch(CppKeywords, keyword) >= 0;
        }
    }
}
