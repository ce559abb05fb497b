// Stand-in for the outside UI library's waiting dialog: no dialog is shown, the work runs on a
// background task and the caller waits for it, so a failure arrives wrapped in AggregateException.
using System;
using System.Threading.Tasks;
using Intuit.Applications.ProSeries.Utils.UI.Interfaces;

namespace Intuit.Applications.ProSeries.Utils.UI.Interfaces
{
    public interface IDialogPresenter
    {
        object DisplayWaitingDialog(Func<object> work, IntPtr parent);
    }
}

namespace Intuit.Applications.ProSeries.Utils.UI
{
    public class DialogPresenter : IDialogPresenter
    {
        public object DisplayWaitingDialog(Func<object> work, IntPtr parent)
        {
            return Task.Run(work).Result;
        }
    }
}
