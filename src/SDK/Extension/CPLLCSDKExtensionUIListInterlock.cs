using SOLNOTEC.SDK.Event;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// A button list where one mode at a time is selected; selecting one releases the one before.
    /// </summary>
    public class CPLLCSDKExtensionUIListInterlock : CPLLCSDKExtensionUIButtonList
    {
        public CPLLCSDKExtensionUIListInterlock(ICPLLCOwner owner, string coverType, int size, string item, int number) : base(owner, item, number)
        {
            CoverType = coverType;
            Size = size;
        }

        public string CoverType { get; }
        public int Size { get; }

        /// <summary>
        /// Empty until a mode is set.
        /// </summary>
        public string Current { get; private set; } = string.Empty;

        public void setMode(string mode)
        {
            Current = mode;
        }
    }
}
