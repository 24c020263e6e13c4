/*
 * Loads each JSON file in a folder as a language table keyed case-insensitively by file name, then
 * picks the table matching the current UI culture for text lookups. Register must run before Load,
 * and GetText returns null until a table is chosen or when a key is missing.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Ixtelin.Language
{
    public enum LanguageTags
    {
        system,
    }

    public class LanguageManager
    {
        private readonly Dictionary<string, IConfiguration> _languages = new Dictionary<string, IConfiguration>(StringComparer.OrdinalIgnoreCase);
        private IConfiguration? _current;

        public void Register(string dir)
        {
            foreach (string file in Directory.GetFiles(dir, "*.json"))
            {
                _languages[Path.GetFileNameWithoutExtension(file)] = new ConfigurationBuilder().AddJsonFile(file).Build();
            }
        }

        public void Load(LanguageTags tag)
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            // Example: for culture fr-CA it tries fr-CA, then fr, then en-US; with none found
            // _current ends null.
            if (!_languages.TryGetValue(culture.Name, out _current)
                && !_languages.TryGetValue(culture.TwoLetterISOLanguageName, out _current))
            {
                _languages.TryGetValue("en-US", out _current);
            }
        }

        public string? GetText(string key)
        {
            return _current?[key];
        }
    }
}
