/*
 * A detail row that also carries the name of its group, which the detailed-info view uses as its
 * grouping key.
 */
using System;
using System.ComponentModel;

namespace HUDPClient.ViewModels.IO.DetailedInfo
{
    public class GroupItem : Item, IGroupItem
    {
        [DisplayName(null)]
        public String GroupName { get; }

        public GroupItem(String groupName, String name, Object value) : base(name, value)
        {
            GroupName = groupName;
        }
    }
}
