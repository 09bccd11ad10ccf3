// Stand-in for Microsoft.Practices.ServiceLocation (the old CommonServiceLocator namespace), which no registry serves
// under that name. It hands on to the served CommonServiceLocator package; only the members the project calls.
using System;

namespace Microsoft.Practices.ServiceLocation
{
    public interface IServiceLocator : CommonServiceLocator.IServiceLocator
    {
    }

    public static class ServiceLocator
    {
        public static IServiceLocator Current => (IServiceLocator)CommonServiceLocator.ServiceLocator.Current;

        public static void SetLocatorProvider(Func<IServiceLocator> provider)
        {
            CommonServiceLocator.ServiceLocator.SetLocatorProvider(() => provider());
        }
    }
}
