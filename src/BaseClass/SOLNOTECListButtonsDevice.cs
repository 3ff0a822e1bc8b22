namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// A device offering a list of buttons to the host's user interface.
    /// </summary>
    public class SOLNOTECListButtonsDevice
    {
        public string Name { get; set; } = string.Empty;
        public string coverType { get; set; } = string.Empty;
    }
}
