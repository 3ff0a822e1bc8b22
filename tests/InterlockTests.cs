/*
 * Checks that an interlock list starts with no mode and that each setMode replaces the mode before
 * it.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Event;
using Xunit;

namespace SOLNOTEC.Tests
{
    public class InterlockTests
    {
        private class Owner : ICPLLCOwner
        {
        }

        [Fact]
        public void SetModeSelectsOneModeReleasingTheOneBefore()
        {
            // The owner has no members; the list only keeps it.
            CPLLCSDKDeviceListInterlock list = new CPLLCSDKDeviceListInterlock(new Owner(), new SOLNOTECListButtonsDevice() { Name = "Mode" }, "Mode");
            Assert.Equal(string.Empty, list.Current);

            list.setMode("Heat");
            Assert.Equal("Heat", list.Current);
            list.setMode("Cool");
            Assert.Equal("Cool", list.Current);
        }
    }
}
