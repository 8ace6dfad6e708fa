namespace CallaRel.Pages
{
    /// <summary>
    /// One row of the EOL table on the ECU identification page: a parameter whose value differs
    /// from its default.
    /// </summary>
    public class EOLConfigurationClass
    {
        public string Name { get; set; }
        public string CurrentValue { get; set; }
        public string DefaultValue { get; set; }
        public string Unit { get; set; }
    }
}
