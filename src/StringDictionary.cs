/*
 * Declares two static dictionaries mapping name strings to integers, without initializers.
 */
using System.Collections.Generic;

internal class StringDictionary
{
    internal static Dictionary<string, int> TypeNames;
    internal static Dictionary<string, int> NamespaceNames;
}
