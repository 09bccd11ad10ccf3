/*
 * Bindable view models for the meter's status details: a single flag item, and a grid of flags for
 * each path and each direction. Every setter goes through the base class's Set(ref field, value).
 * Neither class reads the meter, so whoever builds them fills in the values from the status codes.
 */
namespace CYRORIX.ViewModels.StatusDetailsViewModels
{
    /// <summary>
    /// One status bit of the meter: Value is true while the bit given by Code is clear
    /// </summary>
    public class StatusDetailsBooleanItemViewModel : BasicViewModel
    {
        private bool _value;
        private bool _isEnabled;

        /// <summary>
        /// Writes _value directly rather than through Value, so the starting value is stored
        /// without going through Set.
        /// </summary>
        public StatusDetailsBooleanItemViewModel(string name, bool value, int code)
        {
            Name = name;
            _value = value;
            Code = code;
        }

        /// <summary>
        /// Name and Code are get-only and fixed at construction; only Value and IsEnabled can
        /// change afterwards.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Code is an int here but a uint in AbBaX4StateParameterViewModel.
        /// </summary>
        public int Code { get; }

        public bool Value
        {
            get => _value;
            set => Set(ref _value, value);
        }

        /// <summary>
        /// IsEnabled starts false and stays false until a caller sets it.
        /// </summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            set => Set(ref _isEnabled, value);
        }
    }

    /// <summary>
    /// One measurement status bit per path and direction (A-B, B-A) for up to 8 paths;
    /// P1..P8 combine both directions of a path
    /// </summary>
    public class AbBaX4StateParameterViewModel : BasicViewModel
    {
        private bool _isEnabled;
        private bool _ab1, _ab2, _ab3, _ab4, _ab5, _ab6, _ab7, _ab8;
        private bool _ba1, _ba2, _ba3, _ba4, _ba5, _ba6, _ba7, _ba8;
        private bool _p1, _p2, _p3, _p4, _p5, _p6, _p7, _p8;

        /// <summary>
        /// The constructor leaves IsEnabled and all 24 flags false; callers set them afterwards.
        /// </summary>
        public AbBaX4StateParameterViewModel(string name, uint code)
        {
            Name = name;
            Code = code;
        }

        public string Name { get; }

        public uint Code { get; }

        public bool IsEnabled { get => _isEnabled; set => Set(ref _isEnabled, value); }

        /// <summary>
        /// Ab1..Ab8 and Ba1..Ba8 are the two directions of paths 1..8, and nothing here derives one
        /// flag from another.
        /// </summary>
        public bool Ab1 { get => _ab1; set => Set(ref _ab1, value); }
        public bool Ab2 { get => _ab2; set => Set(ref _ab2, value); }
        public bool Ab3 { get => _ab3; set => Set(ref _ab3, value); }
        public bool Ab4 { get => _ab4; set => Set(ref _ab4, value); }
        public bool Ab5 { get => _ab5; set => Set(ref _ab5, value); }
        public bool Ab6 { get => _ab6; set => Set(ref _ab6, value); }
        public bool Ab7 { get => _ab7; set => Set(ref _ab7, value); }
        public bool Ab8 { get => _ab8; set => Set(ref _ab8, value); }

        public bool Ba1 { get => _ba1; set => Set(ref _ba1, value); }
        public bool Ba2 { get => _ba2; set => Set(ref _ba2, value); }
        public bool Ba3 { get => _ba3; set => Set(ref _ba3, value); }
        public bool Ba4 { get => _ba4; set => Set(ref _ba4, value); }
        public bool Ba5 { get => _ba5; set => Set(ref _ba5, value); }
        public bool Ba6 { get => _ba6; set => Set(ref _ba6, value); }
        public bool Ba7 { get => _ba7; set => Set(ref _ba7, value); }
        public bool Ba8 { get => _ba8; set => Set(ref _ba8, value); }

        /// <summary>
        /// P1..P8 are plain fields that are not computed from the Ab and Ba flags, so whoever sets
        /// those flags must also set the matching P value.
        /// </summary>
        public bool P1 { get => _p1; set => Set(ref _p1, value); }
        public bool P2 { get => _p2; set => Set(ref _p2, value); }
        public bool P3 { get => _p3; set => Set(ref _p3, value); }
        public bool P4 { get => _p4; set => Set(ref _p4, value); }
        public bool P5 { get => _p5; set => Set(ref _p5, value); }
        public bool P6 { get => _p6; set => Set(ref _p6, value); }
        public bool P7 { get => _p7; set => Set(ref _p7, value); }
        public bool P8 { get => _p8; set => Set(ref _p8, value); }
    }
}
