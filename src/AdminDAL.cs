/*
 * Manages accounts, users and per-user menu rights in PostgreSQL through the static DbHelperPgsql
 * helper, building SQL as text with most string values passed through Escape. CreateAccount
 * inserts an account row, creates a database numbered after that row, and briefly points the
 * helper's shared connection string at it before restoring the original. Readers map each row into
 * a model and then close. CreateUser and SaveRight pass a list of statements to a single
 * ExecuteNonQuery call. New account numbers and user ids are one past the max() of existing rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using MimeNia.DBHelper;
using LanteRia.Model;

namespace LanteRia.Pgsql.DAL.Admin
{
    public class AdminDAL
    {
        public void CreateAccount(AccountModel Account, ServerModel server)
        {
            // No ends up one more than the largest existing account number, or 1 for an empty
            // table: a max of 7 gives 8.
            int No = 1;
            object objNo = DbHelperPgsql.ExecuteScalar("select max(no) from account", System.Data.CommandType.Text);
            // max() over no rows returns NULL, which arrives as DBNull, so this check leaves No at
            // 1.
            if (objNo != null && DBNull.Value != objNo) 
            { No = No + Convert.ToInt32(objNo); }
            StringBuilder sqlAccount = new StringBuilder("insert into account(id,name,taxid,address,telphone,bankno,datestart,standard,enterpriseid,");
            // The id is a fresh Guid and deleted always starts false. No is left unquoted because
            // the column is numeric.
            sqlAccount.AppendFormat("manager,no,deleted) values('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}',{10},false)",
                Guid.NewGuid(), Escape(Account.Name), Escape(Account.TaxID), Escape(Account.Address), Escape(Account.Telphone), Escape(Account.Bank), Escape(Account.Start),
                Escape(Account.Standard), Escape(Account.EnterpriseID), Escape(Account.Manager), No);
            DbHelperPgsql.ExecuteNonQuery(sqlAccount.ToString(), System.Data.CommandType.Text);
            sqlAccount.Clear();
            // The database name reuses the row's no value, so account 8 maps to mimenia_8. This
            // runs on the admin connection, before any switch.
            sqlAccount.AppendFormat("CREATE DATABASE mimenia_{0} WITH OWNER = appowner ENCODING = 'UTF8'",No);
            DbHelperPgsql.ExecuteNonQuery(sqlAccount.ToString(), System.Data.CommandType.Text);
            sqlAccount.Clear();
            // ChangeConnectionString replaces state that every later helper call uses, so the
            // current string is kept in order to put it back.
            string adminConnectionString = DbHelperPgsql.ConnectionString;
            sqlAccount.AppendFormat("Server=127.0.0.1;Port=5432;User ID=appowner;Password=PASSWORD_PLACEHOLDER;Database=mimenia_{0};", No);
            DbHelperPgsql.ChangeConnectionString(sqlAccount.ToString());
            sqlAccount.Clear();
            try
            {
                // This table is created inside the new database. The finally block restores the
                // admin connection even if this throws, so later calls do not run against the new
                // database.
                sqlAccount.AppendFormat("CREATE TABLE brief(id character varying(4) NOT NULL)");
                DbHelperPgsql.ExecuteNonQuery(sqlAccount.ToString(), System.Data.CommandType.Text);
            }
            finally
            {
                DbHelperPgsql.ChangeConnectionString(adminConnectionString);
            }
            sqlAccount.Clear();
        }
        /// <summary>
        /// Rewrites every editable column of the row matched by ID, including deleted. A null model
        /// value goes through Escape as null, which AppendFormat renders as empty text, so that
        /// column becomes ''.
        /// </summary>
        public void UpdateAccount(AccountModel Account, ServerModel server)
        {
            StringBuilder sqlAccount = new StringBuilder("update account ");
            sqlAccount.AppendFormat("set name='{0}',taxid='{1}',address='{2}',telphone='{3}',bankno='{4}',datestart='{5}',"
                , Escape(Account.Name), Escape(Account.TaxID), Escape(Account.Address), Escape(Account.Telphone), Escape(Account.Bank), Escape(Account.Start));
            sqlAccount.AppendFormat("standard='{0}',enterpriseid='{1}',manager='{2}',deleted={3} where id='{4}'"
                , Escape(Account.Standard), Escape(Account.EnterpriseID), Escape(Account.Manager), Account.IsDeleted, Escape(Account.ID));
            DbHelperPgsql.ExecuteNonQuery(sqlAccount.ToString(), System.Data.CommandType.Text);
            sqlAccount.Clear();
        }

        public IList<AccountStandardModel> GetAccountStandard()
        {
            List<AccountStandardModel> listAccountStdModel = new List<AccountStandardModel>();

            // Only rows that are both valid and not deleted come back, so every returned model has
            // Valid true.
            DbDataReader dataReader = DbHelperPgsql.ExecuteReader("select id,name,valid from accountstandard where valid and not deleted", System.Data.CommandType.Text);
            while (dataReader.Read())
            {
                AccountStandardModel accountStand = new AccountStandardModel();
                accountStand.ID = dataReader["id"] as string;
                accountStand.Name = dataReader["name"] as string;
                accountStand.Valid = Convert.ToBoolean(dataReader["valid"]);
                listAccountStdModel.Add(accountStand);
            }
            dataReader.Close();
            return listAccountStdModel;
        }

        /// <summary>
        /// Reuses AccountStandardModel as an id/name pair. Valid stays at its default because it is
        /// never read.
        /// </summary>
        public IList<AccountStandardModel> GetEnterpriseType()
        {
            List<AccountStandardModel> listAccountStdModel = new List<AccountStandardModel>();

            DbDataReader dataReader = DbHelperPgsql.ExecuteReader("select id,name from enterprisetype", System.Data.CommandType.Text);
            while (dataReader.Read())
            {
                AccountStandardModel accountStand = new AccountStandardModel();
                accountStand.ID = dataReader["id"] as string;
                accountStand.Name = dataReader["name"] as string;
                listAccountStdModel.Add(accountStand);
            }
            dataReader.Close();
            return listAccountStdModel;
        }

        public void CreateUser(UserModel user)
        {
            List<string> sqls = new List<string>();
            string id = null;
            // Takes the numeric part of the largest id. Text max works here because all ids have
            // the same width: "U00041" gives "00041", which becomes 41 and then "U00042".
            object value = DbHelperPgsql.ExecuteScalar("select max(right(id,5)) from userinfo", CommandType.Text);
            // An empty table yields DBNull, which starts numbering at U00001.
            if (DBNull.Value == value)
            {
                id = "U00001";
            }
            else
            {
                id = String.Format("U{0:D5}", (1 + Convert.ToInt32(value)));
            }
            StringBuilder sqlUser = new StringBuilder("insert into userinfo(id,userid,name,password,valid,deleted) ");
            // isValid is formatted as 'True' or 'False' inside quotes. The new id is inserted as
            // generated, without Escape.
            sqlUser.AppendFormat("values('{0}','{1}','{2}','{3}','{4}',false)", id, Escape(user.UserID), Escape(user.UserName), Escape(user.Password), user.isValid);
            sqls.Add(sqlUser.ToString());
            sqlUser.Clear();
            sqlUser.Append("insert into base_clerk(id,name,sex,birthday,address,telphone,qq,email,idnumber,memo,deptid,deleted) ");
            // Adds a base_clerk row that shares the user's id, with blank details, deptid 'R' and
            // deleted set to true.
            sqlUser.AppendFormat("values('{0}','{1}',false,now(),'','','','','','','R',true)", id, Escape(user.UserName));
            sqls.Add(sqlUser.ToString());
            sqlUser.Clear();
            DbHelperPgsql.ExecuteNonQuery(sqls, System.Data.CommandType.Text);
        }

        public void UpdateUser(UserModel user)
        {
            StringBuilder sqlUser = new StringBuilder("update userinfo ");
            // Password is overwritten as well, so the caller must pass the full current model, not
            // only the changed fields.
            sqlUser.AppendFormat("set userid='{0}',name='{1}',password='{2}',valid='{3}',", Escape(user.UserID), Escape(user.UserName), Escape(user.Password), user.isValid);
            sqlUser.AppendFormat("deleted='{0}' where id='{1}'", user.isDeleted, Escape(user.ID));
            DbHelperPgsql.ExecuteNonQuery(sqlUser.ToString(), System.Data.CommandType.Text);
            sqlUser.Clear();
        }

        /// <summary>
        /// This is a soft delete. GetAllUsers skips such rows because of its "not deleted" filter.
        /// </summary>
        public void DeleteUser(string ID)
        {
            StringBuilder sqlUser = new StringBuilder("update userinfo ");
            sqlUser.AppendFormat("set deleted=true where id='{0}'", Escape(ID));
            DbHelperPgsql.ExecuteNonQuery(sqlUser.ToString(), System.Data.CommandType.Text);
            sqlUser.Clear();
        }

        public IList<UserModel> GetAllUsers()
        {
            List<UserModel> users = new List<UserModel>();
            // Password is not selected, so returned models leave it unset.
            StringBuilder sqlUsers = new StringBuilder("select id,userid,name,valid from userinfo where not deleted");
            DbDataReader dataReader = DbHelperPgsql.ExecuteReader(sqlUsers.ToString(), System.Data.CommandType.Text);
            while (dataReader.Read())
            {
                UserModel userModel = new UserModel();
                userModel.ID = dataReader["id"] as string;
                userModel.UserID = dataReader["userid"] as string;
                userModel.UserName = dataReader["name"] as string;
                userModel.isValid = Convert.ToBoolean(dataReader["valid"]);
                users.Add(userModel);
            }
            dataReader.Close();
            return users;
        }

        public IList<RightModel> GetAllRightsByParentID(string UserID, string parentID)
        {
            List<RightModel> rights = new List<RightModel>();
            // The left join keeps menu nodes that have no userright row for this user, and
            // coalesce reports them as Valid false.
            StringBuilder sqlRights = new StringBuilder("select m.id,m.name,m.parentid,coalesce(u.valid,false) as valid from mnutree m ");
            sqlRights.AppendFormat("left join userright u on m.id=u.id and u.userid='{0}' where m.parentid='{1}'", Escape(UserID), Escape(parentID));
            DbDataReader dataReader = DbHelperPgsql.ExecuteReader(sqlRights.ToString(), System.Data.CommandType.Text);
            while (dataReader.Read())
            {
                RightModel rightModel = new RightModel();
                rightModel.menuID = dataReader["id"] as string;
                rightModel.menuName = dataReader["name"] as string;
                rightModel.parentID = dataReader["parentid"] as string;
                rightModel.Valid = Convert.ToBoolean(dataReader["valid"]);
                rights.Add(rightModel);
            }
            dataReader.Close();
            sqlRights.Clear();
            return rights;
        }

        /// <summary>
        /// Replaces the user's rights as a whole: the delete and the multi-row insert are queued in
        /// that order and submitted together.
        /// </summary>
        public void SaveRight(string UserID, IList<RightModel> rights)
        {
            List<string> sqls = new List<string>();
            //删除用户原有权限
            StringBuilder sqlRights = new StringBuilder("delete from userright ");
            sqlRights.AppendFormat("where userid='{0}'", Escape(UserID));
            sqls.Add(sqlRights.ToString());
            sqlRights.Clear();

            //重新插入数据
            sqlRights.Append("insert into userright(userid,id,valid) values ");
            foreach (RightModel model in rights)
            {
                // Each tuple ends with a comma. Two rights build
                // "('u','m1',True),('u','m2',False)," before the last comma is trimmed.
                sqlRights.AppendFormat("('{0}','{1}',{2}),", Escape(UserID), Escape(model.menuID), model.Valid);
            }
            // With an empty list no insert is queued, so only the delete runs and the user is left
            // with no rights.
            if (rights.Count > 0)
            {
                //去掉最后一个逗号
                sqlRights.Remove(sqlRights.Length - 1, 1);
                sqls.Add(sqlRights.ToString());
            }
            sqlRights.Clear();
            //提交修改
            DbHelperPgsql.ExecuteNonQuery(sqls, CommandType.Text);
            sqls.Clear();
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its SQL string literal: it's becomes
        /// it''s. Non-strings go through ToString first, and null is returned as null.
        /// </summary>
        private static string Escape(object value)
        {
            return value == null ? null : value.ToString().Replace("'", "''");
        }
    }
}
