/*
 * Checks the main view model from outside, each test on a fresh ViewModelLocator. The tests send
 * messages on its tokens through a MessageProbe, set ProgressPercent out of range, run the project
 * manager's exit command, and close with a new settings profile selected.
 */
using System;
using Jaldalix._3DMaker.Locators;
using Jaldalix._3DMaker.Properties;
using SimpleMvvmToolkit;
using Xunit;

namespace Jaldalix.Tests
{
    public class MainViewModelTests
    {
        [Fact]
        public void MainViewModelShowsTheStatusProgressAndFramesThatOthersSend()
        {
            var main = new ViewModelLocator().MainViewModel;
            var probe = new MessageProbe();

            probe.Send("CommonStatusMessageToken", new NotificationEventArgs("Exporting"));
            probe.Send("ProgressIsIndeterminateToken", true);
            probe.Send("ProgressPercentToken", 40);
            // The u suffix sends uint values. MessageBus hands a message only to handlers whose
            // EventHandler<TArgs> matches its argument type exactly, so the value's type has to
            // match the receiver's.
            probe.Send("CurrentFrameToken", 3u);
            probe.Send("TotalFramesToken", 8u);
            probe.Send("UserInputEnabledToken", false);

            Assert.Equal("Exporting", main.CommonStatusMessage);
            Assert.True(main.ProgressIsIndeterminate);
            Assert.Equal(40, main.ProgressPercent);
            Assert.Equal(3u, main.CurrentFrame);
            Assert.Equal(8u, main.TotalFrames);
            Assert.False(main.UserInputEnabled);

            // A reset carries no data; it turns indeterminate back to false and the percent to 0.
            probe.Send("ResetProgressToken", new NotificationEventArgs());

            Assert.False(main.ProgressIsIndeterminate);
            Assert.Equal(0, main.ProgressPercent);
        }

        [Fact]
        public void ProgressAbove100IsRefusedAndTheBarKeepsItsValue()
        {
            var main = new ViewModelLocator().MainViewModel;
            main.ProgressPercent = 60;

            // 101 is refused: the setter throws, and the earlier 60 remains.
            Assert.Throws<ApplicationException>(() => main.ProgressPercent = 101);
            Assert.Equal(60, main.ProgressPercent);
        }

        [Fact]
        public void ExitFromTheProjectManagerClosesTheMainWindow()
        {
            var locator = new ViewModelLocator();
            var main = locator.MainViewModel;
            var closeNotices = 0;
            main.CloseNotice += (s, e) => closeNotices++;

            locator.ProjectManagerViewModel.ExitCommand.Execute(null);

            // Counting rather than flagging also catches a notice raised twice.
            Assert.Equal(1, closeNotices);
        }

        [Fact]
        public void ClosingSavesTheSelectedSettingsProfileAndRemembersIt()
        {
            var locator = new ViewModelLocator();
            var main = locator.MainViewModel;
            var settingsViewModel = locator.SettingsStorageViewModel;
            // A unique name keeps the profile apart from any existing one; "N" gives the GUID's 32
            // hex digits without hyphens.
            var name = "Closing" + Guid.NewGuid().ToString("N");
            settingsViewModel.NewSettingsName = name;
            settingsViewModel.AddNewSettingsCommand.Execute(null);
            var capture = locator.PhotoCaptureViewModel;
            // A separate storage over the default working directory reads back what closing wrote,
            // independently of the view models.
            var storage = new Jaldalix._3DMaker.Models.Settings.SettingsStorage(Resources.DefaultWorkingDirectoryName);
            try
            {
                capture.PauseBeforeSnapshot = 2.5;

                main.NotifyClosing();

                Assert.Equal(name, Settings.Default.LastSettingsName);
                storage.LoadSettings(name);
                Assert.Equal(2.5, storage.Settings.PhotoCaptureSettings.PauseBeforeSnapshot);
            }
            finally
            {
                // The profile is removed even if an assertion fails.
                storage.DeleteSettings(name);
            }
        }
    }
}
