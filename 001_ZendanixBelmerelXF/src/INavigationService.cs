/*
 * Contract for navigating by page type with an optional string parameter, going back, and saving
 * or restoring navigation state as a string.
 */
using System;
using System.Threading.Tasks;

namespace Zendanix.Belmerel.XF
{
    public interface INavigationService
    {
        string Name { get; }
        bool SetNavigationState(string state);
        string GetNavigationState();
        bool CanGoBack { get; }
        Task<bool> GoBackAsync();
        Task<bool> NavigateAsync(Type targetPageType);
        Task<bool> NavigateAsync(Type targetPageType, string parameter);
        Xamarin.Forms.Page CurrentPage { get; }
    }
}
