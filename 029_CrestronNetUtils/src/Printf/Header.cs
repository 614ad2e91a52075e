namespace Crestron.Net.Utils.Printf
{
    /// <summary>
    /// One HTTP request header, name and value, as HTTPClient's uploads add them.
    /// </summary>
    public class Header
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public Header()
        {
        }

        public Header(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
