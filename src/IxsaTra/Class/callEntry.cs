namespace IxsaTra.Class
{
    /// <summary>
    /// One call in the call history.
    /// </summary>
    public class callEntry
    {
        public int id { get; set; }
        public string name { get; set; } = "";
        public string number { get; set; } = "";
        public DateTime time { get; set; }
    }
}
