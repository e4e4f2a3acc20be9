/*
 * Plain data holder for an info dialog: a settable mandant model and the shared MainVM instance,
 * without change notification.
 */
using SolveVex.Models;
using SolveVex.Models.Shared;

namespace SolveVex.ViewModels.Shared
{
    public class DialogInfoVM
    {
        public MandantModelClient MandantModel { get; set; }
        public MainVM MainVMInstance { get; } = MainVM.Instance;
    }
}
