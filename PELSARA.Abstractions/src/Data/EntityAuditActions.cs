using System.Runtime.Serialization;

namespace PELSARA.Abstractions.Data
{
    /// <summary>
    /// Actions for Entity Audits
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum EntityAuditActions
    {
        /// <summary>
        /// Represents a create action
        /// </summary>
        [EnumMember(Value = "Created")] CREATED = 1,

        /// <summary>
        /// Represents a modify action
        /// </summary>
        [EnumMember(Value = "Modified")] MODIFIED = 2,

        /// <summary>
        /// Represents a delete action
        /// </summary>
        [EnumMember(Value = "Deleted")] DELETED = 3,

        /// <summary>
        /// Represents an action for a collection-contained child entity is created.
        /// </summary>
        [EnumMember(Value = "Child Created")] CHILD_CREATED = 4,

        /// <summary>
        /// Represents an action for a collection-contained child entity is modified.
        /// </summary>
        [EnumMember(Value = "Child Modified")] CHILD_MODIFIED = 5,

        /// <summary>
        /// Represents an action for a collection-contained child entity is deleted.
        /// </summary>
        [EnumMember(Value = "Child Deleted")] CHILD_DELETED = 6,

        /// <summary>
        /// Represents an add action for a collection-contained child entity 
        /// </summary>
        [EnumMember(Value = "Child Added")] CHILD_ADDED = 7,

        /// <summary>
        /// Represents a remove action for a  collection-contained child entity
        /// </summary>
        [EnumMember(Value = "Child Removed")] CHILD_REMOVED = 8

    }
}
