/*
 * Plain holder that pairs a model string and an IP address with one Error; its properties raise no
 * change notifications, so bindings to it do not update when values are replaced.
 */
namespace FlexInfoTool
{
    public class ErrorResultList
    {
        private string _Model = string.Empty;
        private string _IpAddress = string.Empty;
        private Error _CurrentError;

        public string Model
        {
            get { return _Model; }
            set { _Model = value; }
        }

        public string IpAddress
        {
            get { return _IpAddress; }
            set { _IpAddress = value; }
        }

        public Error CurrentError
        {
            get { return _CurrentError; }
            set { _CurrentError = value; }
        }
    }
}
