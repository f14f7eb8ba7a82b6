/*
 * Builds one audit record for a child added to row 42 of the Visits table and prints it as
 * indented JSON. EntityAudit is a plain property bag for IEntityAudit; Main fills it and hands it
 * to Json.NET.
 */
using System;
using Newtonsoft.Json;
using PELSARA.Abstractions.Data;

namespace PELSARA.Abstractions.Example
{
    /// <summary>
    /// A minimal entity audit, as a data layer would store one
    /// </summary>
    public class EntityAudit : IEntityAudit
    {
        public long Id { get; set; }
        public DateTimeOffset DateTime { get; set; }
        public long UserId { get; set; }
        public EntityAuditActions Action { get; set; }
        public string TableName { get; set; }
        public long KeyValue { get; set; }
        public string Metadata { get; set; }
        public string NewValues { get; set; }
        public string OldValues { get; set; }
    }

    public static class Program
    {
        public static void Main()
        {
            // A child picture was added to visit 42 by user 7
            var audit = new EntityAudit
            {
                Id = 1,
                DateTime = DateTimeOffset.Now,
                UserId = 7,
                Action = EntityAuditActions.CHILD_ADDED,
                TableName = "Visits",
                KeyValue = 42,
                NewValues = "{\"Pictures\":[\"3f2c0a\"]}"
            };

            // Metadata and OldValues stay unset, so they print as null; DateTime comes from the
            // clock, so the output changes on each run.
            Console.WriteLine(JsonConvert.SerializeObject(audit, Formatting.Indented));
        }
    }
}
