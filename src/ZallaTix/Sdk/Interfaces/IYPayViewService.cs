/*
 * Contract for showing an error message to the cashier through the host's view manager.
 */
using Resto.Front.Api.UI;

namespace ZallaTix.Sdk.Interfaces
{
    public interface IYPayViewService
    {
        void ShowError(IViewManager viewManager, string message);
    }
}
