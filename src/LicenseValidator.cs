using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace VideoTrimmerWPF;

/// <summary>
/// Pro licence check. A key is valid only when the licence server answers
/// "valid": true for it; the answer for the saved key is kept until InvalidateCache().
/// </summary>
internal static class LicenseValidator
{
    // Only the tests point this elsewhere (at the stand-in in stubs/).
    internal static string ServerUrl = "https://videotrimmer.example/api/license";

    private static readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(8) };
    private static bool? _cached;

    public static bool IsProUnlocked(string licensePath)
    {
        if (_cached.HasValue) return _cached.Value;
        string key = "";
        try
        {
            if (File.Exists(licensePath))
                key = File.ReadAllText(licensePath).Trim();
        }
        catch { }
        _cached = IsKeyValid(key);
        return _cached.Value;
    }

    public static void InvalidateCache() => _cached = null;

    public static bool IsKeyValid(string key)
    {
        if (string.IsNullOrEmpty(key)) return false;
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, ServerUrl)
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string> { ["key"] = key })
            };
            using var response = _http.Send(request);
            if (!response.IsSuccessStatusCode) return false;
            using var reader = new StreamReader(response.Content.ReadAsStream());
            return Regex.IsMatch(reader.ReadToEnd(), @"""valid""\s*:\s*true\b");
        }
        catch { return false; }
    }
}
