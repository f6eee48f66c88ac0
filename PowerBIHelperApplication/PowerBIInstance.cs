namespace Power_BI_Helper_Application
{
    /// <summary>
    /// An open Power BI Desktop file: its name, the port of its local model and its full path.
    /// </summary>
    public class PowerBIInstance
    {
        public string Name { get; set; }
        public int Port { get; set; }
        public string Path { get; set; }
    }
}
