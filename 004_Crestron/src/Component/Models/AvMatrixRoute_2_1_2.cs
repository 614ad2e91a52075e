using Newtonsoft.Json;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Adds StreamSource at schema 2.1.2. The three older sources are inherited unchanged.
    /// </summary>
    public class AvMatrixRoute_2_1_2 : AvMatrixRoute_2_0_1
    {
        // The GUID of the stream source
        public string StreamSource { get; set; }
    }
}
