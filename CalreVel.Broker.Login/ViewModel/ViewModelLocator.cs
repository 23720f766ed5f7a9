/*
 * Registers MainViewModel in the default SimpleIoc container and exposes it through the common
 * service locator. Each read of Main returns the same registered instance.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;

namespace CalreVel.Broker.Login.ViewModel
{
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            SimpleIoc.Default.Register<MainViewModel>();
        }

        public MainViewModel Main
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }

        public static void Cleanup()
        {
        }
    }
}
