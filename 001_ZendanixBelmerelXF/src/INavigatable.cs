/*
 * Lets a navigation participant hold its navigation service and react asynchronously to being left
 * or reached.
 */
using System.Threading.Tasks;

namespace Zendanix.Belmerel.XF
{
    public interface INavigatable
    {
        INavigationService NavigationService { get; set; }
        Task NavigatingFromAsync(NavigatingCancelEventArgs e);
        Task NavigatedFromAsync(NavigationEventArgs e);
        Task NavigatedToAsync(NavigationEventArgs e);
    }
}
