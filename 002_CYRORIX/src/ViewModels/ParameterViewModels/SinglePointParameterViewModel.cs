/*
 * Exposes the first four parsed values of a string source as two points, X/Y and X2/Y2, and raises
 * PointChanged whenever any of the four coordinates changes. The coordinates start as NaN and are
 * refreshed after each source update that the base class handles.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using CYRORIX.ViewModels.ConnectionViewModels;

namespace CYRORIX.ViewModels.ParameterViewModels
{
    public class SinglePointParameterViewModel : TwoParametersViewModel
    {

        public double X
        {
            get { return _x; }
            set
            {
                if (Set(ref _x, value))
                {
                    RaisePointChanged();
                }
            }
        }

        public double Y
        {
            get { return _y; }
            set
            {
                if (Set(ref _y, value))
                {
                    RaisePointChanged();
                }
            }
        }

        public double X2
        {
            get { return _x2; }
            set
            {
                if (Set(ref _x2, value))
                {
                    RaisePointChanged();
                }
            }
        }
        public double Y2
        {
            get { return _y2; }
            set
            {
                if (Set(ref _y2, value))
                {
                    RaisePointChanged();
                }
            }
        }

        private double _x = double.NaN;
        private double _y = double.NaN;
        private double _x2 = double.NaN;
        private double _y2 = double.NaN;

        public SinglePointParameterViewModel(IEnumerable<string> source) : base(source)
        {

        }

        protected override void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // The collection is fetched before the base update, which adds items to it and fills
            // them, so the counts read afterwards include any new items. A coordinate is copied
            // only when its item exists; with three values, Y2 stays as it was.
            var parameters = GetParameters();
            base.OnSourceCollectionChanged(sender, notifyCollectionChangedEventArgs);
            if (parameters.Count >= 1)
            { X = parameters[0].Value; }
            if (parameters.Count >= 2)
            { Y = parameters[1].Value; }
            if (parameters.Count >= 3)
            { X2 = parameters[2].Value; }
            if (parameters.Count >= 4)
            { Y2 = parameters[3].Value; }
        }

        public event System.Action PointChanged;

        /// <summary>
        /// One source update can raise this up to four times, once per changed coordinate.
        /// </summary>
        public void RaisePointChanged(){
            PointChanged?.Invoke();
        }
    }
}
