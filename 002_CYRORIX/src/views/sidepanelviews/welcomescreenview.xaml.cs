/*
 * Finds two manual GIF animations under the application's base directory once per process and
 * exposes them as static URIs for the XAML, then keeps any media element that raises these
 * handlers playing in a loop.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace CYRORIX.Views.SidePanelViews
{
    /// <summary>
    /// Interaction logic for WelcomeScreenView.xaml
    /// </summary>
    public partial class WelcomeScreenView
    {
        public static Uri OpenDevice { get; }
        public static Uri CreateDevice { get; }

        /// <summary>
        /// Runs once before first use, so the files are only looked up at that point.
        /// </summary>
        static WelcomeScreenView()
        {
            var root = System.AppDomain.CurrentDomain.BaseDirectory;
            OpenDevice = GetFileUri(System.IO.Path.Combine(root, @"Images\manuals\OpenDevice.gif"));
            CreateDevice = GetFileUri(System.IO.Path.Combine(root, @"Images\manuals\CreateDevice.gif"));
        }

        /// <summary>
        /// Returns null instead of a URI when the file does not exist.
        /// </summary>
        private static Uri GetFileUri(string path)
        {
            return File.Exists(path) ? new Uri(path) : null;
        }

        public WelcomeScreenView()
        {
            InitializeComponent();
        }

        private void OnMediaEnded(object sender, RoutedEventArgs e)
        {
            var me = sender as MediaElement;
            if (me is null)
                return;

            // Rewinds to one millisecond and plays again, so the clip repeats without end.
            me.Position = new TimeSpan(0, 0, 0, 0, 1);
            me.Play();
        }

        private void OnMediaLoaded(object sender, RoutedEventArgs e)
        {
            var me = sender as MediaElement;
            if (me is null)
                return;
            // Starts playback from the beginning as soon as the element loads.
            me.Position = TimeSpan.FromSeconds(0);
            me.Play();
        }
    }
}
