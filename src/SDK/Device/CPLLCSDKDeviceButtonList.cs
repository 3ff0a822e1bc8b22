/*
 * Pairs an owner with a list-buttons device and builds the button list in the constructor through
 * the virtual newList. A subclass that overrides newList has it run before its own constructor
 * body, so the override may use czl and czm but not anything that body sets.
 */
using System;
using SOLNOTEC.SDK.Event;
using SOLNOTEC.SDK.Extension;

using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// Shows a list-buttons device to its owner as a list of buttons, built by newList.
    /// </summary>
    public class CPLLCSDKDeviceButtonList
    {
        public CPLLCSDKDeviceButtonList(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number)
        {
            _Owner = owner;
            _Device = device;
            // At this point _Owner and _Device are already set, which is what newList relies on.
            _list = newList(item, number);
        }

        public Action<string> onConsole { get; set; } = null;

        protected virtual CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            return new CPLLCSDKExtensionUIButtonList(czl(), item, number);
        }

        protected SOLNOTECListButtonsDevice aop()
        {
            return _Device;
        }

        protected ICPLLCOwner czl()
        {
            return _Owner;
        }

        protected SOLNOTECListButtonsDevice czm()
        {
            return _Device;
        }

        //  Data
        protected CPLLCSDKExtensionUIButtonList _list = null;
        private readonly ICPLLCOwner _Owner;
        private readonly SOLNOTECListButtonsDevice _Device;
    }
}
