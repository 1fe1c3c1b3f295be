/*
 * Carries dashboard figures and chart data. DashboardList holds headline totals as strings.
 * dashboardSalesResponse wraps a chart as a list of named groups, each holding seriessales
 * name/value points, and nests a DashboardList under dashboardWeeklySales. Wire keys are the
 * property names exactly, lower-case ones included.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace BradaBex.Models
{
    [DataContract]
    public class DashboardList
    {
        [DataMember]
        public string ResponseCode { get; set; }
        [DataMember]
        public string ResponseDesc { get; set; }
        [DataMember]
        public string Sales { get; set; }

        [DataMember]
        public string SalesPrev { get; set; }

        [DataMember]
        public string InventoryValue { get; set; }
        [DataMember]
        public string Expenses { get; set; }

        [DataMember]
        public string UserGroup { get; set; }

    }
    #region Dashboard Chart response
    [DataContract]
    public class dashboardSalesResponse
    {
        [DataMember]
        public string ResponseCode { get; set; }
        [DataMember]
        public string ResponseDesc { get; set; }
        [DataMember]
        public string Header { get; set; }
        [DataMember]
        public List<dashboardSalesChartList> dashboardSalesChartList { get; set; }
        /// <summary>
        /// Reuses DashboardList, so its ResponseCode and ResponseDesc appear inside the nested
        /// object as well as at the top level.
        /// </summary>
        [DataMember]
        public DashboardList dashboardWeeklySales { get; set; }
    }

    [DataContract]
    public class dashboardSalesChartList
    {
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public List<seriessales> series { get; set; }
    }
    [DataContract]
    public class seriessales
    {
        [DataMember]
        public string name { get; set; }
        /// <summary>
        /// This is the only numeric member in this file. The totals in DashboardList are strings
        /// and must be parsed before any arithmetic.
        /// </summary>
        [DataMember]
        public decimal value { get; set; }
    }
    #endregion
}
