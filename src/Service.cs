/*
 * Exposes 1000 generated customer records, held in memory, as a read-only OData feed. The
 * framework builds the data source and reads its IQueryable property as the customer entity set,
 * using the type's key and feed-mapping attributes. InitializeService sets the access rules, a
 * result cap and the protocol version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.Services;
using System.Data.Services.Common;
using System.ServiceModel.Web;
using System.Data.Linq;
using System.Data.Linq.Provider;

namespace ODataSample
{
    public class Service : DataService<SampleDataSource>
    {
        // This method is called only once to initialize service-wide policies.
        public static void InitializeService(DataServiceConfiguration config)
        {
            // The "*" applies read-only rights to every entity set, so clients can query but not
            // modify records.
            config.SetEntitySetAccessRule("*", EntitySetRights.AllRead);
            config.SetServiceOperationAccessRule("*", ServiceOperationRights.AllRead);
            // Caps each collection response at 100 entities, well below the 1000 records
            // generated.
            config.MaxResultsPerCollection = 100;
            config.DataServiceBehavior.MaxProtocolVersion = DataServiceProtocolVersion.V2;
        }
    }

    /// <summary>
    /// Puts CustomerName in the Atom entry title while keeping it in the content as well.
    /// </summary>
    [EntityPropertyMapping("CustomerName",
     SyndicationItemProperty.Title, SyndicationTextContentKind.Plaintext, true)]
    [DataServiceKey("CustomerID")]
    public class CustomerRecord
    {
        public int CustomerID { get; set; }
        public string CustomerName { get; set; }
        public string CustomerEmail { get; set; }
        public string CustomerNotes { get; set; }
        public DateTime CustomerLastContact { get; set; }
    }

    public class SampleDataSource
    {
        readonly List<CustomerRecord> _sampleCustomerRecordList;

        public SampleDataSource()
        {
            _sampleCustomerRecordList = new List<CustomerRecord>();
            // IDs run from 0 to 999; each record's last contact is i hours after a base point
            // 10000 days ago, so record 24 falls one day after record 0.
            for (var i = 0; i < 1000; i++)
            {
                var cr = new CustomerRecord
                    {
                        CustomerID = i,
                        CustomerName = string.Format("FirstName{0} LastName{1}", i.ToString(), i.ToString()),
                        CustomerEmail = string.Format("Email{0}@{1}.com", i.ToString(), i.ToString()),
                        CustomerNotes = string.Format("Notes {0}. Notes {1}", i.ToString(), i.ToString()),
                        CustomerLastContact = DateTime.Now.AddDays(-10000).AddHours(i)
                    };
                _sampleCustomerRecordList.Add(cr);
            }
        }

        public IQueryable<CustomerRecord> SampleCustomerData
        {
            // Queries run as in-memory LINQ over the list.
            get { return _sampleCustomerRecordList.AsQueryable(); }
        }
    }
}
