/*
 * Holds a single message string that is set at construction and can be changed afterwards; it has
 * no other state or behavior.
 */
using System;
using Newtonsoft.Json.Linq;

namespace FlexCare.ErrorHandling
{
    public class HashError
    {
        private String _Message;
        public String Message
        {
            get => _Message;
            set
            {
                _Message = value;
            }
        }

        public HashError(String message)
        {
            Message = message;
        }
    }

}
