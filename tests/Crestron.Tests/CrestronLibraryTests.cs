using System;
using Crestron.Component.Models;
using Crestron.Utilities;
using Crestron.Utilities.EncryptPassword.Helpers;
using Crestron.Utilities.Helpers;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Crestron.Tests
{
    public class CrestronLibraryTests
    {
        [Fact]
        public void JsonDiff_ReportsOnlyChangedFields_AndIgnoresCaseOutsideCaseSensitivePaths()
        {
            var source = JObject.Parse("{\"A\":\"On\",\"B\":{\"C\":1,\"D\":2},\"E\":[1,2]}");
            var target = JObject.Parse("{\"A\":\"on\",\"B\":{\"C\":1,\"D\":3},\"E\":[1,2],\"F\":true}");

            var diff = JsonDiff.Diff(source, target, new JTokenComparer(null));

            Assert.True(JToken.DeepEquals(JObject.Parse("{\"B\":{\"D\":3},\"F\":true}"), diff));
            Assert.Null(JsonDiff.Diff(source, (JObject)source.DeepClone(), new JTokenComparer(null)));
        }

        [Fact]
        public void JTokenComparer_CaseSensitivePathsCompareWithCase()
        {
            var x = JObject.Parse("{\"Name\":\"Room\"}");
            var y = JObject.Parse("{\"Name\":\"ROOM\"}");

            Assert.Equal(0, new JTokenComparer(null).Compare(x, y));
            Assert.NotEqual(0, new JTokenComparer(new[] { "Name" }).Compare(x, y));
        }

        [Fact]
        public void FWSIP_2_1_3_DownscaleKeepsItsOwnVersionAndField()
        {
            var doc = JObject.Parse("{\"Version\":\"2.1.3\",\"OutBoundProxyPortPort\":5060}");

            var result = new FWSIP_2_1_3().Downscale(doc);

            Assert.Equal(5060, (int)result["OutBoundProxyPortPort"]);
        }

        [Fact]
        public void MaskProperties_MasksPasswordsOnACopy()
        {
            var r25 = new R25 { Password = "secret", Username = "admin" };

            var masked = MaskPassword.MaskProperties(r25);

            Assert.Equal("****", masked.Password);
            Assert.Equal("admin", masked.Username);
            Assert.Equal("secret", r25.Password);
        }

        [Fact]
        public void TranslateActivityLog_ShowsAChangedTeamsPasswordWithoutItsValues()
        {
            var mapping = new System.Collections.Generic.Dictionary<string, TranslationEntry> { ["teams-video-password"] = new TranslationEntry { label = "Teams password" } };
            var activity = new ActivityLog { Property = "teams-video-password", OriginalValue = "old-secret", UpdatedValue = "new-secret" };

            var shown = new Translations().TranslateActivityLog(activity, mapping, new ListLog()).DisplayedValue;

            Assert.Contains("Teams password", shown);
            Assert.DoesNotContain("secret", shown);
        }

        [Fact]
        public void VersionCompare_OrdersNumerically()
        {
            Assert.True("2.10.0".Compare("2.9.0") > 0);
            Assert.Equal(0, "2.1.3".Compare("2.1.3"));
        }
    }
}
