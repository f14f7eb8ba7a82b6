/*
 * Adds creation and last-modification timestamps and user Ids to an entity's Id; the modification
 * pair is nullable, and PrincipleAuditText is read-only.
 */
using System;
using System.Security.Claims;

namespace PELSARA.Abstractions.Data
{
    public interface IAuditable : IPelsaraEntity
    {
        DateTimeOffset CreatedOn { get; set; }

        long CreatedByUserId { get; set; }

        DateTimeOffset? LastModifiedOn { get; set; }

        long? LastModifiedByUserId { get; set; }

        string PrincipleAuditText { get; }
    }
}
