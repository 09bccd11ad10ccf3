using System;
using System.Resources;
using InstrumentManager.Localization;

namespace InstrumentManager.Core.Attributes
{
	/// <summary>
	/// To be set on any Property in order to display data in two systems
	/// </summary>
	public class MetricSystemAttribute : InvariantSystemAttribute
	{
		/// <summary>
		/// Returns a new manager on every read and ignores assignment. Unlike the invariant default
		/// it cannot be replaced, and each attribute gets its own instance.
		/// </summary>
		public static ResourceManager DefaultMetricSystemResourceManager
		{
			get => new ResourceManager(typeof(MetricSystemResources));
			set { } //read only
		}

		/// <summary>
		/// Takes the same arguments as InvariantSystemAttribute, but its default comes from the
		/// property above.
		/// </summary>
		public MetricSystemAttribute(
			bool fromResource = true,
			[System.Runtime.CompilerServices.CallerMemberName]
			string unitPropertyName = null,
			string descriptionPropertyName = null,
			Type resourcesType = null)
			: base(fromResource ? resourcesType == null ? DefaultMetricSystemResourceManager : new ResourceManager(resourcesType) : null, unitPropertyName, descriptionPropertyName)
		{
			// Do nothing
		}
	}
}
