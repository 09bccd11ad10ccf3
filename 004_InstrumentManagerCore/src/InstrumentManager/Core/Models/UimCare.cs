/*
 * Keeps a fixed array of diagnostic test objects together with the active DiagnosticSettings.
 * Assigning Settings hands that same settings object to every test in the array, so all tests
 * share one instance. The constructor builds default settings through that setter and starts
 * SettingsCollection with the same object.
 */
using InstrumentManager.Core.Models.UimCareModels;
using InstrumentManager.Core.Models.UimCareModels.DiagnosticTests;
using MathNet.Numerics.Statistics;
using System.Collections.Generic;

namespace InstrumentManager.Core.Models
{
    public class UimCare
    {
        DiagnosticSettings _settings;

        public DiagnosticSettings Settings
        {
            get => _settings;
            set
            {
                _settings = value;
                // Tests is a field initializer, so it is already filled when the constructor
                // assigns Settings. Each test gets the same reference, so later edits to members
                // of the settings are seen by every test without reassigning.
                foreach (var test in Tests)
                    test.Settings = _settings;
            }
        }

        public List<DiagnosticSettings> SettingsCollection { get; set; }


        /// <summary>
        /// Each UimCare creates its own test instances once. An element put into this array later
        /// gets no settings until Settings is assigned again.
        /// </summary>
        public BaseDiagnosticTest[] Tests = new BaseDiagnosticTest[]
        {
            new VosDiagnosticTest(),    
            new PerformanceDiagnosticTest(),

            new VosRatioDiagnosticTest(),
            new FlowProfileFactorDiagnosticTest(),
            new SymmetryFactorDiagnosticTest(),
            new VogRatioDiagnosticTest(),

            new SnrAbDiagnosticTest(),
            new SnrBaDiagnosticTest(),
            new GainLevelAbDiagnosticTest(),
            new GainLevelBaDiagnosticTest(),
            new GainMismatchDiagnosticTest(),

            new PeakSkipTransitTimeDiagnosticTest(),
            new TurbulenceDiagnosticTest(),
        };
        public UimCare()
        {
            Settings = DiagnosticSettings.CreateDefault();
            // The first entry is the very object held by Settings, not a copy.
            SettingsCollection = new List<DiagnosticSettings>()
            {
                Settings
            };
        }
    }
}
