// Stand-in for the host program's assemblies: the helpers that src/ uses.
using System;
using System.Collections.Generic;

namespace Finkit.ManicTime.Shared.Helpers;

public static class UrlHelper
{
    public static Uri ExtractUrl(string text)
    {
        return Uri.TryCreate(text?.Trim(), UriKind.Absolute, out var uri) ? uri : null;
    }
}

public static class DictionaryExtensions
{
    public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
    {
        return dictionary.TryGetValue(key, out var value) ? value : default;
    }
}
