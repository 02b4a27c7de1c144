// Plain stand-in of the vendor's ElementManagerControl.Model.HelperClassen: the OK and Cancel delegates of the Element Manager.
using ElementManagerControl.Model;

namespace ElementManagerControl.Model.HelperClassen
{
    public delegate void EventHandlerOk(CallbackItemInfo info);

    public delegate void EventHandlerCancel();
}
