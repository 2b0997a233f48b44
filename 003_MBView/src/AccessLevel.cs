namespace MBView
{
    /// <summary>
    /// Access levels for registers. None blocks the input form, and Any leaves the access level out
    /// of the tooltip.
    /// </summary>
    public enum AccessLevel
    {
        None,       //readonly for operator
        Any,        //default value
        Operator,
        Engineer,
        Factory
    }
}
