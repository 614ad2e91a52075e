namespace Crestron.Utilities.Models.ObjectComponents.ImageMgmnt
{
    /// <summary>
    /// Each port mask is a uint, so it has 32 bits, which bounds how many ports one mask can flag.
    /// The three masks are independent, so one port can have a background, an overlay and a logo
    /// applied at once. PreviewImage may hold base64 or a URI, so readers must tell the two apart
    /// before use.
    /// </summary>
    public class LocalImageItem
    {
        /// <summary>
        /// Name of image to be uploaded 
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The preview image in base64 or a public uri
        /// </summary>
        public string PreviewImage { get; set; }

        /// <summary>
        /// Port mask indicating the port that has the background image applied
        /// </summary>
        public uint? AppliedPortsMaskBg { get; set; }

        /// <summary>
        /// Port mask indicating the port that has the overlay image applied
        /// </summary>
        public uint? AppliedPortsMaskOvl { get; set; }

        /// <summary>
        /// Port mask indicating the port that has the logo image applied
        /// </summary>
        public uint? AppliedPortsMaskLogo { get; set; }

        /// <summary>
        /// A flag indicating if the image has been deleted.
        /// </summary>
        public bool? IsDeleted { get; set; }

        /// <summary>
        /// The name of the file being uploaded
        /// </summary>
        public string UploadFile { get; set; }

        /// <summary>
        /// The path to the file being uploaded.
        /// </summary>
        public string UploadFilePath { get; set; }

        /// <summary>
        /// A "flag" indicating if the image has been uploaded to the appliance.  If the upload fails this field will be updated with appropriate status message preceeded with E_ otherwise it will indicate a success.
        /// </summary>
        public string UploadStatus { get; set; }

        /// <summary>
        /// The contains the detailed message received from the appliance if the upload fails
        /// </summary>
        public string DetailedMessage { get; set; }
    }
}
