namespace SyreLix
{
    /// <summary>
    /// Who a status or error message is meant for.
    /// </summary>
    public enum Priority
    {
        System,
        User
    }

    public delegate void ErrorMessageEventHandler(ErrorMessageEventArgs args);
}
