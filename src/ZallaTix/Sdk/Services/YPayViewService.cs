/*
 * Shows each error as an OK popup titled "Yandex Pay" through the host's view manager.
 */
using Resto.Front.Api.UI;
using ZallaTix.Sdk.Interfaces;

namespace ZallaTix.Sdk.Services
{
    public class YPayViewService : IYPayViewService
    {
        public void ShowError(IViewManager viewManager, string message) => viewManager.ShowOkPopup("Yandex Pay", message);
    }
}
