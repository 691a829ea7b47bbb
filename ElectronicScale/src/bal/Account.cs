/*
 * Wraps the server calls for signing in and for account-level data: login, token creation, account
 * books, shops, API keys, sales-report upload and version lookup. Each method builds a JObject,
 * posts it through Http.PostJsonData and treats any flag other than "0" as failure, usually by
 * throwing ApplicationException with the server's msg. Several calls read ab_id, DeptType, appid
 * and appkey from Config. GetApiInfo writes appid and appkey there, so it has to succeed before
 * UpdateSaleBill passes its checks.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;
using System.Security.Cryptography;
namespace 电子秤.bal
{
  public class Account
    {
        /// <summary>
        ///注册账号
        /// </summary>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="pwd"></param>
        public void Register(string no,string name,string pwd)
        {
            // The password goes out exactly as passed in; unlike Login, it is not hashed here.
            JObject reqdata = new JObject();
            reqdata["no"] =  no;
            reqdata["name"] = name;
            reqdata["pwd"] = pwd;
           
            JObject result = Http.PostJsonData("base/user/loginByUP", reqdata.ToString());
            // A reply without a flag key makes ToString throw NullReferenceException instead of
            // the ApplicationException below.
            if (result["flag"].ToString() != "0")
            {
                throw new ApplicationException(result["msg"].ToString());
            }
        }

        /// <summary>
        /// 账号，必须为你的手机号码
        /// </summary>
        /// <param name="account"></param>
        /// <param name="pwd"></param>
        /// <returns></returns>
        public JObject Login(string account,string pwd)
        {
            // Wraps the password in fixed prefix and suffix strings and sends only the hex digest,
            // so the server must compare against the same salted hash.
            pwd=MD5("PASSWORD_SALT_PREFIX" + pwd + "PASSWORD_SALT_SUFFIX");

            JObject reqdata = new JObject();
            reqdata["account"] = account;
            reqdata["pwd"] = pwd;
            // The same account value is sent under both keys.
            reqdata["phone"] = account;

            JObject result = Http.PostJsonData("base/user/loginByUP", reqdata.ToString());
            if (result["flag"].ToString() != "0")
            {
                throw new ApplicationException(result["msg"].ToString());
            }
            // Returns the whole reply, not just val, so callers pick out the fields they need.
            return result;
        }

        public static string MD5(string encryptString)
        {
            // Encoding.Default is the machine's ANSI code page on .NET Framework, so passwords
            // with non-ASCII characters hash differently on machines with other code pages.
            byte[] result = Encoding.Default.GetBytes(encryptString);
            System.Security.Cryptography.MD5 md5 = new MD5CryptoServiceProvider();
            byte[] output = md5.ComputeHash(result);
            // BitConverter gives dash-separated uppercase pairs; removing the dashes leaves 32
            // uppercase hex characters for the 16-byte digest.
            string encryptResult = BitConverter.ToString(output).Replace("-", "");
            return encryptResult;
        }

        /// <summary>
        /// 生成token
        /// </summary>
        /// <param name="empID"></param>
        /// <param name="dev_type"></param>
        /// <returns></returns>
        public string CreateToken(string empID,string dev_type)
        {
            string url = "base/user/createToken";
            JObject reqdata = new JObject();
            reqdata["empid"] =empID  ;
            reqdata["dev_type"] =  dev_type;

            JObject result = Http.PostJsonData(url, reqdata.ToString());
            if (result["flag"].ToString() != "0")
            {
                throw new ApplicationException(result["msg"].ToString());
            }
            // A missing val formats to "" instead of throwing.
            return string.Format("{0}",result["val"]);
        }

        /// <summary>
        /// 加载账套
        /// </summary>
        /// <returns></returns>
        public JArray GetAccountBook()
        {
            string url = "sto/accountBook/select";
            // Sends an empty body; the caller is identified only by the Token header.
            JObject result = Http.PostJsonData(url, "");
            if (result["flag"].ToString() != "0")
            {
                throw new ApplicationException(result["msg"].ToString());
            }
            // Returns null instead of throwing when val isn't an array.
            return result["val"] as JArray;
        }

      
        /// <summary>
        /// 获取所有门店
        /// </summary>
        /// <returns></returns>
        public JArray GetAllShopes()
        {      
            string deptType = string.Format("{0}", Config.GetConfig("DeptType"));  
            string url = "sto/dept/select";
            JObject reqdata = new JObject();
            reqdata["ab_id"] = Config.GetConfig("ab_id");
            reqdata["type"] = "house";
            reqdata["pageNo"] = "1";
            // Fetches everything as one page of up to 9000 rows; rows past that are never
            // requested.
            reqdata["pageSize"] = "9000";
            Log.Write("销售数据门店");
            // When DeptType is "区域", the query asks for type "area" and the reply is filtered
            // below; any other value, including a missing one, keeps "house".
            if (deptType == "区域")
            {
                reqdata["type"] = "area";
            }

            JObject result = Http.PostJsonData(url, reqdata.ToString());
            if (result["flag"].ToString() != "0")
            {
                // The thrown message puts a fixed prompt to set the account first in front of the
                // server's msg.
                throw new ApplicationException("请先设置物料管家账号!"+result["msg"].ToString());
            }
            var resultVal = result["val"] as JObject;
            JArray list = new JArray();
            // A missing or non-object val yields an empty list.
            if (resultVal == null) return new JArray();
            if (deptType == "区域")
            {
              
                // If vals is missing here, array is null and the foreach throws
                // NullReferenceException.
                JArray array = resultVal["vals"] as JArray;
               
                foreach (var jToken in array)
                {
                    // Keeps only rows whose own type is "区域"; each row must have a type key, or
                    // ToString throws.
                    if (jToken["type"].ToString() == "区域")
                    {
                        list.Add(jToken);
                    }
                }
                return list;
            }
            else
            {
                // In house mode the server's list is returned unfiltered and may be null.
                return resultVal["vals"] as JArray;
            }
           
        }

        /// <summary>
        /// 更新当日销售报表
        /// </summary>
        /// <param name="date"></param>
        /// <param name="shopName"></param>
        /// <param name="mac_id"></param>
        /// <param name="person"></param>
        /// <param name="money"></param>
        /// <param name="discount_money"></param>
        /// <param name="itemTable"></param>
        public void UpdateSaleBill(DateTime date, string shopName, string mac_id, int person, decimal money,
            decimal discount_money, DataTable itemTable)
        {

            string appid = string.Format("{0}", Config.GetConfig("appid"));
            string appkey = string.Format("{0}", Config.GetConfig("appkey"));
            string DeptType = string.Format("{0}", Config.GetConfig("DeptType"));
            
            // Both checks run before any request, so an unset key fails locally with its own
            // message.
            if (string.IsNullOrEmpty(appid))
               throw new ApplicationException("没有设置appid");
            if (string.IsNullOrEmpty(appkey))
                throw new ApplicationException("没有设置appkey");


            JObject reqdata = new JObject();
            reqdata["appid"] =appid;
            reqdata["appkey"] = appkey;          
            reqdata["is_test"] = "0";            
            reqdata["do_date"] = date.ToString("yyyy-MM-dd");
            reqdata["shop_name"] = shopName;
            reqdata["mac_id"] = mac_id;
            reqdata["person"] = person.ToString();
            // Decimals are formatted with the current culture, so the decimal separator follows
            // the machine's regional settings.
            reqdata["money"] = money.ToString();
            reqdata["discount_money"] = discount_money.ToString();
            reqdata["type"] = DeptType;
            // DataTableConverter turns each row into an object keyed by column name; reparsing the
            // JSON text gives a JArray that can be nested under details.
            JArray itemsTables = (JArray)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(itemTable, new Newtonsoft.Json.Converters.DataTableConverter()), typeof(JArray));
            reqdata["details"] = itemsTables; 
       
            JObject result = Http.PostJsonData("sto/salebill/import2", reqdata.ToString());
            if (result["flag"].ToString() != "0")
            {
                string err = "";
                // Only this exact server message is swapped for a hint to add the terminal ID in
                // the department settings; every other msg passes through unchanged.
                if (result["msg"].ToString() == "参数缺失,参数名：mac_id")
                {
                    err = "终端ID缺失，请前往物料管家，部门里补充终端ID！";
                }
                else
                {
                    err = result["msg"].ToString();
                }
                throw new ApplicationException(err);
            }
        }

        /// <summary>
        /// 更新漏导销售报表
        /// </summary>
        public JArray UpdateMissDateBill(DateTime endTime,string shopName, string shopID)
        {
            string ab_id = string.Format("{0}", Config.GetConfig("ab_id"));
            JObject reqdata = new JObject();
            reqdata["ab_id"] = ab_id;
            reqdata["do_date"] = endTime.ToString("yyyy-MM-dd");
            reqdata["shop_name"] = shopName;
            reqdata["shop_id"] = shopID;

            JObject result = Http.PostJsonData("sto/salebill/selectNotDataForDayByStore", reqdata.ToString());
             
            // Success and failure branches are written the other way round from the other methods,
            // but the rule is the same: flag "0" returns val, anything else throws.
            if (result["flag"].ToString() == "0")
            {
             
                return result["val"] as JArray;
            }
            else
            {
                throw new ApplicationException(result["msg"].ToString());
            }
        }
        /// <summary>
        ///获取appid与AppKey
        /// </summary>
        public void GetApiInfo()
        {
            JObject reqdata = new JObject();
            reqdata["ab_id"] =string.Format("{0}",Config.GetConfig("ab_id"));
           
            JObject result = Http.PostJsonData("sto/apiconfig/getApiInfo", reqdata.ToString());
            if (result["flag"].ToString() != "0")
            {
                // Failure shows a message box and returns without throwing, leaving the stored
                // appid and appkey as they were.
                System.Windows.Forms.MessageBox.Show("获取信息失败，请重新登录。错误原因：" + result["msg"].ToString());
                return;
            }

            // A val that isn't an object leaves val null, and the next line then throws.
            var val = result["val"] as JObject;
            // Each SetConfig call rewrites config.json, so a success writes the file twice.
            Config.SetConfig("appid", string.Format("{0}", val["appid"]));
            Config.SetConfig("appkey", string.Format("{0}", val["appkey"]));
        }

        public string GetVersion()
        {

            JObject reqdata = new JObject();
            reqdata["ab_id"] = string.Format("{0}", Config.GetConfig("ab_id"));
            JObject result = Http.PostJsonData("sto/dzc/selectVersion", reqdata.ToString());
            if (result["flag"].ToString() != "0")
            {
                // After showing the error, the method still goes on and returns val formatted,
                // which is "" when val is missing.
                System.Windows.Forms.MessageBox.Show("获取信息失败" + result["msg"].ToString());
            }
            return string.Format("{0}", result["val"]);

        }
    }
}
