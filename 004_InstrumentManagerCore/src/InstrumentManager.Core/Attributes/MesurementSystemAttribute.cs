/*
 * Base attribute that turns keys into display text. GetUnit and GetDescription pick the settable
 * key if it is non-null, otherwise the caller's default. GetString then looks that key up in the
 * optional ResourceManager and falls back to the key itself.
 */
using System;
using System.Resources;

namespace InstrumentManager.Core.Attributes
{
	public class MesurementSystemAttribute : Attribute
	{
		private string _unitKey;
		private string _descriptionKey;
		private ResourceManager _resourceManager;

		public virtual string UnitKey
		{
			get => this._unitKey;
			set => this._unitKey = value;
		}

		public virtual string DescriptionKey
		{
			get => this._descriptionKey;
			set => this._descriptionKey = value;
		}

		public MesurementSystemAttribute()
		{
		}

		protected MesurementSystemAttribute(ResourceManager resourceManager, string unitPropertyName, string descriptionPropertyName = null)
		{
			this._resourceManager = resourceManager;
			this._unitKey = unitPropertyName;
			this._descriptionKey = descriptionPropertyName;
		}

		/// <summary>
		/// A null resourceType gives no manager, so every lookup returns its key.
		/// </summary>
		public MesurementSystemAttribute(Type resourceType, string unitPropertyName, string descriptionPropertyName = null)
			: this(resourceType == null ? null : new ResourceManager(resourceType), unitPropertyName, descriptionPropertyName)
		{
		}

		public string GetUnit(string defaultKey)
		{
			return GetString(UnitKey ?? defaultKey);
		}

		public string GetDescription(string defaultKey)
		{
			return GetString(DescriptionKey ?? defaultKey);
		}

		/// <summary>
		/// Returns the key unchanged when there is no manager or no resource of that name. For
		/// example, a key "Flow" that is missing from the resources gives "Flow".
		/// </summary>
		private string GetString(string key)
		{
			if (_resourceManager != null)
			{
				var value = _resourceManager.GetString(key);
				if (value == null) return key;
				return value;
			}

			return key;
		}
	}
}
