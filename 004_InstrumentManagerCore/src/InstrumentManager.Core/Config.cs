/*
 * Holds branding, colour and device-label settings for the application, read once from config.xml
 * into a lazily created shared instance. The first access to Singlton runs TryLoad, which starts
 * from the hard-coded defaults and overrides only the values it finds under the first app element.
 * Missing or empty entries leave the defaults in place. Chart bar colours are static and shared,
 * so loading also rewrites BarColors in place and clears the cached brush list, which makes
 * BarBrushes rebuild from the new colours.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using GalaSoft.MvvmLight.Messaging;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Localization;
using Newtonsoft.Json;

namespace InstrumentManager.Core
{
	public class Config
	{
		public static List<Color> BarColors { get; } = new List<Color>
		{
		    Colors.DodgerBlue,
		    Colors.DarkTurquoise,
		    Colors.CadetBlue,
		    Colors.Teal,
		    Colors.Cyan,
		    Colors.CornflowerBlue,
		    Colors.LightSeaGreen,
		    Colors.LightSkyBlue,
		    Colors.LightSteelBlue
		};

		public static List<Brush> _barBrushes;
		public static List<Brush> BarBrushes
		{
			get
			{
				// Built on first read and then cached; each brush is frozen, so it is read-only
				// and usable from any thread. TryLoad sets _barBrushes back to null after
				// replacing bar colours so that the next read rebuilds the list.
				return _barBrushes ?? (_barBrushes = BarColors.Select(c =>
				{
					var brush = new SolidColorBrush(c);
					brush.Freeze();
					return (Brush)brush;
				}).ToList());
			}
		}

		public string Company { get; set; }
		public string Web { get; set; }
		public string RtfIco { get; set; }
		public Color? MainColor;

		public Dictionary<string, string> AppColors = new Dictionary<string, string>();

		public string AppDataFolder { get; set; } = "Selrevo Instrument Manager";
		public string AppTitle { get; set; } = "Selrevo Instrument Manager";
		public string AppName { get; set; } = "Selrevo Instrument Manager";
		public string DocumentFolder { get; set; } = "SelrevoInstruments";
		public string ShortName { get; set; } = "TIM";
		public bool IsUimCareVisible { get; set; } = true;

		public Dictionary<int, string> DeviceNames { get; } = new Dictionary<int, string>
		{
			{ 0, "UIM-3" },
			{ 1, "UIM-4F" },
			{ 2, "UIM-1" },
			{ 3, "UIM-2" },
			{ 10, "LPM-zD" },
		};

		public Dictionary<DeviceSeriesType, string> DeviceTypes { get; } = new Dictionary<DeviceSeriesType, string>
		{
			{ DeviceSeriesType.UIM, "UIM" },
			{ DeviceSeriesType.LPM, "LPM" },
		};

		/// <summary>
		/// PublicationOnly lets several threads run TryLoad at once on first access; only the first
		/// finished instance is kept and handed to every caller.
		/// </summary>
		private static readonly Lazy<Config> _singleton = new Lazy<Config>(TryLoad, LazyThreadSafetyMode.PublicationOnly);
		public static Config Singlton => _singleton.Value;

		private static Config TryLoad() {
			var ret = new Config();
			// Any exception, such as a missing or malformed config.xml, returns ret as it stands:
			// defaults plus whatever settings were applied before the failure.
			try {
				var xdoc = XDocument.Load("config.xml");
				var app = xdoc.Root.Descendants("app").FirstOrDefault();
				if (app != null) {
					//App settings
					if (TryGet(app, "title", out var title)) {
						ret.AppTitle = title;
					}
					// The configured name also becomes the documents folder name.
					if (TryGet(app, "name", out var name)) {
						ret.AppName = name;
						ret.DocumentFolder = name;
					}
					if (TryGet(app, "shortName", out var shortName)) {
						ret.ShortName = shortName;
					}
					if (TryGet(app, "dataFolder", out var dataFolder)) {
						ret.AppDataFolder = dataFolder;
					}
					if (TryGet(app, "dataFolder", out var appDataFolder)) {
						ret.AppDataFolder = appDataFolder;
					}
					if (TryGet(app, "company", out var company)) {
						ret.Company = company;
					}
					if (TryGet(app, "web", out var web)) {
						ret.Web = web;
					}
					//Colors
					var colors = app.Elements("colors").FirstOrDefault();
					if (colors != null) {
						if (TryGetColor(colors, "main", out var mainColor)){
							ret.MainColor = mainColor;
						}
						// chartBars is a comma-separated list matched by position to BarColors.
						// Entries past the ninth are ignored and unparsable ones keep their
						// default, e.g. "Red,bogus,#FF00FF00" sets slots 0 and 2 and leaves slot 1
						// DarkTurquoise.
						if (TryGet(colors, "chartBars", out var barColors)) {
							var colorStrings = barColors.Split(',');
							for (int i = 0; i < colorStrings.Length && i < BarColors.Count; i++) {
								if(TryParseColor(colorStrings[i], out var barColor)) {
									BarColors[i] = barColor;
								}
							}
							_barBrushes = null;
						}
					    // Every other child of colors is kept as a raw string keyed by its element
					    // name; a repeated name keeps its last value.
					    foreach (var color in colors.Elements()) {
					        if (color.Name.LocalName != "main" && color.Name.LocalName != "chartBars") {
					            ret.AppColors[color.Name.LocalName] = color.Value;
					        }
					    }
					}
					// Device names
					var devices = app.Elements("devices").FirstOrDefault();
					if (devices != null) {
						for(int i=0; i< ret.DeviceNames.Count; i++) {
							var device = devices.Elements($"device{i}").FirstOrDefault();
							if (device != null) {
								if (TryGet(device, "name", out var deviceName)) {
									ret.DeviceNames[i] = deviceName;
								}
							}
						}
					}
					//Device types
					var deviceTypes = app.Elements("deviceTypes").FirstOrDefault();
					if (deviceTypes != null) {
						// Orders the enum values numerically so that the n-th deviceType element
						// maps to the n-th smallest series type.
						var values = (DeviceSeriesType[])Enum.GetValues(typeof(DeviceSeriesType));
						for (int i = 0; i < values.Length; i++) {
							for (int j = i+1; j < values.Length; j++) {
								if ((ushort)values[i] > (ushort)values[j]) {
									var t = values[i];
									values[i] = values[j];
									values[j] = t;
								}
							}
						}
						int index = 0;
						// A blank element keeps the default label but still uses up its slot.
						// Reading stops once as many elements as DeviceTypes has entries have been
						// handled.
						foreach (var deviceType in deviceTypes.Elements("deviceType")) {
							var deviceName = deviceType.Value;
							if (!string.IsNullOrWhiteSpace(deviceName)) {
								ret.DeviceTypes[values[index]] = deviceName;
							}
							index++;
							if (index >= ret.DeviceTypes.Count) {
								break;
							}
						}
					}
					// RTF Logo
					var rtfico = app.Elements("rtfico").FirstOrDefault();
					if (rtfico != null) {
						// Only spaces and line breaks are trimmed; a value that is empty after
						// trimming leaves RtfIco null.
						var val = rtfico.Value.Trim(' ', '\r', '\n');
						if (val.Length > 0) {
							ret.RtfIco = val;
						}
					}

					//UIM CARE
					var uimcare = app.Elements("uimcare").FirstOrDefault();
					if (uimcare != null) {
						var enabled = uimcare.Attribute("enabled")?.Value;
						if(enabled != null) {
							// Any value other than a case-insensitive "true" hides UIM Care;
							// without the enabled attribute the default of true stays.
							ret.IsUimCareVisible = bool.TryParse(enabled, out var isTrue) && isTrue;
						}
					}
				}
				return ret;

			} catch {
				return ret;
			}
		}

		/// <summary>
		/// An absent element and one with empty text both count as not set, so config entries
		/// cannot replace a default with an empty string.
		/// </summary>
		static bool TryGet(XElement element, string name, out string value) {
			value = element.Elements(name).FirstOrDefault()?.Value;
			return ! string.IsNullOrEmpty(value);
		}

		static bool TryGetColor(XElement element, string name, out Color color) {
			return TryParseColor(element.Elements(name).FirstOrDefault()?.Value, out color);
		}

		/// <summary>
		/// Accepts whatever ColorConverter parses, such as named colours or hex strings; null,
		/// empty or unparsable input returns false with the default colour.
		/// </summary>
		static bool TryParseColor(string value, out Color color) {
			if(string.IsNullOrEmpty(value)) {
				color = default(Color);
				return false;
			}
			try {
				color = (Color)ColorConverter.ConvertFromString(value);
				return true;
			} catch {
				color = default(Color);
				return false;
			}
		}
	}
}
