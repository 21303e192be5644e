using System.Reflection;
using sytevel.Common.Dateitransfer.Model;
using sytevel.Components.Dateitransfer.ui.Client.ViewModel;
using Xunit;

namespace sytevel.Tests.DateitransferUi
{
    public class UploadProgressTests
    {
        [Fact]
        public void Total_progress_adds_only_what_each_file_sent_since_its_last_report()
        {
            // the view model itself, not its POCO proxy (building the proxy reads every method, and one returns a WPF image type)
            var folder = new FolderViewModel();
            const BindingFlags field = BindingFlags.NonPublic | BindingFlags.Instance;
            var progressChanged = typeof(FolderViewModel).GetMethod("ProgressChangedCallBack", field);
            // two files of 400 and 600 bytes selected
            typeof(FolderViewModel).GetField("totalBytes", field).SetValue(folder, 1000d);

            progressChanged.Invoke(folder, new object[] { new ProgressChangedEventArgs(200, 400) });
            Assert.Equal(20, folder.TotalProgress);
            Assert.Equal(50, folder.FileProgress);
            progressChanged.Invoke(folder, new object[] { new ProgressChangedEventArgs(400, 400) });
            Assert.Equal(40, folder.TotalProgress);

            // the upload loop starts the next file at zero
            typeof(FolderViewModel).GetField("fileBytesTransferred", field).SetValue(folder, 0d);
            progressChanged.Invoke(folder, new object[] { new ProgressChangedEventArgs(300, 600) });
            Assert.Equal(70, folder.TotalProgress);
            Assert.Equal(50, folder.FileProgress);
        }
    }
}
