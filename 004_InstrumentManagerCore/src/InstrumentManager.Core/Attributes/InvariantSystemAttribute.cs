/*
 * Measurement-system attribute whose text lookups go through a ResourceManager picked at
 * construction: none, one built for a given resources type, or a shared default that is created on
 * first use.
 */
using System;
using System.Resources;
using InstrumentManager.Localization;

namespace InstrumentManager.Core.Attributes
{
	/// <summary>
	/// To be set on any Property in order to display data in two systems
	/// </summary>
	public class InvariantSystemAttribute : MesurementSystemAttribute
	{
		public static ResourceManager DefaultInvariantSystemResourceManager
		{
			// Builds the default on the first read when none is set. Assigning null makes the next
			// read build a fresh one.
			get => _defaultResourceManager ?? (_defaultResourceManager = new ResourceManager(typeof(MetricSystemResources)));
			set => _defaultResourceManager = value;
		}

		private static ResourceManager _defaultResourceManager;

		/// <summary>
		/// With fromResource false the manager is null, so lookups return keys unchanged.
		/// CallerMemberName fills unitPropertyName with the decorated member's name when it is
		/// omitted.
		/// </summary>
		public InvariantSystemAttribute(
			bool fromResource = true,
			[System.Runtime.CompilerServices.CallerMemberName]
			string unitPropertyName = null,
			string descriptionPropertyName = null,
			Type resourcesType = null)
			: base(fromResource ? resourcesType == null ? DefaultInvariantSystemResourceManager : new ResourceManager(resourcesType) : null, unitPropertyName, descriptionPropertyName)
		{
			// Do nothing
		}

		protected InvariantSystemAttribute(ResourceManager resourceManager, string unitPropertyName, string descriptionPropertyName = null)
			: base(resourceManager, unitPropertyName, descriptionPropertyName)
		{
			// Do nothing
		}
	}
}
