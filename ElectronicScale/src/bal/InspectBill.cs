/*
 * Calls the server endpoints for delivery-order inspection: listing one day's deliveries for a
 * house by expected arrival, fetching details, finding linked stock-in and delivery ids,
 * confirming an item or a whole bill, and creating a stock-in. Every request carries the ab_id
 * from Config. A non-"0" flag throws ApplicationException with the server's msg, except the "-20"
 * case in the list call.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using 电子秤;
using System.Windows;
using System.Windows.Forms;


namespace 电子秤.bal
{
  public  class InspectBill
    {
        public JArray NewselectForRestP2(string day, string house_id)
        {
            string url = "order/delivery/newselectForRestP2";

            JObject reqdata = new JObject();
            reqdata["ab_id"] = Config.GetConfig("ab_id");
            // Begin and end are the same day; with pageNo 1 and pageSize 100, only the first 100
            // deliveries are returned.
            reqdata["begin_date"] = day;
            reqdata["end_date"] = day;
            reqdata["house_id"] = house_id;
            reqdata["pageNo"] = "1";
            reqdata["pageSize"] = "100";
            //预计送达
            reqdata["time_type"] = "预计送达";
            JObject result = Http.PostJsonData(url, reqdata.ToString());
            if (result["flag"].ToString() != "0")
            {
                // Flag "-20" shows a message and returns an empty array instead of throwing.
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
            string url = "order/delivery/selectDetails";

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
        public JObject QueryInStockAndDeliveryId(string bill_id)
        {
            string url = "order/delivery/queryInStockAndDeliveryId";

            JObject reqdata = new JObject();
            reqdata["ab_id"] = Config.GetConfig("ab_id");
            reqdata["bill_id"] = bill_id;
            

            JObject result = Http.PostJsonData(url, reqdata.ToString());
            if (result["flag"].ToString() != "0")
            {
                throw new ApplicationException(result["msg"].ToString());
            }
            // Returns null instead of throwing when val isn't an object.
            return result["val"] as JObject;
        }

        public string NewconfirmItem(JObject item)
        {
            string url = "order/delivery/newconfirmItem";         
            // ab_id and a_date are written into the caller's JObject, so the caller's item is
            // changed as well.
            item["ab_id"] = Config.GetConfig("ab_id");
            // Stored as a JSON date, so JObject.ToString writes it as an ISO 8601 timestamp in
            // local time.
            item["a_date"] = DateTime.Now;
            JObject result = Http.PostJsonData(url, item.ToString());
            if (result["flag"].ToString() != "0")
            {
                throw new ApplicationException(result["msg"].ToString());
            }
            // A successful reply with no val throws NullReferenceException here.
            return result["val"].ToString();
        }

        public string NewConfirmBill(string id)
        {
            string url = "order/delivery/newConfirmBill";
            JObject reqdata = new JObject();
            reqdata["ab_id"] = Config.GetConfig("ab_id");
            reqdata["id"] = id;
            JObject result = Http.PostJsonData(url, reqdata.ToString());
            if (result["flag"].ToString() != "0")
            {
                throw new ApplicationException(result["msg"].ToString());
            }
            // Returns val as text; a successful reply with no val throws.
            return result["val"].ToString();
        }

        
        public string CreateInstock(string id)
        {
            string url = "order/delivery/createInstock";
            JObject reqdata = new JObject();
            reqdata["ab_id"] = Config.GetConfig("ab_id");
            reqdata["id"] = id;
            JObject result = Http.PostJsonData(url, reqdata.ToString());
            if (result["flag"].ToString() != "0")
            {
                throw new ApplicationException(result["msg"].ToString());
            }
            // Like NewConfirmBill, this sends only ab_id and the bill id and returns val as text.
            return result["val"].ToString();
        }
    }
}
