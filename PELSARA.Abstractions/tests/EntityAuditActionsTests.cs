/*
 * Checks that Json.NET writes CHILD_ADDED as the quoted text "Child Added", not its name or
 * number, and that reading that text back gives the same member.
 */
using Newtonsoft.Json;
using PELSARA.Abstractions.Data;
using Xunit;

namespace PELSARA.Abstractions.Tests
{
    public class EntityAuditActionsTests
    {
        [Fact]
        public void SerializesAsEnumMemberTextAndReadsBack()
        {
            var json = JsonConvert.SerializeObject(EntityAuditActions.CHILD_ADDED);

            Assert.Equal("\"Child Added\"", json);
            Assert.Equal(EntityAuditActions.CHILD_ADDED, JsonConvert.DeserializeObject<EntityAuditActions>(json));
        }
    }
}
