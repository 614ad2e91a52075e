/*
 * Background240 adds nullable image and custom-background refresh settings to Background200, and
 * CustomBackground holds one named background entry with an enable flag and a URL.
 */
namespace Crestron.Component.Models
{
    public class Background240 : Background200
    {
        public bool? EnableImageRefresh { get; set; }

        public ushort? IntervalBetweenImageRefresh { get; set; }

        public ushort? IntervalBetweenCustomBackgroundsRefresh { get; set; }

        public bool? EnableCustomBackgroundsRefresh { get; set; }

        /// <summary>
        /// Runs the base cleanup first, then drops the custom-background interval only when its
        /// enable flag is null; a false flag keeps the interval, and the image refresh interval is
        /// never cleared here.
        /// </summary>
        public override void SanitizeDependencies()
        {
            base.SanitizeDependencies();

            if (EnableCustomBackgroundsRefresh == null)
            {
                this.IntervalBetweenCustomBackgroundsRefresh = null;
            }
        }
    }

    public class CustomBackground
    {
        public string Name { get; set; }

        public bool? Enabled { get; set; }

        private string _url = "";
        /// <summary>
        /// Assigning null stores an empty string, so URL never reads back as null.
        /// </summary>
        public string URL { get { return this._url; } set { this._url = value??""; } }
    }
}
