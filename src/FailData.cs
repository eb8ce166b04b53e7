namespace LocationConfirm
{
    /// <summary>
    /// A server call that failed: the function with its query, kept so that it can be sent again, and what went wrong.
    /// </summary>
    public class FailData
    {
        public string function = "";
        public string error = "";
    }
}
