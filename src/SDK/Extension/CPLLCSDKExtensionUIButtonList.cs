using SOLNOTEC.SDK.Event;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// A list of number buttons named for item, shown by the owner.
    /// </summary>
    public class CPLLCSDKExtensionUIButtonList
    {
        public CPLLCSDKExtensionUIButtonList(ICPLLCOwner owner, string item, int number)
        {
            Owner = owner;
            Item = item;
            Number = number;
        }

        public ICPLLCOwner Owner { get; }
        public string Item { get; }
        public int Number { get; }
    }
}
