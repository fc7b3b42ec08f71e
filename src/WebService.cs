/*
 * Exposes an ASMX web method that returns one page of generated customer records along with paging
 * metadata. GetCustomers builds 1000 records through SampleDataSource, computes a start row as
 * (page - 1) * pageSize, and takes that slice with Skip/Take. For example, page 3 with 25 per page
 * skips 50 records and returns IDs 50–74. No state is kept between calls, because every request
 * regenerates the data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace ODataSample
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class WebService : System.Web.Services.WebService
    {
        /// <summary>
        /// A plain data holder whose properties read and write their backing fields directly; lists
        /// of these make up each returned page.
        /// </summary>
        [Serializable]
        public class CustomerRecord
        {
            private int custID;
            private string custName;
            private string custEmail;
            private string custNotes;

            public int CustomerID
            {
                get { return custID; }
                set { custID = value; }
            }
            public string CustomerName
            {
                get { return custName; }
                set { custName = value; }
            }
            public string CustomerEmail
            {
                get { return custEmail; }
                set { custEmail = value; }
            }
            public string CustomerNotes
            {
                get { return custNotes; }
                set { custNotes = value; }
            }
        }

        /// <summary>
        /// The page envelope: it holds the requested page number and size, the computed page count
        /// and the records for that page.
        /// </summary>
        [Serializable]
        public class CustomerSearchResult
        {
            private int recordsPerPage;
            private int totalPages;
            private int currentPage;
            private List<CustomerRecord> customerRecords;

            public int RecordsPerPage
            {
                get { return recordsPerPage; }
                set { recordsPerPage = value; }
            }
            public int TotalPages
            {
                get { return totalPages; }
                set { totalPages = value; }
            }
            public int CurrentPage
            {
                get { return currentPage; }
                set { currentPage = value; }
            }
            public List<CustomerRecord> colCustomerRecord
            {
                get { return customerRecords; }
                set { customerRecords = value; }
            }
        }

        // Returns one page of sample records
        [WebMethod]
        public CustomerSearchResult GetCustomers(int intPage, int intRecordsPerPage)
        {
            // Create resultSet to hold result
            CustomerSearchResult oSearchResult = new CustomerSearchResult();
            oSearchResult.colCustomerRecord = new List<CustomerRecord>();

            // Simulate collection from data source
            var Customers = from Customer in SampleDataSource()
                            select Customer;

            // Calculate startrow and and result set size
            int intStartRow = (intPage * intRecordsPerPage) - intRecordsPerPage;

            // Get resultSet
            oSearchResult.colCustomerRecord = Customers.Skip(intStartRow).Take(intRecordsPerPage).ToList();

            // Set return resultSet metadata
            oSearchResult.CurrentPage = intPage;
            // These values echo the caller's input unchanged, so a page past the end still reports
            // its own number while holding an empty list.
            oSearchResult.RecordsPerPage = intRecordsPerPage;
            // Ceiling division: with 1000 records and 30 per page, (1000 + 29) / 30 = 34 pages. A
            // page size of zero throws DivideByZeroException here.
            oSearchResult.TotalPages = (SampleDataSource().Count + intRecordsPerPage - 1) / intRecordsPerPage;

            return oSearchResult;
        }

        /// <summary>
        /// Builds a new list on each call, so GetCustomers generates the full set twice per
        /// request, once for the page and once for the count.
        /// </summary>
        private List<CustomerRecord> SampleDataSource()
        {
            // Create sample resultSet
            List<CustomerRecord> oResultSet = new List<CustomerRecord>();

            // IDs run from 0 to 999, which gives exactly 1000 records.
            for (int i = 0; i < 1000; i++)
            {
                CustomerRecord oRecord = new CustomerRecord();
                oRecord.CustomerID = i;
                // Both placeholders get the same index; for example, i = 7 gives "FirstName7
                // LastName7".
                oRecord.CustomerName = String.Format("FirstName{0} LastName{1}", i.ToString(), i.ToString());
                oRecord.CustomerEmail = String.Format("Email{0}@{1}.com", i.ToString(), i.ToString());
                oRecord.CustomerNotes = String.Format("Notes {0}. Notes {1}", i.ToString(), i.ToString());

                oResultSet.Add(oRecord);
            }

            return oResultSet;
        }
    }
}
