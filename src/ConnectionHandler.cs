/*
 * Reads the connection string named conStr from the application configuration, and through
 * GetCommSettings returns one column from the first row of the CommSettings table, using a
 * connection that lives only for that call. Security creates instances of this class to get its
 * connection string.
 */
using System;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;
namespace BradaBex
{
    public class ConnectionHandler
    {


        public string ConnectionString { get; set; }
        
        string _UserName;
        public string UserName
        {
            get { return _UserName; }
            set { _UserName = value; }
        }

        string _Password;
        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }
        
       

        public ConnectionHandler()
        {
            // The constructor fails if there is no conStr entry, so every instance needs that
            // entry in configuration, including the ones Security creates as fields.
            ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["conStr"].ConnectionString;
        }

        public string GetConnectionString()
        {
            try
            {
                return System.Configuration.ConfigurationManager.ConnectionStrings["conStr"].ConnectionString;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// ReturnField is a column name looked up in the single returned row. The connection,
        /// adapter and command are disposed when the method exits, whether it returns or throws.
        /// </summary>
        public string GetCommSettings(string ReturnField)
        {
            try
            {
                using SqlConnection MInsureconn = new SqlConnection();
                using SqlDataAdapter MInsureDat = new SqlDataAdapter();
                using SqlCommand MInsureComm = new SqlCommand();
                MInsureconn.ConnectionString = GetConnectionString();
                MInsureconn.Open();
                DataSet ds = new DataSet("CommSettings");
                MInsureComm.Connection = MInsureconn;
                MInsureComm.CommandType = CommandType.Text;
                MInsureComm.CommandText = "select top 1 * from CommSettings";
                MInsureComm.ExecuteNonQuery();
                MInsureDat.SelectCommand = MInsureComm;
                MInsureDat.Fill(ds, "CommSettings");
                // An empty CommSettings table makes Rows[0] throw, and so does an unknown column
                // name; both exceptions reach the caller. A database null converts to an empty
                // string.
                return Convert.ToString(ds.Tables["CommSettings"].Rows[0][ReturnField]);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
