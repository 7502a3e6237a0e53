using System.Reflection;
using Xunit;

namespace Lanvora.Tests.Fixtures
{
    /// <summary>
    /// Tests begin behind the Aspose licence check: this sets Aspose.License's own "licence set" state (its private
    /// static field), as a valid licence would, so that Aspose.Workbook and Aspose.Application can be made.
    /// Call <see cref="EnsureSet"/> first, or put the test class in <c>[Collection("Aspose")]</c>.
    /// </summary>
    public static class AsposeLicence
    {
        public static void EnsureSet()
        {
            typeof(global::Aspose.License)
                .GetField("isLicenseSet", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, true);
        }
    }

    public class AsposeLicenceFixture
    {
        public AsposeLicenceFixture() => AsposeLicence.EnsureSet();
    }

    [CollectionDefinition("Aspose")]
    public class AsposeCollection : ICollectionFixture<AsposeLicenceFixture>
    {
    }
}
