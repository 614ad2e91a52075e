namespace Crestron.Component.Models
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Metadata about a group for a given device
    /// </summary>
    public class GroupInfo
    {
        /// <summary>
        /// Gets or sets the unique, generated Id of the group
        /// </summary>
        public Guid id { get; set; }

        /// <summary>
        /// Gets or sets the Id of the parent room, group, or group parent
        /// for this group
        /// </summary>
        public Guid? GroupParentId { get; set; }

        /// <summary>
        /// Gets or sets the account id for this group
        /// </summary>
        public Guid? AccountId { get; set; }

        /// <summary>
        /// Gets or sets the array of Policy Ids that are applied to this group
        /// 
        /// Because a group can have multiple policies applied, we use an array to
        /// index the Ids
        /// 
        /// If the group id is incorrect or invalid, or if the group does not have
        /// any policies associated with it, this array will be left empty.
        /// </summary>
        public List<Guid> PolicyIds { get; set; }

        /// <summary>
        /// Gets or sets the GroupId, which is a string of numbers used to identify a
        /// group or room for SIMPL programmers
        /// </summary>
        public string GroupId { get; set; }

        /// <summary>
        /// Gets or sets the GroupName, which is an alphanumeric name for the group
        /// </summary>
        public string GroupName { get; set; }
    }
}
