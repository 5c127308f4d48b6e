namespace TransportView.Core.Domain
{
    /// <summary>
    /// Ids of the RunStatus rows that the database script seeds.
    /// </summary>
    public enum RunStatuses
    {
        New = 1,
        Handled = 2
    }
}
