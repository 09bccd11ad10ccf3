/*
 * Resolves free-text gas component names to shared Substance records. TryGetSubstance first turns
 * the key into a canonical name, either directly or through the case-insensitive alias table in
 * Keys, and looks that name up in FullSubstancesList. If that fails, it matches C6-to-C10 prefixes
 * against the five heavy-hydrocarbon instances. As a last step it asks Aga10Calculator.TryAddC6
 * whether to accept the key as an ad-hoc substance. Substances exposes a cached leading slice of
 * the full list, and all state is static and built during type initialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace InstrumentManager.Core.AGA10
{
    public class Aga10
    {
        /// <summary>
        /// Canonical component names and the alias table. Each substance-name constant equals the
        /// Name of one FullSubstancesList entry, because TryGetSubstance resolves a Synonyms value
        /// by comparing it with those names, ignoring case. A constant that no longer matches the
        /// list makes all of its aliases resolve to nothing.
        /// </summary>
        private static class Keys
        {
            /// <summary>
            /// Group labels assigned to Substance.Group in the lists below; they are not substance
            /// names.
            /// </summary>
            public const string Hydrocarbons = "Hydrocarbons";
            public const string Others = "Others";
            public const string Methane = "Methane";
            public const string Ethane = "Ethane";
            public const string Propane = "Propane";
            public const string Isobutane = "Isobutane";
            public const string Butane = "Butane";
            public const string Isopentane = "Isopentane";
            public const string Pentane = "Pentane";
            public const string Hexane = "Hexane";
            public const string Heptane = "Heptane";
            public const string Octane = "Octane";
            public const string Nonane = "Nonane";
            public const string Decane = "Decane";
            public const string Neopentane = "Neopentane";
            public const string Dimethylbutane22 = "2,2-dimethylbutane";
            public const string Methylpentane2 = "2-methylpentane";
            public const string Methylpentane3 = "3-methylpentane";
            public const string Cyclopentane = "cyclopentane";
            public const string H2 = "Hydrogen";
            public const string N2 = "Nitrogen";
            public const string CO = "Carbon monoxide";
            public const string CO2 = "Carbon dioxide";
            public const string O2 = "Oxygen";
            public const string H2O = "Water";
            public const string H2S = "Hydrogen sulfide";
            public const string He = "Helium";
            public const string Ar = "Argon";
            public const string SO2 = "Sulfur dioxide";
            public const string COS = "Carbonyl sulfide";
            public const string CS2 = "Carbon disulfide";
            public const string HCN = "Hydrogen cyanide";
            public const string N2O = "Nitrous oxide";
            public const string Ne = "Neon";
            public const string NH3 = "Ammonia";
            public const string Acetylene = "Acetylene";
            public const string Ethylene = "Ethylene";
            public const string Propadiene = "Propadiene";
            public const string Propylene = "Propylene";
            public const string Butadiene12 = "1,2-butadiene";
            public const string Butadiene13 = "1,3-butadiene";
            public const string Butene1 = "1-butene";
            public const string Methylpropene2 = "2-methylpropene";
            public const string Cis2buten = "cis2-butene";
            public const string Trans2butene = "trans2-butene";
            public const string Pentene1 = "1-pentene";
            public const string Cyclohexane = "Cyclohexane";
            public const string Ethylcyclopentane = "Ethylcyclopentane";
            public const string Methylcyclopentane = "Methylcyclopentane";
            public const string Dimethylbutane23 = "2,3-dimethylbutane";
            public const string Toluene = "Toluene";
            public const string Benzene = "Benzene";
            public const string Methylcyclohexane = "Methylcyclohexane";
            public const string Ethylbenzene = "Ethylbenzene";
            public const string Oxylene = "O-Xylene";
            public const string Ethylcyclohexane = "Ethylcyclohexane";
            public const string Methanol = "Methanol";
            public const string Methanethiol = "Methanethiol";
            /// <summary>
            /// Maps aliases to canonical names, ignoring case: symbols like c4 or ic5, formulas
            /// like c3h8, and names written without spaces. Keys containing hyphens or spaces, such
            /// as n-Butane or Carbon dioxide, can only match the unstripped lookup, because the
            /// third search strategy removes those characters first. Formula aliases pick one
            /// isomer: c4h10 gives Butane and c5h10 gives cyclopentane, although the list holds
            /// other entries with those formulas. A repeated key, even one differing only in case,
            /// makes this initializer throw and fails type initialization of Keys.
            /// </summary>
            public static Dictionary<string, string> Synonyms = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                {"ar", Ar}, //Argon
                {"argon", Ar}, //Argon
                {"c10", Decane}, //Decane
                {"decane", Decane}, //Decane
                {"ndecane", Decane}, //Decane
                {"acetylene", Acetylene}, //Ethyne
                {"ethyne", Acetylene}, //Ethyne
                {"ethene", Ethylene}, //Ethylene
                {"ethylene", Ethylene}, //Ethylene
                {"c2", Ethane}, //Ethane
                {"ethane", Ethane}, //Ethane
                {"propadiene", Propadiene}, //Propadiene
                {"propene", Propylene}, //Propylene
                {"propylene", Propylene}, //Propylene
                {"c3", Propane}, //Propane
                {"propane", Propane}, //Propane
                {"butane", Butane}, //Butane
                {"c4", Butane}, //Butane
                {"ibutane", Isobutane}, //Isobutane
                {"ic4", Isobutane}, //Isobutane
                {"isobutane", Isobutane}, //Isobutane
                {"nbutane", Butane}, //Butane
                {"n-Butane", Butane}, //Butane
                {"1,2butadiene", Butadiene12}, //1,2-butadiene
                {"1,3butadiene", Butadiene13}, //1,3-butadiene
                {"1butene", Butene1}, //1-butene
                {"2methylpropene", Methylpropene2}, //2-methylpropene
                {"cis2-butene", Cis2buten}, //cis2-butene
                {"trans2-butene", Trans2butene}, //trans2-butene
                {"1pentene", Pentene1}, //1-pentene
                {"cyclopentane", Cyclopentane}, //cyclopentane
                {"2,2dimethylpropane", Neopentane}, //Neopentane
                {"c5", Pentane}, //Pentane
                {"ic5", Isopentane}, //Isopentane
                {"ipentane", Isopentane}, //Isopentane
                {"isopentane", Isopentane}, //Isopentane
                {"neopentane", Neopentane}, //Neopentane
                {"npentane", Pentane}, //Pentane
                {"n-Pentane", Pentane}, //Pentane
                {"pentane", Pentane}, //Pentane
                {"cyclohexane", Cyclohexane}, //Cyclohexane
                {"ethylcyclopentane", Ethylcyclopentane}, //Ethylcyclopentane
                {"methylcyclopentane", Methylcyclopentane}, //Methylcyclopentane
                {"2,2dimethylbutane", Dimethylbutane22}, //2,2-dimethylbutane
                {"2,3dimethylbutane", Dimethylbutane23}, //2,3-dimethylbutane
                {"2methylpentane", Methylpentane2}, //2-methylpentane
                {"3methylpentane", Methylpentane3}, //3-methylpentane
                {"c6", Hexane}, //Hexane
                {"hexane", Hexane}, //Hexane
                {"nhexane", Hexane}, //Hexane
                {"n-Hexane", Hexane}, //Hexane
                {"benzene", Benzene}, //Benzene
                {"methylcyclohexane", Methylcyclohexane}, //Methylcyclohexane
                {"c7", Heptane}, //Heptane
                {"heptane", Heptane}, //Heptane
                {"nheptane", Heptane}, //Heptane
                {"n-Heptane", Heptane}, //Heptane
                {"methylbenzene", Toluene}, //Toluene
                {"toluene", Toluene}, //Toluene
                {"ethylbenzene", Ethylbenzene}, //Ethylbenzene
                {"oxylene", Oxylene}, //O-Xylene
                {"orthoxylene", Oxylene}, //O-Xylene
                {"odimethylbenzene", Oxylene}, //O-Xylene
                {"omethyltoluene", Oxylene}, //O-Xylene
                {"ethylcyclohexane", Ethylcyclohexane}, //Ethylcyclohexane
                {"c8", Octane}, //Octane
                {"noctane", Octane}, //Octane
                {"n-Octane", Octane}, //Octane
                {"octane", Octane}, //Octane
                {"c9", Nonane}, //Nonane
                {"nnonane", Nonane}, //Nonane
                {"nonane", Nonane}, //Nonane
                {"c1", Methane}, //Methane
                {"methane", Methane}, //Methane
                {"methanol", Methanol}, //Methanol
                {"methylalcohol", Methanol}, //Methanol
                {"methanethiol", Methanethiol}, //Methanethiol
                {"methylmercaptan", Methanethiol}, //Methanethiol
                {"carbonmonoxide", CO}, //Carbon monoxide
                {"co", CO}, //Carbon monoxide
                {"Carbon dioxide", CO2}, //Carbon dioxide
                {"carbondioxide", CO2}, //Carbon dioxide
                {"co2", CO2}, //Carbon dioxide
                {"carbonoxysulfide", COS}, //Carbonyl sulfide
                {"carbonylsulfide", COS}, //Carbonyl sulfide
                {"carbondisulfide", CS2}, //Carbon disulfide
                {"h2", H2}, //Hydrogen
                {"hydrogen", H2}, //Hydrogen
                {"h2o", H2O}, //Water
                {"water", H2O}, //Water
                {"h2s", H2S}, //Hydrogen sulfide
                {"hydrogensulfide", H2S}, //Hydrogen sulfide
                {"hydrogensulphide", H2S}, //Hydrogen sulfide
                {"hydrogencyanide", HCN}, //Hydrogen cyanide
                {"he", He}, //Helium
                {"helium", He}, //Helium
                {"n2", N2}, //Nitrogen
                {"nitrogen", N2}, //Nitrogen
                {"nitrousoxide", N2O}, //Nitrous oxide
                {"neon", Ne}, //Neon
                {"ammonia", NH3}, //Ammonia
                {"o2", O2}, //Oxygen
                {"oxygen", O2}, //Oxygen
                {"sulfurdioxide", SO2}, //Sulfur dioxide
                {"ch4", Methane}, //Methane
                {"c2h6", Ethane}, //Ethane
                {"c3h8", Propane}, //Propane
                {"c4h10", Butane}, //Butane
                {"c5h12", Pentane}, //Pentane
                {"c6h14", Hexane}, //Hexane
                {"c7h16", Heptane}, //Heptane
                {"c8h18", Octane}, //Octane
                {"c9h20", Nonane}, //Nonane
                {"c10h22", Decane}, //Decane
                {"c5h10", Cyclopentane}, //cyclopentane
                {"c2h2", Acetylene}, //Acetylene
                {"c2h4", Ethylene}, //Ethylene
                {"c3h4", Propadiene}, //Propadiene
                {"c3h6", Propylene}, //Propylene
                {"c6h6", Benzene}, //Benzene
                {"c7h8", Toluene}, //Toluene
                {"c7h14", Methylcyclohexane}, //Methylcyclohexane
                {"ch4o", Methanol}, //Methanol
                {"ch4s", Methanethiol}, //Methanethiol
            };
        }


        /// <summary>
        /// Heavy hydrocarbons are held in fields so the same instances appear in both _c6Items and
        /// FullSubstancesList, and a prefix match returns the identical object a name lookup would.
        /// Static initializers run in textual order, so these fields must stay above both
        /// collections, or those collections would capture null.
        /// </summary>
        private static Substance
            Hexane = new Substance("Hexane", "C₆H₁₄") { Group = Keys.Hydrocarbons },
            Heptane = new Substance("Heptane", "C₇H₁₆") { Group = Keys.Hydrocarbons },
            Octane = new Substance("Octane", "C₈H₁₈") { Group = Keys.Hydrocarbons },
            Nonane = new Substance("Nonane", "C₉H₂₀") { Group = Keys.Hydrocarbons },
            Decane = new Substance("Decane", "C₁₀H₂₂") { Group = Keys.Hydrocarbons };

        /// <summary>
        /// Prefix table for the second stage of TryGetSubstance: a key that starts with one of
        /// these, ignoring case, yields that heavy hydrocarbon. For example, "C6+" fails every name
        /// and alias lookup, then starts with "c6" and returns Hexane.
        /// </summary>
        private static Dictionary<string, Substance> _c6Items = new Dictionary<string, Substance>(StringComparer.OrdinalIgnoreCase)
        {
            {"c6", Hexane},
            {"c7", Heptane},
            {"c8", Octane},
            {"c9", Nonane},
            {"c10", Decane}
        };

        private static List<Substance> _substances;
        /// <summary>
        /// Built on first read from FullSubstancesList entries in order, up to but not including
        /// Sulfur dioxide, which gives the 26 entries from Methane to Argon. The result is cached,
        /// so later edits to FullSubstancesList are not reflected, and reordering that list changes
        /// the slice. If no entry had that name, the whole list would be taken.
        /// </summary>
        public static List<Substance> Substances => _substances ?? (_substances = FullSubstancesList.TakeWhile(x => x.Name != "Sulfur dioxide").ToList());

        /// <summary>
        /// Resolves a key to a Substance through three stages and returns null when none of them
        /// applies.
        /// </summary>
        public static Substance TryGetSubstance(string key)
        {
            // A null or empty key returns null before any lookup, so the later stages can assume a
            // non-empty string.
            if (string.IsNullOrEmpty(key)) return null;
           
            // Runs the search strategies in order: the key as given, its Synonyms alias, then its
            // alias after removing hyphens and spaces. Each non-null candidate is matched against
            // FullSubstancesList names, ignoring case, and the lazy chain stops at the first
            // match. Example: "IC-4" fails as a name and as an alias, is stripped to "IC4", maps
            // to Isobutane and returns that list entry.
            var result = _searchStrategies.Select(x => x(key)).Where(x => x != null).Select(x => FullSubstancesList.FirstOrDefault(item => StringComparer.OrdinalIgnoreCase.Equals(item.Name, x))).FirstOrDefault(x => x != null);
            // A name or alias hit ends the search, so aliases take priority over the prefix and
            // TryAddC6 stages; for example, "c10" resolves to Decane through Synonyms before any
            // prefix test.
            if (result != null) return result;
                
            // Second stage, a prefix match against the heavy-hydrocarbon table. None of its keys
            // is a prefix of another, so a key can start with at most one of them and enumeration
            // order does not affect the result.
            foreach (var c6e in _c6Items)
            {
                if (key.StartsWith(c6e.Key, StringComparison.OrdinalIgnoreCase))
                {
                    return c6e.Value;
                }
            }

            // Last stage: if Aga10Calculator.TryAddC6 accepts the key, a substance is built from
            // it; the out value is discarded.
            if (Aga10Calculator.TryAddC6(key, out _))
            {
                // Uses the key as both name and formula. Each call creates a new instance that is
                // not added to FullSubstancesList, so two calls with the same key give separate
                // objects.
                return new Substance(key, key);
            }

            return null;
        }

        /// <summary>
        /// Структура для поиска Имени субстанции по ключу
        /// </summary>
        private static readonly List<Func<string, string>> _searchStrategies = new List<Func<string, string>>()
        {
            s => s,
            s => Keys.Synonyms.TryGetValue(s, out var newValue) ? newValue : null,
            s => Keys.Synonyms.TryGetValue(new StringBuilder(s).Replace("-", "").Replace(" ", "").ToString(), out var newValue) ? newValue : null
        };

        /// <summary>
        /// Master catalogue that every lookup resolves against. Keys constants and Synonyms values
        /// must match these names, entry order decides the Substances slice, and each entry's Group
        /// is one of the two labels in Keys. It is a public mutable field, and lookups see changes
        /// made to it immediately.
        /// </summary>
        public static List<Substance> FullSubstancesList = new List<Substance>
        {
            new Substance("Methane", "CH₄") { Group = Keys.Hydrocarbons },
            new Substance("Ethane", "C₂H₆") { Group = Keys.Hydrocarbons },
            new Substance("Propane", "C₃H₈") { Group = Keys.Hydrocarbons },
            new Substance("Isobutane", "C₄H₁₀") { Group = Keys.Hydrocarbons },
            new Substance("Butane", "C₄H₁₀") { Group = Keys.Hydrocarbons },
            new Substance("Isopentane", "C₅H₁₂") { Group = Keys.Hydrocarbons },
            new Substance("Pentane", "C₅H₁₂") { Group = Keys.Hydrocarbons },
            Hexane,
            Heptane,
            Octane,
            Nonane,
            Decane,
            new Substance("Neopentane", "C₅H₁₂") { Group = Keys.Hydrocarbons },
            new Substance("2,2-dimethylbutane", "C₆H₁₄") { Group = Keys.Hydrocarbons },
            new Substance("2-methylpentane", "C₆H₁₄") { Group = Keys.Hydrocarbons },
            new Substance("3-methylpentane", "C₆H₁₄") { Group = Keys.Hydrocarbons },
            new Substance("cyclopentane", "C₅H₁₀") { Group = Keys.Hydrocarbons },
            new Substance("Hydrogen", "H₂") { Group = Keys.Others },
            new Substance("Nitrogen", "N₂") { Group = Keys.Others },
            new Substance("Carbon monoxide", "CO") { Group = Keys.Others },
            new Substance("Carbon dioxide", "CO₂") { Group = Keys.Others },
            new Substance("Oxygen", "O₂") { Group = Keys.Others },
            new Substance("Water", "H₂O") { Group = Keys.Others },
            new Substance("Hydrogen sulfide", "H₂S") { Group = Keys.Others },
            new Substance("Helium", "He") { Group = Keys.Others },
            new Substance("Argon", "Ar") { Group = Keys.Others },
            new Substance("Sulfur dioxide", "SO₂") { Group = Keys.Others },
            new Substance("Carbonyl sulfide", "COS") { Group = Keys.Others },
            new Substance("Carbon disulfide", "CS₂") { Group = Keys.Others },
            new Substance("Hydrogen cyanide", "HCN") { Group = Keys.Others },
            new Substance("Nitrous oxide", "N₂O") { Group = Keys.Others },
            new Substance("Neon", "Ne") { Group = Keys.Others },
            new Substance("Ammonia", "NH₃") { Group = Keys.Others },
            new Substance("Acetylene", "C₂H₂") { Group = Keys.Hydrocarbons },
            new Substance("Ethylene", "C₂H₄") { Group = Keys.Hydrocarbons },
            new Substance("Propadiene", "C₃H₄") { Group = Keys.Hydrocarbons },
            new Substance("Propylene", "C₃H₆") { Group = Keys.Hydrocarbons },
            new Substance("1,2-butadiene", "C₄H₆") { Group = Keys.Hydrocarbons },
            new Substance("1,3-butadiene", "C₄H₆") { Group = Keys.Hydrocarbons },
            new Substance("1-butene", "C₄H₈") { Group = Keys.Hydrocarbons },
            new Substance("2-methylpropene", "C₄H₈") { Group = Keys.Hydrocarbons },
            new Substance("cis2-butene", "C₄H₈") { Group = Keys.Hydrocarbons },
            new Substance("trans2-butene", "C₄H₈") { Group = Keys.Hydrocarbons },
            new Substance("1-pentene", "C₅H₁₀") { Group = Keys.Hydrocarbons },
            new Substance("Cyclohexane", "C₆H₁₂") { Group = Keys.Hydrocarbons },
            new Substance("Ethylcyclopentane", "C₆H₁₂") { Group = Keys.Hydrocarbons },
            new Substance("Methylcyclopentane", "C₆H₁₂") { Group = Keys.Hydrocarbons },
            new Substance("2,3-dimethylbutane", "C₆H₁₄") { Group = Keys.Hydrocarbons },
            new Substance("Toluene", "C₇H₈") { Group = Keys.Hydrocarbons },
            new Substance("Benzene", "C₆H₆") { Group = Keys.Hydrocarbons },
            new Substance("Methylcyclohexane", "C₇H₁₄") { Group = Keys.Hydrocarbons },
            new Substance("Ethylbenzene", "C₈H₁₀") { Group = Keys.Hydrocarbons },
            new Substance("O-Xylene", "C₈H₁₀") { Group = Keys.Hydrocarbons },
            new Substance("Ethylcyclohexane", "C₈H₁₆") { Group = Keys.Hydrocarbons },
            new Substance("Methanol", "CH₄O") { Group = Keys.Hydrocarbons },
            new Substance("Methanethiol", "CH₄S") { Group = Keys.Hydrocarbons }
        };
    }
}
