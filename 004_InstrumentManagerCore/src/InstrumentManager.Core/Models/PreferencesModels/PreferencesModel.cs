/*
 * Loads and saves the application preferences as one XML file under the user's application data
 * folder, in a subfolder named by PreferencesVersion. LoadOrCreate writes a default file when none
 * exists. Save also pushes the real-time log limit into GeneralPreferencesModel's static MaxPeriod
 * and AvailablePeriods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
// ReSharper disable XmlDocCommentWithConstantValue

namespace InstrumentManager.Core.Models.PreferencesModels
{
    [Serializable]
    public class PreferencesModel
    {
        private const string FileName = "preferences.xml";

        private const string PreferencesVersion = "v1";

        /// <summary>
        /// Labels keyed by integer option value. Being static, it is not persisted by
        /// XmlSerializer.
        /// </summary>
        public static Dictionary<int, string> DeviceTimeOffsets = new Dictionary<int, string>
                                                                  {
                                                                      {0, "UTC"},
                                                                      {1, "Local machine"},
                                                                      {2, "Device timezone"},
                                                                  };

        /// <summary>
        /// Deserializing runs the property setters, so a loaded MaxHoursOfRealTimeLogs rebuilds the
        /// shared period list as it is read.
        /// </summary>
        public static PreferencesModel LoadOrCreate()
        {
            if (!File.Exists(GetFilename()))
            {
                var model = new PreferencesModel();
                model.Save();
                return model;
            }

            using (var fileStream = File.Open(GetFilename(), FileMode.Open, FileAccess.Read))
            using (var reader = new StreamReader(fileStream, Encoding.UTF8))
            {
                var xmlSerializer = new XmlSerializer(typeof(PreferencesModel));
                return (PreferencesModel)xmlSerializer.Deserialize(reader);
            }
        }

        public GeneralPreferencesModel General { get; set; } = new GeneralPreferencesModel();

        public UserPreferencesModel User { get; set; } = new UserPreferencesModel();

        public string DeviceLocations { get; set; }

        public virtual void Save()
        {
            // Keeps the saved value from being zero or negative before it is written and used for
            // MaxPeriod.
            if (General.MaxHoursOfRealTimeLogs <= 0)
            {
                General.MaxHoursOfRealTimeLogs = 1;
            }

            GeneralPreferencesModel.MaxPeriod = TimeSpan.FromHours(General.MaxHoursOfRealTimeLogs);
            // FileMode.Create truncates an existing file, so the whole model is rewritten on each
            // save.
            using (var fileStream = File.Open(GetFilename(), FileMode.Create, FileAccess.Write))
            using (var streamWriter = new StreamWriter(fileStream, Encoding.UTF8))
            {
                var xmlSerializer = new XmlSerializer(typeof(PreferencesModel));
                xmlSerializer.Serialize(streamWriter, this);
            }

            GeneralPreferencesModel.ResetAvailablePeriods(General.MaxHoursOfRealTimeLogs);
        }

        private static string GetFilename()
        {
            var appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Config.Singlton.AppDataFolder, PreferencesVersion);
            // CreateDirectory does nothing when the folder already exists, so every caller can
            // rely on the path being present.
            Directory.CreateDirectory(appData);
            return Path.Combine(appData, FileName);
        }
    }
}
