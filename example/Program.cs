/*
 * A command-line example with two modes. One links a Tempest driver and prints each device it adds
 * or updates until Enter is pressed. The other drives an interlock button list through a series of
 * modes and prints the selected mode after each one. Main chooses the mode from the first
 * argument. runTempest sets every callback before it calls Link.
 */
using System;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Devices;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Event;

namespace SOLNOTEC.Example
{
    //  The host's part: the owner handed in to SDK devices
    class ExampleOwner : ICPLLCOwner
    {
    }

    class Program
    {
        static int Main(string[] args)
        {
            // With no arguments the verb is empty, so neither branch matches and the usage line is
            // printed.
            string verb = args.Length > 0 ? args[0] : string.Empty;
            if(verb == "tempest") {
                // A missing serial or token is passed on as an empty string, not as null.
                runTempest(args.Length > 1 ? args[1] : string.Empty, args.Length > 2 ? args[2] : string.Empty);
                return 0;
            }
            if(verb == "interlock" && args.Length > 1) {
                // args[2..] is empty when only the item is given, so the loop below sets no mode
                // and prints nothing.
                runInterlock(args[1], args[2..]);
                return 0;
            }
            Console.WriteLine("usage: tempest [SERIAL] [TOKEN] | interlock ITEM MODE...");
            return 1;
        }

        static void runTempest(string serialNumber, string token)
        {
            using(SOLNOTECTempest tempest = new SOLNOTECTempest()) {
                // The environment variable overrides BaseUrl only when it is set and non-empty;
                // otherwise the driver keeps its own default.
                string url = Environment.GetEnvironmentVariable("TEMPEST_URL");
                if(!String.IsNullOrEmpty(url)) {
                    tempest.BaseUrl = url;
                }
                tempest.setConsole(line => Console.WriteLine($"  . {line}"));
                tempest.onAdd = device => show("Add", device);
                tempest.onUpdate = device => show("Update", device);
                tempest.onError = message => Console.WriteLine($"Error: {message}");
                tempest.onInvalidToken = () => Console.WriteLine("Invalid token");
                tempest.onException = (message, ex) => Console.WriteLine($"Exception: {message}: {ex.Message}");
                tempest.Link(serialNumber, token);
                // Blocks until a line is read; leaving the using block then disposes the driver.
                Console.ReadLine();
            }
        }

        static void show(string what, SOLNOTECSensorDevice device)
        {
            Console.WriteLine($"{what}: {device}");
            // Station details are printed only once the station carries a non-zero id.
            if(device is TempestStation station && station.StationId != 0) {
                Console.WriteLine($"  Station id {station.StationId}, '{station.StationName}', elevation {station.elevation}");
            }
            if(device is SOLNOTECWeatherDevice weather && weather.hasForecast) {
                Console.WriteLine($"  Conditions: {weather.conditions}");
                foreach(SOLNOTECWeatherForecast day in weather.forecast) {
                    Console.WriteLine($"  {day}");
                }
            }
        }

        static void runInterlock(string item, string[] modes)
        {
            SOLNOTECListButtonsDevice device = new SOLNOTECListButtonsDevice() { Name = item };
            CPLLCSDKDeviceListInterlock list = new CPLLCSDKDeviceListInterlock(new ExampleOwner(), device, item);
            list.onConsole = line => Console.WriteLine($"  . {line}");
            foreach(string mode in modes) {
                // Each mode replaces the one before, so Current always shows the last mode given.
                list.setMode(mode);
                Console.WriteLine($"Current: '{list.Current}'");
            }
        }
    }
}
