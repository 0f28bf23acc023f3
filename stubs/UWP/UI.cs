// Stands in for the Windows Runtime's UI (Windows.UI.Popups, Windows.UI.ViewManagement,
// Windows.UI.Xaml): a message dialog prints itself and takes its answer from Answer, the view's
// interaction mode is plain state, and the application raises the exceptions nothing caught.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Windows.UI.Popups
{
    public interface IUICommand
    {
        string Label { get; set; }
        object Id { get; set; }
    }

    public class UICommand : IUICommand
    {
        public string Label { get; set; }
        public object Id { get; set; }
    }

    public class MessageDialog
    {
        /// <summary>Picks the command the user chooses; the first one unless set.</summary>
        public static Func<MessageDialog, IUICommand> Answer { get; set; } = dialog => dialog.Commands[0];

        public MessageDialog(string content, string title)
        {
            Content = content;
            Title = title;
        }

        public string Content { get; }
        public string Title { get; }
        public IList<IUICommand> Commands { get; } = new List<IUICommand>();

        public Task<IUICommand> ShowAsync()
        {
            Console.WriteLine($"[MessageDialog] {Title}: {Content} {string.Join(" ", Commands.Select(c => $"[{c.Label}]"))}");
            IUICommand command = Answer(this);
            Console.WriteLine($"[MessageDialog] answer: {command?.Label}");
            return Task.FromResult(command);
        }
    }
}

namespace Windows.UI.ViewManagement
{
    public class UIViewSettings
    {
        public static UIViewSettings CurrentView { get; set; } = new UIViewSettings();

        public static UIViewSettings GetForCurrentView()
        {
            return CurrentView;
        }

        public UserInteractionMode UserInteractionMode { get; set; }
    }

    public enum UserInteractionMode
    {
        Mouse,
        Touch
    }
}

namespace Windows.UI.Xaml
{
    public class Application
    {
        public static Application Current { get; set; } = new Application();

        public event EventHandler<UnhandledExceptionEventArgs> UnhandledException;

        /// <summary>Reports an exception nothing caught; true when a handler marked it handled.</summary>
        public bool RaiseUnhandledException(Exception exception)
        {
            var args = new UnhandledExceptionEventArgs(exception);
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }
    }

    public class UnhandledExceptionEventArgs : EventArgs
    {
        public UnhandledExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
        public bool Handled { get; set; }
    }
}
