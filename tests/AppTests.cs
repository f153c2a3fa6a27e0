using static Belnenix.Tests.Site;

namespace Belnenix.Tests
{
    public class AppTests
    {
        [Fact]
        public void VersionCheck_AnswersTheSeededVersion_AndLogsAnEmptyOsType()
        {
            var android = Get("App/Get_AppVersionCheck?os_type=android");
            Assert.Equal(1, Code(android));
            Assert.Equal("1.0.3", (string)android["ResultData"]["app_version"]);

            long logged = (long)Scalar("SELECT COUNT(*) FROM tb_log WHERE page = 'App/Get_AppVersionCheck' AND result_code = -11");
            Assert.Equal(-11, Code(Get("App/Get_AppVersionCheck?os_type=")));
            Assert.Equal(logged + 1, (long)Scalar("SELECT COUNT(*) FROM tb_log WHERE page = 'App/Get_AppVersionCheck' AND result_code = -11"));
        }
    }
}
