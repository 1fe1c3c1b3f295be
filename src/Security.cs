/*
 * Wraps the security stored procedures behind a stateful object: saving groups and user-group
 * links, granting and revoking roles, and reading groups, roles, users, permissions, subscribers
 * and registration data. Callers set the public properties first, then call a method that passes
 * them as procedure parameters. Every method reuses one SqlConnection, SqlCommand, SqlDataAdapter
 * and DataSet held in fields, so an instance serves one call at a time. Failures never escape:
 * each method records the message and operation name, logs them through SaveError, and returns
 * false or null.
 */
using System;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.ServiceModel.Web;
using BradaBex.Models;


namespace BradaBex
{
    public class Security
    {

        /// <summary>
        /// Used only for GetConnectionString. Constructing it already reads the conStr entry, so
        /// constructing Security fails when that entry is missing.
        /// </summary>
        ConnectionHandler MInsureConn = new ConnectionHandler();
        /// <summary>
        /// The one connection all methods share. Its connection string is assigned only while it is
        /// closed, because SqlConnection does not accept a new connection string while open.
        /// </summary>
        SqlConnection Minsureconn2 = new SqlConnection();
        SqlDataAdapter MInsureDat = new SqlDataAdapter();
        /// <summary>
        /// Shared command whose Parameters collection each method clears before adding its own, so
        /// arguments from one call are never sent with the next procedure.
        /// </summary>
        SqlCommand MInsureComm = new SqlCommand();

        ConnectionHandler UnitTrustsConn = new ConnectionHandler();
        SqlConnection UnitTrustsConn2 = new SqlConnection();
        SqlDataAdapter UnitTrustsDat = new SqlDataAdapter();
        SqlCommand UnitTrustsComm = new SqlCommand();
        /// <summary>
        /// Each method assigns a fresh DataSet here before filling it, so a DataSet returned by one
        /// call is not altered by later calls on the same instance.
        /// </summary>
        private DataSet ds;

        /// <summary>
        /// ErrorDescription and ErrorModule are both the inputs to SaveError and the place where
        /// each failing method leaves its error. After a false or null result, the caller can read
        /// them.
        /// </summary>
        string _ErrorDescription;
        public string ErrorDescription
        {
            get { return _ErrorDescription; }
            set { _ErrorDescription = value; }
        }

        string _ErrorModule;
        public string ErrorModule
        {
            get { return _ErrorModule; }
            set { _ErrorModule = value; }
        }

        /// <summary>
        /// The properties below keep their values between calls, so a value set for one procedure
        /// is sent again by any later method that reads it, unless the caller changes it.
        /// </summary>
        string _Username;
        public string Username
        {
            get { return _Username; }
            set { _Username = value; }
        }
        string _Fullname;
        public string Fullname
        {
            get { return _Fullname; }
            set { _Fullname = value; }
        }

        string _Usergroup;
        public string Usergroup
        {
            get { return _Usergroup; }
            set { _Usergroup = value; }
        }

        string _Password;
        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }

        bool _Expires;
        public bool Expires
        {
            get { return _Expires; }
            set { _Expires = value; }
        }

        DateTime _ExpiryDate;
        public DateTime ExpiryDate
        {
            get { return _ExpiryDate; }
            set { _ExpiryDate = value; }
        }
        int _UserID;
        public int UserID
        {
            get { return _UserID; }
            set { _UserID = value; }
        }

        public string ServerName
        {
            get { return System.Net.Dns.GetHostName(); }
        }

        string _PINCode;

        public string PINCode
        {
            get { return _PINCode; }
            set { _PINCode = value; }
        }

        string _AgentCode;

        public string AgentCode
        {
            get { return _AgentCode; }
            set { _AgentCode = value; }
        }

        public bool PINCodeResetSucceeded = false;
        public static int MInsureUser;
        bool _PINCodeExists;

        public bool PINCodeExists
        {
            get { return _PINCodeExists; }
            set { _PINCodeExists = value; }
        }
        string _MobileNo;

        public string MobileNo
        {
            get { return _MobileNo; }
            set { _MobileNo = value; }
        }

        string _CellPhone;

        public string CellPhone
        {
            get { return _CellPhone; }
            set { _CellPhone = value; }
        }

        string _RoleDescription;

        public string Right { get; set; }

        public string SecurityModule { get; set; }

        public string SecurityGroup { get; set; }

        public string RoleDescription
        {
            get { return _RoleDescription; }
            set { _RoleDescription = value; }
        }

        string _GroupDescription;
        public string GroupDescription
        {
            get { return _GroupDescription; }
            set { _GroupDescription = value; }
        }

        bool _ThreshHoldExceeded;

        public bool ThreshHoldExceeded
        {
            get { return _ThreshHoldExceeded; }
            set { _ThreshHoldExceeded = value; }
        }
        int _TransCount;

        public int TransCount
        {
            get { return _TransCount; }
            set { _TransCount = value; }
        }

        string _Domain;
        public string Domain
        {
            get { return _Domain; }
            set { _Domain = value; }
        }

        int _VersionNumber;
        public int VersionNumber
        {
            get { return _VersionNumber; }
            set { _VersionNumber = value; }
        }
        bool _Status;

        public bool Status
        {
            get { return _Status; }
            set { _Status = value; }
        }

        DateTime _ServerDate;
        public DateTime ServerDate
        {
            get { return _ServerDate; }
            set { _ServerDate = value; }
        }

        int _SelectionParam;
        public int SelectionParam
        {
            get { return _SelectionParam; }
            set { _SelectionParam = value; }
        }
        public string Branch { get; set; }
        public string Company { get; set; }




        /// <summary>
        /// Records ErrorDescription and ErrorModule through sp_SaveErrorOnline, tagged with a
        /// company, branch and user name resolved from the Token header of the current web request.
        /// Every other method calls it from its catch block, so its own failures are caught and
        /// retried once instead of being rethrown.
        /// </summary>
        public void SaveError()
        {
            string username = "";
            try
            {
                // Without a current web operation context this line throws, and the error is
                // handled by the catch below.
                var token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                // No token means an anonymous caller: the user name becomes guest, and company and
                // branch both become 001.
                if (token == null)
                {
                    Company = "001";
                    Branch = "001";
                    username = "guest";
                }
                else
                {


                    using (var context = new AppDbContext())
                    {
                        // SingleOrDefault returns null when no token matches and throws when two
                        // tokens share the same text, which sends the method into the catch.
                        var callerToken = context.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        if (callerToken != null)
                        {
                            username = callerToken.UserName;

                        }
                        else
                        {
                            Company = "001";
                            Branch = "001";
                            username = "guest";
                        }

                        // This user lookup runs even for an unmatched token. If a user named guest
                        // exists, its company and branch replace the 001 defaults set just above.
                        var user = context.User.Where(u => u.UserName == username).SingleOrDefault();
                        if (user != null)
                        {
                            Company = user.Company;
                            Branch = user.Branch;
                        }
                        else
                        {
                            Company = "001";
                            Branch = "001";
                        }

                    }
                }


                // The first check assigns the connection string only while the connection is
                // closed, and the second check opens it. If the connection is still open from the
                // call that failed, both are skipped and that open connection is reused.
                if (Minsureconn2.State == ConnectionState.Closed)
                {
                    Minsureconn2.ConnectionString = MInsureConn.GetConnectionString();
                }
                if (Minsureconn2.State == ConnectionState.Closed)
                {
                    Minsureconn2.Open();
                }
                ds = new DataSet("Data");
                MInsureComm.Connection = Minsureconn2;
                MInsureComm.CommandType = CommandType.StoredProcedure;
                MInsureComm.CommandText = "sp_SaveErrorOnline";
                // MInsureComm is shared, so without this the parameters of the method that failed
                // would also be sent to sp_SaveErrorOnline.
                MInsureComm.Parameters.Clear();
                MInsureComm.Parameters.AddWithValue("@Company", Company);
                MInsureComm.Parameters.AddWithValue("@Branch", Branch);
                // These three parameters are typed NVarChar explicitly, while Company, Branch and
                // UserName take the type AddWithValue infers from their string values.
                MInsureComm.Parameters.Add("@Errordescription", SqlDbType.NVarChar).Value = ErrorDescription;
                MInsureComm.Parameters.Add("@ErrorModule", SqlDbType.NVarChar).Value = ErrorModule;
                MInsureComm.Parameters.Add("@ErrorServer", SqlDbType.NVarChar).Value = ServerName;
                MInsureComm.Parameters.AddWithValue("@UserName", username);
                MInsureDat.SelectCommand = MInsureComm;
                // Fill runs the procedure; any rows it returns land in ds and are not read.
                MInsureDat.Fill(ds, "Data");
            }
            catch (Exception ex)
            {
                // Stops endless recursion. A failure while saving is retried once as a Security
                // error, and if the retry also fails, ErrorModule is already Security and the
                // method gives up silently. For example, a database outage makes the first attempt
                // throw, the retry with module Security throws too, and this check returns.
                if (ErrorModule == "Security")
                {
                    return;
                }
                ErrorDescription = ex.Message;
                ErrorModule = "Security";
                // The retry overwrites ErrorDescription and ErrorModule, so the original error's
                // text is lost and only the failure to save it is recorded.
                SaveError();
            }
            finally
            {
                // Runs after both the retry and the original attempt; closing an already closed
                // SqlConnection does not throw.
                Minsureconn2.Close();
            }
        }

        public bool SaveSecurityGroup()
        {
            try
            {
                if (Minsureconn2.State == ConnectionState.Closed)
                {
                    Minsureconn2.ConnectionString = MInsureConn.GetConnectionString();
                }
                if (Minsureconn2.State == ConnectionState.Closed)
                {
                    Minsureconn2.Open();
                }
                ds = new DataSet("SecurityGroup");
                MInsureComm.Connection = Minsureconn2;
                MInsureComm.CommandType = CommandType.StoredProcedure;
                MInsureComm.CommandText = "sp_SaveSecurityGroup";
                MInsureComm.Parameters.Clear();
                MInsureComm.Parameters.Add("@GroupName", SqlDbType.NVarChar).Value = Usergroup;
                MInsureComm.Parameters.Add("@Description", SqlDbType.NVarChar).Value = GroupDescription;
                MInsureComm.Parameters.Add("@UseID", SqlDbType.NVarChar).Value = Username;
                MInsureDat.SelectCommand = MInsureComm;
                MInsureDat.Fill(ds, "SecurityGroup");
                return true;
            }
            catch (Exception ex)
            {
                ErrorDescription = ex.Message;
                ErrorModule = "saving security group";
                SaveError();
                return false;
            }
            finally
            {
                Minsureconn2.Close();
            }
        }
        public bool SaveUserGroup()
        {
            try
            {
                if (Minsureconn2.State == ConnectionState.Closed)
                {
                    Minsureconn2.ConnectionString = MInsureConn.GetConnectionString();
                }
                if (Minsureconn2.State == ConnectionState.Closed)
                {
                    Minsureconn2.Open();
                }
                ds = new DataSet("UserGroup");
                MInsureComm.Connection = Minsureconn2;
                MInsureComm.CommandType = CommandType.StoredProcedure;
                MInsureComm.CommandText = "sp_SaveUserGroup";
                MInsureComm.Parameters.Clear();
                MInsureComm.Parameters.Add("@UserID", SqlDbType.NVarChar).Value = Username;
                MInsureComm.Parameters.Add("@GroupName", SqlDbType.NVarChar).Value = Usergroup;
                MInsureComm.Parameters.Add("@Creator", SqlDbType.NVarChar).Value = UserID;
                MInsureDat.SelectCommand = MInsureComm;
                MInsureDat.Fill(ds, "UserGroup");
                return true;
            }
            catch (Exception ex)
            {
                ErrorDescription = ex.Message;
                ErrorModule = "saving user group";
                SaveError();
                return false;
            }
            finally
            {
                Minsureconn2.Close();
            }
        }

        public bool GrantRole()
        {
            try
            {
                if (Minsureconn2.State == ConnectionState.Closed)
                {
                    Minsureconn2.ConnectionString = MInsureConn.GetConnectionString();
                }
                if (Minsureconn2.State == ConnectionState.Closed)
                {
                    Minsureconn2.Open();
                }
                ds = new DataSet("GrantedRole");
                MInsureComm.Connection = Minsureconn2;
                MInsureComm.CommandType = CommandType.StoredProcedure;
                MInsureComm.CommandText = "sp_GrantRole";
                MInsureComm.Parameters.Clear();
                MInsureComm.Parameters.Add("@RoleDescription", SqlDbType.NVarChar).Value = RoleDescription;
                MInsureComm.Parameters.Add("@GroupID", SqlDbType.NVarChar).Value = Usergroup;
                MInsureComm.Parameters.Add("@UserID", SqlDbType.NVarChar).Value = Username;
                MInsureDat.SelectCommand = MInsureComm;
                MInsureDat.Fill(ds, "GrantedRole");
                return true;
            }
            catch (Exception ex)
            {
                ErrorDescription = ex.Message;
                ErrorModule = "Granting user role";
                SaveError();
                return false;
            }
            finally
            {
                Minsureconn2.Close();
            }
        }

        /// <summary>
        /// Removes RoleDescription from the group in Usergroup through sp_RevokeRole, using the
        /// same three properties as GrantRole.
        /// </summary>
        public bool RevokeRole()
        {
            try
            {
                if (Minsureconn2.State == ConnectionState.Closed)
                {
                    Minsureconn2.ConnectionString = MInsureConn.GetConnectionString();
                }
                if (Minsureconn2.State == ConnectionState.Closed)
                {
                    Minsureconn2.Open();
                }
                ds = new DataSet("RevokedRole");
                MInsureComm.Connection = Minsureconn2;
                MInsureComm.CommandType = CommandType.StoredProcedure;
                MInsureComm.CommandText = "sp_RevokeRole";
                MInsureComm.Parameters.Clear();
                MInsureComm.Parameters.Add("@RoleDescription", SqlDbType.NVarChar).Value = RoleDescription;
                MInsureComm.Parameters.Add("@GroupID", SqlDbType.NVarChar).Value = Usergroup;
                MInsureComm.Parameters.Add("@UserID", SqlDbType.NVarChar).Value = Username;
                MInsureDat.SelectCommand = MInsureComm;
                MInsureDat.Fill(ds, "RevokedRole");
                return true;
            }
            catch (Exception ex)
            {
                ErrorDescription = ex.Message;
                ErrorModule = "Revoking user role";
                SaveError();
                return false;
            }
            finally
            {
                Minsureconn2.Close();
            }
        }

        /// <summary>
        /// Asks sp_SelectSecuredUser about the value in UserID.
        /// </summary>
        public bool IsSecuredUser()
        {
            try
            {
                if (Minsureconn2.State == ConnectionState.Closed)
                {
                    Minsureconn2.ConnectionString = MInsureConn.GetConnectionString();
                }
                if (Minsureconn2.State == ConnectionState.Closed)
                {
                    Minsureconn2.Open();
                }
                ds = new DataSet("SecuredUser");
                MInsureComm.Connection = Minsureconn2;
                MInsureComm.CommandType = CommandType.StoredProcedure;
                MInsureComm.CommandText = "sp_SelectSecuredUser";
                MInsureComm.Parameters.Clear();
                MInsureComm.Parameters.Add("@UserName", SqlDbType.NVarChar).Value = UserID;
                MInsureDat.SelectCommand = MInsureComm;
                MInsureDat.Fill(ds, "SecuredUser");
                // Only the row count matters: one or more rows gives true and zero rows gives
                // false. A database failure also gives false, so false alone cannot tell an
                // unknown user from an error.
                if (ds.Tables["SecuredUser"].Rows.Count > 0)
                { return true; }
                return false;
            }
            catch (Exception ex)
            {
                ErrorDescription = ex.Message;
                ErrorModule = "Retrieving secured user";
                SaveError();
                return false;
            }
            finally
            {
                Minsureconn2.Close();
            }
        }
        /// <summary>
        /// Looks up subscribers by MobileNo. A search with no match returns a DataSet whose
        /// Subscriber table is empty, while null means the search failed and was logged.
        /// </summary>
        public DataSet SearchSubscriber()
        {
            try
            {
                if (Minsureconn2.State == ConnectionState.Closed)
                {
                    Minsureconn2.ConnectionString = MInsureConn.GetConnectionString();
                }
                if (Minsureconn2.State == ConnectionState.Closed)
                {
                    Minsureconn2.Open();
                }
                ds = new DataSet("Subscriber");
                MInsureComm.Connection = Minsureconn2;
                MInsureComm.CommandType = CommandType.StoredProcedure;
                MInsureComm.CommandText = "sp_SearchSubscriber";
                MInsureComm.Parameters.Clear();
                MInsureComm.Parameters.Add("@MobileNo", SqlDbType.NVarChar).Value = MobileNo;
                MInsureDat.SelectCommand = MInsureComm;
                MInsureDat.Fill(ds, "Subscriber");

                return ds;
            }
            catch (Exception ex)
            {
                ErrorDescription = ex.Message;
                ErrorModule = "Searching subscriber";
                SaveError();
                return null;
            }
            finally
            {
                Minsureconn2.Close();
            }
        }

        /// <summary>
        /// Reads groups through sp_SelectUserGroups with no parameters. The rows are in the
        /// SecurityGroups table of the result, and null signals a logged failure.
        /// </summary>
        public DataSet GetSecurityGroups()
        {
            try
            {
                if (Minsureconn2.State == ConnectionState.Closed)
                {
                    Minsureconn2.ConnectionString = MInsureConn.GetConnectionString();
                }
                if (Minsureconn2.State == ConnectionState.Closed)
                {
                    Minsureconn2.Open();
                }
                ds = new DataSet("SecurityGroups");
                MInsureComm.Connection = Minsureconn2;
                MInsureComm.CommandType = CommandType.StoredProcedure;
                MInsureComm.CommandText = "sp_SelectUserGroups";
                MInsureComm.Parameters.Clear();
                MInsureDat.SelectCommand = MInsureComm;
                MInsureDat.Fill(ds, "SecurityGroups");

                return ds;
            }
            catch (Exception ex)
            {
                ErrorDescription = ex.Message;
                ErrorModule = "Retrieving security groups";
                SaveError();
                return null;
            }
            finally
            {
                Minsureconn2.Close();
            }
        }
        /// <summary>
        /// Follows the GetSecurityGroups pattern, returning sp_SelectRoles rows in the SystemRoles
        /// table.
        /// </summary>
        public DataSet GetSystemRoles()
        {
            try
            {
                if (Minsureconn2.State == ConnectionState.Closed)
                {
                    Minsureconn2.ConnectionString = MInsureConn.GetConnectionString();
                }
                if (Minsureconn2.State == ConnectionState.Closed)
                {
                    Minsureconn2.Open();
                }
                ds = new DataSet("SystemRoles");
                MInsureComm.Connection = Minsureconn2;
                MInsureComm.CommandType = CommandType.StoredProcedure;
                MInsureComm.CommandText = "sp_SelectRoles";
                MInsureComm.Parameters.Clear();
                MInsureDat.SelectCommand = MInsureComm;
                MInsureDat.Fill(ds, "SystemRoles");

                return ds;
            }
            catch (Exception ex)
            {
                ErrorDescription = ex.Message;
                ErrorModule = "Retrieving system roles";
                SaveError();
                return null;
            }
            finally
            {
                Minsureconn2.Close();
            }
        }

        /// <summary>
        /// Returns sp_SelectGroupUsers rows in the GroupUsers table; no parameter is sent, so the
        /// procedure receives no group to filter by.
        /// </summary>
        public DataSet GetGroupUsers()
        {
            try
            {
                if (Minsureconn2.State == ConnectionState.Closed)
                {
                    Minsureconn2.ConnectionString = MInsureConn.GetConnectionString();
                }
                if (Minsureconn2.State == ConnectionState.Closed)
                {
                    Minsureconn2.Open();
                }
                ds = new DataSet("GroupUsers");
                MInsureComm.Connection = Minsureconn2;
                MInsureComm.CommandType = CommandType.StoredProcedure;
                MInsureComm.CommandText = "sp_SelectGroupUsers";
                MInsureComm.Parameters.Clear();
                MInsureDat.SelectCommand = MInsureComm;
                MInsureDat.Fill(ds, "GroupUsers");

                return ds;
            }
            catch (Exception ex)
            {
                ErrorDescription = ex.Message;
                ErrorModule = "Retrieving group users";
                SaveError();
                return null;
            }
            finally
            {
                Minsureconn2.Close();
            }
        }
        /// <summary>
        /// Passes SelectionParam and Usergroup to sp_SelectUserRoles. The first result set fills
        /// tblUserRoles, and any further result set from the procedure would become tblUserRoles1.
        /// </summary>
        public DataSet GetUserRoles()
        {
            try
            {
                if (Minsureconn2.State == ConnectionState.Closed)
                {
                    Minsureconn2.ConnectionString = MInsureConn.GetConnectionString();
                }
                if (Minsureconn2.State == ConnectionState.Closed)
                {
                    Minsureconn2.Open();
                }
                ds = new DataSet("tblUserRoles");
                MInsureComm.Connection = Minsureconn2;
                MInsureComm.CommandType = CommandType.StoredProcedure;
                MInsureComm.CommandText = "sp_SelectUserRoles";
                MInsureComm.Parameters.Clear();
                // Sent as an integer; it is 0 when the caller never sets SelectionParam.
                MInsureComm.Parameters.Add("@SelectionParam", SqlDbType.Int).Value = SelectionParam;
                MInsureComm.Parameters.Add("@GroupID", SqlDbType.NVarChar).Value = Usergroup;
                MInsureDat.SelectCommand = MInsureComm;
                MInsureDat.Fill(ds, "tblUserRoles");

                return ds;
            }
            catch (Exception ex)
            {
                ErrorDescription = ex.Message;
                ErrorModule = "Retrieving group users";
                SaveError();
                return null;
            }
            finally
            {
                Minsureconn2.Close();
            }
        }
        /// <summary>
        /// Returns what sp_GroupPermissions reports for the user in Username, in the
        /// GroupPermissions table.
        /// </summary>
        public DataSet GetGroupPermissions()
        {
            try
            {
                if (Minsureconn2.State == ConnectionState.Closed)
                {
                    Minsureconn2.ConnectionString = MInsureConn.GetConnectionString();
                }
                if (Minsureconn2.State == ConnectionState.Closed)
                {
                    Minsureconn2.Open();
                }
                ds = new DataSet("GroupPermissions");
                MInsureComm.Connection = Minsureconn2;
                MInsureComm.CommandType = CommandType.StoredProcedure;
                MInsureComm.CommandText = "sp_GroupPermissions";
                MInsureComm.Parameters.Clear();
                MInsureComm.Parameters.Add("@UserName", SqlDbType.NVarChar).Value = Username;
                MInsureDat.SelectCommand = MInsureComm;
                MInsureDat.Fill(ds, "GroupPermissions");

                return ds;
            }
            catch (Exception ex)
            {
                ErrorDescription = ex.Message;
                ErrorModule = "Retrieving group permissions";
                SaveError();
                return null;
            }
            finally
            {
                Minsureconn2.Close();
            }
        }
        /// <summary>
        /// Returns sp_SelectRegistration rows in the Registration table, or null after logging a
        /// failure.
        /// </summary>
        public DataSet GetRegistrationDetails()
        {
            try
            {

                if (Minsureconn2.State == ConnectionState.Closed)
                {
                    Minsureconn2.ConnectionString = MInsureConn.GetConnectionString();
                }
                if (Minsureconn2.State == ConnectionState.Closed)
                {
                    Minsureconn2.Open();
                }
                ds = new DataSet("Registration");
                MInsureComm.CommandType = CommandType.StoredProcedure;
                MInsureComm.CommandText = "sp_SelectRegistration";
                MInsureComm.Parameters.Clear();
                // Connection is assigned after the parameters here; the order does not matter as
                // long as it is set before Fill runs the command.
                MInsureComm.Connection = Minsureconn2;
                MInsureDat.SelectCommand = MInsureComm;
                MInsureDat.Fill(ds, "Registration");
            }
            catch (Exception ex)
            {
                ErrorDescription = ex.Message;
                ErrorModule = "Retrieving registration details";
                SaveError();
                // Within this class only this line touches ThreshHoldExceeded, resetting it to
                // false on failure; a successful call leaves its earlier value unchanged.
                ThreshHoldExceeded = false;
                return null;
            }
            finally
            {
                Minsureconn2.Close();
            }
            // The success return comes after the finally block, so the connection is already
            // closed when the filled DataSet reaches the caller.
            return ds;
        }
    }
}
