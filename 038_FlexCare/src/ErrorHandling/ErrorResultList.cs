/*
 * Plain holder that pairs a model string and an IP address, both empty by default, with one Error;
 * unlike Error, its setters raise no change notifications.
 */
using System;

namespace FlexCare.ErrorHandling
{
    public class ErrorResultList
    {
        private string _Model = String.Empty;
        public string Model
        {
            get { return _Model; }
            set { _Model = value; }
        }

        private string _IpAddress = String.Empty;
        public string IpAddress
        {
            get { return _IpAddress; }
            set { _IpAddress = value; }
        }

        private Error _CurrentError;
        public Error CurrentError
        {
            get { return _CurrentError; }
            set { _CurrentError = value; }
        }
    }
}
