/*
 * Holds one consult as a service name, consult date, status and a provider given both as an IEN
 * and a name. Values are stored as given with no checks, and ConsultDate is DateTime.MinValue
 * until set.
 */
using System;

namespace sydeLor.Model
{
    public class ServiceRecord
    {
        private string _serviceName;
        public string ServiceName
        {
            get { return _serviceName; }
            set { _serviceName = value; }
        }

        private DateTime _consultDate;
        public DateTime ConsultDate
        {
            get { return _consultDate; }
            set { _consultDate = value; }
        }

        private string _status;
        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }

        /// <summary>
        /// IEN and name are separate fields; nothing keeps them in step.
        /// </summary>
        private string _providerIEN;
        public string ProviderIEN
        {
            get { return _providerIEN; }
            set { _providerIEN = value; }
        }

        private string _providerName;
        public string ProviderName
        {
            get { return _providerName; }
            set { _providerName = value; }
        }
    }
}
