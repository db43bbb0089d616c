using System.Collections.Generic;
using Xunit;

namespace Tests
{
    /// <summary>J1-J4: scenes and ies loaded through native messages.</summary>
    [Collection("Scene")]
    public class SceneLoadTests
    {
        public SceneLoadTests()
        {
            World.Start();
        }

        [Fact]
        public void J1_InvitationCodeLoadsTheSceneAndAnUnknownCodeIsReported()
        {
            int mark = World.Mark();
            World.Send("SubmitInvitationCode", "123456");
            Assert.Equal("saveInviteNumber(123456, Sample picture)", World.WaitFor(mark, "saveInviteNumber("));
            Assert.Contains("showMessage(1)", World.CallsSince(mark));

            mark = World.Mark();
            World.Send("SubmitInvitationCode", "999");
            Assert.NotNull(World.WaitFor(mark, "showMessage(2)"));
            Assert.DoesNotContain(World.CallsSince(mark), c => c.StartsWith("saveInviteNumber("));
        }
    }
}
