namespace CYRORIX
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using CYRORIX.Extensions;
    using MahApps.Metro;

    /// <summary>
    /// Builds a MahApps accent from a color, named brush strings and image files found under the
    /// Images folder, then registers it with ThemeManager.
    /// </summary>
    public static class CustomizationManagerHelper
    {
        #region ColorResource Keys

        // Colors
        private const string HighlightColor = "HighlightColor";
        private const string AccentColor = "AccentColor";
        private const string AccentColor2 = "AccentColor2";
        private const string AccentColor3 = "AccentColor3";
        private const string AccentColor4 = "AccentColor4";

        // Brushes
        private const string HighlightBrush = "HighlightBrush";
        private const string AccentColorBrush = "AccentColorBrush";
        private const string AccentColorBrush2 = "AccentColorBrush2";
        private const string AccentColorBrush3 = "AccentColorBrush3";
        private const string AccentColorBrush4 = "AccentColorBrush4";
        private const string WindowTitleColorBrush = "WindowTitleColorBrush";
        private const string ProgressBrush = "ProgressBrush";
        private const string IdealForegroundColor = "IdealForegroundColor";
        private const string CheckmarkFill = "CheckmarkFill";
        private const string RightArrowFill = "RightArrowFill";
        private const string IdealForegroundColorBrush = "IdealForegroundColorBrush";
        private const string AccentSelectedColorBrush = "AccentSelectedColorBrush";

        #endregion

        /// <summary>
        /// Extensions are tried in this order for names without one, so a png shadows a jpg of the
        /// same name.
        /// </summary>
        private static readonly string[] imageExtensions = { "png", "jpg", "jpeg", "bmp", "ico" };

        /// <summary>
        /// Each key lists candidate file names tried in order, and the first existing file wins.
        /// For example, InstrumentImage3path falls back to "instrument" when no "instrument_3path"
        /// file exists.
        /// </summary>
        private static readonly Dictionary<string, string[]> ImageResources = new Dictionary<string, string[]>
        {
            { "InstrumentImage4path", new[] { "instrument" } },
            { "InstrumentImage3path", new[] { "instrument_3path", "instrument" } },
            { "InstrumentImage2path", new[] { "instrument_2path", "instrument" } },
            { "InstrumentImage1path", new[] { "instrument_1path", "instrument" } },
            { "InstrumentImage", new[] { "instrument2", "instrument" } },
            { "LogoImage", new[] { "logo" } },
            { "AppIcon", new[] { "AppIcon.ico" } }
        };


        /// <summary>
        /// Registers a custom accent built from the given color, title, brushes and images
        /// </summary>
        public static void Customize(Color? color, string themeName, string title, string appOwner, Dictionary<string, string> brushes)
        {
            var resource = new ResourceDictionary();
            // AppOwner is only added together with a non-null title.
            if (title != null)
            {
                resource.Add("AppTitle", title);
                resource.Add("AppOwner", appOwner);
            }

            if (color.HasValue)
            {
                resource.OverrideMahappsStyle(color.Value);
            }

            // Color strings that fail to convert, and keys already present (such as AccentColor
            // when a color was given), throw inside the try and are skipped without notice.
            foreach (var brush in brushes)
            {
                try
                {
                    var b = new SolidColorBrush((Color)ColorConverter.ConvertFromString(brush.Value));
                    b.Freeze();
                    resource.Add(brush.Key, b);
                }
                catch (Exception)
                {
                }
            }

            // Keyed by full path so several resource keys falling back to the same file share one
            // decoded bitmap.
            var loaded = new Dictionary<string, BitmapImage>();
            foreach (var image in ImageResources)
            {
                foreach (var name in image.Value)
                {
                    if (TryGetImagePath(name, out var path))
                    {
                        if (!loaded.TryGetValue(path, out var img))
                        {
                            img = new BitmapImage(new Uri(path));
                            img.Freeze();
                            loaded[path] = img;
                        }
                        resource.Add(image.Key, img);
                        // Stop at the first candidate that exists; a key with no matching file is
                        // left out of the accent entirely.
                        break;
                    }
                }
            }

            ThemeManager.AddAccent(themeName, resource);
        }

        /// <summary>
        /// The color entries must be added before the brushes, because each brush reads its color
        /// back from the dictionary by key and a missing entry fails the Color cast.
        /// </summary>
        private static void OverrideMahappsStyle(this ResourceDictionary resourceDictionary, Color color)
        {
            resourceDictionary.Add(HighlightColor, color);
            resourceDictionary.Add(AccentColor, color);

            // Alphas 153, 102 and 51 give 60%, 40% and 20% opacity of the same RGB.
            resourceDictionary.Add(AccentColor2, Color.FromArgb(153, color.R, color.G, color.B));
            resourceDictionary.Add(AccentColor3, Color.FromArgb(102, color.R, color.G, color.B));
            resourceDictionary.Add(AccentColor4, Color.FromArgb(51, color.R, color.G, color.B));

            resourceDictionary.Add(HighlightBrush, CreateSolidColorBrush(resourceDictionary, HighlightColor));
            resourceDictionary.Add(AccentColorBrush, CreateSolidColorBrush(resourceDictionary, AccentColor));
            resourceDictionary.Add(AccentColorBrush2, CreateSolidColorBrush(resourceDictionary, AccentColor2));
            resourceDictionary.Add(AccentColorBrush3, CreateSolidColorBrush(resourceDictionary, AccentColor3));
            resourceDictionary.Add(AccentColorBrush4, CreateSolidColorBrush(resourceDictionary, AccentColor4));
            resourceDictionary.Add(WindowTitleColorBrush, CreateSolidColorBrush(resourceDictionary, AccentColor));

            resourceDictionary.Add(ProgressBrush, new LinearGradientBrush(
                                       new GradientStopCollection
                                           {
                                               new GradientStop((Color)resourceDictionary[HighlightColor], 0.0), new GradientStop((Color)resourceDictionary[AccentColor3], 1.0)
                                           },
                                       new Point(0.001, 0.5),
                                       new Point(1.002, 0.5)));
            resourceDictionary.Add(CheckmarkFill, CreateSolidColorBrush(resourceDictionary, AccentColor));
            resourceDictionary.Add(RightArrowFill, CreateSolidColorBrush(resourceDictionary, AccentColor));

            // Threshold 130 on a 0..255 scale. Yellow (255,255,0) gives about 246, so text is
            // black; blue (0,0,255) gives about 66, so text is white.
            resourceDictionary.Add(IdealForegroundColor, PerceivedBrightness(color) > 130 ? Colors.Black : Colors.White);
            resourceDictionary.Add(IdealForegroundColorBrush, CreateSolidColorBrush(resourceDictionary, IdealForegroundColor));
            resourceDictionary.Add(AccentSelectedColorBrush, CreateSolidColorBrush(resourceDictionary, IdealForegroundColor));

            //DataGrid
            resourceDictionary.Add("MetroDataGrid.HighlightBrush", CreateSolidColorBrush(resourceDictionary, AccentColor));
            resourceDictionary.Add("MetroDataGrid.HighlightTextBrush", CreateSolidColorBrush(resourceDictionary, IdealForegroundColor));
            resourceDictionary.Add("MetroDataGrid.MouseOverHighlightBrush", CreateSolidColorBrush(resourceDictionary, AccentColor3));
            resourceDictionary.Add("MetroDataGrid.FocusBorderBrush", CreateSolidColorBrush(resourceDictionary, AccentColor));
            resourceDictionary.Add("MetroDataGrid.InactiveSelectionHighlightBrush", CreateSolidColorBrush(resourceDictionary, AccentColor2));
            resourceDictionary.Add("MetroDataGrid.InactiveSelectionHighlightTextBrush", CreateSolidColorBrush(resourceDictionary, IdealForegroundColor));
        }

        private static SolidColorBrush CreateSolidColorBrush(this ResourceDictionary dic, string colorResource)
        {
            var brush = new SolidColorBrush((Color)dic[colorResource]);
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// The weights sum to 1.0, so the result stays within 0..255.
        /// </summary>
        private static int PerceivedBrightness(Color c)
        {
            return (int)Math.Sqrt(
                c.R * c.R * .241 +
                c.G * c.G * .691 +
                c.B * c.B * .068);
        }

        /// <summary>
        /// Paths resolve against the current working directory. A name already ending in a known
        /// extension is checked as is; otherwise each extension is appended in array order.
        /// </summary>
        private static bool TryGetImagePath(string name, out string path)
        {
            if (imageExtensions.Any(x => name.EndsWith(x, StringComparison.OrdinalIgnoreCase)))
            {
                path = Path.GetFullPath(@"Images\" + name);
                return File.Exists(path);

            }

            foreach (var ext in imageExtensions)
            {
                path = Path.GetFullPath($@"Images\" + name + "." + ext);
                if (File.Exists(path))
                {
                    return true;
                }
            }

            // The path is null whenever false is returned.
            path = null;
            return false;
        }
    }
}
