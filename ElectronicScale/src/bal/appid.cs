/*
 * Sends the terminal's request for an assistant and later fetches its activation code, both keyed
 * by the machine's mac_id. Apply fills the request from enterprise, account-book, department and
 * user settings in Config, while GetActivationCode sends only the mac_id. Both throw
 * ApplicationException with the server's msg when flag isn't "0".
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace 电子秤.bal
{
  public  class appid
    {
    /// <summary>
    /// 申请助手
    /// </summary>
    /// <param name="mac_id"></param>
        public void Apply(string mac_id)
        {
            JObject reqdata = new JObject();
            // Each missing setting formats to "", so the request is still sent with empty fields
            // instead of failing locally.
            reqdata["ent_id"] = string.Format("{0}", Config.GetConfig("EnterpriseId"));
            reqdata["ent_name"] = string.Format("{0}", Config.GetConfig("EnterpriseName"));
            reqdata["book_id"] = string.Format("{0}", Config.GetConfig("ab_id"));
            reqdata["book_name"] = string.Format("{0}", Config.GetConfig("Account"));
            reqdata["dept_id"] = string.Format("{0}", Config.GetConfig("house_id"));
            reqdata["dept_name"] = string.Format("{0}", Config.GetConfig("house_name"));
            reqdata["apply_id"] = string.Format("{0}", Config.GetConfig("UserId"));
            reqdata["apply_man"] = string.Format("{0}", Config.GetConfig("UserName"));
            reqdata["apply_phone"] = string.Format("{0}", Config.GetConfig("UserPhone"));
            // The local clock's time, formatted with a 24-hour hour and no time zone.
            reqdata["apply_date"] = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);           
            reqdata["mac_id"] =mac_id;

            JObject result = Http.PostJsonData("sto/dzc/createApply", reqdata.ToString());
            if (result["flag"].ToString() != "0")
            {
                throw new ApplicationException(result["msg"].ToString());
            }
        }

        /// <summary>
        /// 获取激活码
        /// </summary>
        /// <param name="mac_id"></param>
        /// <returns></returns>
        public JObject GetActivationCode(string mac_id)
        {
            // Unlike Apply, this carries no ab_id or user fields; the mac_id alone identifies the
            // request.
            JObject reqdata = new JObject();     

            reqdata["mac_id"] = mac_id;

            JObject result = Http.PostJsonData("sto/dzc/selectActivationCode", reqdata.ToString());
            if (result["flag"].ToString() != "0")
            {
                throw new ApplicationException(result["msg"].ToString());
            }
            // Returns null instead of throwing when val isn't an object.
            return result["val"] as JObject;
        }
    }
}
