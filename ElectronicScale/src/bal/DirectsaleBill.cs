/*
 * Calls the server endpoints for direct-sale (outbound) bills: listing one day's bills for a
 * house, fetching one bill, looking up a sale price, saving an item and updating a bill. Every
 * request carries the ab_id from Config. A non-"0" flag throws ApplicationException with the
 * server's msg; only the list call turns flag "-20" into a message and an empty result.
 */
using System;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace 电子秤.bal
{
    public class DirectsaleBill
    {
        /// <summary>
        /// 加载出库单
        /// </summary>
        /// <param name="day"></param>
        /// <param name="house_id"></param>
        /// <returns></returns>
        public JArray directsaleSelect(string day, string house_id)
        {
            string url = "sto/directsale/select";

            JObject reqdata = new JObject();
            reqdata["ab_id"] = Config.GetConfig("ab_id");
            reqdata["start_date"] = day;
            // A single-day range with any supplier allowed; only the first page of 100 bills comes
            // back.
            reqdata["end_date"] = day;
            reqdata["house_id"] = house_id;
            reqdata["supplier_id"] = "";
            reqdata["pageNo"] = "1";
            reqdata["pageSize"] = "100";
        
            JObject result = Http.PostJsonData(url, reqdata.ToString());
            if (result["flag"].ToString() != "0")
            {
                // Flag "-20" shows the re-login message and returns an empty array, so the caller
                // keeps running with no rows.
                if (result["flag"].ToString() == "-20")
                {
                     MessageBox.Show("帐号已在其他地方登录，请重新登录");
                     return new JArray();
                }
                throw new ApplicationException(result["msg"].ToString());
            }
            // val must be present or this throws; returns null if vals isn't an array.
            return result["val"]["vals"] as JArray;
        }

        /// <summary>
        /// 查询单个出库单详情
        /// </summary>
        public JObject SelectDetails(string id)
        {
            // Reuses the list endpoint, filtered by id, and expects val to be one object.
            string url = "sto/directsale/select";

            JObject reqdata = new JObject();
            reqdata["ab_id"] = Config.GetConfig("ab_id");
            reqdata["id"] =  id;

            JObject result = Http.PostJsonData(url, reqdata.ToString());
            if (result["flag"].ToString() != "0")
            {
                throw new ApplicationException(result["msg"].ToString());
            }
            return result["val"] as JObject;
        }
        /// <summary>
        /// 获取销售单零售价
        /// </summary>
        /// <param name="house_id"></param>
        /// <param name="effect"></param>
        /// <param name="material_id"></param>
        /// <param name="merchant_id"></param>
        /// <returns></returns>
        public JObject GetSalePrice(string house_id, string effect, string material_id,
            string merchant_id )
        {
            string url = "sto/directsale/getSalePrice";

            JObject reqdata = new JObject();
            reqdata["ab_id"] = Config.GetConfig("ab_id");
            reqdata["house_id"] = house_id;
            reqdata["effect"] = effect;
            reqdata["material_id"] = material_id;
            reqdata["merchant_id"] = merchant_id;
            

            JObject result = Http.PostJsonData(url, reqdata.ToString());
            if (result["flag"].ToString() != "0")
            {
                throw new ApplicationException(result["msg"].ToString());
            }
            // Returns null instead of throwing when val isn't an object.
            return result["val"] as JObject;
        }
        
        //保存出库单
        public string saveItem(JObject item)
        {
            string url = "sto/directsale/saveitem";
            // Sets ab_id on the caller's own JObject, so the change is visible after the call.
            item["ab_id"] = Config.GetConfig("ab_id");
         
            JObject result = Http.PostJsonData(url, item.ToString());
            if (result["flag"].ToString() != "0")
            {
                throw new ApplicationException(result["msg"].ToString());
            }
            // A successful reply with no val throws NullReferenceException here.
            return result["val"].ToString();
        }
        public string directsaleUpdate(JObject item)
        {
            string url = "sto/directsale/update";
            item["ab_id"] = Config.GetConfig("ab_id");
            // These two fields always overwrite whatever the caller put in item; the request's
            // flag field is separate from the flag read back from the reply.
            item["is_order"] = "";
            item["flag"] = "-1";
            JObject result = Http.PostJsonData(url, item.ToString());
            if (result["flag"].ToString() != "0")
            {
                throw new ApplicationException(result["msg"].ToString());
            }
            return result["val"].ToString();
        }
    }
}
