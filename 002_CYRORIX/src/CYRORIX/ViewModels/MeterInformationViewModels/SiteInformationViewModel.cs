/*
 * Holds eight free-text fields describing where a device is installed, each exposed as a property
 * that stores into its own private field through the base view model's Set.
 */
using System;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    /// <summary>
    /// Where a device is installed: site, meter name, company and address (saved as the device's site information file)
    /// </summary>
    [Serializable]
    public class SiteInformationViewModel : BasicViewModel
    {
        /// <summary>
        /// Marked Serializable, so formatters that honor the attribute store these private fields;
        /// none of them is validated or required, and any may stay null.
        /// </summary>
        private string _siteOrStationName;
        private string _meterName;
        private string _description;
        private string _company;
        private string _city;
        private string _address;
        private string _zipCode;
        private string _country;

        public string SiteOrStationName
        {
            get => _siteOrStationName;
            set => Set(ref _siteOrStationName, value);
        }

        public string MeterName
        {
            get => _meterName;
            set => Set(ref _meterName, value);
        }

        public string Description
        {
            get => _description;
            set => Set(ref _description, value);
        }

        public string Company
        {
            get => _company;
            set => Set(ref _company, value);
        }

        public string City
        {
            get => _city;
            set => Set(ref _city, value);
        }

        public string Address
        {
            get => _address;
            set => Set(ref _address, value);
        }

        public string ZipCode
        {
            get => _zipCode;
            set => Set(ref _zipCode, value);
        }

        public string Country
        {
            get => _country;
            set => Set(ref _country, value);
        }
    }
}
