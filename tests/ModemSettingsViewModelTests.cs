/*
 * Checks that ModemSettingsViewModel keeps its two port names and its selected modem in step with
 * each other and with the modem list. xUnit builds a new instance for each test, so the
 * constructor's setup is the starting point of every test: empty names, wrapped lists and two
 * found modems. Refresh stands in for a new scan by emptying and refilling the same lists that the
 * wrappers present.
 */
using TwoGSMModems.Internals;
using TwoGSMModems.Models;
using TwoGSMModems.ViewModels;
using Xunit;

namespace TwoGSMModems.Tests
{
    /// <summary>
    /// The view model is joined to its lists as SettingsViewModel joins it: port names first, then
    /// the read-only wrappers, which are refilled by Clear and Add.
    /// </summary>
    public class ModemSettingsViewModelTests
    {
        readonly ModObservableCollection<ModemInfo> modems = new ModObservableCollection<ModemInfo>();
        readonly ModObservableCollection<string> comPorts = new ModObservableCollection<string>();
        readonly ModemSettingsViewModel viewModel = new ModemSettingsViewModel();

        public ModemSettingsViewModelTests()
        {
            viewModel.CommandPortName = "";
            viewModel.AudioPortName = "";
            viewModel.Modems = new ReadOnlyModObservableCollection<ModemInfo>(modems);
            viewModel.ComPorts = new ReadOnlyModObservableCollection<string>(comPorts);
            // Index 0 is COM3/COM4 and index 1 is COM5/COM6, and the tests below rely on this
            // order.
            Refresh(new ModemInfo { CommandPortName = "COM3", AudioPortName = "COM4" },
                    new ModemInfo { CommandPortName = "COM5", AudioPortName = "COM6" });
        }

        void Refresh(params ModemInfo[] found)
        {
            modems.Clear();
            foreach (var modem in found)
                modems.Add(modem);
            comPorts.Clear();
            foreach (var port in new[] { "COM3", "COM4", "COM5", "COM6" })
                comPorts.Add(port);
        }

        [Fact]
        public void ChoosingModemFillsBothPortNames()
        {
            viewModel.SelectedModem = modems[1];

            Assert.Equal("COM5", viewModel.CommandPortName);
            Assert.Equal("COM6", viewModel.AudioPortName);
        }

        [Fact]
        public void MatchingPortNamesSelectModem()
        {
            viewModel.CommandPortName = "COM5";
            // One matching name is not enough. With only COM5 set, no modem has both names, so the
            // test expects no selection.
            Assert.Null(viewModel.SelectedModem);

            viewModel.AudioPortName = "COM6";
            Assert.Same(modems[1], viewModel.SelectedModem);
        }

        [Fact]
        public void RefreshKeepsChosenNamesAndFindsModemAgain()
        {
            viewModel.SelectedModem = modems[0];

            // The rescan leaves only the first modem. Clear and Add go through the collections
            // behind the read-only wrappers, and the chosen names are expected to survive and to
            // select the new, equal entry.
            Refresh(new ModemInfo { CommandPortName = "COM3", AudioPortName = "COM4" });

            Assert.Equal("COM3", viewModel.CommandPortName);
            Assert.Equal("COM4", viewModel.AudioPortName);
            Assert.Same(modems[0], viewModel.SelectedModem);
        }
    }
}
