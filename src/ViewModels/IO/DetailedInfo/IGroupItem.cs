namespace HUDPClient.ViewModels.IO.DetailedInfo
{
    /// <summary>
    /// Элемент содержащий название группы
    /// </summary>
    public interface IGroupItem
    {
        /// <summary>
        /// The name of the group the element is listed under.
        /// </summary>
        string GroupName { get; }
    }
}
