using System.IO;
using Lanvora.Tests.Fixtures;
using Xunit;

namespace Lanvora.Tests.Start
{
    [Collection("Aspose")]
    public class StartTests
    {
        [Fact]
        public void TheAddInStartsOnAModelAndSigningInAndOutShowsTheUser()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var model = new ModelWorkbookBuilder().AddRow("IS_Revenue", "Revenue", 100, 110).Build(folder);
            using (var started = new StartedAddIn(false))
            {
                Assert.Equal("Account", started.Control("accountMenu").Label);

                started.SignIn();
                started.Excel.Workbooks.Open(model);

                started.WaitForLog("is a Dravovo workbook");
                Assert.True(started.Control("fullModelUpdateButton").Enabled);
                Assert.False(started.Control("updateModelDataButton").Enabled);
                Assert.Equal(StartedAddIn.UserName, started.Control("accountMenu").Label);
                Assert.Equal("Sign Out", started.Control("signInOutButton").Label);
                Assert.True(started.Control("staffMenu").Visible); // the user is staff

                started.Press("signInOutButton");
                Assert.Equal("Account", started.Control("accountMenu").Label);
                Assert.False(started.Control("staffMenu").Visible);
            }
        }

        [Fact]
        public void MyAccountShowsTheSignedInUsersDetails()
        {
            using (var started = new StartedAddIn(true))
            {
                started.Press("accountMenu");

                var dialog = started.WaitForDialog("Logged in as");
                Assert.Contains(StartedAddIn.UserName, dialog);
                Assert.Contains("ada@example.com", dialog);
            }
        }
    }
}
