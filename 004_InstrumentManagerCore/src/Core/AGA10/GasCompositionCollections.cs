using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using GalaSoft.MvvmLight;

namespace InstrumentManager.Core.AGA10
{
    public class GasCompositionItem : ViewModelBase
    {
        private double _molePercent;

        public Substance Substance { get; set; }

        public double MolePercent
        {
            get => this._molePercent;
            set => this.Set(ref this._molePercent, value, false, nameof(MolePercent));
        }

        public override string ToString()
        {
            return string.Format("{0}:{1}%", this.Substance, this.MolePercent);
        }
    }

    public class GasCompositionCollection : ObservableCollection<GasCompositionItem>
    {
        private double _total;

        public double Total 
        { 
            get { return this._total; }
            set { this.Set(ref this._total, value); }
        }
        
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        public void Reset(IEnumerable<GasCompositionItem> items)
        {
            foreach (GasCompositionItem item in Items)
                item.PropertyChanged -= ItemOnPropertyChanged;
            Items.Clear();

            foreach (GasCompositionItem item in items)
            {
                Items.Add(item);
                item.PropertyChanged += ItemOnPropertyChanged;
            }

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public GasCompositionCollection(IEnumerable<GasCompositionItem> items)
        {
            foreach (GasCompositionItem item in items)
            {
                 Add(item);
            }
        }
        
        private void ItemOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(GasCompositionItem.MolePercent))
            {
                UpdateTotal();
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
        
        private void UpdateTotal() => this.Total = Items.Select(x => x.MolePercent).Sum();
        
        protected override void InsertItem(int index, GasCompositionItem item)
        {
            base.InsertItem(index, item);
            item.PropertyChanged += ItemOnPropertyChanged;
        }

        protected override void RemoveItem(int index)
        {
            GasCompositionItem removedItem = this[index];
            if (removedItem != null) 
                removedItem.PropertyChanged -= ItemOnPropertyChanged;
            
            base.RemoveItem(index);
        }
        
        protected override void SetItem(int index, GasCompositionItem item)
        {
            if (index < Count)
            {
                GasCompositionItem removedItem = this[index];
                if (removedItem != null) 
                    removedItem.PropertyChanged -= ItemOnPropertyChanged;
            }

            
            base.SetItem(index, item);
            item.PropertyChanged += ItemOnPropertyChanged;
        }
        
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            UpdateTotal();
            base.OnCollectionChanged(e);
        }
    }

    public class Substance
    {
        public string Name { get; }
        
        public string Formula { get; }
        
        public string Group { get; set; }
            
        public Substance(string name, string formula)
        {
            this.Name = name;

            StringBuilder normalized = new StringBuilder(formula);
            char develope = '₀';
            char regularZero = '0';
            for (int i = 0; i<=9; i++)
            {
                normalized.Replace((char)(develope+i), (char)(regularZero+i));
            }
            this.Formula = normalized.ToString();
        }

        public override string ToString()
        {
            if (string.IsNullOrWhiteSpace(this.Formula))
                return this.Name;
            return this.Name + " (" + this.Formula + ")";
        }

        public override bool Equals(object obj)
        {
            Substance other = obj as Substance;
            return other != null && this.Equals(other);
        }

        private static readonly StringComparer EqualityComparer = StringComparer.OrdinalIgnoreCase;
        
        protected bool Equals(Substance other)
        {
            if (other == null)
                return false;
            
            
            if (string.IsNullOrEmpty(this.Formula) && !string.IsNullOrEmpty(other.Formula))
            {
                return EqualityComparer.Equals(this.Formula, other.Formula);
            }
            
            return EqualityComparer.Equals(this.Name, other.Name);
        }

        public override int GetHashCode()
        {
            return this.Name == null ? 0 : EqualityComparer.GetHashCode(this.Name);
        }
    }
}
