/*
 * Holds one process-wide Dispatcher, which stays null until some code assigns it.
 */
using System.Windows.Threading;

namespace Zenlelio.PA.App.UI.ViewModels.Dependencies
{
    public class Globals
    {
        public static Dispatcher UIDispatcher { get; set; }
    }
}
