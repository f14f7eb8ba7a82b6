using System;

namespace PELSARA.Abstractions.Data
{
    public interface IEntityAudit
    {
        /// <summary>
        /// The Id of the audit entity
        /// </summary>
        long Id { get; set; }

        /// <summary>
        /// The timestamp of the action
        /// </summary>
        DateTimeOffset DateTime { get; set; }

        /// <summary>
        /// The Id of the user who made the change
        /// </summary>
        long UserId { get; set; }

        /// <summary>
        /// The action taken
        /// </summary>
        EntityAuditActions Action { get; set; }

        /// <summary>
        /// The table in-question
        /// </summary>
        string TableName { get; set; }

        /// <summary>
        /// The Id value of the entity that is being audited
        /// </summary>
        long KeyValue { get; set; }

        /// <summary>
        /// Meta data, if needed
        /// </summary>
        string Metadata { get; set; }

        /// <summary>
        /// Sticky path to new values
        /// </summary>
        string NewValues { get; set; }


        /// <summary>
        /// sticky path to value before creation
        /// </summary>
        string OldValues { get; set; }
    }
}
