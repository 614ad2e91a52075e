/*
 * SanitizeDependencies clears CustomLogoGraphicURL unless EnableCustomLogoGraphic is true, with
 * null treated as false, and leaves URL, FileType, Name and FileId alone.
 */
namespace Crestron.Component.Models
{
    public class Logo
    {
        public bool? EnableCustomLogoGraphic { get; set; }

        public string CustomLogoGraphicURL { get; set; }

        public string URL { get; set; }

        public string FileType { get; set; }

        public string Name { get; set; }

        public string FileId { get; set; }

        public void SanitizeDependencies()
        {
            if (this.EnableCustomLogoGraphic == null || !(bool)this.EnableCustomLogoGraphic)
                this.CustomLogoGraphicURL = null;
        }
    }
}
