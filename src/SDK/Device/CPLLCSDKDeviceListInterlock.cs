using System.Collections.Generic;
using SOLNOTEC.SDK.Event;
using SOLNOTEC.SDK.Extension;

using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// A button list whose list is built as the interlocked variant, so Current and setMode reach
    /// it; with any other list type both do nothing.
    /// </summary>
    public class CPLLCSDKDeviceListInterlock : CPLLCSDKDeviceButtonList
    {
        /// <summary>
        /// The number defaults to 10 and goes to the base unchanged.
        /// </summary>
        public CPLLCSDKDeviceListInterlock(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number =10) : base(owner, device, item, number)
        {
        }
        /// <summary>
        /// Builds the interlocked variant in place of the base list.
        /// </summary>
        protected override CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            onConsole?.Invoke($"CPLLCSDKDeviceButtonListExtension({aop().Name}) - new List(item: {item}, number:{number}) Interlock");
            return new CPLLCSDKExtensionUIListInterlock(czl(), czm().coverType, 100, item, number);
        }

        /// <summary>
        /// Yields an empty string when _list is null, of another type, or its Current is null.
        /// </summary>
        public string Current => (_list as CPLLCSDKExtensionUIListInterlock)?.Current ?? string.Empty;
        public void setMode(string mode)
        {
            // Logs only when an onConsole handler is set.
            onConsole?.Invoke($"CPLLCSDKDeviceButtonListExtension({aop().Name}) - setMode: {mode}");
            (_list as CPLLCSDKExtensionUIListInterlock)?.setMode(mode);
        }
    }
}
