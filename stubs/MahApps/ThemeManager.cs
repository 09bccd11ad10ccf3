// Stand-in for MahApps.Metro's ThemeManager, Accent and AppTheme (MahApps.Metro), which no registry serves: named
// resource dictionaries that are merged into a window's or the application's resources. Only the members the project
// calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MahApps.Metro
{
    /// <summary>
    /// Keeps named accents and themes in static lists and styles a window or the application by
    /// swapping their dictionaries among its merged ones; detection falls back to the first of
    /// each.
    /// </summary>
    public class Accent
    {
        public Accent(string name, ResourceDictionary resources)
        {
            Name = name;
            Resources = resources;
        }

        public string Name { get; }

        public ResourceDictionary Resources { get; }
    }

    public class AppTheme
    {
        public AppTheme(string name, ResourceDictionary resources)
        {
            Name = name;
            Resources = resources;
        }

        public string Name { get; }

        public ResourceDictionary Resources { get; }
    }

    public static class ThemeManager
    {
        /// <summary>
        /// Only one accent and one theme exist here, both empty, unlike MahApps, which ships many
        /// accents plus a dark theme, all filled with brushes and colors.
        /// </summary>
        private static readonly List<Accent> _accents = new List<Accent> { new Accent("Blue", new ResourceDictionary()) };
        private static readonly List<AppTheme> _themes = new List<AppTheme> { new AppTheme("BaseLight", new ResourceDictionary()) };

        public static bool AddAccent(string name, ResourceDictionary resourceDictionary)
        {
            if (GetAccent(name) != null)
            {
                return false;
            }

            _accents.Add(new Accent(name, resourceDictionary));
            return true;
        }

        public static Accent GetAccent(string accentName) =>
            _accents.FirstOrDefault(x => string.Equals(x.Name, accentName, StringComparison.OrdinalIgnoreCase));

        public static AppTheme GetAppTheme(string appThemeName) =>
            _themes.FirstOrDefault(x => string.Equals(x.Name, appThemeName, StringComparison.OrdinalIgnoreCase));

        public static Tuple<AppTheme, Accent> DetectAppStyle(Application app) =>
            DetectAppStyle(app?.Resources);

        public static Tuple<AppTheme, Accent> DetectAppStyle(Window window) =>
            DetectAppStyle(window?.Resources);

        public static void ChangeAppStyle(Application app, Accent newAccent, AppTheme newTheme) =>
            ChangeAppStyle(app.Resources, newAccent, newTheme);

        public static void ChangeAppStyle(Window window, Accent newAccent, AppTheme newTheme) =>
            ChangeAppStyle(window.Resources, newAccent, newTheme);

        private static Tuple<AppTheme, Accent> DetectAppStyle(ResourceDictionary resources)
        {
            var merged = resources?.MergedDictionaries;
            var theme = _themes.LastOrDefault(x => merged?.Contains(x.Resources) == true) ?? _themes[0];
            var accent = _accents.LastOrDefault(x => merged?.Contains(x.Resources) == true) ?? _accents[0];
            return Tuple.Create(theme, accent);
        }

        private static void ChangeAppStyle(ResourceDictionary resources, Accent newAccent, AppTheme newTheme)
        {
            foreach (var dictionary in _accents.Select(x => x.Resources).Concat(_themes.Select(x => x.Resources)))
            {
                resources.MergedDictionaries.Remove(dictionary);
            }

            if (newTheme != null)
            {
                resources.MergedDictionaries.Add(newTheme.Resources);
            }

            if (newAccent != null)
            {
                resources.MergedDictionaries.Add(newAccent.Resources);
            }
        }
    }
}
