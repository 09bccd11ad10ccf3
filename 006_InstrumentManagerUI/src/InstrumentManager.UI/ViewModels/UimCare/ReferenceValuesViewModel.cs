/*
 * Wraps a ReferenceCase for editing. Load copies its created date, description, VoG and VosAga10
 * into bindable properties and builds one LimitViewModel per reference key. Edits stay in the view
 * model until Save writes them back to the case and tells each limit to save. IsChanged compares
 * current values with the case or the last snapshot, and calling Load again discards edits.
 */
using InstrumentManager.Core.Models.UimCareModels;
using InstrumentManager.UI.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;

namespace InstrumentManager.UI.ViewModels.UimCare
{
    public class ReferenceValuesViewModel: WpfViewModel
    {
        /// <summary>
        /// VoG as it stood at the last Load or Save. IsChanged measures VoG edits against this
        /// snapshot rather than against Source.VoG.
        /// </summary>
        private double _loadedVog;
        private double _vog;
        private double _vosAga10;
        private DateTime? _createdDate;
        private string _description;

        public ReferenceCase Source { get; private set; }

        public double VoG
        {
            get { return _vog; }
            set { Set(ref _vog, value); }
        }

        public double VosAga10
        {
            get { return _vosAga10; }
            set { Set(ref _vosAga10, value); }
        }

        public DateTime? CreatedDate
        {
            get { return _createdDate; }
           private set { Set(ref _createdDate, value); }
        }

        public string Description
        {
            get { return _description; }
            set { Set(ref _description, value); }
        }

        public Dictionary<string, LimitViewModel> References { get; private set; }

        public ReferenceValuesViewModel(ReferenceCase source)
        {
            Source = source;
            Load();
        }

        public void Load()
        {
            CreatedDate = Source.CreatedDate;
            Description = Source.Description;
            VoG = Source.VoG;
            VosAga10 = Source.VosAga10;
            _loadedVog = VoG;
            // A new dictionary is built on every Load, so the old limit view models are dropped
            // rather than reloaded.
            References = new Dictionary<string, LimitViewModel>();

            foreach (var key in Source.GetReferenceKeys())
            {
                var limit = new LimitViewModel(Source, key);
                // Indexer assignment means a key returned twice replaces the earlier entry instead
                // of throwing.
                References[key] = limit;
            }
        }

        public void Save()
        {
            Source.CreatedDate = CreatedDate;
            Source.Description = Description;
            Source.VoG = VoG;
            Source.VosAga10 = VosAga10;
            Source.Description = Description;
            // Moving the snapshot to the saved value makes IsChanged report VoG as unchanged after
            // a Save.
            _loadedVog = VoG;

            foreach (var value in References)
            {
                value.Value.Save();
            }
        }

        public bool IsChanged()
        {
            // Doubles are compared with a 1e-9 tolerance, so 340.0 against 340.0000000001 (a
            // difference of 1e-10) counts as unchanged. Description is compared exactly, and
            // CreatedDate is not compared.
            if (Math.Abs(_loadedVog - _vog) > 1e-9 || Math.Abs(Source.VosAga10 - _vosAga10) > 1e-9 || Source.Description != Description)
            {
                return true;
            }

            // When the top-level values match, the result is true if any reference limit reports a
            // change.
            return References.Values.Any(v => v.IsChanged());
        }
    }
}
