using System;
using System.Resources;
using System.Runtime.CompilerServices;
using InstrumentManager.Localization;

namespace InstrumentManager.Core.Attributes
{
    /// <summary>
    /// Определяет строку в US customary объектной модели. Используется для отрисовки в клиентских приложениях.
    /// </summary>
    public class UsCustomaryAttribute : MesurementSystemAttribute
    {
        /// <summary>
        /// Shared by every attribute created without its own resources type. The base constructor
        /// receives the manager instance, so replacing it later affects only attributes constructed
        /// afterwards.
        /// </summary>
        private static ResourceManager _defaultResourceManager;
        /// <summary>
        /// Статический объект менеджера ресурсов, для установки единственного источника по умолчанию.
        /// </summary>
        public static ResourceManager DefaultUsCustomarySystemResourceManager
        {
            // Created on first read. Assigning null makes the next read create a fresh default
            // manager.
            get { return _defaultResourceManager ?? (_defaultResourceManager = new ResourceManager(typeof(UsCustomarySystemResources))); }
            set { _defaultResourceManager = value; }
        }
        /// <summary>
        /// Инициализация нового экземпляра класса
        /// </summary>
        /// <param name="fromResource">Брать данные из ресурсов?</param>
        /// <param name="unitPropertyName">Имя свойства, содержащие единицу измерения</param>
        /// <param name="descriptionPropertyName">Имя свойства, содержащий краткое описание назначения свойства</param>
        /// <param name="resourcesType">Тип, содержащий ссылку на управление ресурсами</param> 
        public UsCustomaryAttribute(bool fromResource = true, [CallerMemberName]string unitPropertyName = null,
            string descriptionPropertyName = null, Type resourcesType = null)
            : base(fromResource
                ? resourcesType == null ? DefaultUsCustomarySystemResourceManager : new ResourceManager(resourcesType)
                : null, unitPropertyName, descriptionPropertyName)
        {
        }
    }
}
