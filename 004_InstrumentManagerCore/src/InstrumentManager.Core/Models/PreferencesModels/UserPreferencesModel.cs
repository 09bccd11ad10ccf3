/*
 * Holds user-level preferences, here only the e-mail sender and recipient, serialized as part of
 * PreferencesModel.
 */
using System;

namespace InstrumentManager.Core.Models.PreferencesModels
{
    [Serializable]
    public class UserPreferencesModel
    {
        public EmailPreferencesModel Email { get; set; } = new EmailPreferencesModel();

        [Serializable]
        public class EmailPreferencesModel
        {
            public string From { get; set; }

            public string To { get; set; }
        }
    }
}
