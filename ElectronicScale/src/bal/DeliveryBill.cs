/*
 * Calls the server endpoints for delivery stock bills: listing one day's bills for an outgoing
 * house, fetching one bill, querying acceptance, looking up the last shipping price, and updating
 * or saving an item. Every request carries the ab_id from Config. A non-"0" flag throws
 * ApplicationException with the server's msg, except in the list call.
 */
using System;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace 电子秤.bal
{
    public class DeliveryBill
    {
            //交货单查询
           public JArray deliverstockSelect(string day,string house_id)
        {
            string url = "sto/deliverstock/select";

            JObject reqdata = new JObject();
            reqdata["ab_id"] = Config.GetConfig("ab_id");
            // Start and end are the same day, so the list covers exactly that day; only the first
            // 100 bills are fetched.
            reqdata["start_date"] = day;
            reqdata["end_date"] = day;
            reqdata["out_house_id"] = house_id;
            reqdata["in_house_id"] = "";
            reqdata["pageNo"] = "1";
            reqdata["pageSize"] = "100";
        
            JObject result = Http.PostJsonData(url, reqdata.ToString());
            if (result["flag"].ToString() != "0")
            {
                // Flag "-20" shows a message and returns an empty array instead of throwing, so
                // callers just see no bills.
                if (result["flag"].ToString() == "-20")
                {
                     MessageBox.Show("帐号已在其他地方登录，请重新登录");
                     return new JArray();
                }
                throw new ApplicationException(result["msg"].ToString());
            }
        
            // Throws NullReferenceException if val is missing; returns null if vals isn't an
            // array.
            return result["val"]["vals"] as JArray;
        }
        public JObject SelectDetails(string id)
        {
            // Uses the list endpoint, filtered by id, and expects val to be a single object.
            string url = "sto/deliverstock/select";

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
      
        public JObject QueryAccepting(string id)
        {
            string url = "sto/deliverstock/queryAccepting";

            JObject reqdata = new JObject();
            reqdata["ab_id"] = Config.GetConfig("ab_id");
            reqdata["bill_id"] = id;


            JObject result = Http.PostJsonData(url, reqdata.ToString());
            if (result["flag"].ToString() != "0")
            {
                throw new ApplicationException(result["msg"].ToString());
            }
            return result["val"] as JObject;
        }

        public JObject GetLastShippingPrice(string house_id, string house_name, string material_id,
            string out_house_id, string out_house_name )
        {
            string url = "sto/deliveryprice/getLastShippingPrice";

            JObject reqdata = new JObject();
            reqdata["ab_id"] = Config.GetConfig("ab_id");
            reqdata["house_id"] = house_id;
            reqdata["house_name"] = house_name;
            reqdata["material_id"] = material_id;
            reqdata["out_house_id"] = out_house_id;
            reqdata["out_house_name"] = out_house_name;

            JObject result = Http.PostJsonData(url, reqdata.ToString());
            if (result["flag"].ToString() != "0")
            {
                throw new ApplicationException(result["msg"].ToString());
            }
            return result["val"] as JObject;
        }
        public string deliverstockUpdata(JObject item)
        {
            string url = "sto/deliverstock/update";
            // Writes ab_id into the caller's JObject, so the caller's item is changed by this
            // call.
            item["ab_id"] = Config.GetConfig("ab_id");

            JObject result = Http.PostJsonData(url, item.ToString());
            if (result["flag"].ToString() != "0")
            {
                throw new ApplicationException(result["msg"].ToString());
            }
            // Throws NullReferenceException when a successful reply has no val.
            return result["val"].ToString();
        }

        public string saveItem(JObject item)
        {
            string url = "sto/deliverstock/saveitem";
            // The same in-place ab_id write as in deliverstockUpdata.
            item["ab_id"] = Config.GetConfig("ab_id");

            JObject result = Http.PostJsonData(url, item.ToString());
            if (result["flag"].ToString() != "0")
            {
                throw new ApplicationException(result["msg"].ToString());
            }
            return result["val"].ToString();
        }
    }
}
