using System.Linq;

namespace CYRORIX.Common.Helpers
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Copies the values of the public properties that can be read and written (not indexers) from one object to another
        /// </summary>
        public static void CopyPublicProperties<T>(this T source, T destination)
            where T : class
        {
            if (source == null || destination == null)
                return;

            foreach (var property in typeof(T).GetProperties().Where(x => x.GetGetMethod() != null && x.GetSetMethod() != null && x.GetIndexParameters().Length == 0))
            {
                property.SetValue(destination, property.GetValue(source));
            }
        }
    }
}
